using UnityEngine;

namespace SonicDash.Events
{
	public class Event
	{
		public Event(EventDefinition definition)
		{
			m_definition = definition;
			// Listening to runs starts on construction and stops when ConcludeEvent marks the
			// event finished. Each Event instance therefore receives run events until it
			// concludes.
			HLEventDispatch.RegisterInterest("EndRunning", this);
			HLEventDispatch.RegisterInterest("StartRunning", this);
		}

		private int m_rankAtStart = -1;
		
		private int m_rewardProgress;
		public EventDefinition.Classification EventClassification { get { return m_definition.EventClassification; } }
		public EventDefinition Def { get { return m_definition; } }
		public string Title { get {  return m_definition.Title;	} }
		public string Info
		{ 
			get
			{
				if (Lorsalio.Localisation.HLLanguage.Strings != null)
				{
					string localisedInfo = null;
					if (string.IsNullOrEmpty(m_definition.Info))
					{
						if (m_definition.Criteria != null)
						{
							// Default to an info string based upon the criteria
							localisedInfo = Lorsalio.Localisation.HLLanguage.Strings.GetString(m_definition.Criteria.InfoStringId);
						}
					}
					else
					{
						// Check to see if a language string has been specified
						try
						{
							// Enum.Parse throws when Info is not the name of a language
							// identifier. The catch then treats Info as literal text.
							var stringId = (Lorsalio.Localisation.LanguageStringIdentifier)System.Enum.Parse(typeof(Lorsalio.Localisation.LanguageStringIdentifier), m_definition.Info);
							localisedInfo = Lorsalio.Localisation.HLLanguage.Strings.GetString(stringId);
						}
						catch 
						{
							// Not a language string, so just use with info as entered into the data definition
							localisedInfo = m_definition.Info;
						}
					}

					if (localisedInfo != null)
					{
						// Load and format the string
						return string.Format(localisedInfo, m_definition.Target);
					}
				}


				// Otherwise just return the formatted criteria info string
				return m_definition.Info;
			}
		}
		public Sprite Image { get {
				if (m_bannerImage != null)
				{
					return m_bannerImage;
				}
				if (m_definition.Criteria != null)
				{
					return m_definition.Criteria.Image;
				}
				return null;
			}
		}
		public Sprite RankIcon { get { return m_rankImage; } }
		public long Target { get { return m_definition.Target; } }
		public int Cost { get { return m_definition.Cost; } }
		public int EventId { get { return m_definition.EventId; } }
		public int RankAtStart { get { return m_rankAtStart; } }
		public string BannerImageName { get { return m_definition.BannerImage; } }
		public string LatestReward { get { return m_latestReward; } }
		public bool PromotionConfirmed { get { return m_promotionConfirmed; } }
		public System.TimeSpan Duration { get { return m_definition.Duration; } }
		public bool Enrolled
		{
			get { return m_enrolled; }
			private set { m_enrolled = value; }
		}
		public bool IsOpen { get { return m_definition.IsOpen; } }
		public bool ShowInterstitial { get { return m_definition.ShowInterstitial; } }

		public void Update()
		{
			if (!HasFinished())
			{
				// Update progress for events where it needs to be determined externally
				if (m_definition.EventClassification == EventDefinition.Classification.Global)
				{
					// Increase progress over time
					m_globalProgress += m_globalVelocity / 3600.0f * Time.deltaTime;
				}

				
				
				if (m_enrolled)
				{					
					// m_rewardProgress is the stage count snapshotted at run start, or at the last
					// pop-up. Only the stages newly crossed are reported and announced. A jump of
					// several stages in one frame gives a single pop-up and one report of the full
					// count.
					int thresholds = GetNumProgressRewardsCompleted();
					if (thresholds > m_rewardProgress)
					{
						int numberAcheived = thresholds - m_rewardProgress;

						// Send a quantity of thresholds passed to the server for analytic purposes
						MonoSingleton<ServerDispatchEvents>.Instance.AddGoalsReached(numberAcheived);

						m_rewardProgress = thresholds;

						string title = string.Empty;
						string info = string.Empty;

						// Generate a hud event to do a popup
						title = string.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.EVENT_STAGE_COMPLETE_HUD), m_rewardProgress);

						// Check to see if the definition specified a different hud info string
						string localisedInfo = null;
						if (string.IsNullOrEmpty(m_definition.Info))
						{
							if (m_definition.Criteria != null)
							{
								// Default to an info string based upon the criteria
								localisedInfo = Lorsalio.Localisation.HLLanguage.Strings.GetString(m_definition.Criteria.InfoStringId);
							}
						}
						else
						{
							// Check to see if a language string has been specified
							try
							{
								var stringId = (Lorsalio.Localisation.LanguageStringIdentifier)System.Enum.Parse(typeof(Lorsalio.Localisation.LanguageStringIdentifier), m_definition.Info);
								localisedInfo = Lorsalio.Localisation.HLLanguage.Strings.GetString(stringId);
							}
							catch
							{
								// Not a language string, so just use with info as entered into the data definition
								localisedInfo = m_definition.Info;
							}
						}

						if (localisedInfo != null)
						{
							// Load and format the string
							info = string.Format(localisedInfo, m_definition.ProgressRewards[m_rewardProgress - 1].Threshold);
						}

                        bool eventIsSpecial = false;
                        switch (m_definition.EventClassification)
                        {
                            case EventDefinition.Classification.Progress:
                            case EventDefinition.Classification.Daily:
                            case EventDefinition.Classification.Global: { break; }
                            default: { eventIsSpecial = true; break; }

                        }
                        // Stage pop-ups are only raised for Progress, Daily and Global events. Any
                        // other classification only reports the goals to the server.
                        if (!eventIsSpecial)
                        {
                            HLEventDispatch.GenerateEvent("ShowEventCompleted", title, info);
                        }
					}
				}


				// Expiry is checked even when the event is not enrolled, so closed events still
				// conclude while the player is in the menus.
				if (HasExpired())				
				{
					ConcludeEvent(true);
				}
				// Generate a hurry up pop up shortly before the event closes
				else if (SonicDash.UI.MenuSystem.Instance.CurrentPage != null && SonicDash.UI.MenuSystem.Instance.CurrentPage.Identifier.Equals(MenuPageIdentifier_event_Name) && SonicDash.UI.DialogSystem.Instance.Empty)
				{
					// Because this is being re-evaluated every frame, the timeRemaining value has a high precision
					// And it wont always be exactly HURRY_UP time when this is tested.
					// So it is false if already in HURRY_UP_TIMING range, to prevent the hurry up pop up showing again
					System.TimeSpan timeRemaining = TimeRemaining;
					// The test runs every frame, so it only matches a 0.25 second window just
					// below the warning time. With a warning time of 60, the pop-up fires while
					// between 59.75 and 60 seconds remain. It is not shown again once the time has
					// dropped below that window.
					if (timeRemaining.TotalSeconds < EventsController.Instance.EventHurryUpWarningTime && timeRemaining.TotalSeconds > (EventsController.Instance.EventHurryUpWarningTime - 0.25f))
					{
						SonicDash.UI.Content.EventPopUp.ShowNext(SonicDash.UI.Content.EventPopUp.PopUpType.HurryUp);
						SonicDash.UI.OverlaySystem.Instance.ShowPage(SonicDash.UI.OverlayPageIdentifier.event_pop_up);
					}
				}
			}
		}

		public void Enrol()
		{
			m_enrolled = true;

			if (m_definition.EventClassification == EventDefinition.Classification.Ranking)
			{
				// Zero progress always true for ranking events, when enrolling event start
				m_progress = 0;
			}
            // The current position is stored before the run, so RankingChange can compare against
            // it afterwards.
            StoreLeaderboardPosition();

			// Cache the player's rank at the time of enrolment.
			if (m_rankAtStart == -1)
			{
				m_rankAtStart = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank;
			}


			// Check the default team
			m_currentCharacterType = MonoSingleton<SonicDash.Player.Team>.Instance.CurrentCharacterType;
			if (m_definition.RequiredCharacter != SonicDash.Constants.CharacterDefines.Type.None)
			{
				// Swap notifications are only needed when progress is limited to one character.
				// Enrol runs before every run, so any earlier registration is dropped first.
				HLEventDispatch.UnregisterInterest("TeamSwapCharacterSelected", this);
				HLEventDispatch.RegisterInterest("TeamSwapCharacterSelected", this);
			}

			if (m_definition.Criteria != null)
			{
				// Store the progress at start
				m_storedProgress = m_definition.Criteria.GetStartingProgress();
			}
			m_storedScore = 0;
		}

		public bool IsEligible()
		{
			// The required character has to be in character slot 1.
			if (m_definition.RequiredCharacter != SonicDash.Constants.CharacterDefines.Type.None && PlayerState.Instance.CharacterSlots[1] != (int)m_definition.RequiredCharacter)
			{
				return false;
			}
			// The XP level is compared as level + 1 against RequiredXP.
			if (PlayerState.Instance.GetXPLevel + 1 < m_definition.RequiredXP)
			{
				return false;
			}

			return true;
		}

		private void ConcludeEvent(bool expired)
		{			
			// Nothing is concluded while a run is active. m_finished stays false, so Update
			// retries this on later frames until the run has ended.
			if (!m_finished && !SonicDash.Track.TracksManager.Instance.IsRunning)
			{

				// Stop listening for run events because we don't want to chuck out any progress anymore, events done for this instance
				m_finished = true;
				HLEventDispatch.UnregisterInterest("EndRunning", this);
				HLEventDispatch.UnregisterInterest("StartRunning", this);
				HLEventDispatch.UnregisterInterest("TeamSwapCharacterSelected", this);

				if(expired && SonicDash.UI.DialogSystem.Instance.Empty && SonicDash.UI.MenuSystem.Instance.CurrentPage != null && SonicDash.UI.MenuSystem.Instance.CurrentPage.Identifier.Equals(SonicDash.UI.MenuPageIdentifier.Events_Info.ToString()))
				{
					if(SonicDash.UI.Content.EventInfo.Event == this)
					{
						SonicDash.UI.Content.EventPopUp.ShowNext(SonicDash.UI.Content.EventPopUp.PopUpType.TimesUp);

						SonicDash.UI.OverlaySystem.Instance.ShowPage(SonicDash.UI.OverlayPageIdentifier.event_pop_up);
					}
				}


				// Trigger a refresh event data call

				// Add extra delay. Random between 256 and 384 seconds
				float delay = 256.0f + UnityEngine.Random.Range(0.0f, 128.0f);			
				
				// Trigger a delayed refresh. Shows spinner before refreshing
				MonoSingleton<EventsController>.Instance.DelayedRefreshEventData(EventId, delay, true);
			}

			// Trigger event finished check
			if (EventsController.Instance.HasEnteredEvent(EventId))
			{
				// This is set on every call for an entered event, even when the event was already
				// concluded.
				EventsController.Instance.AskToEnableEventFinishNotification = true;
			}
		}

		public void StoreLeaderboardPosition()
		{
			// Track the position in the leader board we are now, so that we can notify the user if that changes
			if (m_leaderboard != null)
			{
				m_currentLeaderboardPosition = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
			}
		}

		private static string SaveProperty_EventProgress = "Event_Progress";
		private static string SaveProperty_EventRankAtStart = "Event_RankAtStart";

		void Event_StartRunning()
		{
			if (m_enrolled)
			{
				// Record the currently running event
				EventsController.Instance.LastActiveEvent = this;
				m_running = true;

				// Take a snapshot of the number of rewarded progressions so we have something to compare after the event
				m_rewardProgress = GetNumProgressRewardsCompleted();
			}
		}
		
		void Event_EndRunning(PlayerStateWriter writer, string reason)
		{
			// Any end reason other than "Cancelled" counts as a completed run.
			bool runCompleted = !reason.Equals("Cancelled");

			if (m_enrolled)
			{
				m_running = false;

				// Only count the run as having taken place if it wasn't cancelled
				if (runCompleted)
				{
					switch(m_definition.EventClassification)
					{
						case EventDefinition.Classification.Daily:
						{
							PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DailyEventPlayed, 1);
							break;
						}
						case EventDefinition.Classification.Progress:
						{
							PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.ProgressEventPlayed, 1);
							break;
						}
						case EventDefinition.Classification.Global:
						{
							PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.GlobalEventPlayed, 1);
							break;
						}
						case EventDefinition.Classification.Ranking:
						{
							PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RankingEventPlayed, 1);
							break;
						}
					}

					// The first event play time is only written once, while it still holds
					// DateTime.MinValue.
					if (PlayerState.Instance.FirstEventPlayTime == System.DateTime.MinValue)
					{
						writer.PlayerState.SetFirstEventPlayTime(System.DateTime.Now);
					}


					// Report the change in progress to the server					
					long progSinceRunStart = 0;
					if (m_definition.Criteria != null)
					{
						// This uses the same baseline formula as ProgressEstimate, so the server
						// receives only the progress earned since enrolment. For example, criteria
						// 1350, baseline 1200 and banked 40 report 190.
						progSinceRunStart = m_definition.Criteria.GetProgress() - m_storedProgress + m_storedScore;
					}

					CTNetTypes.EventScoreReport eventScoreReport = new CTNetTypes.EventScoreReport();
					eventScoreReport.EventId = EventId;
					eventScoreReport.Score = progSinceRunStart;
					eventScoreReport.Snapshot = SonicDash.Gameplay.Scoring.Instance.GetStartingTeamSnapshot().toServerSnapshot();

					writer.AttachEventScoreData(eventScoreReport);


					// Add to list of "entered" events in playerstate
					writer.PlayerState.AddEnteredEvent(EventId);
					SetupNotifications();

					// Final update to progress -- save out just for backup. Server will eventually have correct value.
					m_progress += progSinceRunStart;
					if (m_definition.EventClassification == EventDefinition.Classification.Global)
					{
						// For global events, also add to the global progress
						m_globalProgress += progSinceRunStart;
					}
					EventsController.Instance.EventRunEnded = this;



					if (m_leaderboard == null)
					{
						// Ranking and Daily events get a local board on the first finished run, so
						// the score shows before the server replies.
						if (EventClassification == EventDefinition.Classification.Ranking || EventClassification == EventDefinition.Classification.Daily)
						{
							m_leaderboard = new EventLeaderboard();
						}
					}


					// Update leaderboard if exists
					if (m_leaderboard != null)
					{
						// Most accurate way is to ask the server, but this is here as a backup for until that value is back from the server
						m_leaderboard.UpdateScore(ServerDispatch.SafeLocalPlayerID, m_progress, "-");
					}
					else if (EventClassification != EventDefinition.Classification.Global && EventClassification != EventDefinition.Classification.Ranking && m_progress >= m_definition.Target)
					{
						// Refresh data to see will the target is true or not
						ConcludeEvent(false);
					}

					// Dispatch an event that an event run has ended - so that the interstitial can be trigger!
					HLEventDispatch.GenerateEvent("OnEventCompleted");
				}
				else
				{
					// Run cancelled. Reset stored baseline so next run will report from scratch.
					m_storedScore = 0;
				}
				// Enrolment lasts for a single run. It is cleared on every run end, cancelled or
				// not, so Enrol must be called again before the next run.
				m_enrolled = false;
			}
		}

		public void CloseEvent()
		{
			m_definition.CloseEvent();

			ConcludeEvent(true);
		}
		
		public bool HasExpired()
		{
			if (m_definition.IsClosed)
			{
				return true;
			}

			return (HLTime.GetCurrentTime().CurrentTime.CompareTo(m_definition.Expiry) > 0);
		}

		public bool HasFinished()
		{
			return m_finished || m_definition.IsClosed;
		}

		public bool HasStarted()
		{
			return m_definition.IsOpen && m_definition.TimeUntilStart.TotalMilliseconds <= 0;
		}

		public System.TimeSpan TimeRemaining 
		{
			get
			{
				return (m_definition.Expiry - HLTime.GetCurrentTime().CurrentTime);
			}
		}
		public System.TimeSpan TimeUntilStart { get { return m_definition.TimeUntilStart; } }

		public string TimeRemainingSimple()
		{
			if (m_definition.IsClosed)
			{
				// Can sometimes be true after expired (above statement) due to connection issues
				return Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_TIME_EXPIRED);
			}
			else
			{
				System.TimeSpan duration = TimeRemaining;

				// More than one day uses a days format. Exactly one day uses a separate format
				// without a day count. Under a day, hours, minutes and seconds are shown.
				if (duration.Days > 1)
				{
					string format = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAYS_LEFT_SIMPLE);
					string result = string.Format(format, duration.Days, duration.Hours, duration.Minutes, duration.Seconds);
					return result;
				}
				else if (duration.Days == 1)
				{
					string format = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_1DAY_LEFT_SIMPLE);
					string result = string.Format(format, duration.Hours, duration.Minutes, duration.Seconds);
					return result;
				}
				else if (duration.TotalSeconds > 0)
				{
					string format = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_TIME_LEFT_SIMPLE);
					string result = string.Format(format, duration.Hours, duration.Minutes, duration.Seconds);
					return result;
				}
			}
			
			// An empty string is returned once the remaining time is zero or negative but the
			// definition is not yet closed.
			return string.Empty;
		}

		public string TimeStatus()
		{
			if (m_definition.IsClosed)
			{
				// Can sometimes be true after expired (above statement) due to connection issues
				return Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_TIME_EXPIRED);
			}
			else
			{
				System.TimeSpan duration = m_definition.TimeUntilStart;
				// Before the start, a countdown to the start is shown instead of the time left.
				if (duration.TotalMilliseconds > 0)
				{
					if (duration.Days > 1)
					{
						string format = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAYS_START);
						string result = string.Format(format, duration.Days, duration.Hours, duration.Minutes, duration.Seconds);
						return result;
					}
					else if (duration.Days == 1)
					{
						string format = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_1DAY_START);
						string result = string.Format(format, duration.Hours, duration.Minutes, duration.Seconds);
						return result;
					}
					else
					{
						string format = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_TIME_START);
						string result = string.Format(format, duration.Hours, duration.Minutes, duration.Seconds);
						return result;
					}
				}

				duration = TimeRemaining;

				if (duration.Days > 1)
				{
					string format = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_DAYS_LEFT);
					string result = string.Format(format, duration.Days, duration.Hours, duration.Minutes, duration.Seconds);
					return result;
				}
				else if (duration.Days == 1)
				{
					string format = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_1DAY_LEFT);
					string result = string.Format(format, duration.Hours, duration.Minutes, duration.Seconds);
					return result;
				}
				else if (duration.TotalSeconds > 0)
				{
					string format = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_TIME_LEFT);
					string result = string.Format(format, duration.Hours, duration.Minutes, duration.Seconds);
					return result;
				}

				// for bosses, when event has expired
                string status = string.Empty;
                // An expired event that was entered, other than a Daily event, shows a waiting
                // label while results are pending.
                if (EventClassification != EventDefinition.Classification.Daily && EventsController.Instance.HasEnteredEvent(EventId))
                {
                    status = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_TIME_WAITING);
                }
                else
                {
                    status = Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_TIME_EXPIRED);
                }
			
				return status;
			}
		}

		public int Progress { get { return (int)ProgressEstimate; } }

		public float PercentageComplete()
		{
			// The percentage is capped at 100, because progress may exceed the target.
			return System.Math.Min(100.0f, (((float)ProgressEstimate / (float)m_definition.Target) * 100.0f));
		}

		// Returns the score this player achieved during the event. 
		// This only applies to ranking events, will otherwise just return 0
		public int GetLocalPlayerScore()
		{
			if (m_leaderboard != null)
			{
				int index = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
				// GetRanking is treated as 1-based, with 0 meaning the player is not on the board.
				// The score lookup uses the 0-based index pos - 1.
				if (index > 0 && index <= m_leaderboard.GetNumEntries())
				{
					return (int)m_leaderboard.GetUserScore(index - 1);
				}
			}
			return 0;
		}


		public void LocalPlayerRanking(out int position, out int total)
		{
			position = 0;
			total = 0;
			if (EventClassification == EventDefinition.Classification.Global)
			{
				if (m_segments != null)
				{
					total = m_segments.GetNumEntries();
					// CalcSegment is 0-based, so 1 is added to make the displayed position
					// 1-based.
					position = 1 + m_segments.CalcSegment(ProgressEstimate);
				}
			}
			else
			{
				if (m_leaderboard != null)
				{
					total = m_leaderboard.GetNumEntries();
					position = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
				}
			}
		}

		public int GetNumEntriesInLeaderboard()
		{
			int total = 0;
			if (EventClassification == EventDefinition.Classification.Global)
			{
				if (m_segments != null)
				{
					total = m_segments.GetNumEntries();
				}
			}
			else
			{
                if (m_leaderboard != null)
				{
					total = m_leaderboard.GetNumEntries();
				}
			}
			return total;
		}

		public int RankingChange()
		{		
			if (m_leaderboard != null)
			{
				int pos = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);

				// Calculate the change in rank
				// If the player was unranked before, and has done a short play, don't display clouds which suggest player lost ranking
				// We will treat them to an entry movement event
				if (m_currentLeaderboardPosition == 0 && pos > 0)
				{
					return 1;
				}

				// Therwise, calculate it normally
				int change = m_currentLeaderboardPosition - pos;

				return change;
			}

			// No leaderboard, treat as unchanged (displays a cross)
			return 0;
		}

		// Get the position at which local player would be rewarded
		public int GetPromotionRank()
		{
			if (m_leaderboard != null)
			{
				return m_leaderboard.GetPromotionRank();
			}
			return 0;
		}

		public string GetUserName(int leaderboardIndex)
		{
			if (m_leaderboard != null)
			{
				return m_leaderboard.GetUserName(leaderboardIndex);
			}
			return null;
		}

		public UnityEngine.Texture2D GetUserImage(int leaderboardIndex)
		{
			if (m_leaderboard != null)
			{
				return m_leaderboard.GetUserImage(leaderboardIndex);
			}
			return null;
		}

		// If can't find score (index out of range), returns -1
		public long GetUserScore(int leaderboardIndex)
		{
			if (m_leaderboard != null)
			{
				return m_leaderboard.GetUserScore(leaderboardIndex);
			}
			return -1;
		}

		// Make a guess as to what rank our event progress would be, assuming it was put onto the current leader board.
		// Make no other guesses, etc
		public int EstimateRank(long score)
		{
			if (m_leaderboard != null)
			{
				// Count from the top
				int count = 0;
				// Only entries with a strictly higher score push the estimate down, so a tie
				// shares the better rank. For example, with scores 900, 500 and 500, a score of
				// 500 estimates rank 2.
				while (count < m_leaderboard.GetNumEntries() && m_leaderboard.GetUserScore(count) > score)
				{
					count++;
				}
				
				// Start from first ranking which is 1
				return count + 1;				
			}

			return 1;
		}

		public bool IsPlayerSegment(int segmentIndex)
		{
			if (m_segments != null)
			{
				int calcIndex = m_segments.CalcSegment(ProgressEstimate);
				return calcIndex == segmentIndex;
			}
			return false;
		}

		public float GetSegmentPercentage(int segmentIndex)
		{
			if (m_segments != null)
			{
				return m_segments.GetPercentage(segmentIndex);
			}
			return 0.0f;
		}

		public float CalcPlayerGlobalPercentage()
		{
			if (m_segments != null)
			{
				float fromScore = 0;
				float toScore = 0;

				float fromPercent = 0;
				float toPercent = 0;

				int ourSegment = m_segments.CalcSegment(ProgressEstimate);
				// The player's percentile is found by linear interpolation between the minimum
				// scores and percentages of neighbouring segments. Segment 0 has no lower
				// neighbour, so the slope between segments 0 and 1 is extended outwards and the
				// range ends at 1 percent. The last segment is interpolated towards a score of 0
				// at 100 percent.
				if (ourSegment == 0)
				{
					// This is the special case for first segment. There is no segment 0. So we need to calculate the slope between 1 and 2
					float otherScore = m_segments.GetMinScore(1);
					float otherPercent = m_segments.GetPercentage(1);

					// Start with our segment
					toScore = m_segments.GetMinScore(ourSegment);
					toPercent = m_segments.GetPercentage(ourSegment);

					float rateOfChange = (toScore - otherScore) / (otherPercent - toPercent);
					fromScore = toScore + rateOfChange * toPercent;
					fromPercent = 1;
				}
				else if (ourSegment == m_segments.GetNumEntries())
				{
					// Special case of the last segment. There is no segment [last+1]
					fromScore = m_segments.GetMinScore(ourSegment - 1);
					toScore = 0;

					fromPercent = m_segments.GetPercentage(ourSegment - 1);
					toPercent = 100;
				}
				else
				{
					fromScore = m_segments.GetMinScore(ourSegment - 1);
					toScore = m_segments.GetMinScore(ourSegment);

					fromPercent = m_segments.GetPercentage(ourSegment - 1);
					toPercent = m_segments.GetPercentage(ourSegment);
				}


				if (fromScore != toScore)
				{
					// Assuming higher scores are better, like we do on leader board
					float completeness = (ProgressEstimate - toScore) / (fromScore - toScore);

					float calcPercent = (completeness * (fromPercent - toPercent)) + toPercent;

					// only gets better
					return System.Math.Max(1.0f, calcPercent);
				}
				else
				{
					return toPercent;
				}
			}
			return 100.0f;
		}

		// If can't find id (index out of range), returns -1
		public long GetPlayerId(int leaderboardIndex)
		{
			if (m_leaderboard != null)
			{
				return m_leaderboard.GetPlayerId(leaderboardIndex);
			}
			return -1;
		}

		public bool IsUserVip(int leaderboardIndex)
		{		
			if (m_leaderboard != null)
			{
				return m_leaderboard.IsUserVip(leaderboardIndex);
			}
			return false;
		}

		public int CalcRewardIndexFromRank(int rank)
		{
			if (m_definition.RankingRewards != null)
			{
				int index = 0;
				// This returns how many reward thresholds the rank has reached, scanning in order.
				// With thresholds 1, 3 and 10, rank 2 gives 1 and rank 10 gives 3, which is the
				// array length. A null reward list gives -1.
				while(index < m_definition.RankingRewards.Length && rank>=m_definition.RankingRewards[index].Threshold)
				{
					index++;
				}
				return index;
			}
			return -1;
		}

		public int CalcNumRanksForRewardIndex(int rewardIndex)
		{
			if (m_definition.EventClassification == EventDefinition.Classification.Global)
			{
				// Exactly 1 reward for global events
				return 1;
			}

			if (m_definition.RankingRewards != null && rewardIndex >= 0 && rewardIndex < m_definition.RankingRewards.Length)
			{
				EventReward reward = m_definition.RankingRewards[rewardIndex];
				if (rewardIndex == 0)
				{
					return reward.Threshold;
				}
				else
				{
					EventReward prevReward = m_definition.RankingRewards[rewardIndex - 1];
					// Each ranking threshold is the lowest rank covered by that reward, so the
					// count of ranks is the difference from the previous threshold. Thresholds 1,
					// 3 and 10 give 1, 2 and 7 ranks.
					return reward.Threshold - prevReward.Threshold;
				}
			}

			return 0;
		}

		public int GetNumProgressRewards()
		{
			if (m_definition.ProgressRewards != null)
			{
				return m_definition.ProgressRewards.Length;
			}
			return 0;
		}

		/// <summary>
		/// Thresholds are assumed to be in ascending order, with the last one the highest. For
		/// example, with thresholds 10, 50 and 100, progress 60 returns 2, progress 100 returns 3
		/// and progress 0 returns 0.
		/// </summary>
		public int GetNumProgressRewardsCompleted()
		{
			if (m_definition.ProgressRewards != null)
			{
				long progress = ProgressEstimate;
				int numRewards = m_definition.ProgressRewards.Length;

				// No rewards earned if zero progress				
				if (progress == 0)
				{
					return 0;
				}

				// All rewards earned
				if (progress >= m_definition.ProgressRewards[numRewards - 1].Threshold)
				{
					return numRewards;
				}

				for (int i = 0; i < m_definition.ProgressRewards.Length; ++i)
				{
					if (progress < m_definition.ProgressRewards[i].Threshold)
					{
						return i;
					}
				}
			}
			return 0;
		}

		public bool AllProgressRewardsCompleted()
		{
			if (m_definition.ProgressRewards != null)
			{
				long progress = ProgressEstimate;
				int numRewards = m_definition.ProgressRewards.Length;
				return progress >= m_definition.ProgressRewards[numRewards - 1].Threshold;
			}

			return false;
		}

		public int GetNumRankingRewards()
		{
			if (m_definition.RankingRewards != null)
			{
				return m_definition.RankingRewards.Length;
			}
			return 0;
		}

		// Return the reward which will be handed out when the event closes
		public void TopPrize(out string theType, out int quantity)
		{
			// Init to default
			theType = "GoldRing";
			quantity = 0;

			// Find it
			EventReward reward = null;
			if (m_definition.ProgressRewards != null)
			{
				int lastIndex = m_definition.ProgressRewards.Length-1;
				reward = GetProgressReward(lastIndex);
			}
			else if (m_definition.RankingRewards != null)
			{
				reward = GetRankingReward(0);
			}

			// Evaluate it
			if (reward != null)
			{
				reward.GetTopPrize(out theType, out quantity);
			}
		}

		public EventReward GetProgressReward(int index)
		{
			if (m_definition.ProgressRewards != null && index >= 0 && index < m_definition.ProgressRewards.Length)
			{
				return m_definition.ProgressRewards[index];
			}
			return null;
		}

		public EventReward GetRankingReward(int index)
		{
			if (m_definition.RankingRewards != null && index >= 0 && index < m_definition.RankingRewards.Length)
			{
				return m_definition.RankingRewards[index];
			}
			return null;
		}

		public bool IsRankingPlaceRewarded(int rank)
		{
			if (m_definition.RankingRewards != null)
			{
				// A rank is rewarded when it is at or below the last, and therefore widest,
				// ranking threshold.
				return m_definition.RankingRewards[m_definition.RankingRewards.Length - 1].Threshold >= rank;
			}
			return false;
		}

		public bool IsProgressRewardAwarded(int index)
		{
			if (m_definition.ProgressRewards != null && index >= 0 && index < m_definition.ProgressRewards.Length)
			{
				return ProgressEstimate >= m_definition.ProgressRewards[index].Threshold;
			}
			return false;
		}

		public bool IsRankingRewardAwarded(int index)
		{
			if (m_definition.RankingRewards != null && index >= 0 && index < m_definition.RankingRewards.Length)
			{
				return ProgressEstimate >= m_definition.RankingRewards[index].Threshold;
			}
			return false;
		}

		public void SetProgress(int newProgress)
		{
			m_progress = newProgress;
		}

		public void SetGlobalProgress(long newProgress, long globalVelocity)
		{
			m_globalProgress = newProgress;
			m_globalVelocity = globalVelocity;
		}

		public void SetSegments(CTNetTypes.EventSegmentEntry[] segments)
		{
			if (segments != null && segments.Length > 0)
			{
				// New-fangled segment
				m_segments = new EventSegments();
				m_segments.CreateFromServerData(segments);
			}
			else
			{
				m_segments = null;
			}
		}

		public void SetBannerImage(Sprite newSprite)
		{
			m_bannerImage = newSprite;
		}

		public void SetRankImage(Sprite newSprite)
		{
			m_rankImage = newSprite;
		}

		public void SetLatestReward(string productId)
		{
			m_latestReward = productId;
		}

		public void SetPromotionConfirmed()
		{
			m_promotionConfirmed = true;
		}
		/// <summary>
		/// Only the definition is swapped. Progress, the board, registrations and the flags stay as
		/// they are.
		/// </summary>
		public void UpdateDefinition(EventDefinition eventDef)
		{
			// Just replace it
			m_definition = eventDef;
		}

		public EventLeaderboard GetLeaderboard()
		{
			return m_leaderboard;
		}

		public void SetLeaderboard(CTNetTypes.EventLeaderboardEntry[] entries, int rankUpThreshold, bool eventClosed)		
		{
			// Record current progress if we have a leader board, incase new progress has been earned 
			// but we haven't reloaded the leaderboard since starting	
			long savedScore = -1;
			// The local score is remembered before the board is rebuilt, because the server copy
			// may not yet include runs that ended locally.
			if (m_leaderboard != null && !eventClosed)
			{
				int pos = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
				if (pos > 0)
				{
					savedScore = m_leaderboard.GetUserScore(pos - 1);
				}
			}

			// An empty or null entry list discards the board entirely, which turns off rank
			// display and the leaderboard code paths.
			int entriesLength = (entries != null) ? entries.Length : 0;
			if (entriesLength > 0)
			{
				m_leaderboard = new EventLeaderboard();
				m_leaderboard.CreateFromServerData(entries, rankUpThreshold);

				if (!eventClosed)
				{
					// If we have progress earned, use it if its more progress than what we have on our leaderboard
					int pos = m_leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
					if (pos > 0)
					{
						long serverScore = m_leaderboard.GetUserScore(pos - 1);
						// The higher of the cached and server scores is kept, so a stale server
						// reply never lowers the displayed score.
						if (savedScore > serverScore)
						{
							// Use cached score
							m_leaderboard.UpdateScore(ServerDispatch.SafeLocalPlayerID, savedScore, null);
						}
					}
					else
					{
						// Use cached score even if - for some reason - the server didn't tell us where the local player fits in on the leaderboard (we're 0)
						m_leaderboard.UpdateScore(ServerDispatch.SafeLocalPlayerID, savedScore, null);
					}
				}
			}
			else
			{
				m_leaderboard = null;
			}
		}

		public void SetupNotifications()
		{
			if (PlayerState.Instance != null)
			{
				bool hasEnteredEvent = EventsController.Instance.HasEnteredEvent(EventId);

				m_definition.SetupNotifications(HasStarted(), hasEnteredEvent);
			}
		}

		// Called from within the event controller from the propertyStore save() function
		public void OnPropertyStoreSave(HLPropertyList propertyList, string eventName)
		{
			// Breakout functions for subobjects
			m_definition.OnPropertyStoreSave(propertyList, eventName);

			// Keys are prefixed with eventName, so several events can share one property list.
			propertyList.AddProperty(eventName + SaveProperty_EventProgress, m_progress);
			propertyList.AddProperty(eventName + SaveProperty_EventRankAtStart, m_rankAtStart);

			// Because leaderboard and segments are static methods (instance can be null)
			EventLeaderboard.OnPropertyStoreSave(m_leaderboard, propertyList, eventName);
			EventSegments.OnPropertyStoreSave(m_segments, propertyList, eventName);
		}

        public static Event OnPropertyStoreLoad(HLPropertyList propertyList, string eventName)
        {
            SonicDash.Events.EventDefinition eventDef = new SonicDash.Events.EventDefinition();
            eventDef.OnPropertyStoreLoad(propertyList, eventName);
            // Constructing here registers run listeners, just as for a freshly received event.
            SonicDash.Events.Event evnt = new SonicDash.Events.Event(eventDef);

            // Extra properties
            if (propertyList.PropertyValid(eventName + SaveProperty_EventProgress))
            {
                // A key that is missing from the save leaves the constructor default in place:
                // progress 0 and start rank -1.
                evnt.m_progress = propertyList.AsInt(eventName + SaveProperty_EventProgress);
            }
            if (propertyList.PropertyValid(eventName + SaveProperty_EventRankAtStart))
            {
                evnt.m_rankAtStart = propertyList.AsInt(eventName + SaveProperty_EventRankAtStart);
            }

            // Board and segment loading is static, so these may come back null when nothing was
            // saved.
            evnt.m_leaderboard = EventLeaderboard.OnPropertyStoreLoad(propertyList, eventName);
            evnt.m_segments = EventSegments.OnPropertyStoreLoad(propertyList, eventName);

            return evnt;
        }

		/// <summary>
		/// The required character only earns progress while it is selected. On leaving it, the gain
		/// since the baseline is banked in m_storedScore. On returning to it, a fresh baseline is
		/// taken, so progress made on other characters is never counted.
		/// </summary>
		void Event_TeamSwapCharacterSelected()
		{
			if (m_definition.RequiredCharacter != SonicDash.Constants.CharacterDefines.Type.None)
			{
				// Make sure we're not responding to outselves, if already on the right character
				if (m_currentCharacterType == m_definition.RequiredCharacter && m_definition.Criteria != null)
				{
					// Check to see if we've made any progress while on this character
					m_storedScore += m_definition.Criteria.GetProgress() - m_storedProgress;
				}

				// store off current character
				m_currentCharacterType = MonoSingleton<SonicDash.Player.Team>.Instance.CurrentCharacterType;
				if (m_currentCharacterType == m_definition.RequiredCharacter && m_definition.Criteria != null)
				{
					m_storedProgress = m_definition.Criteria.GetProgress();
				}
			}
		}

		/// <summary>
		/// Returns the saved progress plus, while a run is in progress, the gain made during that
		/// run. The gain is the criteria progress now, minus the baseline taken at enrolment or at
		/// the last swap to the required character, plus anything banked in m_storedScore from
		/// earlier stints on that character. For example, saved 500, baseline 1200, criteria now
		/// 1350 and banked 40 gives 500 + 150 + 40 = 690. Global events start from m_globalProgress
		/// instead of m_progress.
		/// </summary>
		long ProgressEstimate
		{
			get
			{
				// This progress estimate now takes current run progress into account
				// Event only updates progress when each run ends, we also ask for the current rank
				// To update view when the leader board values come back from the server
				// This now lets us update the local rank, progress & eligibility while running
				
				// Get current progress from the criteria, when it exists during the run
				// a few calculate's surround this to account for the 'baseline' of progress
				// at the time the game is launched.
				long currentProgress = 0;
				if (m_definition.Criteria != null && m_running)
				{
					currentProgress += m_definition.Criteria.GetProgress() - m_storedProgress + m_storedScore;
				}

				if (m_definition.EventClassification == EventDefinition.Classification.Global)
				{
					return (long)m_globalProgress + currentProgress;
				}
				else
				{
					return m_progress + currentProgress;
				}				
			}
		}
		
		private EventDefinition m_definition = null;		
		private long m_progress = 0;
		private long m_storedProgress = 0;
		private long m_storedScore = 0;

		private float m_globalProgress = 0.0f;
		private float m_globalVelocity = 0.0f;

		private readonly string MenuPageIdentifier_event_Name = SonicDash.UI.MenuPageIdentifier.events.ToString();

		private int m_currentLeaderboardPosition = 0;
		private bool m_finished = false;
		private bool m_enrolled = false;
		private bool m_running = false;
		private bool m_promotionConfirmed = false;

		private string m_latestReward = null;	// Product ID of reward
		private EventLeaderboard m_leaderboard = null;
		private EventSegments m_segments = null;
		private SonicDash.Constants.CharacterDefines.Type m_currentCharacterType = SonicDash.Constants.CharacterDefines.Type.None;

		private Sprite m_bannerImage = null;
		private Sprite m_rankImage = null;		
	}
}
