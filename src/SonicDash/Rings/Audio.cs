/*
 * Plays ring and orb pickup sounds on pooled AudioSources. Start stores this instance in a static
 * field so the static methods can reach it, and it fetches the "AudioSource" pool. Each pickup
 * spawns a source, sets its clip and volume, plays it and tracks it. Update returns finished
 * sources to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Rings
{
	public class Audio : MonoBehaviour
	{
		private nwPrefabPool m_sourcePool;

		private nwPrefabPool.PoolIdentifier m_sourcePoolId;

		private List<AudioSource> m_activeSources;

		[SerializeField]
		private AudioClip m_ringClip;

		[SerializeField]
		private AudioClip m_orbClip;

		/// <summary>
		/// Stays null until Start runs, so a pickup reported before then dereferences null.
		/// </summary>
		private static Audio s_audio = null;

		public static void RingCollected()
		{
			AudioSource source = s_audio.m_sourcePool.Spawn(s_audio.m_sourcePoolId).GetComponent<AudioSource>();
			s_audio.m_activeSources.Add(source);
			source.clip = s_audio.m_ringClip;
			// The volume is read once, when the sound starts, so a later settings change does not
			// affect sounds already playing.
			source.volume = MonoSingleton<GlobalSettings>.Instance.SfxVolume;
			source.Play();
		}

		public static void OrbCollected()
		{
			AudioSource source = s_audio.m_sourcePool.Spawn(s_audio.m_sourcePoolId).GetComponent<AudioSource>();
			s_audio.m_activeSources.Add(source);
			source.clip = s_audio.m_orbClip;
			source.volume = MonoSingleton<GlobalSettings>.Instance.SfxVolume;
			source.Play();
		}

		private void Start()
		{
			s_audio = this;
			m_sourcePool = GetComponent<nwPrefabPool>();
			m_sourcePoolId = m_sourcePool.GetPool("AudioSource");
			// The initial capacity of 10 is not a limit; the list grows as needed.
			m_activeSources = new List<AudioSource>(10);
		}

		private void Update()
		{
			// Iterating backwards keeps RemoveAt from shifting the elements that are still to be
			// checked.
			for (int i = m_activeSources.Count - 1; i >= 0; i--)
			{
				AudioSource audioSource = m_activeSources[i];
				if (!audioSource.isPlaying)
				{
					m_activeSources.RemoveAt(i);
					m_sourcePool.Despawn(audioSource.gameObject);
				}
			}
		}
	}
}
