/*
 * Looks up combo ability setups configured per character in the inspector. A character qualifies
 * only through an entry for it whose m_enabled is set, and the first such entry wins.
 * UpdateStrings parses each entry's string ID into a LanguageStringIdentifier and caches the
 * localised name, so every ID must be a valid enum name or Enum.Parse throws.
 */
using UnityEngine;
using Lorsalio.Localisation;

namespace SonicDash.Gameplay {

public class UnbreakableComboController : MonoSingleton<UnbreakableComboController> {

	[System.Serializable]
	public class UnbreakableComboCharacterSetup
	{
		public Constants.CharacterDefines.Type m_character;
		public bool m_enabled = true;

		public string m_abilityNameStringID = string.Empty;	// Name and string id, cached so that ed can be anything at runtime (as long as id is valid)
		public string m_abilityName = string.Empty;
	}

	[SerializeField]
	private UnbreakableComboCharacterSetup[] m_characterSetups;

	public bool CharacterHasUnbreakableCombo(Constants.CharacterDefines.Type character)
	{
		for (int i = 0; i < m_characterSetups.Length; ++i)
		{
			if (m_characterSetups[i].m_character == character && m_characterSetups[i].m_enabled)
			{
				return true;
			}
		}

		return false;
	}

	public bool GetName(Constants.CharacterDefines.Type character, ref string name)
	{
		for (int i = 0; i < m_characterSetups.Length; ++i)
		{
			if (m_characterSetups[i].m_character == character && m_characterSetups[i].m_enabled)
			{
				// Fetches the text by its raw ID through HLLanguage.Strings rather than using the
				// m_abilityName cached by UpdateStrings; name is left unchanged when false is
				// returned.
				name = HLLanguage.Strings.GetString(m_characterSetups[i].m_abilityNameStringID);
				return true;
			}
		}
		return false;
	}

	public void UpdateStrings(HLLanguageStrings languageStrings)
	{
		for (int i = 0; i < m_characterSetups.Length; ++i)
		{
			m_characterSetups[i].m_abilityName = languageStrings.GetString((LanguageStringIdentifier)System.Enum.Parse(typeof(LanguageStringIdentifier), m_characterSetups[i].m_abilityNameStringID));
		}
	}
}
} // SonicDash.Gameplay
