/*
 * Tracks bonus revives per character during a run. Each serialized setup holds a character's
 * revive allowance, a working count and a localization ID for its ability name. Public calls find
 * the character's setup by a linear search of m_characterSetups and pass the call on to it. When
 * no setup exists, they return false or do nothing.
 */
using SonicDash.Constants;
using UnityEngine;
using Lorsalio.Localisation;

public class BonusReviveController : MonoSingleton<BonusReviveController>
{
	[System.Serializable]
	public class BonusReviveCharacterSetup
	{
		public string m_abilityNameStringID = string.Empty;

		public CharacterDefines.Type m_character;
		public int m_bonusRevives;
		public bool m_enabled = true;
		public string m_abilityName = string.Empty;
		/// <summary>
		/// Starts at zero, so CanUseRevive and UseRevive return false until Reset copies
		/// m_bonusRevives in. For example, with m_bonusRevives at 2, UseRevive returns true twice
		/// after one Reset and false after that.
		/// </summary>
		private int m_currentRevives;

		public bool UseRevive()
		{
			if(m_enabled && m_currentRevives > 0)
			{
				m_currentRevives--;
				return true;
			}

			return false;
		}

		public bool CanUseRevive()
		{
			if(m_enabled && m_currentRevives > 0)
			{
				return true;
			}

			return false;
		}

		public void Reset()
		{
			m_currentRevives = m_bonusRevives;
		}
	}

	// Variables
	#region Variables

	[SerializeField] private BonusReviveCharacterSetup[] m_characterSetups;

	#endregion //Variables

	// Public functions
	#region Public Functions

	public void Reset(CharacterDefines.Type character)
	{
		BonusReviveCharacterSetup characterSetup = GetCharacterRevive(character);

		if(characterSetup != null)
		{
			characterSetup.Reset();
		}
	}

	public bool UseCharacterBonusRevive(CharacterDefines.Type character)
	{
		BonusReviveCharacterSetup characterSetup = GetCharacterRevive(character);

		if(characterSetup != null)
		{
			return characterSetup.UseRevive();
		}

		return false;
	}

	public bool CanUseCharacterBonusRevive(CharacterDefines.Type character)
	{
		BonusReviveCharacterSetup characterSetup = GetCharacterRevive(character);

		if(characterSetup != null)
		{
			return characterSetup.CanUseRevive();
		}

		return false;
	}

	public bool GetName(CharacterDefines.Type character, ref string name)
	{
		BonusReviveCharacterSetup characterSetup = GetCharacterRevive(character);

		if(characterSetup != null)
		{
			name = HLLanguage.Strings.GetString(characterSetup.m_abilityNameStringID);
			return true;
		}

		return false;
	}

	public void UpdateStrings(HLLanguageStrings languageStrings)
	{
		for (int i = 0; i < m_characterSetups.Length; i++ )
		{
			// Enum.Parse throws unless each setup's ID is exactly the name of a
			// LanguageStringIdentifier member. The localized text is stored in m_abilityName,
			// while GetName looks up text directly from the string ID instead.
			LanguageStringIdentifier languageStringID = (LanguageStringIdentifier)System.Enum.Parse(typeof(LanguageStringIdentifier), m_characterSetups[i].m_abilityNameStringID);
			m_characterSetups[i].m_abilityName = languageStrings.GetString(languageStringID);
		}
	}
	#endregion //Public Functions

	//Private Functions
	#region Private Functions

	private BonusReviveCharacterSetup GetCharacterRevive( CharacterDefines.Type character)
	{
		// If two setups name the same character, only the first one in the array is ever used.
		for(int i = 0; i < m_characterSetups.Length; i++)
		{
			if(m_characterSetups[i].m_character == character)
			{
				return m_characterSetups[i];
			}
		}

		// Return invalid as we did not find the character
		return null;
	}

	#endregion //Private Functions
}
