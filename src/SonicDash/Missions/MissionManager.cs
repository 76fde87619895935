/*
 * Holds the mission chains and the criteria table. Missions register through Add and are split
 * into an FTUE list, chain A and chain B, each kept sorted by ID. The current mission in each list
 * comes from indices copied out of PlayerState by UpdateIndicies. While the FTUE index is in
 * range, the FTUE mission fills the chain A slot and chain B has none. A run goes through
 * StartMissions, then Completed or Skipped queue finished missions, then PrepareForResults or
 * ProcessEndRun, then EndMissions awards them and stores progress through a PlayerStateWriter.
 * Start must run before Add, because the lists are created there.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Utils;
using SonicDash.UI;
using SonicDash.FTUE;
using SonicDash.Analytics;
using Lorsalio.Localisation;

namespace SonicDash.Missions
{
    [System.Serializable]
    public class MissionManager : MonoSingleton<MissionManager>
    {
        /// <summary>
        /// By default the array has one slot per criteria type. It is sorted by key at Start so the
        /// binary searches in FindMissionCriteria and AddCriteria work.
        /// </summary>
        [SerializeField] MissionCriteria[] m_criteria = new MissionCriteria[System.Enum.GetValues(typeof(MissionCriteria.CriteriaType)).Length];
		public int NumCriteria { get { return m_criteria != null ? m_criteria.Length : 0; } }

		/// <summary>
		/// Lists are created in Start and re-sorted by m_ID after each Add; the cached indices
		/// below are positions in these lists.
		/// </summary>
		List<Mission> m_missionsA;
		List<Mission> m_missionsB;
		List<Mission> m_FTUEMissions;


		/// <summary>
		/// Missions finished during the current run, waiting for StoreCompletedMissionProgress to
		/// award them.
		/// </summary>
		List<Mission> m_CompletedMissions;
        /// <summary>
        /// Cached copies of the saved PlayerState indices. They change only through UpdateIndicies,
        /// not when the PlayerState setters are called.
        /// </summary>
        int m_FTUEMission = 0, m_ChainAMission = 0, m_ChainBMission = 0;
        public bool IsActive()
        {
            return m_active;
        }

        /// <summary>
        /// missionEnded is a bit mask: bit 1 refreshes chain A and bit 2 refreshes chain B, while
        /// the FTUE index is refreshed on every call. For example, 3 (1 | 2) refreshes all three,
        /// and 0 refreshes only the FTUE index.
        /// </summary>
        void UpdateIndicies(int missionEnded)
        {
            m_FTUEMission = PlayerState.Instance.FTUEMission;
            if ((missionEnded & 1) != 0)
                m_ChainAMission = PlayerState.Instance.ChainAMission;
            if ((missionEnded & 2) != 0)
                m_ChainBMission = PlayerState.Instance.ChainBMission;
        }

        /// <summary>
        /// FTUE counts as active while the cached FTUE index points inside the FTUE list. Once the
        /// index passes the end, the regular chains take over, and an empty FTUE list means FTUE is
        /// inactive.
        /// </summary>
        public bool IsFTUEActive()
        {
            if(m_FTUEMission >= 0 && m_FTUEMission < m_FTUEMissions.Count)
                return true;

            return false;
        }

        /// <summary>
        /// Writes the index into the saved state, then refreshes only the cached FTUE index.
        /// </summary>
        public void SetFTUEMission(int index, PlayerStateWriter writer)
        {
            writer.PlayerState.SetFTUEMission(index);
            UpdateIndicies(0);

            // If we have set the mission to zero we assume this is a reset
            if(index == 0)
                ResetMissions();
        }

        public void ResetMissions()
        {
            for(int i=0; i<m_FTUEMissions.Count; i++)
                m_FTUEMissions[i].Reset();

            for(int i=0; i<m_missionsA.Count; i++)
                m_missionsA[i].Reset();

            for(int i=0; i<m_missionsB.Count; i++)
                m_missionsB[i].Reset();
        }


        /// <summary>
        /// Null is ignored. Each mission goes into exactly one list, with the FTUE flag taking
        /// priority over chain A. The mission is deactivated until StartMissions, and the lists are
        /// re-sorted so index lookups follow ID order.
        /// </summary>
        public void Add(Mission mission)
        {
            if(mission != null)
            {
				if (mission.m_IsFTUEMission)
					m_FTUEMissions.Add(mission);
				else if (mission.m_IsChainA)
					m_missionsA.Add(mission);
				else
					m_missionsB.Add(mission);
				
                mission.gameObject.SetActive(false);
                Sort();
            }
        }

        /// <summary>
        /// Sorts each list by m_ID in ascending order; Add calls this every time.
        /// </summary>
        public void Sort()
        {
            m_missionsA.Sort((Mission mission1, Mission mission2) => { return(mission1.m_ID.CompareTo(mission2.m_ID)); });
            m_missionsB.Sort((Mission mission1, Mission mission2) => { return(mission1.m_ID.CompareTo(mission2.m_ID)); });
			m_FTUEMissions.Sort((Mission mission1, Mission mission2) => { return(mission1.m_ID.CompareTo(mission2.m_ID)); });
        }

        /// <summary>
        /// Returns null when the index is at or past the end of the FTUE list.
        /// </summary>
        public Mission GetFTUEMission(int index)
        {
            if(index < m_FTUEMissions.Count)
                return m_FTUEMissions[index];

            return null;
        }

        /// <summary>
        /// During FTUE, chain A's slot holds the current FTUE mission and chain B gets null.
        /// Otherwise it returns the mission at the cached chain index, or null when that index is
        /// past the end of the list.
        /// </summary>
        public Mission GetCurrentMission(bool isChainA)
        {
			if (IsFTUEActive())
			{
				if (isChainA)
				{
					return m_FTUEMissions[m_FTUEMission];
				}
				else
				{
					return null;
				}
			}
            else if(isChainA)
            {
                if(m_ChainAMission < m_missionsA.Count)
                    return m_missionsA[m_ChainAMission];
            }
            else if(m_ChainBMission < m_missionsB.Count)
                return m_missionsB[m_ChainBMission];
            else
                return null;
				
			return null;
        }
        
        /// <summary>
        /// Computes the saved index a chain moves to after a completion, reading PlayerState
        /// directly rather than the cache. Regular chains wrap to 0 past the end: with 5 chain A
        /// missions and ChainAMission 4, the next index is 0. During FTUE, chain A returns the FTUE
        /// index plus one without wrapping, and chain B returns 0.
        /// </summary>
        public int GetNextMissionIndex(bool isChainA)
        {
            if(IsFTUEActive())
            {
                if(isChainA)
                    return PlayerState.Instance.FTUEMission + 1;
                else
                    return 0;
            }
            else if(isChainA)
            {
                int nextMission = PlayerState.Instance.ChainAMission + 1;
                return nextMission >= m_missionsA.Count ? 0 : nextMission;
            }
            int nextMissionChainB = PlayerState.Instance.ChainBMission + 1;
            return nextMissionChainB >= m_missionsB.Count ? 0 : nextMissionChainB;
        }

        /// <summary>
        /// Follows the same wrap rule as GetNextMissionIndex, but uses the cached indices and
        /// returns the mission itself. During FTUE it returns null after the last FTUE mission, and
        /// null for chain B in every case.
        /// </summary>
        public Mission GetNextMission(bool isChainA)
        {
            if(IsFTUEActive())
            {
                if(isChainA)
                {
                    if(m_FTUEMission + 1 < m_FTUEMissions.Count)
                        return m_FTUEMissions[m_FTUEMission+1];
                }
                else
                    return null;
            }
            else if(isChainA)
            {
                int nextMission = m_ChainAMission + 1;
                return m_missionsA[nextMission >= m_missionsA.Count ? 0 : nextMission];
            }
            else
            {
                int nextMission = m_ChainBMission + 1;
                return m_missionsB[nextMission >= m_missionsB.Count ? 0 : nextMission];
            }

            return null;
        }

        /// <summary>
        /// Creates the lists and sorts the criteria before any event or Add can arrive. The
        /// registered event names match the Event_ handlers below.
        /// </summary>
        void Start()
        {
            SortCriteria();
            m_missionsA = new List<Mission>(32);
            m_missionsB = new List<Mission>(32);
			m_FTUEMissions = new List<Mission>(32);

			m_CompletedMissions = new List<Mission>(2);//Most we will have is 2 missions completed at one time

            HLEventDispatch.RegisterInterest("CutsceneFinished", this);

			HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
			HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
        }

		/// <summary>
		/// A new profile starts at the first FTUE mission, with both chains at index 0 and no
		/// progress. Every mission is reset and all three cached indices are refreshed.
		/// </summary>
		void Event_PlayerStateCreated(PlayerStateWriter writer)
		{
			writer.PlayerState.SetFTUEMission(0);
			writer.PlayerState.SetChainAMission(0);
			writer.PlayerState.SetChainBMission(0);

			writer.PlayerState.SetChainAMissionProgress(0);
			writer.PlayerState.SetChainBMissionProgress(0);

            ResetMissions();

            UpdateIndicies(1 | 2);
		}

        /// <summary>
        /// A loaded save already carries its indices, so only the caches are refreshed.
        /// </summary>
        void Event_PlayerStateLoadComplete(PlayerState state)
        {
            UpdateIndicies(1 | 2);
        }

        /// <summary>
        /// Shows the in-game mission overlay again after a cutscene, but only while missions are
        /// running.
        /// </summary>
        void Event_CutsceneFinished()
        {
            if(m_active)
                OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_mission);
        }
        
        /// <summary>
        /// Handles each current mission that is still active: it writes the progress, reloads it
        /// from the player state, and deactivates the mission. Inactive missions are skipped, for
        /// example those already awarded. During FTUE only the chain A slot is touched, and a null
        /// writer makes this do nothing.
        /// </summary>
        public void StoreAllProgress(PlayerStateWriter writer)
        {
            if(writer != null)
            {
                if(IsFTUEActive())
                {
                    Mission mission = GetCurrentMission(true);

                    if(mission.gameObject.activeSelf)
                    {
                        mission.StoreProgress(writer);
                        mission.GetProgressFromPlayerState();
                        mission.gameObject.SetActive(false);
                    }
                }
                else
                {
                    Mission mission = GetCurrentMission(true);
                    
                    if(mission.gameObject.activeSelf)
                    {
                        mission.StoreProgress(writer);
                        mission.GetProgressFromPlayerState();
                        mission.gameObject.SetActive(false);
                    }
                    
                    mission = GetCurrentMission(false);
                    
                    if(mission.gameObject.activeSelf)
                    {
                        mission.StoreProgress(writer);
                        mission.GetProgressFromPlayerState();
                        mission.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Awards each queued mission, deactivates it and advances its chain's saved index, then
        /// clears the queue. If the queue is non-empty and no writer is passed, a temporary writer
        /// is created and disposed at the end.
        /// </summary>
        public void StoreCompletedMissionProgress(PlayerStateWriter writer)
        {
            bool ownWriter = false;

            if( m_CompletedMissions.Count > 0 )
            {
				if(writer == null)
                {
					writer = new PlayerStateWriter("StoreCompletedMissionProgress");
                    ownWriter = true;
                }
            }
            
            for(int i=0; i<m_CompletedMissions.Count; i++)
            {
                Mission mission = m_CompletedMissions[i];
                
                mission.Award(writer);
                mission.gameObject.SetActive(false);
                
                // The cached FTUE index still points at the finished mission. So
                // GetNextMission(true) returns the mission the newly saved index selects, or null
                // if this was the last FTUE mission.
                if(mission.m_IsFTUEMission)
                {
                    writer.PlayerState.SetFTUEMission(PlayerState.Instance.FTUEMission+1);
                    
                    Mission nextMission = GetNextMission(true);

                    if(nextMission)
                        nextMission.Reset();

                    nextMission = GetNextMission(false);

                    if(nextMission)
                        nextMission.Reset();
                }
                else if(mission.m_IsChainA)
                    writer.PlayerState.SetChainAMission(GetNextMissionIndex(true));
                else
                    writer.PlayerState.SetChainBMission(GetNextMissionIndex(false));
                
                // Log the completed mission
                Telemetry.A8_LogMissionComplete(mission);

                // Reset the next mission
                mission = GetNextMission(mission.m_IsChainA);
                
				// The lookup can return null, for example past the last FTUE mission. Unity's
				// implicit bool conversion also treats a destroyed object as false.
				if (mission)
					mission.Reset();
            }
            
            // The queue is cleared after awarding, so a later call cannot award the same mission
            // again.
            m_CompletedMissions.Clear();
            
            if(ownWriter)
            {
                writer.Dispose();
            }
        }

        /// <summary>
        /// Refreshes the cached indices for the chains in missionEnded, ends the run on the current
        /// missions and marks the manager inactive. The chain A slot is dereferenced without a
        /// check, while chain B may be null, as it is during FTUE.
        /// </summary>
        public void ProcessEndRun(int missionEnded)
        {
            UpdateIndicies(missionEnded);

            Mission currentMission = GetCurrentMission(true);
            currentMission.EndRun();

            currentMission = GetCurrentMission(false);
            if (currentMission != null)
            {
                currentMission.EndRun();
            }

            m_active = false;
        }



        /// <summary>
        /// Most recent mission passed to Completed; read by LastCompleteChainA.
        /// </summary>
        Mission LastComplete = null;

        /// <summary>
        /// Queues the mission for awarding at the end of the run and schedules its on-screen
        /// announcement.
        /// </summary>
        public void Completed(Mission m)
        {
            LastComplete = m;
            
            m_CompletedMissions.Add(m);
            StartCoroutine(DelayShowMissionCompleted(LastComplete));
        }

        /// <summary>
        /// Queues the mission for awarding like Completed, but shows nothing and leaves
        /// LastComplete unchanged.
        /// </summary>
        public void Skipped(Mission m)
        {
            m_CompletedMissions.Add(m);
        }

        /// <summary>
        /// Holds back the ShowMissionCompleted event until the run has lasted 4000 ms. For example,
        /// at 1500 ms the wait is (4000 - 1500) / 1000 = 2.5 s. When the run-time rule applies, it
        /// replaces the 4 s delay set for an open ingame_switch overlay.
        /// </summary>
        IEnumerator DelayShowMissionCompleted(Mission mission)
        {
            float delay = 0.0f;
            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_switch))
                delay = 4.0f;

            //wait until 4 sec into run before showing mission completed
            if (PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_Run) < 4000.0f)
                delay = (4000 - PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeRun_Run))/1000.0f;

            if(delay > 0.0f)
                yield return new WaitForSeconds(delay);

            HLEventDispatch.GenerateEvent("ShowMissionCompleted", mission);
        }

        /// <summary>
        /// True from StartMissions until ProcessEndRun; the cutscene handler checks it before
        /// showing the overlay.
        /// </summary>
        bool m_active = false;
        /// <summary>
        /// Returns true when either current mission is complete. If neither is, the run is ended
        /// here for both chains; if one is, ProcessEndRun is not called here.
        /// </summary>
        public bool PrepareForResults()
        {
            bool ret = false;

            Mission currentMission = GetCurrentMission(true);
            if (currentMission != null && currentMission.IsComplete())
                ret = true;

            currentMission = GetCurrentMission(false);
            if (currentMission != null && currentMission.IsComplete())
                ret = true;

            //set both mission chains to in progress for results
            if (!ret)
                ProcessEndRun(1 | 2);

            return ret;
        }

        /// <summary>
        /// Clears the completed queue, marks missions active and starts the current mission in each
        /// slot. During FTUE only the FTUE mission is started.
        /// </summary>
        public void StartMissions()
        {
            m_CompletedMissions.Clear();

            m_active = true;

            if(IsFTUEActive())
            {
                Mission mission = GetCurrentMission(true);

                if(mission != null)
                {
                    mission.StartMission();
                }
            }
            else
            {
                Mission mission = GetCurrentMission(true);

                if(mission != null)
                {
                    mission.StartMission();
                }

                mission = GetCurrentMission(false);

                if(mission != null)
                {
                    mission.StartMission();
                }
            }
        }

        /// <summary>
        /// Completed missions are awarded and deactivated first, so StoreAllProgress then skips
        /// them. With a null writer, only the award step writes anything, through its own temporary
        /// writer.
        /// </summary>
        public void EndMissions(PlayerStateWriter writer)
        {
            StoreCompletedMissionProgress(writer);
            
            StoreAllProgress(writer);
        }

        /// <summary>
        /// Returns true when nothing has been completed yet.
        /// </summary>
        public bool LastCompleteChainA()
        {
			if (LastComplete != null)
                return LastComplete.m_IsChainA;

            return true;
        }

        /// <summary>
        /// Counts the missions flagged Complete across all three lists; total is the sum of the
        /// three list sizes.
        /// </summary>
        public void GetOverallMissionProgress(out int completed, out int total)
        {
			total = m_missionsA.Count + m_missionsB.Count + m_FTUEMissions.Count;
            completed = 0;
			for (int i = 0; i < m_FTUEMissions.Count; i++)
			{
				completed += m_FTUEMissions[i].Complete ? 1 : 0;
			}
            for (int i = 0; i < m_missionsA.Count; i++)
            {
                completed += m_missionsA[i].Complete ? 1 : 0;
            }
			for (int i = 0; i < m_missionsB.Count; i++)
			{
				completed += m_missionsB[i].Complete ? 1 : 0;
			}
        }
		//TOOL HELPERS ONLY	
		public void AddNewCriteria()
		{
			// The key comes from the current count, for example "criteria_5" when 5 criteria
			// exist. AddCriteria replaces any criterion with an equal key.
			AddCriteria(new MissionCriteria("criteria_" + NumCriteria.ToString()));
		}
		public void SortCriteria()
		{
			if (m_criteria != null)
			{
				Array.Sort<MissionCriteria>(m_criteria);
			}
		}
		public string GetCriteriaKey(int criteriaIndex)
		{
			if ((criteriaIndex >= 0) && (criteriaIndex < m_criteria.Length))
				return m_criteria[criteriaIndex].Key;
			else
				return null;
		}
		/// <summary>
		/// Returns null for out-of-range indices, including the negative result of a failed binary
		/// search.
		/// </summary>
		public MissionCriteria GetCriteriaByIndex(int criteriaIndex)
		{
			if ((criteriaIndex >= 0) && (criteriaIndex < m_criteria.Length))
				return m_criteria[criteriaIndex];
			else
				return null;
		}
		/// <summary>
		/// Binary-searches with a key-only probe, so the array must be sorted by key. A missing key
		/// gives a negative index and so returns null.
		/// </summary>
		public MissionCriteria FindMissionCriteria(string keyValue)
		{
			if (m_criteria != null)
			{
				MissionCriteria refObj = new MissionCriteria(keyValue);
				int index = Array.BinarySearch<MissionCriteria>(m_criteria, refObj);
				return GetCriteriaByIndex(index);
			}
			return null;
		}

        /// <summary>
        /// Scans for the first criterion of the given type. When none matches, i ends at the array
        /// length and the lookup returns null.
        /// </summary>
        public MissionCriteria FindMissionCriteriaByType(MissionCriteria.CriteriaType criteriaType)
        {
            if (m_criteria != null)
            {
                int i = 0;

                for (; (i < m_criteria.Length && m_criteria[i].Type != criteriaType); i++);
                return GetCriteriaByIndex(i);
            }
            return null;
        }

		/// <summary>
		/// A criterion with an equal key is replaced in place; any other is appended at the end.
		/// After an append the array is unsorted until SortCriteria runs, so binary searches can
		/// miss entries until then. A null array becomes a one-element array.
		/// </summary>
		public void AddCriteria(MissionCriteria criteria)
		{
			if (m_criteria != null)
			{
				int index = Array.BinarySearch<MissionCriteria>(m_criteria, criteria);
				if (index < 0)
				{
					int oldLength = m_criteria.Length;
					MissionCriteria[] newCriteriaArray = new MissionCriteria[oldLength + 1];
					m_criteria.CopyTo(newCriteriaArray, 0);
					m_criteria = newCriteriaArray;
					m_criteria[oldLength] = criteria;
				}
				else
				{
					m_criteria[index] = criteria;
				}
			}
			else
			{
				m_criteria = new MissionCriteria[1];
				m_criteria[0] = criteria;
			}
		}

		public bool RemoveCriteria(MissionCriteria criteria)
		{
			// Copies the entries before and after the match into an array one shorter. For
			// example, removing index 1 of 4 copies 1 entry before and 2 after. Returns false when
			// the key is not found.
			int index = Array.BinarySearch<MissionCriteria>(m_criteria, criteria);
			if ((index >= 0) && (index < m_criteria.Length))
			{
				MissionCriteria[] newCriteriaArray = new MissionCriteria[m_criteria.Length - 1];
				if (index > 0)
				{
					Array.ConstrainedCopy(m_criteria, 0, newCriteriaArray, 0, index);
				}
				if (index < (m_criteria.Length - 1))
				{
					Array.ConstrainedCopy(m_criteria, index + 1, newCriteriaArray, index, m_criteria.Length - 1 - index);
				}

				m_criteria = newCriteriaArray;
			
				return true;
			}
			else return false;
			
		}
    }
}
