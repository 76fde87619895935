/*
 * Keeps every player statistic as a long counter in one array indexed by Stat. Each increment of a
 * GenericStat is passed on to all of its period variants and, for the current character, to that
 * character's variants. Start builds the lookup tables from the enum names. A Stat belongs to a
 * GenericStat by its name, and its suffix (_Stage, _Run, _Session, _BetweenRevives, _TotalDevice
 * or _TotalProfile) decides when it is reset and where it is stored. Handlers named for the events
 * registered in Start clear stage, run and between-revives counters when a run starts, save
 * _TotalDevice counters to the property store, and load _TotalProfile counters from PlayerState.
 * Update adds the time the game is open, in whole milliseconds.
 */
using System.Collections.Generic;
using SonicDash.Analytics;
using SonicDash.Constants;
using SonicDash.Player;
using UnityEngine;

namespace SonicDash
{
    public class PlayerStats : MonoSingleton<PlayerStats>
    {
        #region Enums

        /// <summary>
        /// Each name is the root shared by the Stat members it feeds. A member here must match the
        /// start of those Stat names exactly, or the tables built in Start will not link them.
        /// </summary>
        public enum GenericStat
        {
            RealMoneyPurchases,
            NumberOfRuns,
            RingsCollected,
            RingsBanked,
            DistanceRun,
            TimeRun,
            RSRCollected,
            CharactersUnlocked,
            CharactersFullyUpgraded,
            SpritesUnlocked,
            SpritesEvolved,
            SpritesFullyEvolved,
            DailyEventPlayed,
            ProgressEventPlayed,
            MissionsCompleted,
            EnemiesDestroyed,
            BeeDestroyed,
            CrabDestroyed,
            MotoBugDestroyed,
            UsedDash,
            DashDistance,
            Deaths,
            UsedRevive,
            ChangedLane,
            SwappedCharacters,
            UsedSprite,
            UsedDurableSprite,
            UsedConsumableSprite,
            JumpedInTheAir,
            JumpedObstacle,
            JumpedEnemy,
            UsedRoll,
            RollDistance,
            DroppedRings,
            UsedSpring,
            RankingEventPlayed,
            GlobalEventPlayed,
            OrbsCollected,
            CollectedPowerup,
            UsedDashpad,
            EnteredHoop,
            UsedEnerbeam,
            EnerbeamDistance,
            RailGrindDistance,
            NearMiss,
            Stages,
            Junctions,
            PaidRevive,
            RSRSpentReviving,
            FreeCharacterAbilityRevive,
            FreeSpriteRevive,
            FreeVIPRevive,
            FreeVideoRevive,
            MissionSkipped,
            SmashedObjectsDuringDash,
            CollectedMagnet,
            CollectedScoreDoubler,
            CollectedShield,
            RingsCollectedWithMagnet,
            DamageAvoidedDistance,
            UsedEvolvedSprite,
            NumSessions,
            TimeGameOpen,
            HeadStartUsed,
            FinalDashUsed,
            RingsBundleSmallCollected,
            RingsBundleBigCollected,
            RingsMissedAprox,
            RSRMissedAprox,
            RailGrindDistanceGround,
            RailGrindDistanceRails,
            FramesDrawnRunning,
            ComboAccumulation,
            InboxVisit,
            RateUsDialogShown,
            MinesDestroyed,
            BossHit,
            EggmanHit,
        }

        /// <summary>
        /// Members are matched by name, not by position. Period counters are named
        /// &lt;Generic&gt;_&lt;period&gt; and character counters
        /// &lt;Character&gt;_&lt;Generic&gt;_&lt;period&gt;. No member has an explicit value, so
        /// the values run from 0 with no gaps, and that is what lets an index into the name array
        /// be cast back to a Stat.
        /// </summary>
        public enum Stat
        {
            RealMoneyPurchases_TotalProfile,

            NumberOfRuns_Session,
            NumberOfRuns_TotalProfile,

            RingsCollected_Run,
            RingsCollected_Session,
            RingsCollected_TotalDevice,
            RingsCollected_TotalProfile,

            RingsBanked_Run,
            RingsBanked_Session,
            RingsBanked_TotalDevice,
            RingsBanked_TotalProfile,

            DistanceRun_Run,
            DistanceRun_Session,
            DistanceRun_TotalDevice,
            DistanceRun_TotalProfile,
            Sonic_DistanceRun_Run,
            Sonic_DistanceRun_Session,
            Sonic_DistanceRun_TotalDevice,
            Sonic_DistanceRun_TotalProfile,
            Tails_DistanceRun_Run,
            Tails_DistanceRun_Session,
            Tails_DistanceRun_TotalDevice,
            Tails_DistanceRun_TotalProfile,
            Knuckles_DistanceRun_Run,
            Knuckles_DistanceRun_Session,
            Knuckles_DistanceRun_TotalDevice,
            Knuckles_DistanceRun_TotalProfile,
            Amy_DistanceRun_Run,
            Amy_DistanceRun_Session,
            Amy_DistanceRun_TotalDevice,
            Amy_DistanceRun_TotalProfile,
            Sticks_DistanceRun_Run,
            Sticks_DistanceRun_Session,
            Sticks_DistanceRun_TotalDevice,
            Sticks_DistanceRun_TotalProfile,

            TimeRun_Stage,
            TimeRun_Run,
            TimeRun_TotalProfile,

            RSRCollected_Run,
            RSRCollected_Session,
            RSRCollected_TotalDevice,
            RSRCollected_TotalProfile,

            CharactersUnlocked_TotalProfile,
            CharactersFullyUpgraded_TotalProfile,

            SpritesUnlocked_TotalProfile,
            SpritesEvolved_TotalProfile,
            SpritesFullyEvolved_TotalProfile,

            DailyEventPlayed_TotalProfile,
            ProgressEventPlayed_TotalProfile,

            MissionsCompleted_TotalProfile,

            EnemiesDestroyed_Run,

            BeeDestroyed_Run,
            CrabDestroyed_Run,
            MotoBugDestroyed_Run,

            UsedDash_Run,
            Sonic_UsedDash_Run,
            Tails_UsedDash_Run,
            Knuckles_UsedDash_Run,
            Amy_UsedDash_Run,
            Sticks_UsedDash_Run,

            DashDistance_Run,

            Deaths_Run,
            Sonic_Deaths_Run,
            Tails_Deaths_Run,
            Knuckles_Deaths_Run,
            Amy_Deaths_Run,
            Sticks_Deaths_Run,

            UsedRevive_Run,
            UsedRevive_Session,
            UsedRevive_TotalDevice,
            UsedRevive_TotalProfile,

            ChangedLane_Run,

            SwappedCharacters_Run,
            SwappedCharacters_Session,
            SwappedCharacters_TotalDevice,
            SwappedCharacters_TotalProfile,

            UsedSprite_TotalProfile,
            UsedDurableSprite_TotalProfile,
            UsedConsumableSprite_TotalProfile,

            JumpedInTheAir_Run,
            JumpedObstacle_Run,
            JumpedEnemy_Run,

            UsedRoll_Run,
            RollDistance_Run,

            DroppedRings_Run,
            UsedSpring_Run,

            RankingEventPlayed_TotalProfile,
            GlobalEventPlayed_TotalProfile,

            OrbsCollected_Run,

            CollectedPowerup_Run,

            UsedDashpad_Run,
            EnteredHoop_Run,

            UsedEnerbeam_Run,
            EnerbeamDistance_Run,

            RailGrindDistance_Run,

            NearMiss_Run,

            Stages_Run,
            Sonic_Stages_Run,
            Tails_Stages_Run,
            Knuckles_Stages_Run,
            Amy_Stages_Run,
            Sticks_Stages_Run,

            Junctions_Run,

            PaidRevive_Stage,
            PaidRevive_Run,
            RSRSpentReviving_Stage,
            RSRSpentReviving_Run,
            FreeCharacterAbilityRevive_Stage,
            FreeCharacterAbilityRevive_Run,
            FreeSpriteRevive_Stage,
            FreeSpriteRevive_Run,
            FreeVIPRevive_Stage,
            FreeVIPRevive_Run,
            FreeVideoRevive_Stage,
            FreeVideoRevive_Run,

            MissionSkipped_TotalProfile,
            DistanceRun_Stage,
            RingsCollected_Stage,
            RingsBanked_Stage,
            RSRCollected_Stage,
            OrbsCollected_Stage,
            Deaths_Stage,
            UsedRevive_Stage,
            UsedDash_Stage,
            SmashedObjectsDuringDash_Stage,
            UsedEnerbeam_Stage,
            CollectedMagnet_Stage,
            CollectedMagnet_Run,
            CollectedShield_Stage,
            CollectedShield_Run,
            CollectedScoreDoubler_Stage,
            CollectedScoreDoubler_Run,
            RingsCollectedWithMagnet_Stage,
            DamageAvoidedDistance_Run,
            UsedEvolvedSprite_Run,
            NumSessions_TotalProfile,
            TimeGameOpen_Session,
            TimeGameOpen_TotalProfile,
            TimeRun_Session,
            HeadStartUsed_Run,
            HeadStartUsed_Stage,
            HeadStartUsed_TotalProfile,
            FinalDashUsed_Run,
            FinalDashUsed_Stage,
            FinalDashUsed_TotalProfile,
            RSRCollected_BetweenRevives,
            RingsBundleSmallCollected_Run,
            RingsBundleSmallCollected_Stage,
            RingsBundleSmallCollected_TotalProfile,
            RingsBundleBigCollected_Run,
            RingsBundleBigCollected_Stage,
            RingsBundleBigCollected_TotalProfile,
            RingsMissedAprox_Run,
            RingsMissedAprox_Stage,
            RingsMissedAprox_TotalProfile,
            RSRMissedAprox_Run,
            RSRMissedAprox_Stage,
            RSRMissedAprox_TotalProfile,
            RailGrindDistanceGround_Run,
            RailGrindDistanceRails_Run,
            FramesDrawnRunning_Run,
            ComboAccumulation_Run,

            InboxVisit_Session,
            RateUsDialogShown_TotalProfile,

            Shadow_DistanceRun_Run,
            Shadow_DistanceRun_Session,
            Shadow_DistanceRun_TotalDevice,
            Shadow_DistanceRun_TotalProfile,
            Shadow_UsedDash_Run,
            Shadow_Deaths_Run,
            Shadow_Stages_Run,

            MinesDestroyed_Run,

            BossHit_Run,
            BossHit_Session,
            BossHit_TotalProfile,

            EggmanHit_Run,
            EggmanHit_Session,
            EggmanHit_TotalProfile,

            RealMoneyPurchases_Session,
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Suffixes that the reset, save and player-state methods test with EndsWith to decide
        /// which counters they touch.
        /// </summary>
        private const string StageSuffix = "_Stage";
        private const string RunSuffix = "_Run";
        private const string SessionSuffix = "_Session";
        private const string BetweenRevivesSuffix = "_BetweenRevives";
        private const string TotalDeviceSuffix = "_TotalDevice";
        private const string TotalProfileSuffix = "_TotalProfile";

        /// <summary>
        /// Put in front of a stat name to form its property store key, for example
        /// StatsProperty_RingsCollected_TotalDevice.
        /// </summary>
        private const string SavePropertyPrefix = "StatsProperty_";

        /// <summary>
        /// Unscaled seconds that Update has not yet counted because together they make up less than
        /// one whole millisecond.
        /// </summary>
        private float m_pendingTime;
        /// <summary>
        /// There is one counter per Stat, and Enum.GetNames returns the names in value order, so
        /// m_trackedStatsNames[i] is the name of the counter at m_trackedStats[i].
        /// </summary>
        private long[] m_trackedStats = new long[System.Enum.GetNames(typeof(PlayerStats.Stat)).Length];
        private string[] m_trackedStatsNames = System.Enum.GetNames(typeof(PlayerStats.Stat));
        /// <summary>
        /// Maps a stat name to its Stat. It is filled by BuildDictionary and used by
        /// GetStatForCharacter.
        /// </summary>
        private Dictionary<string, PlayerStats.Stat> m_trackedStatsDictionary = new Dictionary<string, PlayerStats.Stat>();

        /// <summary>
        /// For each GenericStat, the indices of the Stats whose name starts with the generic name
        /// plus an underscore.
        /// </summary>
        private List<int>[] m_statsPeriodDependencies = new List<int>[System.Enum.GetNames(typeof(PlayerStats.GenericStat)).Length];
        /// <summary>
        /// Indexed by GenericStat and by the character type's int value. Each list holds the
        /// indices of that character's Stats whose name contains the generic name.
        /// </summary>
        private List<int>[,] m_statsCharacterDependencies = new List<int>[System.Enum.GetNames(typeof(PlayerStats.GenericStat)).Length,
                                                                          System.Enum.GetNames(typeof(CharacterDefines.Type)             ).Length];

        /// <summary>
        /// Indices of the _TotalProfile counters, which are the only ones copied to and from
        /// PlayerState.
        /// </summary>
        private List<int> m_statsLinkedToPlayerState = new List<int>();
        #endregion Private Fields

        #region Public Methods
        /// <summary>
        /// Reads the raw counter. The array exists from construction, so this works even before
        /// Start, and it returns 0 until something is counted or loaded.
        /// </summary>
        public long GetStat(PlayerStats.Stat stat)
        {
            return m_trackedStats[(int)stat];
        }

        /// <summary>
        /// Looks up "&lt;Character&gt;_&lt;stat&gt;", for example Sonic with DistanceRun_Run gives
        /// Sonic_DistanceRun_Run. The dictionary indexer throws when no such Stat exists.
        /// </summary>
        public long GetStatForCharacter(PlayerStats.Stat stat, CharacterDefines.Type characterType)
        {
            string characterName = System.Enum.GetName(typeof(CharacterDefines.Type), characterType);
            string statName = m_trackedStatsNames[(int)stat];
            string fullStatName = string.Format("{0}_{1}", characterName, statName);
            Stat characterStat = m_trackedStatsDictionary[fullStatName];
            return m_trackedStats[(int)characterStat];
        }

        /// <summary>
        /// Needs Start to have run, because the dependency lists stay null until InitializeLists
        /// creates them. For example, IncreaseStatBy(RingsCollected, 5) adds 5 to
        /// RingsCollected_Run, _Session, _TotalDevice, _TotalProfile and _Stage. DistanceRun while
        /// the current character's type is named Tails also adds to Tails_DistanceRun_Run,
        /// _Session, _TotalDevice and _TotalProfile. A negative increment lowers the counters the
        /// same way.
        /// </summary>
        public void IncreaseStatBy(PlayerStats.GenericStat stat, long increment)
        {
            int statDependenciesCount = m_statsPeriodDependencies[(int)stat].Count;
            for (int i = 0; i < statDependenciesCount; i++)
            {
                m_trackedStats[m_statsPeriodDependencies[(int)stat][i]] += increment;
            }

            // Character counters change only when a Team instance exists and has a current
            // character. Otherwise only the period counters above are updated.
            if (MonoSingleton<Team>.Instance != null)
            {
                if (MonoSingleton<Team>.Instance.CurrentCharacter != null)
                {
                    CharacterDefines.Type characterType = MonoSingleton<Team>.Instance.CurrentCharacterType;
                    int characterDependenciesCount = m_statsCharacterDependencies[(int)stat, (int)characterType].Count;
                    for (int i = 0; i < characterDependenciesCount; i++)
                    {
                        m_trackedStats[m_statsCharacterDependencies[(int)stat, (int)characterType][i]] += increment;
                    }
                }
            }
        }

        public void ResetStat(PlayerStats.Stat stat)
        {
            m_trackedStats[(int)stat] = 0;
        }

        /// <summary>
        /// Copies each _TotalProfile counter into the writer's PlayerState under the stat's enum
        /// name. GetValuesFromPlayerState reads the values back under the same key.
        /// </summary>
        public void WriteValuesToPlayerState(PlayerStateWriter writer)
        {
            for (int i = 0; i < m_statsLinkedToPlayerState.Count; ++i)
            {
                int stat = m_statsLinkedToPlayerState[i];
                string statName = m_trackedStatsNames[stat];
                writer.PlayerState.SetStat(statName, m_trackedStats[stat]);
            }
        }

        /// <summary>
        /// Zeroes every counter whose name ends in _Run, character counters such as
        /// Sonic_Deaths_Run included. _Stage and _Session counters keep their values.
        /// </summary>
        public void ResetStatsPerRun()
        {
            for (int i = 0; i < m_trackedStats.Length; i++)
            {
                string name = m_trackedStatsNames[i];
                if (name.EndsWith(PlayerStats.RunSuffix))
                {
                    m_trackedStats[i] = 0;
                }
            }
        }

        /// <summary>
        /// Clears the between-revives counters first, so RSRCollected_BetweenRevives starts again
        /// from zero after each revive. Only then does it count the revive in UsedRevive_Run,
        /// _Session, _TotalDevice, _TotalProfile and _Stage.
        /// </summary>
        public void OnUsedRevive()
        {
            this.ResetStatsBetweenRevives();
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedRevive, 1);
        }
        #endregion Public Methods

        #region Unity Methods
        /// <summary>
        /// The order matters: InitializeLists creates the lists that the two Generate methods add
        /// to. Event interest is registered only after the tables and the dictionary are built, so
        /// the handlers never see them half-filled.
        /// </summary>
        private void Start()
        {
            InitializeLists();
            this.GeneratePeriodDependencies();
            this.GenerateCharacterDependencies();
            this.GenerateListOfStateLinkedStats();
            this.BuildDictionary();

            HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this, HLEventDispatch.Priority.High);
            HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this, HLEventDispatch.Priority.Low);
            HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
            HLEventDispatch.RegisterInterest("StartRunning", this);
            HLEventDispatch.RegisterInterest("ExitTunnel", this);
        }

        /// <summary>
        /// Carries the sub-millisecond remainder from frame to frame. With 0.0167 s pending, whole
        /// is 16, TimeGameOpen gets 16 and 0.0007 s carries over. It uses unscaled time, so the
        /// count keeps going when the time scale changes.
        /// </summary>
        private void Update()
        {
            this.m_pendingTime += Time.unscaledDeltaTime;
            if (this.m_pendingTime > 0.001)
            {
                int whole = Mathf.FloorToInt(this.m_pendingTime * 1000.0f);
                this.IncreaseStatBy(PlayerStats.GenericStat.TimeGameOpen, whole);
                this.m_pendingTime = this.m_pendingTime - whole / 1000.0f;
            }
        }

        private void OnApplicationPause(bool paused)
        {
            if (!paused)
            {
                //Need to reset stats per session when resuming the app but only when on a new session.
                //If in the same session don't reset as it could cause stats loss when switching between screen portrait/landscape mode.
                if (!Telemetry.IsSameSession)
                {
                    this.ResetStatsPerSession();
                }
            }
        }
        #endregion Unity Methods

        #region Private Methods
        /// <summary>
        /// Creates an empty list for every generic stat and every generic-and-character pair. A
        /// generic stat with no matching names then gives a Count of zero instead of a null list.
        /// </summary>
        private void InitializeLists()
        {
            for (int genericStat = 0; genericStat < m_statsPeriodDependencies.Length; genericStat++)
            {
                m_statsPeriodDependencies[genericStat] = new List<int>();
                for (int characterType = 0; characterType < m_statsCharacterDependencies.GetLength(1); ++characterType)
                {
                    m_statsCharacterDependencies[genericStat, characterType] = new List<int>();
                }
            }
        }

        /// <summary>
        /// For RingsCollected this collects RingsCollected_Run, _Session, _TotalDevice,
        /// _TotalProfile and _Stage. Character stats such as Sonic_DistanceRun_Run start with the
        /// character name, so they never land in these lists.
        /// </summary>
        private void GeneratePeriodDependencies()
        {
            // Check all the generic stats
            for (int genericStat = 0; genericStat < m_statsPeriodDependencies.Length; genericStat++)
            {
                string genericStatName = System.Enum.GetName(typeof(PlayerStats.GenericStat), genericStat);
                // For each generic stat check the rest of the stats
                for (int j = 0; j < m_trackedStats.Length; j++)
                {
                    string stat = m_trackedStatsNames[j];
                    // The prefix includes the trailing underscore, so a generic name that starts
                    // another generic name does not catch that one's stats.
                    if (stat.StartsWith(genericStatName + "_"))
                    {
                        m_statsPeriodDependencies[genericStat].Add(j);
                    }
                }
            }
        }

        /// <summary>
        /// A stat joins a pair when its name contains the generic name anywhere and starts with a
        /// character type name plus an underscore. For example, Tails_Deaths_Run contains Deaths,
        /// so with a character type named Tails it is added under (Deaths, Tails).
        /// </summary>
        private void GenerateCharacterDependencies()
        {
            // Check all the generic stats
            for (int genericStat = 0; genericStat < m_statsPeriodDependencies.Length; genericStat++)
            {
                string genericStatName = System.Enum.GetName(typeof(PlayerStats.GenericStat), genericStat);
                for (int stat = 0; stat < m_trackedStats.Length; stat++)
                {
                    string statName = m_trackedStatsNames[stat];
                    if (statName.Contains(genericStatName))
                    {
                        for (int characterType = 0; characterType < m_statsCharacterDependencies.GetLength(1); ++characterType)
                        {
                            if (statName.StartsWith(System.Enum.GetName(typeof(CharacterDefines.Type), characterType) + "_"))
                            {
                                m_statsCharacterDependencies[genericStat, characterType].Add(stat);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs once, so later saves and loads touch only the _TotalProfile counters picked here.
        /// </summary>
        private void GenerateListOfStateLinkedStats()
        {
            for (int stat = 0; stat < m_trackedStats.Length; ++stat)
            {
                string statName = m_trackedStatsNames[stat];
                if (statName.EndsWith(PlayerStats.TotalProfileSuffix))
                {
                    m_statsLinkedToPlayerState.Add(stat);
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key. Enum member names are unique, so each name is
        /// added once, provided Start runs only once.
        /// </summary>
        private void BuildDictionary()
        {
            for (int stat = 0; stat < m_trackedStatsNames.Length; ++stat)
            {
                m_trackedStatsDictionary.Add(m_trackedStatsNames[stat], (Stat)stat);
            }
        }

        /// <summary>
        /// Zeroes the _Session counters. OnApplicationPause calls it only when resuming into a new
        /// telemetry session.
        /// </summary>
        public void ResetStatsPerSession()
        {
            for (int i = 0; i < m_trackedStats.Length; i++)
            {
                string name = m_trackedStatsNames[i];
                if (name.EndsWith(PlayerStats.SessionSuffix))
                {
                    m_trackedStats[i] = 0;
                }
            }
        }

        /// <summary>
        /// Zeroes the _Stage counters and is called both when a run starts and when a tunnel is
        /// exited.
        /// </summary>
        private void ResetStatsPerStage()
        {
            for (int i = 0; i < m_trackedStats.Length; i++)
            {
                string name = m_trackedStatsNames[i];
                if (name.EndsWith(PlayerStats.StageSuffix))
                {
                    m_trackedStats[i] = 0;
                }
            }
        }

        private void ResetStatsBetweenRevives()
        {
            for (int i = 0; i < m_trackedStats.Length; i++)
            {
                string name = m_trackedStatsNames[i];
                if (name.EndsWith(PlayerStats.BetweenRevivesSuffix))
                {
                    m_trackedStats[i] = 0;
                }
            }
        }

        #endregion Private Methods

        #region Singular Event Methods
        /// <summary>
        /// The resets must come before the increments. Otherwise ResetStatsPerRun would clear the
        /// NumberOfRuns_Run and Stages_Run counts added for this same run.
        /// </summary>
        private void Event_StartRunning()
        {
            ResetStatsPerStage();
            ResetStatsPerRun();
            ResetStatsBetweenRevives();
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.NumberOfRuns, 1);
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.Stages, 1);
        }

        /// <summary>
        /// Only the _Stage counters are cleared here, so run, session and total counters keep
        /// counting.
        /// </summary>
        private void Event_ExitTunnel()
        {
            ResetStatsPerStage();
        }

        /// <summary>
        /// Only _TotalDevice counters are written, each as a decimal string under its prefixed key.
        /// </summary>
        private void Event_OnPropertyStoreSave(HLPropertyList propertyList)
        {
            for (int stat = 0; stat < m_trackedStats.Length; ++stat)
            {
                string statName = m_trackedStatsNames[stat];
                if (statName.EndsWith(PlayerStats.TotalDeviceSuffix))
                {
                    propertyList.AddProperty(SavePropertyPrefix + statName, m_trackedStats[stat].ToString());
                }
            }
        }

        /// <summary>
        /// Reads every counter from the property store, then GetValuesFromPlayerState overwrites
        /// the _TotalProfile counters. The profile values therefore win over anything stored on the
        /// device under those names.
        /// </summary>
        private void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
        {
            for (int stat = 0; stat < m_trackedStats.Length; ++stat)
            {
                m_trackedStats[stat] = propertyList.AsLong(SavePropertyPrefix + m_trackedStatsNames[stat]);
            }
            this.GetValuesFromPlayerState();
        }

        private void Event_PlayerStateLoadComplete(PlayerState state)
        {
            this.GetValuesFromPlayerState();
        }

        private void Event_PlayerStateCreated(PlayerStateWriter writer)
        {
            this.GetValuesFromPlayerState();
        }

        /// <summary>
        /// A _TotalProfile counter missing from PlayerState is set to 0 instead of keeping its
        /// current value. After a load, the profile holds the only source of these values.
        /// </summary>
        private void GetValuesFromPlayerState()
        {
            for (int i = 0; i < m_statsLinkedToPlayerState.Count; ++i)
            {
                int stat = m_statsLinkedToPlayerState[i];
                if (PlayerState.Instance.Stats.ContainsKey(m_trackedStatsNames[stat]))
                {
                    m_trackedStats[stat] = PlayerState.Instance.Stats[m_trackedStatsNames[stat]];
                }
                else
                {
                    m_trackedStats[stat] = 0;
                }
            }
        }
        #endregion Singular Event Methods
    }
}
