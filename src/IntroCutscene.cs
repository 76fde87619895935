using UnityEngine;
using SonicDash.Boss;

/// <summary>
/// Used for all cutscene movement and triggers cutscene (see Cutscene.cs).
/// Uses MonoSingleton in order for LevelScripting to be able to set up delegates
/// </summary>
public class IntroCutscene : MonoSingleton<IntroCutscene>
{
	[SerializeField]
	private Cutscene	m_cutscenePrefab;
	private bool		m_shortVersion = false;

	protected override void Awake()
	{
		base.Awake();

		HLEventDispatch.RegisterInterest("StartRunning", this);
	}

	private void Event_StartRunning()
	{
		// No intro cutscene plays when a boss is loaded.
		if( BossLoader.Instance.IsBossLoaded()){
			return;
		}

		Cutscene cutscene = Instantiate(m_cutscenePrefab.gameObject).GetComponent<Cutscene>();
		cutscene.Play(m_shortVersion);
		// Only the first run after this object wakes gets the full cutscene; every later run plays
		// the short version.
		m_shortVersion = true;

	}
}
