/*
 * Describes one mission criterion that is serialized for the Unity inspector. It holds a key used
 * for sorting and lookup, an image, a localised info text and a criteria type. GetProgress reads a
 * current value from one of two places. It uses a tracked player stat, or, when that is switched
 * off, live score, combo or character-level state, with every other type giving zero.
 * GetStartingProgress gives the baseline a mission starts from, and IsPeakCriteria flags the
 * combo-length type.
 */
using UnityEngine;
using System;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Player;
using SonicDash.Utils;
using SonicDash.UI;
using SonicDash.FTUE;
using SonicDash.Analytics;
using Lorsalio.Localisation;

namespace SonicDash.Missions
{
    [System.Serializable]
    public class MissionCriteria : System.IComparable<MissionCriteria>
    {
        /// <summary>
        /// Sets only the key. A key-only instance is enough for key comparisons, such as the probe
        /// object MissionManager builds for its binary searches.
        /// </summary>
        public MissionCriteria(string keyValue) { m_key = keyValue; }

        [SerializeField] string m_key;
    
        public string Key { get { return(m_key); } set { m_key = value; } }

        [SerializeField] Sprite m_image = null;        
        [SerializeField] LanguageStringIdentifier m_infoText;


        
        /// <summary>
        /// Returns null while no language string table is loaded, so callers must handle a missing
        /// text.
        /// </summary>
        public string InfoText { get { return HLLanguage.Strings != null ? HLLanguage.Strings.GetString(m_infoText) : null; } }

        public Sprite Image { get { return(m_image); } set { m_image = value; } }

        public LanguageStringIdentifier InfoStringId { get { return(m_infoText); } set { m_infoText = value; } }

		[SerializeField] CriteriaType m_type;
        /// <summary>
        /// Stat read by GetProgress while m_usePlayerStat is true; it defaults to DistanceRun_Run.
        /// </summary>
        [SerializeField] PlayerStats.Stat m_playerStat = PlayerStats.Stat.DistanceRun_Run;
		/// <summary>
		/// When true, GetProgress ignores m_type and reads m_playerStat instead.
		/// </summary>
		[SerializeField] bool m_usePlayerStat = true;

        public CriteriaType Type { get { return(m_type); } set { m_type = value; } }
		public PlayerStats.Stat PlayerStat { get { return m_playerStat; } set { m_playerStat = value; } }
		public bool UsePlayerStat { get { return m_usePlayerStat; } set { m_usePlayerStat = value; } }

        public enum CriteriaType
        {
            CriteriaDistance,
            CriteriaCollectRings,
            CriteriaBankRings,
            CriteriaScore,
            CriteriaDestroyEnemy,
            CriteriaDestroyBee,
            CriteriaDestroyCrab,
            CriteriaDestroyMotoBug,
            CriteriaUseDash,
            CriteriaDashDistance,
            CriteriaUseRevive,
            CriteriaChangeLanes,
            CriteriaSwapCharacters,
            CriteriaUseSprite,
            CriteriaUseConsumableSprite,
            CriteriaUseDurableSprite,
            CriteriaJump,
            CriteriaJumpObstacle,
            CriteriaJumpEnemy,
            CriteriaRoll,
            CriteriaRollDistance,
            CriteriaDropRings,
            CriteriaUsedSpring,
            CriteriaCollectOrbs,
            CriteriaUsedPowerup,
            CriteriaUsedDashpad,
            CriteriaEnteredHoop,
            CriteriaComboLength,
            CriteriaUseEnerbeam,
            CriteriaEnerbeamDistance,
            CriteriaRailDistance,
            CriteriaNearMiss,
            CriteriaSmashObjectsDuringDash,
            CriteriaUseMagnet,
            CriteriaUseX2Multiplier,
            CriteriaUseShield,
            CriteriaCollectRingsWithMagnet,
            CriteriaAvoidDamageDistance,
            CriteriaUseEvolvedSprite,
            CriteriaAccumulateCombo,
            CriteriaDestroyMines,			
			CriteriaCharacterLevel,
            CriteriaHitEggman
        }
        /// <summary>
        /// Orders criteria by key using string.CompareTo. MissionManager's Array.Sort and
        /// BinarySearch depend on this order. A null key on this instance, or a null argument,
        /// throws.
        /// </summary>
        public int CompareTo(MissionCriteria compare)
        {
            return(m_key.CompareTo(compare.m_key));
        }

		/// <summary>
		/// Returns the current value for this criterion. For example, with m_usePlayerStat false
		/// and type CriteriaCharacterLevel, a character at upgradable level 2 reports 2 + 1 = 3.
		/// Types with no case in the switch report 0.
		/// </summary>
		public long GetProgress()
		{
			if (m_usePlayerStat)
			{
				return MonoSingleton<PlayerStats>.Instance.GetStat(m_playerStat);
			}
			else
			{
				switch(m_type)
				{
					case CriteriaType.CriteriaScore:
						return MonoSingleton<Scoring>.Instance.GetTotalScore();
					case CriteriaType.CriteriaComboLength:
						return MonoSingleton<Combo>.Instance.ComboCount;
					case CriteriaType.CriteriaCharacterLevel:
						// All three singletons and the current character must exist; otherwise the
						// progress is 0.
						if (PlayerState.Instance != null && SonicDash.Player.Team.Instance != null && SonicDash.Player.Team.Instance.CurrentCharacter != null)
						{
							CharacterDefines.Type characterType = SonicDash.Player.Team.Instance.CurrentCharacter.GetCharacterType();
							CharacterState curCharState = PlayerState.Instance.GetCharacterState(characterType);
							return curCharState.UpgradableLevel + 1;
						}
						else return 0L;
					default:
						return 0L;
				}
			}
		}

		/// <summary>
		/// The switch looks only at m_type. A score, combo or character-level criterion therefore
		/// starts at 0 even when it reads a player stat. Every other type starts from whatever
		/// GetProgress reports at that moment.
		/// </summary>
		public long GetStartingProgress() //FIXES THE PEAK VALUE MISSION CRITERIA TO RESET TO ZERO
		{
			switch (m_type)
			{
			case CriteriaType.CriteriaScore:
				return 0;
			case CriteriaType.CriteriaComboLength:
				return 0;
			case CriteriaType.CriteriaCharacterLevel:
				return 0;
			default:
				return GetProgress();
			}
		}

		/// <summary>
		/// Only CriteriaComboLength is a peak criterion; every other type returns false.
		/// </summary>
		public bool IsPeakCriteria()
		{
			switch (m_type)
			{
				case CriteriaType.CriteriaComboLength:
					return true;
				default:
					return false;
			}
		}
    }
}
