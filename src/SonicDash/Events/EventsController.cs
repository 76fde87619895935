using System.Collections.Generic;
using Lorsalio.Localisation;
using UnityEngine;

namespace SonicDash.Events
{
	/// <summary>
	/// Owns the events the server lists: fetches them at each login and whenever asked, fetches
	/// each event's data (progress, standings, segments) on request or after a delay, ticks every
	/// event each frame, enrols the event a run is started for, and keeps the events across starts
	/// through the property store. The calls go through ServerDispatchEvents.
	/// </summary>
	public class EventsController : MonoSingleton<EventsController>
	{
		public const int MaxRankIcons = 7;

		/// <summary>
		/// The look and name of one league rank (0 the lowest).
		/// </summary>
		[System.Serializable]
		public class RankDisplayData
		{
			public Sprite m_sprite;
			public LanguageStringIdentifier m_name;
		}

		public RankDisplayData[] m_rankDisplayData = new RankDisplayData[MaxRankIcons];

		[SerializeField]
		private float m_eventRefreshTime = 30.0f;

		[SerializeField]
		private float m_eventHurryUpWarningTime = 60.0f;

		private List<Event> m_events = new List<Event>();
		private Dictionary<int, float> m_pendingDataRefresh = new Dictionary<int, float>();
		private bool m_fetchingEvents = false;
		private int m_numNewEvents = 0;

		/// <summary>
		/// Seconds between refreshes of the pages that show events.
		/// </summary>
		public float EventRefreshTime { get { return m_eventRefreshTime; } }

		/// <summary>
		/// Seconds before an event's end at which the hurry-up pop-up shows.
		/// </summary>
		public float EventHurryUpWarningTime { get { return m_eventHurryUpWarningTime; } }

		/// <summary>
		/// The event the last event run was played for (set as the run starts).
		/// </summary>
		public Event LastActiveEvent { get; set; }

		/// <summary>
		/// The event whose run has just ended; null once the next run starts.
		/// </summary>
		public Event EventRunEnded { get; set; }

		/// <summary>
		/// Set when an entered event finishes, so the events page can ask to turn on the event
		/// notifications.
		/// </summary>
		public bool AskToEnableEventFinishNotification { get; set; }

		private static string SaveProperty_NumEvents = "EventsController_NumEvents";
		private static string SaveProperty_Event = "EventsController_Event";

		protected override void Awake()
		{
			base.Awake();

			HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
			HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
			HLEventDispatch.RegisterInterest("StartRunning", this);
			HLEventDispatch.RegisterInterest("CTNETLoginComplete", this);
			HLEventDispatch.RegisterInterest("EventDefinitionsUpdated", this);
			HLEventDispatch.RegisterInterest("EventDataUpdated", this);
		}

		private void Update()
		{
			if (m_pendingDataRefresh.Count > 0)
			{
				List<int> due = new List<int>();
				foreach (int eventId in new List<int>(m_pendingDataRefresh.Keys))
				{
					float timeLeft = m_pendingDataRefresh[eventId] - Time.deltaTime;
					m_pendingDataRefresh[eventId] = timeLeft;
					if (timeLeft <= 0.0f)
					{
						due.Add(eventId);
					}
				}
				for (int i = 0; i < due.Count; ++i)
				{
					m_pendingDataRefresh.Remove(due[i]);
					ServerDispatchEvents.Instance.RequestEventData(due[i]);
				}
			}

			for (int i = 0; i < m_events.Count; ++i)
			{
				m_events[i].Update();
			}
		}

		/// <summary>
		/// Asks the server for the list of events.
		/// </summary>
		public void RefreshEvents()
		{
			if (!m_fetchingEvents)
			{
				m_fetchingEvents = true;
				ServerDispatchEvents.Instance.RequestEvents();
			}
		}

		public void DelayedRefreshEventData(int eventId)
		{
			DelayedRefreshEventData(eventId, 0.0f, false);
		}

		public void DelayedRefreshEventData(int eventId, float delay)
		{
			DelayedRefreshEventData(eventId, delay, false);
		}

		/// <summary>
		/// Asks the server for the event's data once the delay has passed; a request already
		/// waiting keeps the shorter delay. No page offers a spinner, so showSpinner asks for none.
		/// </summary>
		public void DelayedRefreshEventData(int eventId, float delay, bool showSpinner)
		{
			float waiting;
			if (!m_pendingDataRefresh.TryGetValue(eventId, out waiting) || delay < waiting)
			{
				m_pendingDataRefresh[eventId] = delay;
			}
		}

		private void Event_CTNETLoginComplete()
		{
			RefreshEvents();
		}

		/// <summary>
		/// The server's list of events (null when the call failed).
		/// </summary>
		private void Event_EventDefinitionsUpdated(CTNetTypes.EventsFetchResponse response)
		{
			m_fetchingEvents = false;
			if (response == null)
			{
				return;
			}

			List<Event> listed = new List<Event>();
			CTNetTypes.EventEntry[] entries = response.Events ?? new CTNetTypes.EventEntry[0];
			for (int i = 0; i < entries.Length; ++i)
			{
				EventDefinition definition = EventDefinition.CreateFromServerData(entries[i]);
				Event evnt = FindEvent(definition.EventId);
				if (evnt != null)
				{
					evnt.UpdateDefinition(definition);
				}
				else
				{
					evnt = new Event(definition);
					m_numNewEvents++;
				}
				if (!string.IsNullOrEmpty(definition.BannerImage))
				{
					evnt.SetBannerImage(Resources.Load<Sprite>(definition.BannerImage));
				}
				listed.Add(evnt);
				DelayedRefreshEventData(definition.EventId);
			}

			// Events the server no longer lists are over: they are forgotten.
			for (int i = 0; i < m_events.Count; ++i)
			{
				Event evnt = m_events[i];
				if (!listed.Contains(evnt))
				{
					HLEventDispatch.UnregisterAllInterests(evnt);
					if (HasEnteredEvent(evnt.EventId))
					{
						using (NonCriticalPlayerStateWriter writer = new NonCriticalPlayerStateWriter())
						{
							writer.PlayerState.RemoveEnteredEvent(evnt.EventId);
						}
					}
				}
			}
			m_events = listed;
		}

		/// <summary>
		/// One event's data from the server (null when the call failed).
		/// </summary>
		private void Event_EventDataUpdated(CTNetTypes.EventDataResponse response)
		{
			if (response == null)
			{
				return;
			}
			Event evnt = FindEvent(response.EventId);
			if (evnt == null)
			{
				return;
			}

			evnt.SetProgress(response.Progress);
			evnt.SetGlobalProgress(response.GlobalProgress, response.GlobalVelocity);
			evnt.SetLeaderboard(response.Leaderboard, response.RankUpThreshold, response.EventClosed);
			evnt.SetSegments(response.Segments);
			if (!string.IsNullOrEmpty(response.LatestReward))
			{
				evnt.SetLatestReward(response.LatestReward);
			}

			int rank = Mathf.Clamp(response.PlayerRank, 0, MaxRankIcons - 1);
			if (m_rankDisplayData != null && rank < m_rankDisplayData.Length && m_rankDisplayData[rank] != null)
			{
				evnt.SetRankImage(m_rankDisplayData[rank].m_sprite);
			}

			if (response.EventClosed && !evnt.Def.IsClosed)
			{
				evnt.CloseEvent();
			}
		}

		private Event FindEvent(int eventId)
		{
			return m_events.Find(e => e.EventId == eventId);
		}

		/// <summary>
		/// Enrols the event for the run about to start.
		/// </summary>
		public void StartEventRun(Event theEvent)
		{
			EventRunEnded = null;
			theEvent.Enrol();
		}

		private void Event_StartRunning()
		{
			EventRunEnded = null;
		}

		public Event GetLastEventRun()
		{
			return EventRunEnded;
		}

		public bool HasEnteredEvent(int eventId)
		{
			return PlayerState.Instance != null && PlayerState.Instance.EnteredEvents.Contains(eventId);
		}

		public bool HasEnrolledEvent()
		{
			return m_events.Exists(e => e.Enrolled);
		}

		/// <summary>
		/// The events to list, in the server's order. Hidden events are among them: the events
		/// page gives them no banner.
		/// </summary>
		public void GetVisibleEvents(List<Event> visibleEvents)
		{
			visibleEvents.AddRange(m_events);
		}

		/// <summary>
		/// A running event that wants its interstitial shown.
		/// </summary>
		public Event GetEventWithInterstitial()
		{
			return m_events.Find(e => e.ShowInterstitial && e.HasStarted() && !e.HasFinished());
		}

		/// <summary>
		/// The running, listed event that ends soonest, for the landing screen's button.
		/// </summary>
		public Event GetEventForLandingScreenEventButton()
		{
			Event best = null;
			for (int i = 0; i < m_events.Count; ++i)
			{
				Event evnt = m_events[i];
				if (!evnt.Def.IsHiddenEvent && evnt.HasStarted() && !evnt.HasFinished() && (best == null || evnt.TimeRemaining < best.TimeRemaining))
				{
					best = evnt;
				}
			}
			return best;
		}

		/// <summary>
		/// Events that arrived since the events page was last shown.
		/// </summary>
		public int GetNewEventCount()
		{
			return m_numNewEvents;
		}

		public void ClearNumNewEvents()
		{
			m_numNewEvents = 0;
		}

		/// <summary>
		/// The league rank's name; ranks past the last use the last.
		/// </summary>
		public string GetEventRankString(int rank)
		{
			rank = Mathf.Clamp(rank, 0, m_rankDisplayData.Length - 1);
			return HLLanguage.Strings.GetString(m_rankDisplayData[rank].m_name);
		}

		private void Event_OnPropertyStoreSave(HLPropertyList propertyList)
		{
			propertyList.AddProperty(SaveProperty_NumEvents, m_events.Count);
			for (int i = 0; i < m_events.Count; ++i)
			{
				m_events[i].OnPropertyStoreSave(propertyList, SaveProperty_Event + i);
			}
		}

		private void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
		{
			for (int i = 0; i < m_events.Count; ++i)
			{
				HLEventDispatch.UnregisterAllInterests(m_events[i]);
			}
			m_events.Clear();

			int numEvents = propertyList.AsInt(SaveProperty_NumEvents);
			for (int i = 0; i < numEvents; ++i)
			{
				m_events.Add(Event.OnPropertyStoreLoad(propertyList, SaveProperty_Event + i));
			}
		}
	}
}
