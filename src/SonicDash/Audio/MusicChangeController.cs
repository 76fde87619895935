/*
 * Forwards this component's inspector fade settings to the shared MusicManager to switch the
 * music. MusicManager.Instance must already have been set by its Start.
 */
using UnityEngine;

namespace SonicDash.Audio {
    public class MusicChangeController : MonoBehaviour {
        [SerializeField]
        float targetVolume;
        [SerializeField]
        float fadeOutTime;
        [SerializeField]
        float fadeInTime;

        public void TransitionCurrentMusicToMenuMusic()
        {
            MusicManager.Instance.TransitionCurrentMusicToMenuMusic(targetVolume, fadeOutTime, fadeInTime);
        }

        public void TransitionCurrentMusicToZoneMusic()
        {
            MusicManager.Instance.TransitionCurrentMusicToZoneMusic(targetVolume, fadeOutTime, fadeInTime);
        }

        public void TransitionCurrentMusicToJunctionMusic()
        {
            MusicManager.Instance.TransitionCurrentMusicToJunctionMusic(targetVolume, fadeOutTime, fadeInTime);
        }
    }
}
