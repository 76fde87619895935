/*
 * Owns the single looping music AudioSource and changes it through coroutines. Each transition
 * fades the current music to silence, swaps in the menu, junction or current zone clip, and fades
 * back up. ChangeVolumeOfCurrentMusic does every fade: it scales requested volumes by the global
 * music setting and can hold a level before returning to the earlier one.
 */
using System.Collections;
using UnityEngine;

namespace SonicDash.Audio {
    public class MusicManager : MonoBehaviour {
        [SerializeField]
        private AudioSource m_audioPlayer;

        [SerializeField]
        private AudioClip m_menuClip;

        [SerializeField]
        private AudioClip m_junctionClip;

        /// <summary>
        /// Set by SetZoneClip. TransitionCurrentMusicToZoneMusic plays whatever this holds at that
        /// moment, including null.
        /// </summary>
        private AudioClip m_currentZoneClip;

        public static MusicManager Instance {
            get;
            private set;
        }
        public void SetZoneClip(AudioClip zoneClip)
        {
            m_currentZoneClip = zoneClip;
        }

        void UnSetZoneClips()
        {
            m_currentZoneClip = null;
        }

        /// Transitions between audio clip
        public void TransitionCurrentMusicToMenuMusic(
            float targetVolume,
            float outTime,
            float inTime
        ) {
            StartCoroutine(FadeOutInTo(m_menuClip, targetVolume, outTime, inTime));
        }

		public void TransitionCurrentMusicToZoneMusic(
			float targetVolume,
			float outTime,
			float inTime
		) {
			StartCoroutine(FadeOutInTo(m_currentZoneClip, targetVolume, outTime, inTime));
		}

        public void TransitionCurrentMusicToJunctionMusic(
            float targetVolume,
            float outTime,
            float inTime
        ) {
            StartCoroutine( FadeOutInTo( m_junctionClip, targetVolume, outTime, inTime ) );
        }

        /// Test if a given source is the current music source
        public bool IsMusic(AudioSource source) {
            if (m_audioPlayer == source) {
                return true;
            } else {
                return false;
            }
        }

        /// Change the volume of the current music, with a parameterisable
        /// time to reach the specified target volume. Parameters also exist
        /// to alter to a duration on that volume before returning to back
        /// what ever the previous volume was
        public IEnumerator ChangeVolumeOfCurrentMusic(
            float targetVolume,
            float fadeTime,
            float changeDuration,
            float fadeTimeAfterDuration
        ) {
            float originalVolume = m_audioPlayer.volume;
            // Requested volumes are relative to the global music setting; for example, 0.5 with
            // MusicVolume 0.8 aims at 0.4.
            targetVolume *= MonoSingleton<GlobalSettings>.Instance.MusicVolume;

            if (fadeTime <= 0) {
                m_audioPlayer.volume = targetVolume;
                yield break;
            }

            float volumeDif = targetVolume - m_audioPlayer.volume;
            float direction = 1;
            if (volumeDif < 0) {
                direction = -1;
            }
            volumeDif = Mathf.Abs(volumeDif);

            // fading into target volume
            while (volumeDif > 0) {
                // Each frame moves the volume by deltaTime / fadeTime, so fadeTime is the time for
                // a full 0-to-1 change: going from 0 to 0.4 with fadeTime 2 takes about 0.8
                // seconds. The loop stops once the summed steps pass the difference, and the clamp
                // then keeps the volume inside 0..1.
                float volChange = Time.deltaTime / fadeTime;
                m_audioPlayer.volume += volChange * direction;
                volumeDif -= volChange;
                yield return null;
            }
            m_audioPlayer.volume = Mathf.Clamp01(m_audioPlayer.volume);

            // hold target volume
            if(changeDuration <= 0) {
                yield break;
            }
                
            float duration = 0;
            while (duration < changeDuration) {
                duration += Time.deltaTime;
                yield return null;
            }

            // return to original volume
            float musicVolume = MonoSingleton<GlobalSettings>.Instance.MusicVolume;
            // Divides by MusicVolume because the recursive call multiplies it back: an original
            // 0.4 with MusicVolume 0.8 passes 0.5, which becomes 0.4 again. A zero setting passes
            // 0 instead of dividing.
            yield return StartCoroutine(ChangeVolumeOfCurrentMusic(
                musicVolume > 0 ? originalVolume / musicVolume : 0,
                fadeTimeAfterDuration,
                0,
                0
            ));
        }

        void Start() {
            // Set here rather than in Awake, so any caller that runs before this Start finds
            // Instance null.
            Instance = this;
            HLEventDispatch.RegisterInterest( "InitialGameLoadComplete", this );
            m_audioPlayer.loop = true;
        }

        void Event_InitialGameLoadComplete() {
            // With both fade times at zero, the fade-out and fade-in each set the volume directly,
            // so the menu clip starts at full music volume with no ramp.
            TransitionCurrentMusicToMenuMusic(1, 0, 0);
        }

        private IEnumerator FadeOutInTo(
            AudioClip clip,
            float targetVolume,
            float outTime,
            float inTime
        ) {
            // Waits for the fade-out to finish, so the clip is swapped only once the volume has
            // reached 0.
            yield return StartCoroutine(ChangeVolumeOfCurrentMusic(0, outTime, 0, 0));
            m_audioPlayer.Stop();
            m_audioPlayer.clip = clip;
            m_audioPlayer.Play();
            yield return StartCoroutine(ChangeVolumeOfCurrentMusic(targetVolume, inTime, 0, 0));
        }
    }
}
