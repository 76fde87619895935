/*
 * A singleton gives each character type a dash attack that kills nearby enemies and pays rings for
 * them. OnDashActivated marks the current character's setup Active if it is enabled. OnDashEnded,
 * StartRunning and EndRunning clear that flag. While the flag is set, Update kills enemies within
 * the setup's distance every frame and adds their rings through Scoring. The first setup whose
 * character matches the current character type is the one that is used.
 */
using UnityEngine;
using SonicDash.Track;
using SonicDash.Objects;
using SonicDash.Player;
using Lorsalio.Localisation;
using SonicDash.Constants;
using System;

namespace SonicDash.Gameplay
{
public class DashAttackController : MonoSingleton<DashAttackController>
{
	[Serializable]
	public class DashAttackCharacterSetup
	{
		public CharacterDefines.Type m_character;
		public bool m_enabled = true;
		public float m_affectDistance = 15.0f;
		public int m_rings_per_enemy = 5;
		public int m_rings_per_obstacle = 5;
		/// <summary>
		/// Must name a LanguageStringIdentifier member; UpdateStrings parses it with Enum.Parse,
		/// which throws otherwise.
		/// </summary>
		public string m_abilityNameStringID = string.Empty;
		public string m_abilityName = string.Empty;

		public bool Active
		{
			get { return m_active; }
			set { m_active = value; }
		}
		/// <summary>
		/// Set only by the dash and run events; Update acts only while this and m_enabled are both
		/// true.
		/// </summary>
		private bool m_active;
	}

	[SerializeField]
	private DashAttackCharacterSetup[] m_characterSetups;
	
	public void Start()
	{		
		HLEventDispatch.RegisterInterest("StartRunning", this);
        HLEventDispatch.RegisterInterest("EndRunning", this);
        HLEventDispatch.RegisterInterest("OnDashActivated", this);
		HLEventDispatch.RegisterInterest("OnDashEnded", this);		
	}

    public void UpdateStrings(HLLanguageStrings languageStrings)
    {
		for(int i = 0; i < m_characterSetups.Length; ++i)
        {
            LanguageStringIdentifier languageIdentifier = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_characterSetups[i].m_abilityNameStringID);
            m_characterSetups[i].m_abilityName = languageStrings.GetString(languageIdentifier);
        }
    }

	private void Update()
	{
		if(Team.Instance == null)
		{
			return;
		}

		int charID = -1;
		// Kills run every frame the setup is active, each paying m_rings_per_enemy rings; e.g. 3
		// kills at 5 rings give 15.
		if(GetCurrentCharacterSetupID(ref charID) && IsActiveForCharacter(charID))
		{
			int killedEnemies = Enemy.KillOverDistance(
				Team.Instance.CurrentCharacter.CurrentPosition, 
				m_characterSetups[charID].m_affectDistance);

			AddEnemyScore(charID, killedEnemies);
		}
	}

	public bool IsActiveForCharacter(int charID)
	{
		return m_characterSetups[charID].m_enabled && m_characterSetups[charID].Active;
	}

	public void AddEnemyScore(int charID, int numKilled)
	{
		Scoring.Instance.AddScore(Scoring.ScoreCriteria.RingsCollected, numKilled * m_characterSetups[charID].m_rings_per_enemy);
	}

	public void AddObstacleScore(int charID, int numKilled)
	{
		Scoring.Instance.AddScore(Scoring.ScoreCriteria.RingsCollected, numKilled * m_characterSetups[charID].m_rings_per_obstacle);
	}

	/// <summary>
	/// Gives the index of the first setup that matches the current character type; charID is left
	/// unchanged when no setup matches.
	/// </summary>
	public bool GetCurrentCharacterSetupID(ref int charID)
	{
		for(int i = 0; i < m_characterSetups.Length; ++i)
		{
			if(m_characterSetups[i].m_character == Team.Instance.CurrentCharacterType)
			{
				charID = i;
				return true;
			}
		}
		return false;
	}

	private void Event_StartRunning()
	{
		int charID = -1;
		if(GetCurrentCharacterSetupID(ref charID))
		{
			m_characterSetups[charID].Active = false;
		}
	}

	private void Event_EndRunning(PlayerStateWriter writer, string reason)
	{
		int charID = -1;
		if(GetCurrentCharacterSetupID(ref charID))
		{
			m_characterSetups[charID].Active = false;
		}
	}
	
	private void Event_OnDashActivated()
	{
		int charID = -1;
		if(GetCurrentCharacterSetupID(ref charID))
		{
			if(m_characterSetups[charID].m_enabled)
			{
				m_characterSetups[charID].Active = true;
			}
			else
			{
				m_characterSetups[charID].Active = false;
			}
		}		
	}
	
	private void Event_OnDashEnded()
	{
		int charID = -1;
		if(GetCurrentCharacterSetupID(ref charID))
		{
			m_characterSetups[charID].Active = false;
		}
	}

	public bool GetName(CharacterDefines.Type character, ref string name)
	{
		for(int i = 0; i < m_characterSetups.Length; ++i)
		{
			if(m_characterSetups[i].m_character == character && m_characterSetups[i].m_enabled)
			{
				// Looks up the name by its string ID, and only for enabled setups, rather than
				// reading the cached m_abilityName.
				name = HLLanguage.Strings.GetString(m_characterSetups[i].m_abilityNameStringID);
				return true;
			}
		}
		return false;
	}
}

}	// Namespace
