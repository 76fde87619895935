/*
 * Plays or stops a particle system according to whether a trigger object is active in the
 * hierarchy, and deactivates the effect's game object once it has stopped and emptied. The
 * component registers with ParticleManager once that singleton exists and unregisters on destroy.
 * Evaluate does the work and counts down with Time.deltaTime, so it expects to be called once per
 * frame.
 */
namespace SonicDash.Particles
{
    using System;
    using System.Collections;
    using UnityEngine;

    [RequireComponent(typeof(ParticleSystem))]
    internal class ParticleActivation : MonoBehaviour
    {
        private const string PlayingEffectName = "PlayingEffect";
        [SerializeField]
        private GameObject m_triggerObject;
        [SerializeField]
        private bool m_clearOnDisable;
        [SerializeField]
        private bool m_playNonLoopedPFXToEnd;
        /// <summary>
        /// A negative value leaves the system's own limit in place. Otherwise Evaluate truncates
        /// it; for example, 10.7 sets 10.
        /// </summary>
        [SerializeField]
        private float m_maxParticles = -1f;
        private ParticleSystem m_particleSystem;
        /// <summary>
        /// Null until Evaluate first acts, during which the system's own isStopped or isPlaying
        /// decides. After that it remembers the last play or stop command.
        /// </summary>
        private bool? m_particleSystemPlaying;
        private float m_deactivateTimer;

        public GameObject TriggerObject =>
            this.m_triggerObject;

        private void Awake()
        {
            // Without a trigger there is nothing to follow: other components are told through
            // OnActivatorDestroyed, and this component is destroyed.
            if (this.m_triggerObject == null)
            {
                base.SendMessage("OnActivatorDestroyed", SendMessageOptions.DontRequireReceiver);
                UnityEngine.Object.Destroy(this);
            }
            this.m_particleSystem = base.GetComponent<ParticleSystem>();
            base.StartCoroutine(this.RegisterParticleSystem());
        }

        private IEnumerator RegisterParticleSystem()
        {
            // Waits for the ParticleManager instance before registering.
            yield return base.StartCoroutine(MonoSingleton<ParticleManager>.WaitOnInstance());
            MonoSingleton<ParticleManager>.Instance.RegisterParticleSystem(this);
        }

        private void OnDestroy()
        {
            MonoSingleton<ParticleManager>.Instance.UnregisterParticleSystem(this);
        }

        public void Evaluate()
        {
            if (this.m_triggerObject)
            {
                if (this.m_maxParticles >= 0f)
                {
                    this.m_particleSystem.maxParticles = (int) this.m_maxParticles;
                }
                if (this.m_triggerObject.activeInHierarchy)
                {
                    if ((this.m_particleSystem.isStopped && !this.m_particleSystemPlaying.HasValue) || (this.m_particleSystemPlaying == false))
                    {
                        base.gameObject.SetActive(true);
                        this.m_particleSystem.Play(true);
                        // SendMessage runs synchronously, so PlayingEffect on this component
                        // clears the flag before the next line sets it to true.
                        base.SendMessage(PlayingEffectName);
                        this.m_particleSystemPlaying = true;
                    }
                }
                else
                {
                    if ((this.m_particleSystem.isPlaying && !this.m_particleSystemPlaying.HasValue) || (this.m_particleSystemPlaying == true))
                    {
                        this.m_particleSystemPlaying = false;
                        // Grace period in seconds, counted down below once no particles are left.
                        this.m_deactivateTimer = 2f;
                        // Looping systems, and any system when m_playNonLoopedPFXToEnd is off, are
                        // stopped at once. A non-looping system with that flag on plays out.
                        if (this.m_particleSystem.loop || !this.m_playNonLoopedPFXToEnd)
                        {
                            this.m_particleSystem.Stop(true);
                            if (this.m_clearOnDisable)
                            {
                                this.m_particleSystem.Clear(true);
                                base.gameObject.SetActive(false);
                            }
                        }
                    }
                    // The countdown runs only on frames with zero particles, so a played-out
                    // effect is disabled about 2 seconds after its last particle dies.
                    if (base.gameObject.activeInHierarchy && (this.m_particleSystem.particleCount == 0))
                    {
                        this.m_deactivateTimer -= Time.deltaTime;
                        if (this.m_deactivateTimer < 0f)
                        {
                            base.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        private void PlayingEffect()
        {
            this.m_particleSystemPlaying = false;
        }
    }
}
