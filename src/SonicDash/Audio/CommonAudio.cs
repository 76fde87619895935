/*
 * Plays short UI clips through AudioSources spawned from the pool named "AudioSource", one per
 * PlayClip call. Update returns each source to the pool once it stops playing. Start must run
 * before PlayClip, because it sets up the pool and the list.
 */
using System.Collections.Generic;

using UnityEngine;

namespace SonicDash.Audio {
    public class CommonAudio : MonoSingleton<CommonAudio> {
        public enum AudioType {
            ButtonPositive,
            ButtonNegative
        }

        [SerializeField]
        private AudioClip[] m_audio;

        private nwPrefabPool m_sourcePool;
        private nwPrefabPool.PoolIdentifier m_sourcePoolId;
        private List<AudioSource> m_activeSources;

        public AudioClip GetClip( AudioType audioType ) {
            return m_audio[(int)audioType];
        }

        public void PlayClip( AudioType audioType ) {
            AudioSource source = m_sourcePool.Spawn( m_sourcePoolId ).GetComponent<AudioSource>();
            m_activeSources.Add( source );
            source.clip = GetClip( audioType );
            source.volume = MonoSingleton<GlobalSettings>.Instance.SfxVolume;
            source.Play();
        }

        protected void Start() {
            m_sourcePool = GetComponent<nwPrefabPool>();
            m_sourcePoolId = m_sourcePool.GetPool( "AudioSource" );
            m_activeSources = new List<AudioSource>( 10 );
        }

        protected void Update() {
            // Walks backwards so that RemoveAt does not shift the entries still to be visited.
            for ( int i = m_activeSources.Count - 1; i >= 0; --i ) {
                AudioSource source = m_activeSources[i];

                if ( !source.isPlaying ) {
                    m_activeSources.RemoveAt( i );
                    m_sourcePool.Despawn( source.gameObject );
                }
            }
        }
    }
}
