/*
 * Component that forwards settings calls to the GlobalSettings singleton, doing nothing when no
 * instance exists. On enable it copies the feature flag into two opposite booleans; their setters
 * discard writes, so they change only on the next OnEnable.
 */
using UnityEngine;
using SonicDash.Rings;


namespace SonicDash {
public class GlobalSettingsHelper : MonoBehaviour {

	private bool m_KamcordOn;
	private bool m_KamcordOff;


	public bool KamcordOn
	{
		get { return m_KamcordOn; }
		private set { }
	}

	public bool KamcordOff
	{
		get { return m_KamcordOff; }
		private set { }
	}

	private void OnEnable()
	{
		if(MonoSingleton<GlobalSettings>.Instance != null)
		{
			m_KamcordOn = MonoSingleton<GlobalSettings>.Instance.GetKamcordEnabled();
			m_KamcordOff = !m_KamcordOn;
		}
	}

	public void ApplySettings()
	{
	    if(MonoSingleton<GlobalSettings>.Instance != null)
		{
	        MonoSingleton<GlobalSettings>.Instance.ApplySettings();
		}
	}


	public void ChangeMusicVolume(float volume)
	{
		if(MonoSingleton<GlobalSettings>.Instance != null)
		{
			MonoSingleton<GlobalSettings>.Instance.ChangeMusicVolume(volume);
		}
	}

	public void ChangeSfxVolume(float volume)
	{
		if(MonoSingleton<GlobalSettings>.Instance != null)
		{
			MonoSingleton<GlobalSettings>.Instance.ChangeSfxVolume(volume);
			// Calls the ring-collected audio hook after the new effects volume has been stored and
			// applied.
			Rings.Audio.RingCollected();
		}
	}

	public void CancelChanges()
	{
		if(MonoSingleton<GlobalSettings>.Instance != null)
		{
			MonoSingleton<GlobalSettings>.Instance.CancelChanges();
		}
	}
}

} // SonicDash
