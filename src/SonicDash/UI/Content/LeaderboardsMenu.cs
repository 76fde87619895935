/*
 * Friends leaderboard page. It holds an EventLeaderboard of friend scores plus the local player's
 * best score and, while the server is online, fetches from the server no more often than a set
 * interval. When a friend leaderboard response arrives it rebuilds the board and sends
 * notifications to friends the local player has just overtaken. The static SetupLeaderboard lays
 * out a pool of entry objects inside a scroll content rect; called with refresh set to true, it
 * moves entries that have scrolled out of view to rows further along. The board is saved and
 * restored through property store events, and Awake sets the static Instance that SetupLeaderboard
 * uses for the add-friends text.
 */
using System;
using System.Collections.Generic;
using Lorsalio;
using SonicDash.Events;

using SonicDash.Vip;

using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
	public class LeaderboardsMenu : MenuPage
	{
		/// <summary>
		/// The gameobject that should be have its size tweaked based on the number of entries in it
		/// </summary>
		[SerializeField]
		private GameObject m_leaderboard;

		/// <summary>
		/// The base gameobject that will be duplicated for each entry
		/// </summary>
		[SerializeField]
		private GameObject m_originalEntry;

		/// <summary>
		/// UI for inviting friends
		/// </summary>
		[SerializeField]
		private GameObject m_addFriendsText;

		/// <summary>
		/// Starts as DateTime.MinValue, which TryToFetchLeaderboard treats as never fetched, so the
		/// first online Update fetches at once.
		/// </summary>
		private DateTime m_lastFetch;

		/// <summary>
		/// Vertical distance between gameobjects
		/// </summary>
		[SerializeField]
		private float m_gapBetweenEntries = 16.0f;

		/// <summary>
		/// 32 * 16 = 512 seconds between fetches made from Update.
		/// </summary>
		[SerializeField]
		private float m_leaderboardFetchFrequencyInSeconds = 32 * 16;
		/// <summary>
		/// 32 * 4 = 128 seconds, the shorter interval used by RequestFetchFriendsLeaderboard.
		/// </summary>
		[SerializeField]
		private float m_leaderboardEndRunFetchFrequencyInSeconds = 32 * 4;

		/// <summary>
		/// Replaced by Event_OnPropertyStoreLoad, so other code should not keep a reference to the
		/// old object.
		/// </summary>
		private EventLeaderboard m_scoreLeaderboard = new EventLeaderboard();

		/// <summary>
		/// ToggleLeaderboard flips this value, and the inverse is passed to every Sort call.
		/// </summary>
		private bool m_showingHighestScores = true;

		// property store key
		private static string SaveProperty_LeaderboardsMenu_Leaderboard = "LeaderboardsMenu_Leaderboard";

		/// <summary>
		/// Yes, it's a terrible singleton, but at the moment it's the only instance that the score manager exists.
		/// </summary>
		public static LeaderboardsMenu Instance { get; private set; }

		/// <summary>
		/// Do we have space in the friend leaderboard?
		/// </summary>
		public bool IsAddFriendAvailable
		{
			get
			{
				return ServerDispatch.IsAddFriendAvailable();
			}
			set
			{
			}
		}

		/// <summary>
		/// Instance is set here, so static callers of SetupLeaderboard can toggle the add-friends
		/// text only after this page has woken.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			Instance = this;

			HLEventDispatch.RegisterInterest("FriendLeaderboardResponse", this);
			HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
			HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
		}

		/// <summary>
		/// The local score is added and sorted first so the player's row and rank are current
		/// before the non-refresh layout scrolls to that rank.
		/// </summary>
		public override void Show(object parameters)
		{
			base.Show(parameters);
			
			if ( !OverlaySystem.Instance.IsOpen( OverlayPageIdentifier.info ) ) 
			{
				OverlaySystem.Instance.ShowPage( OverlayPageIdentifier.info );
			}
			
			AddLocalScore();
			SetupLeaderboard(m_leaderboard, m_originalEntry, m_gapBetweenEntries, m_scoreLeaderboard, false);
		}

		public override void Hide()
		{
			base.Hide();
			
			if ( MenuSystem.Instance.NextPageID == 1595532785 )
			{
				OverlaySystem.Instance.HidePage( OverlayPageIdentifier.info );
			}
		}

		/// <summary>
		/// The fetch timer runs every frame, even when another page is open, while the refresh
		/// layout pass runs only while this page is current.
		/// </summary>
		private void Update()
		{
			if (MenuSystem.Instance.CurrentPage == this)
			{
				SetupLeaderboard(m_leaderboard, m_originalEntry, m_gapBetweenEntries, m_scoreLeaderboard, true);
			}

			TryToFetchLeaderboard(m_leaderboardFetchFrequencyInSeconds);
		}

		/// <summary>
		/// Only reorders the data; the pooled entries are not rebuilt here.
		/// </summary>
		public void ToggleLeaderboard()
		{
			m_showingHighestScores = !m_showingHighestScores;
			m_scoreLeaderboard.Sort(!m_showingHighestScores);
		}

		/// <summary>
		/// Player id is drawn from [1024, 1048576) and score from [4096, 32768). Rank is drawn from
		/// -4 to 20 and negatives are clamped, so 5 of the 25 values give rank 0.
		/// </summary>
		public void AddFakeFriend()
		{
			long randomPlayerId = UnityEngine.Random.Range(1024, 1048576);
			int randomRanking = UnityEngine.Random.Range(-4, 21);
			randomRanking = Math.Max(0, randomRanking);
			m_scoreLeaderboard.UpdateScore(randomPlayerId, UnityEngine.Random.Range(4096, 32768), ServerDispatch.FriendsDispatch.GetFakeNameFor(randomPlayerId));
			m_scoreLeaderboard.UpdateRank(randomPlayerId, randomRanking);
		}
		
		/// <summary>
		/// Positions pooled entries by their leaderboard index. A first pass (refresh false) places
		/// a window of rows around the player and scrolls to the player's rank; later passes
		/// (refresh true) move entries that left the view by one window length. Clones beyond the
		/// visible count are destroyed, the template is only hidden, and the content height is
		/// resized to fit every entry. Nothing happens when either object is null or no tagged
		/// child exists.
		/// </summary>
		public static void SetupLeaderboard(GameObject leaderboardObject, GameObject originalEntry, float gapBetweenEntries, EventLeaderboard leaderboard, bool refresh)
		{
			if (leaderboardObject != null && originalEntry != null)
			{
				RectTransform leaderboardRect = (RectTransform)leaderboardObject.transform;
				RectTransform originalEntryRect = (RectTransform)originalEntry.transform;

				List<RectTransform> bannerChildren = new List<RectTransform>();

				// Only children tagged "Ranking Leaderboard Entry" form the pool, and the template
				// may be one of them.
				for (int i = 0; i < leaderboardRect.childCount; i++)
				{
					Transform child = leaderboardRect.GetChild(i);
					if (child.gameObject.tag == "Ranking Leaderboard Entry")
					{
						RectTransform bannerTransform = (RectTransform)child;
						bannerChildren.Add(bannerTransform);
					}
				}

				if (bannerChildren.Count > 0)
				{
					RectTransform leaderboardScrollRect = (RectTransform)leaderboardRect.parent;
					// Adds two entry heights of margin to the viewport height so rows just outside
					// the view are filled too.
					float scrollViewHeight = leaderboardScrollRect.rect.height + (originalEntryRect.rect.height * 2.0f);
					float gapBetweenEntriesWithEntryHeight = originalEntryRect.rect.height + gapBetweenEntries;
					int playerRanking = leaderboard.GetRanking(ServerDispatch.SafeLocalPlayerID);
					int numberOfEntriesInLeaderboard = leaderboard.GetNumEntries();
					int leaderboardStartIndex = 0;
					// Example: viewport 600, entry height 100 and gap 16 give scrollViewHeight 800
					// and step 116, so (int)(916 / 116) + 1 = 8 countable entries.
					int countableEntries = (((int)((scrollViewHeight + gapBetweenEntriesWithEntryHeight) / gapBetweenEntriesWithEntryHeight)) + 1);
					int numberOfVisibleEntries = Math.Min(countableEntries, numberOfEntriesInLeaderboard);
					// True when the board has more entries than countableEntries, which is the
					// case where windowing and recycling are needed.
					bool isTooFewEntriesToDisplayAll = (numberOfEntriesInLeaderboard > countableEntries);

					// Example with 50 entries and 8 visible: ranking 20 starts the window at 17,
					// while ranking 48 is not below 47, so the window starts at 50 - 8 = 42 and
					// ends at the last row.
					if (refresh == false && isTooFewEntriesToDisplayAll == true && playerRanking > 3)
					{
						if (playerRanking < numberOfEntriesInLeaderboard - 3)
						{
							leaderboardStartIndex = playerRanking - 3;
							int entriesLeftInTheScroll = (numberOfEntriesInLeaderboard - leaderboardStartIndex);
							if (entriesLeftInTheScroll < numberOfVisibleEntries)
							{
								leaderboardStartIndex = numberOfEntriesInLeaderboard - numberOfVisibleEntries;
							}
						}
						else
						{
							leaderboardStartIndex = numberOfEntriesInLeaderboard - numberOfVisibleEntries;
						}
					}

					// Looping to the larger count lets the same pass both fill rows and remove
					// surplus pooled entries.
					int countLength = Math.Max(numberOfEntriesInLeaderboard, bannerChildren.Count);

					for (int i = 0; i < countLength; i++)
					{
						int leaderboardIndex = i + leaderboardStartIndex;

						// A slot is filled only if it is inside the visible count and its index is
						// within the board.
						if (i < numberOfVisibleEntries && leaderboardIndex < numberOfEntriesInLeaderboard && leaderboardIndex >= 0)
						{
							if (i < bannerChildren.Count)
							{
								RankingEventEntryPicker scoreBanner = bannerChildren[i].gameObject.GetComponent<RankingEventEntryPicker>();

								bool showEntry = (refresh == false);
								// Recycling applies only on refresh passes over long boards.
								// Entries that stay in view are neither moved nor set up again, so
								// showEntry stays false for them.
								if (refresh == true && isTooFewEntriesToDisplayAll == true)
								{
									float minY = bannerChildren [i].offsetMin.y + leaderboardRect.offsetMax.y;
									// An entry more than two steps above the top jumps down by one
									// window. Example: 8 visible entries, so the entry showing row
									// 3 moves to row 11 if row 11 exists.
									if (minY > (gapBetweenEntriesWithEntryHeight * 2.0f))
									{
										if (scoreBanner != null)
										{
											leaderboardIndex = scoreBanner.LeaderboardIndex + numberOfVisibleEntries;
										}
										if (leaderboardIndex < numberOfEntriesInLeaderboard)
										{
											float positionY = -gapBetweenEntriesWithEntryHeight * leaderboardIndex;
											bannerChildren [i].anchoredPosition = new Vector2 (0.0f, positionY);
											showEntry = true;
										}
									}
									else
									{
										// In scrolls with a few entries it can lead to a loop where we keep swapping the entries around
										float yOffsetCalculation = minY + gapBetweenEntriesWithEntryHeight;

										// An entry more than two steps below the viewport bottom
										// jumps back up by one window, provided the new index is
										// not negative.
										if (yOffsetCalculation < -leaderboardScrollRect.rect.height - gapBetweenEntriesWithEntryHeight * 2.0f) 
										{
											if (scoreBanner != null) 
											{
												leaderboardIndex = scoreBanner.LeaderboardIndex - numberOfVisibleEntries;
											}
											if (leaderboardIndex >= 0) {
												float positionY = -gapBetweenEntriesWithEntryHeight * leaderboardIndex;
												bannerChildren [i].anchoredPosition = new Vector2 (0.0f, positionY);
												showEntry = true;
											}
										}
									}
								}
								else
								{
									// Outside recycling, entries are placed at their row and their
									// scale reset, but on a refresh pass they are not set up
									// again.
									float positionY = -(float)leaderboardIndex * gapBetweenEntriesWithEntryHeight;
									bannerChildren[i].anchoredPosition = new Vector2(0, positionY);
									bannerChildren[i].transform.localScale = new Vector3(1,1,1);
								}

								if (scoreBanner != null && showEntry == true)
								{
									scoreBanner.setup(leaderboard, leaderboardIndex);
								}

								bannerChildren[i].gameObject.SetActive(true);
							}
							else
							{
								// A new entry is cloned from the template whenever the pool has
								// fewer objects than the slots being filled.
								float positionY = -gapBetweenEntriesWithEntryHeight * leaderboardIndex;
								GameObject bannerGameObject = (GameObject)Instantiate(originalEntry.gameObject);
								RectTransform bannerRect = (RectTransform)bannerGameObject.transform;
								bannerRect.SetParent(leaderboardRect, false);
								bannerRect.anchoredPosition = new Vector2(0, positionY);
								bannerRect.transform.localScale = new Vector3(1,1,1);
								
								RankingEventEntryPicker scoreBanner  = bannerRect.gameObject.GetComponent<RankingEventEntryPicker>();
								
								bannerGameObject.SetActive(true);
								if(scoreBanner != null)
								{
									scoreBanner.setup(leaderboard, leaderboardIndex);
								}
							}
						}
						else if (i < bannerChildren.Count)
						{
							// Remove banners so when the scroll position changes the entries can rebuild their graphics
							if (bannerChildren[i] != originalEntryRect)
							{
								// The list slot is cleared so no later step in this pass uses the
								// object being destroyed.
								RectTransform botchedEntry = bannerChildren[i];
								bannerChildren[i] = null;
								botchedEntry.gameObject.SetActive(false);
								Destroy(botchedEntry.gameObject);
							}
							else
							{
								// The template is only hidden so it stays available as the source
								// for Instantiate.
								bannerChildren[i].gameObject.SetActive(false);
							}
						}
					}
					
					// Example: 50 entries with a step of 116 give a content height of 128 + 5800 =
					// 5928.
					const float entryOffsetTop = 64.0f * 2.0f;
					float newContentHeight = entryOffsetTop + (gapBetweenEntriesWithEntryHeight * (numberOfEntriesInLeaderboard));
					leaderboardRect.sizeDelta = new Vector2(leaderboardRect.sizeDelta.x, newContentHeight);
					if (refresh == false)
					{
						// Scrolls so the player's row sits two rows below the top. Example:
						// ranking 10 with step 116 gives an offset of 928.
						if (playerRanking > 2)
						{
							float yOffset = gapBetweenEntriesWithEntryHeight * (playerRanking-2);
							leaderboardRect.localPosition = new Vector3(leaderboardRect.localPosition.x, yOffset, leaderboardRect.localPosition.z);
						}
						else
						{
							leaderboardRect.localPosition = new Vector3(leaderboardRect.localPosition.x, 0, leaderboardRect.localPosition.z);

						}
					}

					if (Instance != null && Instance.m_addFriendsText != null)
					{
						// Counts the tagged children found at the start of this call, not clones
						// created during it.
						if (bannerChildren.Count > 1)
						{
							Instance.m_addFriendsText.SetActive(false);
						}
						else
						{
							Instance.m_addFriendsText.SetActive(true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the 128 second interval, so fetches come sooner than the 512 seconds used from
		/// Update.
		/// </summary>
		public void RequestFetchFriendsLeaderboard()
		{
			TryToFetchLeaderboard(m_leaderboardEndRunFetchFrequencyInSeconds);
		}

		/// <summary>
		/// A minimum of zero fetches whenever any time has passed since the last fetch and the
		/// server is online.
		/// </summary>
		public void FriendsLeaderboardChanged()
		{
			TryToFetchLeaderboard(0f);
		}

		/// <summary>
		/// A negative rank is replaced by the player's own rank. Ranks at or above MaxRankIcons use
		/// the last icon, and a rank that is still negative leaves the sprite unchanged.
		/// </summary>
		public static void LoadRankIcon(Image theIcon, int leagueRank)
		{
			if (leagueRank < 0)
			{
				leagueRank = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank;
			}

			if (leagueRank >= 0)
			{
				if(leagueRank >= EventsController.MaxRankIcons)
					leagueRank = EventsController.MaxRankIcons-1;
				theIcon.sprite = MonoSingleton<EventsController>.Instance.m_rankDisplayData[leagueRank].m_sprite;
			}
		}

		/// <summary>
		/// Try to fetch leaderboard if the time has elapsed
		/// </summary>
		private void TryToFetchLeaderboard(float minTime)
		{
			if (ServerDispatch.IsServerOnline())
			{
				bool needsUpdate = false;

				// Compared with MinValue to tell the never-fetched state apart from a real
				// timestamp.
				if (this.m_lastFetch.CompareTo(DateTime.MinValue) == 0)
				{
					needsUpdate = true;
				}
				else
				{
					TimeSpan timeSinceLastFetch = DateTime.Now.Subtract(this.m_lastFetch);
					float totalSeconds = (float)timeSinceLastFetch.TotalSeconds;
					if (totalSeconds > minTime)
					{
						needsUpdate = true;
					}
				}

				if (needsUpdate)
				{
					// The timestamp is set before the request, so the interval is counted from the
					// request and not from its reply.
					this.m_lastFetch = DateTime.Now;
					MonoSingleton<ServerDispatch>.Instance.FetchFriendsLeaderboard();
				}
			}
		}

		/// <summary>
		/// Updates the local player's entry with best score, rank and snapshot data, then sorts
		/// with the current direction.
		/// </summary>
		private void AddLocalScore()
		{
			m_scoreLeaderboard.UpdateScore(ServerDispatch.SafeLocalPlayerID, PlayerState.Instance.BestScore, ServerDispatch.CustomName);
			m_scoreLeaderboard.UpdateRank(ServerDispatch.SafeLocalPlayerID, MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank);
			m_scoreLeaderboard.UpdatePlayerData(ServerDispatch.SafeLocalPlayerID, PlayerState.Instance.BestScoreSnapShotPlayerData1, PlayerState.Instance.BestScoreSnapShotPlayerData2);			
			m_scoreLeaderboard.Sort(!m_showingHighestScores);
		}
		
		/// <summary>
		/// Friends who were above the local player before the rebuild and are below afterwards
		/// count as overtaken. A null response is ignored.
		/// </summary>
		private void Event_FriendLeaderboardResponse(CTNetTypes.GetFriendLeaderboardResponse response)
		{
			if (response != null)
			{
				EventLeaderboardScore[] beforeUpdate = m_scoreLeaderboard.GetLeaderboardScoresAboveId(ServerDispatch.SafeLocalPlayerID);

				m_scoreLeaderboard.CreateFromFriendLeaderboardResponse(response);
				this.AddLocalScore();

				EventLeaderboardScore[] afterUpdate = m_scoreLeaderboard.GetLeaderboardScoresBelowId(ServerDispatch.SafeLocalPlayerID);

				if (beforeUpdate != null && afterUpdate != null)
				{
					// Sized for the worst case, then cut to the ids found.
					long[] notifyIds = new long[beforeUpdate.Length];
					int currentIndex = 0;

					for(int i = 0; i < beforeUpdate.Length; i++)
					{
						long oldScorePlayerId = beforeUpdate[i].PlayerId;
						// Example: friends A and B were above and only B is below now, so only B's
						// id is kept.
						if (Array.Exists(afterUpdate, (EventLeaderboardScore newScore) => { return (newScore.PlayerId == oldScorePlayerId); }))
						{
							notifyIds[currentIndex] = oldScorePlayerId;
							currentIndex++;
						}
					}

					if (currentIndex > 0)
					{
						// Notify the overtaken friends
						Array.Resize(ref notifyIds, currentIndex);
						List<CTNetTypes.PostNotificationMessage> notificationList = new List<CTNetTypes.PostNotificationMessage>();

						// The callback runs per social group and adds one message for that group's
						// ids; every message is then posted in one call.
						ServerDispatch.FriendsDispatch.SplitFriendsIntoSocialGroups(notifyIds,
							(SLSocialNetworkType type, long[] ids) => 
							{
								CTNetTypes.PostNotificationMessage message = new CTNetTypes.PostNotificationMessage();

								// The localised text is formatted with the player's name on that
								// network, or with CustomName when there is no local user for it.
								SLSocialUser me = SLPluginSocial.LocalUser(type);
								if (me != null)
								{				
									message.Message = System.String.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(
										Lorsalio.Localisation.LanguageStringIdentifier.NOTIFICATION_FRIEND_LEADERBOARD_OVERTAKE), me.name);
								}
								else
								{
									message.Message = System.String.Format(Lorsalio.Localisation.HLLanguage.Strings.GetString(
										Lorsalio.Localisation.LanguageStringIdentifier.NOTIFICATION_FRIEND_LEADERBOARD_OVERTAKE), ServerDispatch.CustomName);
								}

								message.RecipientIds = ids;
							
								notificationList.Add(message);
							});
						CTNetTypes.PostNotificationMessage[] messages = notificationList.ToArray();
						MonoSingleton<ServerDispatch>.Instance.DoPostNotification(messages, null);
					}
				}
			}
		}
		
		private void Event_OnPropertyStoreSave(HLPropertyList propertyList)
		{
			EventLeaderboard.OnPropertyStoreSave(m_scoreLeaderboard, propertyList, SaveProperty_LeaderboardsMenu_Leaderboard);
		}

		private void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
		{
			m_scoreLeaderboard = EventLeaderboard.OnPropertyStoreLoad(propertyList, SaveProperty_LeaderboardsMenu_Leaderboard);
			// A failed or empty load falls back to a new, empty leaderboard, so other methods
			// never see a null board.
			if (m_scoreLeaderboard == null)
			{
				m_scoreLeaderboard = new EventLeaderboard();
			}
		}
	}
}
