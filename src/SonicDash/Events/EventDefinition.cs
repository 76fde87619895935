using System;

namespace SonicDash.Events
{
	/// <summary>
	/// What the server says an event is: its kind, goal, cost, reward tiers, times and the special
	/// content of its runs. Times are UTC, as HLTime gives them.
	/// </summary>
	public class EventDefinition
	{
		public enum Classification
		{
			Progress,
			Daily,
			Global,
			Ranking,
			Unknown
		}

		private int m_eventId;
		private Classification m_classification = Classification.Unknown;
		private string m_title;
		private string m_info;
		private string m_criteriaKey;
		private long m_target;
		private int m_cost;
		private int m_requiredXP;
		private string m_bannerImage;
		private DateTime m_startTime;
		private DateTime m_expiry;
		private bool m_isClosed;
		private bool m_isHiddenEvent;
		private bool m_showInterstitial;
		private string m_specialTheme;
		private string m_specialZones;
		private string m_specialBoss;
		private EventReward[] m_progressRewards;
		private EventReward[] m_rankingRewards;

		public int EventId { get { return m_eventId; } }
		public Classification EventClassification { get { return m_classification; } }
		public string Title { get { return m_title; } }
		/// <summary>
		/// A language string identifier's name, or literal text; empty uses the criteria's text.
		/// </summary>
		public string Info { get { return m_info; } }
		public long Target { get { return m_target; } }
		/// <summary>
		/// Tickets to play one run.
		/// </summary>
		public int Cost { get { return m_cost; } }
		/// <summary>
		/// The player's XP level needed to take part (one-based, the level shown to the player),
		/// despite the name.
		/// </summary>
		public int RequiredXP { get { return m_requiredXP; } }
		public string BannerImage { get { return m_bannerImage; } }
		public DateTime StartTime { get { return m_startTime; } }
		public DateTime Expiry { get { return m_expiry; } }
		public TimeSpan Duration { get { return m_expiry - m_startTime; } }
		public TimeSpan TimeUntilStart { get { return m_startTime - HLTime.GetCurrentTime().CurrentTime; } }
		/// <summary>
		/// Open until closed: the server lists only the events it runs.
		/// </summary>
		public bool IsOpen { get { return !m_isClosed; } }
		public bool IsClosed { get { return m_isClosed; } }
		public bool IsHiddenEvent { get { return m_isHiddenEvent; } }
		public bool ShowInterstitial { get { return m_showInterstitial; } }
		public string SpecialTheme { get { return m_specialTheme; } }
		/// <summary>
		/// Comma separated zone names the event's runs use instead of the normal ones.
		/// </summary>
		public string SpecialZones { get { return m_specialZones; } }
		public string SpecialBoss { get { return m_specialBoss; } }
		public EventReward[] ProgressRewards { get { return m_progressRewards; } }
		public EventReward[] RankingRewards { get { return m_rankingRewards; } }

		public void CloseEvent()
		{
			m_isClosed = true;
		}
	}
}
