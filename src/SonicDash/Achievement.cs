/*
 * Tracks one achievement's progress on a GameObject. Start subscribes through HLEventDispatch to
 * the one game event that matches m_Type. The Event_ methods are named after those events; each
 * one re-reads a lifetime PlayerStats counter, the player rank or the XP level and turns it into a
 * percentage of Target. AwardAchievement records that percentage as pending and flags both this
 * component and the AchievementsManager as dirty. Saved progress is read back from PlayerState
 * under the GameObject's name.
 */
using UnityEngine;
using Lorsalio.Localisation;
using SonicDash.Missions;

namespace SonicDash
{
    public class Achievement : MonoBehaviour
    {
        /// <summary>
        /// Decides which event Start subscribes to and which callback does any work.
        /// </summary>
        public enum AchievementType
        {
            UnlockCharacter,
            UpgradeCharacter,
            UnlockSprite,
            EvolveSprite,
            PlayEvent,
            IncreaseRanking,
            ReachRankingLevel,
            ReachXPLevel,
            CompleteMission,
            SwapCharacter
        }

        #region Member Variables
        [SerializeField] private string m_AchievementID = string.Empty;
        [SerializeField] private string m_AchievementID_Google = string.Empty;
        /// <summary>
        /// The denominator for percentage progress. For most types, 0 means the first matching
        /// event awards 100%.
        /// </summary>
        [SerializeField] private int m_NumericalTarget = 1;
        [SerializeField] private Lorsalio.Localisation.LanguageStringIdentifier m_titleStringId;
        [SerializeField] private Lorsalio.Localisation.LanguageStringIdentifier m_infoStringId;
        [SerializeField] private AchievementType m_Type;
        [SerializeField] private bool m_Partial;
        [SerializeField] private bool m_Maximum;
        [SerializeField] private Sprite m_Image;

        /// <summary>
        /// Set by AwardAchievement; nothing in this class clears them.
        /// </summary>
        [System.NonSerialized] public bool m_dirty = false;
        [System.NonSerialized] public float m_pendingCompletion = 0;
        #endregion

        #region Attribute Access
        /// <summary>
        /// Returns the Google-specific identifier.
        /// </summary>
        public string AchievementID { get { return m_AchievementID_Google; } }
        public AchievementType AType { get { return m_Type; } }
        public int Target { get { return m_NumericalTarget; } }
        /// <summary>
        /// Specific to the ForSale Achievements - partial = at least one 
        /// </summary>
        public bool Partial { get { return m_Partial; } }

        /// <summary>
        /// Specific to Events - maximum = complete all possible event types for one non-repeated target
        /// </summary>
        public bool Maximum { get { return m_Maximum; } }

        /// <summary>
        /// The localized text is looked up again on every access.
        /// </summary>
        public string Title { get { return HLLanguage.Strings.GetString(m_titleStringId); } }
        public string Info { get { return HLLanguage.Strings.GetString(m_infoStringId); } }

        public float Progress
        {
            get
            {
                float progress = 0f;
                // Keyed by the GameObject name, not the achievement ID. A missing entry leaves
                // progress at 0.
                PlayerState.Instance.AchievementProgress.TryGetValue(name, out progress);
                return progress;
            }
        }

        /// <summary>
        /// Progress is a percentage, so 100 means fully complete.
        /// </summary>
        public bool Unlocked { get { return Progress >= 100f; } }

        public void SetTitleStringId(LanguageStringIdentifier titleId) {
            m_titleStringId = titleId;
        }

        public void SetInfoStringId(LanguageStringIdentifier infoId)
        {
            m_infoStringId = infoId;
        }

        public Sprite Image
        {
            get
            {
                if ( m_Image != null )
                {
                    return m_Image;
                }
                else
                {
                    return null;
                }   
            }
        }
        #endregion

        #region Functionality
        private void Start()
        {
            //watch for changes in the appropriate actions
            switch (m_Type)
            {
                case AchievementType.UnlockCharacter:
                    HLEventDispatch.RegisterInterest("OnUnlockCharacter", this);
                    break;

                case AchievementType.UpgradeCharacter:
                    HLEventDispatch.RegisterInterest("OnUpgradeCharacter", this);
                    break;

                case AchievementType.UnlockSprite:
                    HLEventDispatch.RegisterInterest("OnUnlockSprite", this);
                    break;

                case AchievementType.EvolveSprite:
                    HLEventDispatch.RegisterInterest("OnEvolveSprite", this);
                    break;

                case AchievementType.PlayEvent:
                    HLEventDispatch.RegisterInterest("OnEventCompleted", this);
                    break;

                case AchievementType.IncreaseRanking:
                case AchievementType.ReachRankingLevel:
                    HLEventDispatch.RegisterInterest("EventPlayerRankChanged", this);
                    break;


                case AchievementType.ReachXPLevel:
                    HLEventDispatch.RegisterInterest("OnIncreaseXPLevel", this);
                    break;

                case AchievementType.CompleteMission:
                    HLEventDispatch.RegisterInterest("OnMissionCompleted", this);
                    break;                    
                    
                case AchievementType.SwapCharacter:
                    HLEventDispatch.RegisterInterest("EndTeamSwap", this);
                    break;
            }
        }

        private void AwardAchievement(float percentComplete = 100.0f)
        {
            // Clamped so counts above the target still report 100. For example, 6 unlocks against
            // Target 4 gives 150, stored as 100. Each call overwrites the pending value rather
            // than adding to it.
            percentComplete = Mathf.Clamp(percentComplete, 0.0f, 100.0f);
            // if incrementing achievements were simply handled through the stat store then we could just record the incremented stats here
            // however, that store is format dependent which the HAchievements would need to bare in mind	
            // and thus the incrementing achievements need to be handled at the game store - and thus this is how it is for simplicity
            m_dirty = true;
            m_pendingCompletion = percentComplete;
            // Tells the manager that at least one achievement has pending progress.
            MonoSingleton<AchievementsManager>.Instance.m_dirtyAchievement = true;
        }


        private void Helper_CountCompletedEventTypes(out int current, out int total)
        {
            // Counts how many of the four event kinds were played at least once, not the total
            // number of plays. Example: daily 5, progress 0, global 2 and ranking 0 give current 2
            // and total 4.
            PlayerStats.Stat[] completionCounters = new PlayerStats.Stat[]
            {
                PlayerStats.Stat.DailyEventPlayed_TotalProfile,
                PlayerStats.Stat.ProgressEventPlayed_TotalProfile,
                PlayerStats.Stat.GlobalEventPlayed_TotalProfile,
                PlayerStats.Stat.RankingEventPlayed_TotalProfile
            };

            current = 0;
            total = completionCounters.Length;

            foreach (PlayerStats.Stat stat in completionCounters)
            {
                // check all the counters
                long counter = MonoSingleton<PlayerStats>.Instance.GetStat(stat);

                if (counter > 0)
                {
                    current++;
                }
            }
        }
        #endregion

        #region Callbacks

        public void Event_OnUnlockCharacter(PlayerStateWriter writer)
        {
            // Achievements on inactive objects ignore events.
            if (gameObject.activeInHierarchy)
            {
                //poll the progress and modify the achievement progress to reflect this
                if (m_Type == AchievementType.UnlockCharacter)
                {
                    if (Target != 0)    // presumably all of them here
                    {
                        // Example: 3 characters unlocked with Target 4 gives 75%.
                        long count = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CharactersUnlocked_TotalProfile);
                        AwardAchievement((float)count * 100.0f / Target);
                    }
                    else
                    {
                        AwardAchievement();
                    }
                }
            }
        }

        public void Event_OnUpgradeCharacter()
        {
            if (gameObject.activeInHierarchy)
            {
                //poll the progress and modify the achievement progress to reflect this
                if (m_Type == AchievementType.UpgradeCharacter)
                {
                    if (Target != 0)    // presumably all of them here
                    {
                        long count = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CharactersFullyUpgraded_TotalProfile);
                        AwardAchievement((float)count * 100.0f / Target);
                    }
                    else
                    {
                        AwardAchievement();
                    }
                }
            }
        }

        public void Event_OnUnlockSprite()
        {
            if (gameObject.activeInHierarchy)
            {
                //poll the progress and modify the achievement progress to reflect this
                if (m_Type == AchievementType.UnlockSprite)
                {
                    if (Target != 0)    // presumably all of them here
                    {
                        long count = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.SpritesUnlocked_TotalProfile);
                        AwardAchievement((float)count * 100.0f / Target);
                    }
                    else
                    {
                        AwardAchievement();
                    }
                }
            }
        }

        public void Event_OnEvolveSprite()
        {
            if (gameObject.activeInHierarchy)
            {
                //poll the progress and modify the achievement progress to reflect this
                if (m_Type == AchievementType.EvolveSprite)
                {
                    // With Partial set, full completion is awarded once any sprite has evolved.
                    // Otherwise progress is the number of fully evolved sprites divided by Target.
                    bool atLeastOneSpriteUpgraded = (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.SpritesEvolved_TotalProfile) > 0);
                    long maxSprites = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.SpritesFullyEvolved_TotalProfile);

                    if (Partial)
                    {
                        if (atLeastOneSpriteUpgraded)
                        {
                            AwardAchievement();
                        }
                    }
                    else
                    {
                        if (Target != 0)    // presumably all of them here
                        {
                            AwardAchievement((float)maxSprites * 100.0f / Target);
                        }
                        else
                        {
                            AwardAchievement();
                        }
                    }
                }
            }
        }

        public void Event_OnEventCompleted()
        {
            if (gameObject.activeInHierarchy)
            {
                //poll the progress and modify the achievement progress to reflect this
                if (m_Type == AchievementType.PlayEvent)
                {
                    // Target 0 without Maximum awards 100% on the first completed event.
                    if (Target != 0 || Maximum)
                    {
                        int typesCompleted = 0;
                        int typesCount = 0;
                        Helper_CountCompletedEventTypes(out typesCompleted, out typesCount);

                        // Maximum uses the four event kinds as the denominator and ignores Target.
                        // Example: Target 2 with one kind played gives 50%; Maximum with three
                        // kinds played gives 75%.
                        int eventCount = Maximum ? typesCount : Target;

                        AwardAchievement((float)typesCompleted * 100.0f / eventCount);
                    }
                    else
                    {
                        AwardAchievement();
                    }
                }
            }
        }

        public void Event_EventPlayerRankChanged()
        {
            if (gameObject.activeInHierarchy)
            {
                // The rank is read once and serves both ranking types.
                int rank = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank;

                //poll the progress and modify the achievement progress to reflect this
                if (m_Type == AchievementType.IncreaseRanking)
                {
                    // Any nonzero rank completes IncreaseRanking.
                    if (rank != 0)
                    {
                        AwardAchievement();
                    }
                }
                else if (m_Type == AchievementType.ReachRankingLevel)
                {
                    // Only an exact match with Target completes this type; a rank that skips past
                    // Target does not.
                    if (Target > 0 && rank == Target)
                    {
                        AwardAchievement();
                    }
                }
            }
        }

        public void Event_OnIncreaseXPLevel()
        {
            if (gameObject.activeInHierarchy)
            {
                //poll the progress and modify the achievement progress to reflect this
                if (m_Type == AchievementType.ReachXPLevel)
                {
                    // With Target 0 this type makes no progress.
                    if (Target > 0)
                    {
                        long level = PlayerState.Instance.GetXPLevel;

                        // Uses level + 1. For example, GetXPLevel 4 with Target 10 gives 50%.
                        AwardAchievement((float)(level + 1) * 100.0f / Target);
                    }
                }

            }
        }

        public void Event_OnMissionCompleted(Mission mission)
        {
            if (gameObject.activeInHierarchy)
            {
                //poll the progress and modify the achievement progress to reflect this
                if (m_Type == AchievementType.CompleteMission)
                {
                    if (Target != 0)
                    {
                        // Uses the lifetime count of completed missions, not the mission passed
                        // in.
                        long missionHandedIn = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile);
                        AwardAchievement((float)missionHandedIn * 100.0f / Target);
                    }
                    else
                    {
                        AwardAchievement();
                    }
                }

            }
        }

        public void Event_EndTeamSwap()
        {
            if (gameObject.activeInHierarchy)
            {
                // Unlike most types, Target 0 awards nothing here.
                if (m_Type == AchievementType.SwapCharacter && Target != 0)
                {
                    long swaps = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.SwappedCharacters_TotalProfile);
                    AwardAchievement((float)swaps * 100.0f / Target);
                }
            }
        }
        #endregion
    }
}
