/*
 * Collects DailyLoginBonus objects in ascending Order and tracks whether today's bonus is still
 * claimable. Start subscribes to player-state events and polls until the server time is known.
 * UpdateTrustedClaimDay runs on both the time and load paths but only decides once both have
 * arrived, in either order, by comparing the boot day with the saved last-claim day. ClaimBonuses
 * sends the current day's rewards to the inbox, advances the saved day with wrap-around, and
 * stores the claim time. The list order is what turns a saved day number into a reward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static HLTime;
using SonicDash.Inventory;
using SonicDash.FTUE;
using SonicDash.UI;
using System;

namespace SonicDash.Player
{
    public class
        DailyLoginBonusManager
        : MonoSingleton<DailyLoginBonusManager>
    {
        /// <summary>
        /// Returned by GetClaimStatus to tell whether a day's bonus is claimed, claimable next, or
        /// still locked.
        /// </summary>
        public enum
            ClaimStatus
        {
            claimed,
            unlocked_claim,
            locked_claim
        }

        //==============================================================================
        private HLDateTime              m_bootTime              = null;
        /// <summary>
        /// Set only by HLTimeInitialised and gates UpdateTrustedClaimDay, so no day comparison
        /// happens before server time is known.
        /// </summary>
        private bool                    m_bootTimeValid         = false;
        /// <summary>
        /// Set only when a saved player state has finished loading.
        /// </summary>
        private bool                    m_playerStateValid      = false;

        // unsorted - collection of login bonuses
        private List<DailyLoginBonus>   m_dailyLoginBonuses     =   null;
        /// <summary>
        /// Blocks the dialog in ShowDailyLoginBonusScreen while true; UpdateTrustedClaimDay sets it
        /// true first and clears it only after confirming a new calendar day.
        /// </summary>
        private bool                    m_bonusClaimedToday     =   false;

        //==============================================================================
        protected virtual void  
            Start()
        {
            m_dailyLoginBonuses = new List<DailyLoginBonus>(16);
            // Event_PlayerStateCreated and Event_PlayerStateLoadComplete below carry the same
            // names as these events.
            HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);

            m_bootTimeValid = false;
            m_playerStateValid = false;

            // Both validity flags are reset before polling starts, so the boot-time and load paths
            // can finish in either order.
            StartCoroutine(WaitOnHLTime());
        }

        //==============================================================================
        public static IEnumerator
            WaitOnHLTime()
        {
            // Yields once per frame until the server has been contacted.
            while (HLTime.ServerContacted == false)
            {
                yield return null;
            }
            // Goes through the singleton instance because this coroutine is static.
            MonoSingleton<DailyLoginBonusManager>.Instance.HLTimeInitialised();
        }

        //==============================================================================
        public void 
            ShowDailyLoginBonusScreen()
        {
            // The dialog needs an unclaimed day, the second-character tutorial phase completed,
            // and at least one run this session.
            if( false == m_bonusClaimedToday && true == FTUEManager.Instance.IsPhaseComplete( FTUEManager.Phase.FTUE_Run_With_Second_Character ) && MonoSingleton<PlayerStats>.Instance.GetStat( PlayerStats.Stat.NumberOfRuns_Session ) >= 1 )
            {
                DialogSystem.Instance.ShowPage( DialogPageIdentifier.daily_login_bonus, null, null);
            }
        }

        //==============================================================================
        public void
            WarnAboutUntrustedTime()
        {
            DialogGeneralInformation.DisplayProperties dp = new DialogGeneralInformation.DisplayProperties();
            dp.m_confirmationCallback = null;
            dp.m_titleID = Lorsalio.Localisation.LanguageStringIdentifier.TRUSTED_TIME_TITLE;
            dp.m_informationLabelID = Lorsalio.Localisation.LanguageStringIdentifier.TRUSTED_TIME_INFO;
            dp.m_confirmationLabelID = Lorsalio.Localisation.LanguageStringIdentifier.None;
            dp.m_negativeButtonLabelID = Lorsalio.Localisation.LanguageStringIdentifier.None;
            dp.m_positiveButtonLabelID = Lorsalio.Localisation.LanguageStringIdentifier.ACTION_OK;
            dp.m_negativeButtonEnabled = false;
            dp.m_closeButtonEnabled = false;
            DialogGeneralInformationHelper.OpenDialogGeneralInformation(dp, true);
        }

        //==============================================================================
        public void
			ClaimBonuses()
		{
            // give player the bonus associated with the relivant prize.
            if (PlayerState.Instance.LastClaimedDay >= 0 && PlayerState.Instance.LastClaimedDay < m_dailyLoginBonuses.Count)
            {
                // LastClaimedDay acts as a zero-based index into the sorted list, so a fresh state
                // with day 0 pays the lowest-Order bonus.
                Reward[] rewards = m_dailyLoginBonuses[PlayerState.Instance.LastClaimedDay].Rewards;
	            for (int i = 0; i < rewards.Length; ++i)
				{
					InboxManager.Instance.AddItem( Lorsalio.Localisation.LanguageStringIdentifier.INBOX_DAILY_PRIZE, Lorsalio.Localisation.LanguageStringIdentifier.INBOX_DAILY_LOGIN, rewards[i].ProductID, rewards[i].RewardInteger );					
	            }	
			}

            m_bonusClaimedToday = true;

            // With 7 bonuses, a LastClaimedDay of 6 becomes 7 and wraps to 0, restarting the
            // cycle.
            int newClaimedDay = PlayerState.Instance.LastClaimedDay + 1;
            if (newClaimedDay >= m_dailyLoginBonuses.Count)
            {
                newClaimedDay = 0;
            }

            // The new day and current time are written inside the writer's scope so they are saved
            // together with its disposal.
            using ( PlayerStateWriter writer = new PlayerStateWriter( "DailyLoginBonusClaimBonus" ) )
            {
                HLDateTime currentTime = HLTime.GetCurrentTime();
                writer.PlayerState.SetLastClaimDetails(newClaimedDay,currentTime);
            }
		}
		
		//==============================================================================
		public void
            Add(DailyLoginBonus dailyLoginBonus)
		{
			m_dailyLoginBonuses.Add( dailyLoginBonus );
            // Re-sorting on every add keeps the list ordered by Order whatever order the bonus
            // objects run Start in.
            Sort();
		}

        //==============================================================================
        public ClaimStatus
            GetClaimStatus(GameObject gameObject, int claimDay)
        {
            // claimDay is one-based: with LastClaimedDay 2, days 1 and 2 are claimed, day 3 is
            // claimable and day 4 onward is locked.
            if (claimDay <= PlayerState.Instance.LastClaimedDay)
            {
                return ClaimStatus.claimed;
            }
            else if ((claimDay - PlayerState.Instance.LastClaimedDay) == 1)
            {
                return ClaimStatus.unlocked_claim;
            }
            else
            {
                return ClaimStatus.locked_claim;
            }
        }

        //==============================================================================
		public string[]
            GetRewardProductIdsForDay(int claimDay)
        {
			// Converts the one-based day to a list index; days outside the list return null
			// instead of an array.
			int index = claimDay - 1;
            if (index < 0 || index >= m_dailyLoginBonuses.Count)
            {
				return null;
            }

			int numRewards = m_dailyLoginBonuses[index].Rewards.Length;
			string[] returnValue = new string[numRewards];
			for (int i = 0; i < numRewards; ++i)
			{
				returnValue[i] = m_dailyLoginBonuses[index].Rewards[i].ProductID;
			}
			
			return returnValue;
        }
		
		public int[]
            GetDailyPrizeTotals()
        {
			// Each slot holds only the first reward's amount; a bonus with no rewards would leave
			// its slot at 0.
			int[] result = new int[m_dailyLoginBonuses.Count];
			for (int i = 0; i < m_dailyLoginBonuses.Count; ++i)
            {
				if (m_dailyLoginBonuses[i].Rewards.Length > 0)
				{
					result[i] = m_dailyLoginBonuses[i].Rewards[0].RewardInteger;
				}
            }
			return result;
        }
		
        //==============================================================================
        public void
            Debug_FakeLoginYesterday()
        {
            using ( PlayerStateWriter writer = new PlayerStateWriter("DailyLoginBonusFakeLogin") )
            {
                // Uses m_bootTime, which is set by HLTimeInitialised or Event_PlayerStateCreated,
                // and keeps its trusted flag.
                HLDateTime yesterdayTime = new HLDateTime(m_bootTime.CurrentTime.Subtract(TimeSpan.FromDays(1)), m_bootTime.IsTrustedTime);
			
                writer.PlayerState.SetLastClaimDetails(PlayerState.Instance.LastClaimedDay, yesterdayTime);
            }

            // Re-enables the dialog directly, since UpdateTrustedClaimDay is not rerun here.
            m_bonusClaimedToday = false;
        }

        //==============================================================================
        // Local methods
        //==============================================================================
        private void
            Sort()
		{
            m_dailyLoginBonuses.Sort(delegate(DailyLoginBonus bonus1, DailyLoginBonus bonus2)
            {
                // Ascending by Order; List.Sort does not keep equal orders in their original
                // sequence.
                return bonus1.Order.CompareTo(bonus2.Order);
			});
        }

        //==============================================================================
        private void Event_PlayerStateCreated(PlayerStateWriter writer)
        {
            // A new player state gets day 0 and a last claim exactly one day before now, so the
            // calendar-day check treats today as unclaimed.
            m_bootTime = HLTime.GetCurrentTime();
            HLDateTime lastClaimTime = new HLDateTime( m_bootTime.CurrentTime.Subtract( TimeSpan.FromDays( 1 ) ), m_bootTime.IsTrustedTime );
            writer.PlayerState.SetLastClaimDetails(0, lastClaimTime); // Start at day 1
        }

        //==============================================================================
        private void Event_PlayerStateLoadComplete(PlayerState state)
        {
            m_playerStateValid = true;
            // Marks the state ready and retries, since boot time may already have arrived.
            UpdateTrustedClaimDay();
        }

        //==============================================================================
        private void HLTimeInitialised()
        {
            // Boot time is read once and reused for every later day comparison until
            // HLTimeInitialised or Event_PlayerStateCreated replaces it.
            m_bootTime = HLTime.GetCurrentTime();
            m_bootTimeValid = true;
            UpdateTrustedClaimDay();
        }

        //==============================================================================
        private void UpdateTrustedClaimDay()
        {
            // We don't know if we've claimed today, because we don't know what today is!
            // so we block it until we know whether it is a trusted time or not
            m_bonusClaimedToday = true;

            if (m_bootTimeValid == false)
            {
                // we haven't booted yet, so don't evaluate this
                return;
            }

            if (m_playerStateValid == false)
            {
                // this function is called more than once. Sometimes playerstate is valid, sometimes it isn't
                return;
            }

            if (PlayerState.Instance == null)
            {
                // can't be sure when these events were triggered. By the time this is relevant, playerstate
                // certainly should have been created.
                return;
            }

            PlayerState playerState = PlayerState.Instance;

            HLDateTime currentTime = m_bootTime;
            DateTime lastClaimTime = playerState.LastClaimDate.CurrentTime;
            // The day is compared only if either timestamp is trusted; otherwise the connection
            // prompt is raised and the bonus stays blocked.
            if( currentTime.IsTrustedTime || playerState.LastClaimDate.IsTrustedTime )
            {
                // Compares calendar dates, not elapsed hours: a claim at 23:59 followed by a boot
                // at 00:01 the next day unlocks a new bonus.
                if (currentTime.CurrentTime.Year != lastClaimTime.Year || currentTime.CurrentTime.DayOfYear != lastClaimTime.DayOfYear)
                {
                    m_bonusClaimedToday = false;
                }
            }
            else
            {
                ServerDispatch.EnsureConnectionNotifyUser( null );
            }
        }
    }
}
