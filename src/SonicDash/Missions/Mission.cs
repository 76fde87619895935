using UnityEngine;
using System.Collections;
using SonicDash.Analytics;
using SonicDash.Inventory;
using Lorsalio.Localisation;

namespace SonicDash.Missions
{
    /// <summary>
    /// One mission of a chain, placed in the missions scene. Its target is a criteria from
    /// MissionManager's table reaching m_target, and its prize is the Reward on the same object.
    /// A one-run mission starts from zero each run.
    /// </summary>
    public class Mission : MonoBehaviour
    {
        /// <summary>
        /// Position in its chain, which is what the chain indices in PlayerState count.
        /// </summary>
        public int m_ID;
        public bool m_IsFTUEMission;
        public bool m_IsChainA;
        public bool m_InOneRun;

        [SerializeField] string m_criteriaKey;
        [SerializeField] long m_target = 1;
        [SerializeField] int m_skipCostIndex;

        MissionCriteria m_criteria;
        long m_progress;
        long m_runStartProgress;
        long m_runProgress;
        bool m_running;
        bool m_skipped;
        int m_runStageIdx;

        public bool Complete { get; private set; }

        public long Target { get { return m_target; } }

        public MissionCriteria Criteria
        {
            get
            {
                if (m_criteria == null)
                    m_criteria = MissionManager.Instance.FindMissionCriteria(m_criteriaKey);
                return m_criteria;
            }
        }

        /// <summary>
        /// The criteria's text with the target put in, e.g. "Run {0}m" gives "Run 500m".
        /// </summary>
        public string Description
        {
            get
            {
                string info = Criteria != null ? Criteria.InfoText : null;
                return info != null ? string.Format(info, m_target) : string.Empty;
            }
        }

        public string SkipProductID { get { return Vendor.ProductNames.SkipMission; } }

        public int SkipCostIndex { get { return m_skipCostIndex; } }

        /// <summary>
        /// Saved progress plus what this run has added. A peak criteria (combo length) counts its
        /// best value instead of a sum.
        /// </summary>
        public long CurrentProgress
        {
            get
            {
                if (Criteria != null && Criteria.IsPeakCriteria())
                    return System.Math.Max(m_progress, m_runProgress);
                return m_progress + m_runProgress;
            }
        }


        /// <summary>
        /// MissionManager creates its lists in its Start, so registering waits a frame.
        /// </summary>
        IEnumerator Start()
        {
            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
            yield return null;
            MissionManager.Instance.Add(this);
        }

        void OnDestroy()
        {
            HLEventDispatch.UnregisterAllInterests(this);
        }

        void Event_PlayerStateLoadComplete(PlayerState state)
        {
            GetProgressFromPlayerState();
        }

        public void Reset()
        {
            Complete = false;
            m_skipped = false;
            m_running = false;
            m_progress = 0;
            m_runProgress = 0;
        }

        public void StartMission()
        {
            gameObject.SetActive(true);
            if (m_InOneRun)
                m_progress = 0;
            m_runProgress = 0;
            m_runStartProgress = Criteria != null ? Criteria.GetStartingProgress() : 0;
            m_running = true;
        }

        void Update()
        {
            if (!m_running || Complete || Criteria == null)
                return;

            long runProgress = Criteria.GetProgress() - m_runStartProgress;
            m_runProgress = Criteria.IsPeakCriteria() ? System.Math.Max(m_runProgress, runProgress) : runProgress;

            if (CurrentProgress >= m_target)
            {
                Complete = true;
                m_runStageIdx = (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.Stages_Run);
                MissionManager.Instance.Completed(this);
            }
        }

        public void EndRun()
        {
            m_running = false;
        }

        /// <summary>
        /// Folds the run into the mission's progress and counts the run against its chain. Only a
        /// regular chain's mission that spans runs keeps its progress in PlayerState; tutorial and
        /// one-run missions keep theirs in memory.
        /// </summary>
        public void StoreProgress(PlayerStateWriter writer)
        {
            m_progress = CurrentProgress;
            m_runProgress = 0;
            m_running = false;

            if (m_IsFTUEMission)
                return;

            if (m_IsChainA)
            {
                writer.PlayerState.IncChainAMissionRuns();
                if (!m_InOneRun)
                    writer.PlayerState.SetChainAMissionProgress((int)m_progress);
            }
            else
            {
                writer.PlayerState.IncChainBMissionRuns();
                if (!m_InOneRun)
                    writer.PlayerState.SetChainBMissionProgress((int)m_progress);
            }
        }

        /// <summary>
        /// Missions before the chain's index are complete (a negative tutorial index means the
        /// tutorial was skipped); the current one reads its saved progress.
        /// </summary>
        public void GetProgressFromPlayerState()
        {
            PlayerState state = PlayerState.Instance;
            int index = m_IsFTUEMission ? state.FTUEMission : (m_IsChainA ? state.ChainAMission : state.ChainBMission);

            Complete = index < 0 || m_ID < index;
            if (m_ID != index)
                m_progress = Complete ? m_target : 0;
            else if (!m_InOneRun && !m_IsFTUEMission)
                m_progress = m_IsChainA ? state.ChainAMissionProgress : state.ChainBMissionProgress;
        }

        /// <summary>
        /// Counts the mission as done and sends the prize to the inbox.
        /// </summary>
        public void Award(PlayerStateWriter writer)
        {
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.MissionsCompleted, 1);
            if (m_skipped)
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.MissionSkipped, 1);

            AwardReward(writer);

            HLEventDispatch.GenerateEvent("OnMissionCompleted", this);
        }

        public void AwardReward(PlayerStateWriter writer)
        {
            Reward reward = GetComponent<Reward>();
            if (reward != null)
                InboxManager.Instance.AddItem(LanguageStringIdentifier.LABEL_MISSION_COMPLETE, Description, reward.ProductID, reward.RewardInteger, writer);
        }

        /// <summary>
        /// Buys the skip; once paid the mission counts as complete and is awarded with the others.
        /// </summary>
        public void Skip()
        {
            MonoSingleton<Telemetry>.Instance.SkippingMission = this;
            Vendor.Instance.AttemptPurchase(SkipProductID, m_skipCostIndex, true, OnSkipPurchased);
        }

        bool OnSkipPurchased(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
        {
            if (success && !Complete)
            {
                m_skipped = true;
                Complete = true;
                m_runStageIdx = (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.Stages_Run);
                MissionManager.Instance.Skipped(this);
            }
            return success;
        }

        public bool IsComplete()
        {
            return Complete;
        }

        public bool IsSkipped()
        {
            return m_skipped;
        }

        public int GetRunStageIdx()
        {
            return m_runStageIdx;
        }

        public float CalculateProgressFactor()
        {
            if (Complete)
                return 1.0f;
            return Mathf.Clamp01((float)CurrentProgress / m_target);
        }
    }
}
