/*
 * Starts this object's AudioSource when a chosen trigger object becomes active in the hierarchy,
 * and stops it when that object goes inactive, checking every frame in Update. It can also pause
 * the sound while the game is paused and play it again afterwards. It drops a paused sound when
 * the run ends.
 */
using UnityEngine;

/// Place this script on a parent gameobject with an audiosource assigned. 
/// Assigning a 'TriggerObject' in inspector will mean the audio source 
/// is activated by triggerobject.

namespace SonicDash.Audio
{
    [RequireComponent(typeof(AudioSource))]
    class AudioActivation : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_triggerObject;

        [SerializeField]
        private bool m_stopOnDisable = false;

        [SerializeField]
        private bool m_reactToPause = false;

        private AudioSource m_audioSource;
        /// <summary>
        /// Null until this component first starts or stops the sound, so until then the
        /// AudioSource's own isPlaying decides. After that this flag alone decides, so a clip that
        /// ends by itself is not restarted while the trigger stays active.
        /// </summary>
        private bool? m_audioPlaying;
        private bool m_audioPaused;


        private void Awake()
        {
            m_audioSource = GetComponent<AudioSource>();

            HLEventDispatch.RegisterInterest( "EndRunning", this );
        }

        private void OnDestroy()
        {
            HLEventDispatch.UnregisterAllInterests( this );
        }

        // Update is called once per frame
        private void Update()
        {
            if ( m_reactToPause && MonoSingleton<PauseSystem>.Instance != null &&
                MonoSingleton<PauseSystem>.Instance.IsPaused ) {
                if ( m_audioSource.isPlaying ) {
                    m_audioSource.Pause();
                    m_audioPaused = true;
                }
            }
            else if ( m_audioPaused ) {
                m_audioSource.Play();
                m_audioPaused = false;
            }

            // Check if trigger obj is still active
            if (m_triggerObject)
            {
                if (m_triggerObject.activeInHierarchy)
                {
                    if (    ( m_audioSource.isPlaying == false && m_audioPlaying == null )
                        ||  m_audioPlaying == false )
                    {
                        m_audioSource.volume = MonoSingleton<GlobalSettings>.Instance.SfxVolume;
                        m_audioSource.Play();
                        // SendMessage also reaches this component's own PlayingAudio, which sets
                        // m_audioPlaying to false, so the assignment below must come after it.
                        SendMessage("PlayingAudio");
                        m_audioPlaying = true;
                    }
                }
                else
                {
                    if (    ( m_audioSource.isPlaying == true && m_audioPlaying == null )
                        ||  m_audioPlaying == true )
                    {
                        m_audioPlaying = false;
                        // A non-looping clip with m_stopOnDisable off is left to finish by itself.
                        if ( m_audioSource.loop || m_stopOnDisable )
                        m_audioSource.Stop();
                    }
                }
            }
        }

        private void PlayingAudio()
        {
            m_audioPlaying = false;
        }

        private void Event_EndRunning( PlayerStateWriter writer, string reason ) {
            // If the run ends while paused, stopping here and clearing m_audioPaused keeps Update
            // from playing the sound again on unpause.
            if ( m_reactToPause && m_audioPaused ) {
                m_audioSource.Stop();
                m_audioPlaying = false;
                m_audioPaused = false;
            }
        }
    }
}
