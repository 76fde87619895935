/*
 * Plays paired sound and particle effects for boss moments: mine firing, hits taken on either
 * side, intro start, intro and outro. Each pair is set in the inspector, and either half may be
 * left empty, since TriggerEffects skips whatever is unassigned.
 */
using UnityEngine;

namespace SonicDash.Boss {
    public class BossEggmanEffectsController : MonoBehaviour {
        /// <summary>
        /// Serializable, so each pair shows as a nested group in the inspector.
        /// </summary>
        [System.Serializable]
        private class EffectsReferences {
            [SerializeField]
            public AudioSource m_soundEffect = null;
            [SerializeField]
            public ParticleSystem m_particleEffect = null;
        }

        [SerializeField]
        private EffectsReferences m_mineFiringEffects;
        [SerializeField]
        private EffectsReferences m_bossTakesHitEffects;
        [SerializeField]
        private EffectsReferences m_playerTakesHitEffects;
        [SerializeField]
        private EffectsReferences m_onIntroStartEffects;
        [SerializeField]
        private EffectsReferences m_introEffects;
        [SerializeField]
        private EffectsReferences m_outroEffects;

        [SerializeField]
        private AudioSource m_animationDriveSFXSource;

        public void TriggerFiringEffects() {
            this.TriggerEffects(m_mineFiringEffects);
        }

        public void TriggerTakeHit() {
            this.TriggerEffects(m_bossTakesHitEffects);
        }

        public void TriggerPlayerTakesHit() {
            this.TriggerEffects(m_playerTakesHitEffects);
        }

        public void TriggerIntroStartEffects() {
            this.TriggerEffects(m_onIntroStartEffects);
        }

        public void TriggerIntroEffects() {
            this.TriggerEffects(m_introEffects);
        }

        public void TriggerOutroEffects() {
            this.TriggerEffects(m_outroEffects);
        }

        private void TriggerEffects( EffectsReferences effects ) {
            if ( effects != null ) {
                if ( effects.m_soundEffect != null ) {
                    effects.m_soundEffect.Play();
                }

                if ( effects.m_particleEffect != null ) {
                    effects.m_particleEffect.Play();
                }
            }
        }

        public void PlayAudioFromAnimationStateMachine(AudioClip audioClip) {
            // PlayOneShot lets repeated clips overlap on the one source instead of restarting it.
            // A missing clip or source makes this call do nothing.
            if( (audioClip != null) && (m_animationDriveSFXSource != null))
                m_animationDriveSFXSource.PlayOneShot(audioClip);
        }

    }
}
