/*
 * Describes one character ability that multiplies a single score criterion. It holds a per-level
 * table of multipliers, read at the upgradable level that PlayerState stores for the configured
 * character type, plus localisation IDs and display strings. UpdateStrings must run with a
 * language table before AbilityName and the short name hold text.
 */
using UnityEngine;
using Lorsalio.Localisation;
using System;
using SonicDash.Constants;

namespace SonicDash.Gameplay
{
	public class ScoreMultiplier : MonoBehaviour
	{
		[SerializeField]
		private CharacterDefines.Type m_affectsCharacterType;

		[SerializeField]
		private Scoring.ScoreCriteria m_affectsScoreModifier;

		[SerializeField]
		private bool m_onlyActiveDuringDash = false;

		[SerializeField]
		private float[] m_multiplierValues = {1f};

		public string m_abilityNameStringID = string.Empty;
		public string m_abilityNameShortStringID = string.Empty;
		[SerializeField]
		private string m_abilityMultiplierStringID = string.Empty;

		public string m_abilityName = string.Empty;
		public string m_abilityNameShort = string.Empty;
		public string m_abilityValuePrefix = string.Empty;

		public Scoring.ScoreCriteria AffectsScoreModifier
		{
			get
			{
				return m_affectsScoreModifier;
			}
			set
			{
				m_affectsScoreModifier = value;
			}
		}

		public CharacterDefines.Type AffectsCharacterType
		{
			get { return m_affectsCharacterType; }
			set { m_affectsCharacterType = value; }
		}

		public int CurrentLevel
		{
			get { return PlayerState.Instance.GetCharacterState(m_affectsCharacterType).UpgradableLevel; }
		}

		public int GetNumMultipliers()
		{
			return m_multiplierValues.Length;
		}

		public float GetMultiplier()
		{
			// Levels past the end of the table reuse its last entry: with values {1, 1.5, 2} and
			// level 5, Min(5, 2) picks index 2. The table needs at least one value, because an
			// empty one yields index -1.
			return m_multiplierValues[Math.Min(CurrentLevel, m_multiplierValues.Length - 1)];
		}

		public float GetMultiplierAtLevel(int level)
		{
			return m_multiplierValues[Math.Min(level, m_multiplierValues.Length - 1)];
		}

		public float GetNextMultiplier()
		{
			// At the top level this equals GetMultiplier, because CurrentLevel + 1 is clamped to
			// the same last index.
			return m_multiplierValues[Math.Min(CurrentLevel + 1, m_multiplierValues.Length - 1)];
		}

		public string AbilityValuePrefix
		{
			get{ return m_abilityValuePrefix; }
			set{ m_abilityValuePrefix = value; }
		}

		public string AbilityName
		{
			get{ return m_abilityName; }
			set{ m_abilityName = value; }
		}

		public string AbilityNameStringID
		{
			get { return m_abilityNameStringID; }
			set { m_abilityNameStringID = value; }
		}

		public string AbilityNameShortStringID
		{
			get { return m_abilityNameShortStringID; }
			set { m_abilityNameShortStringID = value; }
		}

		public string AbilityMultiplierStringID
		{
			get { return m_abilityMultiplierStringID; }
			private set { m_abilityMultiplierStringID = value; }
		}

		public void UpdateStrings(HLLanguageStrings languageStrings)
		{
			// Both ID fields must hold the exact name of a LanguageStringIdentifier member, or
			// Enum.Parse throws. The multiplier ID and the value prefix are left untouched here.
			LanguageStringIdentifier id = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_abilityNameStringID);
			m_abilityName = languageStrings.GetString(id);
			
			LanguageStringIdentifier id2 = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_abilityNameShortStringID);
			m_abilityNameShort = languageStrings.GetString(id2);
		}

		public bool OnlyActiveDuringDash
		{
			get { return m_onlyActiveDuringDash; }
			set { m_onlyActiveDuringDash = value; }
		}
	}
}
