/*
 * Applies this component's inspector volume change to the music through MusicManager, and records
 * itself as the last controller used.
 */
using UnityEngine;

namespace SonicDash.Audio {
    public class MusicVolumeController : MonoBehaviour {
        public static MusicVolumeController LastActivatedMusicVolumeController = null;

        [SerializeField]
        float targetVolume;
        [SerializeField]
        float fadeTime;
        [SerializeField]
        float changeDuration;
        [SerializeField]
        float fadeTimeAfterDuration;

        public void ChangeVolumeOfMusic()
        {
            LastActivatedMusicVolumeController = this;

            // Started on MusicManager, so the coroutine keeps running even if this object is
            // disabled or destroyed.
            MusicManager.Instance.StartCoroutine(MusicManager.Instance.ChangeVolumeOfCurrentMusic(
                targetVolume,
                fadeTime,
                changeDuration,
                fadeTimeAfterDuration
            ));
        }

        public System.Collections.IEnumerator ChangeVolumeOfMusicInstantly()
        {
            LastActivatedMusicVolumeController = this;

            // Returned, not started, so the caller must run it. With zero fade time the volume is
            // set on its first step.
            return MusicManager.Instance.ChangeVolumeOfCurrentMusic(
                targetVolume,
                0f,
                0f,
                0f
            );
        }
    }
}
