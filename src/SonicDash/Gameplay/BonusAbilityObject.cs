/*
 * Base component for a character ability. It stores the character the ability affects, display
 * names with their localization IDs, a value prefix and an unlocked flag, all editable in the
 * inspector and through properties. UpdateStrings overwrites both names with localized text.
 * Subclasses such as ComboCountMultiplier read m_unlocked directly; that class returns a
 * multiplier of 1 while the flag is false.
 */
using System;
using SonicDash.Constants;
using UnityEngine;
using Lorsalio.Localisation;

namespace SonicDash.Gameplay
{
	public class BonusAbilityObject : MonoBehaviour
	{
		[SerializeField] private CharacterDefines.Type m_affectsCharacterType;
		[SerializeField] private string m_abilityName = string.Empty;
		[SerializeField] private string m_abilityNameStringID = string.Empty;
		[SerializeField] private string m_abilityNameShort = string.Empty;
		[SerializeField] private string m_abilityNameShortStringID = string.Empty;
		[SerializeField] private string m_abilityValuePrefix = string.Empty;
		[SerializeField] protected bool m_unlocked = false;

        public bool Unlocked
        {
            get { return m_unlocked; }
            set { m_unlocked = value; }
        }

		public CharacterDefines.Type AffectsCharacterType
		{
			get { return m_affectsCharacterType; }
			set { m_affectsCharacterType = value; }
		}

		public string AbilityValuePrefix
		{
			get { return m_abilityValuePrefix; }
			set { m_abilityValuePrefix = value; }
		}

		public string AbilityName
		{
			get { return m_abilityName; }
			set { m_abilityName = value; }
		}

		public string AbilityNameStringID
		{
			get { return m_abilityNameStringID; }
			set { m_abilityNameStringID = value; }
		}

		public string AbilityNameShort
		{
			get { return m_abilityNameShort; }
			set { m_abilityNameShort = value; }
		}

		public string AbilityNameShortStringID
		{
			get { return m_abilityNameShortStringID; }
			set { m_abilityNameShortStringID = value; }
		}

		public void UpdateStrings(HLLanguageStrings languageStrings)
		{
			// Each ID must be exactly the name of a LanguageStringIdentifier member, or Enum.Parse
			// throws. If only the short ID fails, m_abilityName has already been replaced while
			// m_abilityNameShort keeps its old value.
			LanguageStringIdentifier languageStringID = (LanguageStringIdentifier)System.Enum.Parse(typeof(LanguageStringIdentifier), m_abilityNameStringID);
			m_abilityName = languageStrings.GetString(languageStringID);

			LanguageStringIdentifier shortLanguageStringID = (LanguageStringIdentifier)System.Enum.Parse(typeof(LanguageStringIdentifier), m_abilityNameShortStringID);
			m_abilityNameShort = languageStrings.GetString(shortLanguageStringID);
		}
	}
}
