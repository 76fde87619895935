/*
 * Keeps the music and effects volumes and one boolean feature flag, reacting to player-state
 * events registered by name in Start. A newly created player state gets age -1 and both volumes at
 * 1, while a loaded one copies its saved volumes into the fields and applies them. Each change
 * sets the field, writes it into the player state and applies it, opening its own
 * PlayerStateWriter when none is passed. Effects volume is applied to every non-looping
 * AudioSource found; music volume goes through a coroutine on the last activated volume controller
 * or on the music manager.
 */
using SonicDash.AgeLimit;
using SonicDash.Audio;
using SonicDash.Rings;
using UnityEngine;

namespace SonicDash {
public class GlobalSettings : MonoSingleton<GlobalSettings> {

	private float m_musicVolume				= 1;
	private float m_sfxVolume				= 1;
	private bool m_kamcordEnabled			= true;

	public float MusicVolume
	{
		get{return m_musicVolume;}
	}

	public float SfxVolume
	{
		get{return m_sfxVolume;}
	}

	public bool KamcordEnabled
	{
		get{return m_kamcordEnabled;}
	}

	private void Start()
	{
		HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
		HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
		HLEventDispatch.RegisterInterest("PlayersAgeSet", this);
	}

	private void Event_PlayerStateCreated(PlayerStateWriter writer)
	{
		writer.PlayerState.SetPlayersAge(-1);
		ChangeMusicVolume(1.0f, writer);
		ChangeSfxVolume(1.0f, writer);
	}

	private void Event_PlayerStateLoadComplete(PlayerState state)
	{
		//Volume Setting Start
		m_sfxVolume = state.SFXVolume;    
		m_musicVolume = state.MusicVolume;
		ApplySettings();
	}

	private void Event_PlayersAgeSet(PlayerStateWriter writer)
	{
		bool isOldEnough = AgeLimitManager.Instance.IsOldEnough;
		// Can only switch the flag off: it stays on only if the player is old enough and it was
		// already on.
		SetKamcordEnabled(isOldEnough && GetKamcordEnabled());
	}

	public void ApplySettings()
	{
		ApplySettings_sfxVolume();
		ApplySettings_MusicVolume();
	}

	public void ApplySettings_sfxVolume() {
		AudioSource[] sources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		// Only non-looping sources get the effects volume; looping sources are skipped.
		for(int n = 0; n < sources.Length; ++n)
			if(sources[n].loop == false)
				sources[n].volume = m_sfxVolume;
	}

	public void ApplySettings_MusicVolume() {
		if (MusicVolumeController.LastActivatedMusicVolumeController != null)
		{
			StartCoroutine(MusicVolumeController.LastActivatedMusicVolumeController.ChangeVolumeOfMusicInstantly());
		}
		else
		{
			StartCoroutine(MusicManager.Instance.ChangeVolumeOfCurrentMusic(1f, 0f, 0f, 0f));
		}
	}

	public void ChangeMusicVolume(float volume)
	{
		using (PlayerStateWriter writer = new PlayerStateWriter("setting music volume"))
		{
			ChangeMusicVolume(volume, writer);
		}
	}

	public void ChangeMusicVolume(float volume, PlayerStateWriter writer)
	{
		m_musicVolume = volume;
		writer.PlayerState.SetMusicVolume(volume);
		
		ApplySettings_MusicVolume();
	}

	public void ChangeSfxVolume(float volume)
	{
		using (PlayerStateWriter writer = new PlayerStateWriter("setting sfx volume"))
		{
			ChangeSfxVolume(volume, writer);
		}
	}

	public void ChangeSfxVolume(float volume, PlayerStateWriter writer)
	{
		m_sfxVolume = volume;
		writer.PlayerState.SetSFXVolume(volume);

		ApplySettings_sfxVolume();
	}

	public void TemporarilyMuteAudio()
	{
		// Each field is zeroed only while its apply call runs and is put back straight after, so
		// the stored volumes survive the mute.
		float originalSfxVol = m_sfxVolume;
		m_sfxVolume = 0.0f;
		ApplySettings_sfxVolume();
		m_sfxVolume = originalSfxVol;

		float originalMusicVol = m_musicVolume;
		m_musicVolume = 0.0f;
		ApplySettings_MusicVolume();
		m_musicVolume = originalMusicVol;
	}

	public void RestoreMutedAudio()
	{
		// Reapplies the unchanged fields, undoing TemporarilyMuteAudio.
		ApplySettings_sfxVolume();
		ApplySettings_MusicVolume();
	}

	
	
	public void CancelChanges()
	{
		// Saves and reapplies the values already held in the fields, each through a
		// PlayerStateWriter of its own.
		ChangeMusicVolume(m_musicVolume);
		ChangeSfxVolume(m_sfxVolume);
	}



	public bool GetKamcordEnabled()
	{
		return m_kamcordEnabled;
	}

	public void SetKamcordEnabled(bool b)
	{
		m_kamcordEnabled = b;
	}


}
} // SonicDash
