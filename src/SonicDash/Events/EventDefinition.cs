/*
 * Holds one live event as the server describes it, and keeps it across sessions.
 * CreateFromServerData builds a definition from a CTNetTypes.EventEntry, turning a Unix start time
 * and a duration in seconds into UTC start and expiry. OnPropertyStoreSave and OnPropertyStoreLoad
 * write and read every field under keys made of the caller's event name plus a fixed suffix, so a
 * save must be loaded with the same name. Line-ups and reward lists are stored as delimited
 * strings, and the two string forms must stay in step. Apart from loading, CloseEvent is the only
 * thing that changes a definition, and SetupNotifications schedules reminders from its expiry.
 */
using System;
using SonicDash.Constants;
using SonicDash.Missions;

namespace SonicDash.Events
{
	/// <summary>
	/// What the server says an event is: its kind, goal, cost, reward tiers, times and the special
	/// content of its runs. Times are UTC, as HLTime gives them.
	/// </summary>
	public class EventDefinition
	{
		/// <summary>
		/// The server's integer is mapped onto these members by their position, while saves store
		/// them by name. So reordering the members changes what server numbers mean but not what
		/// saves mean; Unknown is both the default and the fallback.
		/// </summary>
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
		private CharacterDefines.Type m_requiredCharacter = CharacterDefines.Type.None;
		private string m_bannerImage;
		private DateTime m_startTime;
		private DateTime m_expiry;
		private bool m_isClosed;
		private bool m_isHiddenEvent;
		private bool m_showInterstitial;
		private string m_specialTheme;
		private string m_specialZones;
		private string m_specialBoss;
		/// <summary>
		/// Null when there is no line-up; otherwise always MaxLoadedCharacters slots long, however
		/// many names were given.
		/// </summary>
		private CharacterDefines.Type[] m_specialLineUp;
		/// <summary>
		/// Both reward arrays are null when there are no rewards, never empty, whether they come
		/// from the server or from a save.
		/// </summary>
		private EventReward[] m_progressRewards;
		private EventReward[] m_rankingRewards;

		public int EventId { get { return m_eventId; } }
		public Classification EventClassification { get { return m_classification; } }
		public string Title { get { return m_title; } }
		/// <summary>
		/// A language string identifier's name, or literal text; empty uses the criteria's text.
		/// </summary>
		public string Info { get { return m_info; } }
		/// <summary>
		/// The mission criteria whose progress counts for this event: MissionManager's criteria of
		/// that key, else the first of that type when the key names a criteria type.
		/// </summary>
		public MissionCriteria Criteria
		{
			get
			{
				// Without a key or a MissionManager there is no criteria, and the event's progress
				// has nothing to follow.
				if (string.IsNullOrEmpty(m_criteriaKey) || MissionManager.Instance == null)
				{
					return null;
				}
				MissionCriteria criteria = MissionManager.Instance.FindMissionCriteria(m_criteriaKey);
				MissionCriteria.CriteriaType type;
				// The key is tried first as a criteria name, then as a CriteriaType. Enum.TryParse
				// is case-sensitive here and also accepts numeric strings, so a key such as "5"
				// picks the type with value 5.
				if (criteria == null && Enum.TryParse(m_criteriaKey, out type))
				{
					criteria = MissionManager.Instance.FindMissionCriteriaByType(type);
				}
				return criteria;
			}
		}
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
		public CharacterDefines.Type RequiredCharacter { get { return m_requiredCharacter; } }
		public string BannerImage { get { return m_bannerImage; } }
		public DateTime StartTime { get { return m_startTime; } }
		public DateTime Expiry { get { return m_expiry; } }
		/// <summary>
		/// For a definition built from server data this equals the server's duration, because
		/// expiry is derived from it.
		/// </summary>
		public TimeSpan Duration { get { return m_expiry - m_startTime; } }
		/// <summary>
		/// Negative once the event has started; measured against HLTime rather than the device
		/// clock.
		/// </summary>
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
		/// <summary>
		/// Any non-empty line-up text produces an array of MaxLoadedCharacters slots. This is
		/// therefore true even when no name parsed, as long as that slot count is above zero.
		/// </summary>
		public bool HasSpecialLineUp { get { return m_specialLineUp != null && m_specialLineUp.Length > 0; } }
		public CharacterDefines.Type[] SpecialLineUp { get { return m_specialLineUp; } }
		public EventReward[] ProgressRewards { get { return m_progressRewards; } }
		public EventReward[] RankingRewards { get { return m_rankingRewards; } }

		/// <summary>
		/// The definition the server sent; empty reward lists count as none.
		/// </summary>
		public static EventDefinition CreateFromServerData(CTNetTypes.EventEntry entry)
		{
			EventDefinition definition = new EventDefinition();
			definition.m_eventId = entry.EventId;
			// Only defined values are cast: for example, 2 gives Global, while a number beyond the
			// members gives Unknown.
			definition.m_classification = Enum.IsDefined(typeof(Classification), entry.Classification) ? (Classification)entry.Classification : Classification.Unknown;
			definition.m_title = entry.Title;
			definition.m_info = entry.Info;
			definition.m_criteriaKey = entry.Criteria;
			definition.m_target = entry.Target;
			definition.m_cost = entry.Cost;
			definition.m_requiredXP = entry.RequiredXP;
			definition.m_requiredCharacter = (CharacterDefines.Type)entry.RequiredCharacter;
			definition.m_bannerImage = entry.BannerImage;
			// The server's start is Unix seconds; for example, Duration 86400 puts expiry exactly
			// one day after start. m_isClosed is left false, so a fresh definition is open.
			definition.m_startTime = DateTimeOffset.FromUnixTimeSeconds(entry.StartTime).UtcDateTime;
			definition.m_expiry = definition.m_startTime.AddSeconds(entry.Duration);
			definition.m_isHiddenEvent = entry.Hidden;
			definition.m_showInterstitial = entry.ShowInterstitial;
			definition.m_specialTheme = entry.SpecialTheme;
			definition.m_specialZones = entry.SpecialZones;
			definition.m_specialBoss = entry.SpecialBoss;
			definition.m_specialLineUp = LineUpFromString(entry.SpecialLineUp);
			definition.m_progressRewards = RewardsFromServerData(entry.ProgressRewards);
			definition.m_rankingRewards = RewardsFromServerData(entry.RankingRewards);
			return definition;
		}

		private static EventReward[] RewardsFromServerData(CTNetTypes.EventRewardEntry[] entries)
		{
			if (entries == null || entries.Length == 0)
			{
				return null;
			}
			// Each server reward becomes one EventReward, with the threshold cast to int.
			return Array.ConvertAll(entries, r => new EventReward((int)r.Threshold, r.ProductId, r.Quantity));
		}

		public void CloseEvent()
		{
			m_isClosed = true;
		}

		/// <summary>
		/// Schedules the local notifications of an entered event: one before it ends, one when its
		/// prizes are due; each under the event's id so a later call replaces them.
		/// </summary>
		public void SetupNotifications(bool started, bool entered)
		{
			// Existing reminders under this id are cancelled before anything else. This stops
			// repeated calls from stacking, and an event that is closed, not started or not
			// entered loses any reminders set earlier.
			string id = m_eventId.ToString();
			NotificationManager.Instance.CancelNotification(NotificationManager.NotificationType.EventIsEnding, id);
			NotificationManager.Instance.CancelNotification(NotificationManager.NotificationType.CollectPrize, id);
			if (!started || !entered || m_isClosed)
			{
				return;
			}
			// Gaps are measured on HLTime's clock but scheduled from DateTime.Now, so the device's
			// own clock gets the same delay. For example, with expiry 5 hours away, the ending
			// warning fires in 4 hours and the prize reminder in 5; with under an hour left, only
			// the prize reminder is set.
			DateTime now = HLTime.GetCurrentTime().CurrentTime;
			DateTime warning = m_expiry - TimeSpan.FromHours(NotifyHoursBeforeEnd);
			if (warning > now)
			{
				NotificationManager.Instance.ScheduleNotification(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.NOTIFICATION_EVENT_FINISHING),
					DateTime.Now + (warning - now), NotificationManager.NotificationType.EventIsEnding, id, null);
			}
			if (m_expiry > now)
			{
				NotificationManager.Instance.ScheduleNotification(Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.NOTIFICATION_EVENT_COMPLETED),
					DateTime.Now + (m_expiry - now), NotificationManager.NotificationType.CollectPrize, id, null);
			}
		}

		/// <summary>
		/// Hours before expiry at which the ending warning fires.
		/// </summary>
		private const int NotifyHoursBeforeEnd = 1;

		/// <summary>
		/// Each key is appended to the event name passed in; for example, the name "Current" gives
		/// "Current_Def_Id". Renaming a suffix makes existing saves unreadable for that field.
		/// </summary>
		private static string SaveProperty_Id = "_Def_Id";
		private static string SaveProperty_Classification = "_Def_Classification";
		private static string SaveProperty_Title = "_Def_Title";
		private static string SaveProperty_Info = "_Def_Info";
		private static string SaveProperty_Criteria = "_Def_Criteria";
		private static string SaveProperty_Target = "_Def_Target";
		private static string SaveProperty_Cost = "_Def_Cost";
		private static string SaveProperty_RequiredXP = "_Def_RequiredXP";
		private static string SaveProperty_RequiredCharacter = "_Def_RequiredCharacter";
		private static string SaveProperty_BannerImage = "_Def_BannerImage";
		private static string SaveProperty_StartTime = "_Def_StartTime";
		private static string SaveProperty_Expiry = "_Def_Expiry";
		private static string SaveProperty_IsClosed = "_Def_IsClosed";
		private static string SaveProperty_IsHidden = "_Def_IsHidden";
		private static string SaveProperty_ShowInterstitial = "_Def_ShowInterstitial";
		private static string SaveProperty_SpecialTheme = "_Def_SpecialTheme";
		private static string SaveProperty_SpecialZones = "_Def_SpecialZones";
		private static string SaveProperty_SpecialBoss = "_Def_SpecialBoss";
		private static string SaveProperty_SpecialLineUp = "_Def_SpecialLineUp";
		private static string SaveProperty_ProgressRewards = "_Def_ProgressRewards";
		private static string SaveProperty_RankingRewards = "_Def_RankingRewards";

		public void OnPropertyStoreSave(HLPropertyList propertyList, string eventName)
		{
			propertyList.AddProperty(eventName + SaveProperty_Id, m_eventId);
			// Saved by name and parsed back without regard to case, so a name no longer in the
			// enum loads as Unknown.
			propertyList.AddProperty(eventName + SaveProperty_Classification, m_classification.ToString());
			// Null text fields are written as empty strings, so after a load null and empty can no
			// longer be told apart.
			propertyList.AddProperty(eventName + SaveProperty_Title, m_title ?? string.Empty);
			propertyList.AddProperty(eventName + SaveProperty_Info, m_info ?? string.Empty);
			propertyList.AddProperty(eventName + SaveProperty_Criteria, m_criteriaKey ?? string.Empty);
			propertyList.AddProperty(eventName + SaveProperty_Target, m_target);
			propertyList.AddProperty(eventName + SaveProperty_Cost, m_cost);
			propertyList.AddProperty(eventName + SaveProperty_RequiredXP, m_requiredXP);
			propertyList.AddProperty(eventName + SaveProperty_RequiredCharacter, (int)m_requiredCharacter);
			propertyList.AddProperty(eventName + SaveProperty_BannerImage, m_bannerImage ?? string.Empty);
			// Times are stored as ticks; the load rebuilds them marked as UTC, which matches how
			// CreateFromServerData produces them.
			propertyList.AddProperty(eventName + SaveProperty_StartTime, m_startTime.Ticks);
			propertyList.AddProperty(eventName + SaveProperty_Expiry, m_expiry.Ticks);
			propertyList.AddProperty(eventName + SaveProperty_IsClosed, m_isClosed);
			propertyList.AddProperty(eventName + SaveProperty_IsHidden, m_isHiddenEvent);
			propertyList.AddProperty(eventName + SaveProperty_ShowInterstitial, m_showInterstitial);
			propertyList.AddProperty(eventName + SaveProperty_SpecialTheme, m_specialTheme ?? string.Empty);
			propertyList.AddProperty(eventName + SaveProperty_SpecialZones, m_specialZones ?? string.Empty);
			propertyList.AddProperty(eventName + SaveProperty_SpecialBoss, m_specialBoss ?? string.Empty);
			// Line-up and rewards are written in the same string forms that LineUpFromString and
			// RewardsFromString read back.
			propertyList.AddProperty(eventName + SaveProperty_SpecialLineUp, LineUpToString(m_specialLineUp));
			propertyList.AddProperty(eventName + SaveProperty_ProgressRewards, RewardsToString(m_progressRewards));
			propertyList.AddProperty(eventName + SaveProperty_RankingRewards, RewardsToString(m_rankingRewards));
		}

		public void OnPropertyStoreLoad(HLPropertyList propertyList, string eventName)
		{
			m_eventId = propertyList.AsInt(eventName + SaveProperty_Id);
			m_classification = ParseClassification(propertyList.AsString(eventName + SaveProperty_Classification));
			m_title = propertyList.AsString(eventName + SaveProperty_Title);
			m_info = propertyList.AsString(eventName + SaveProperty_Info);
			m_criteriaKey = propertyList.AsString(eventName + SaveProperty_Criteria);
			m_target = propertyList.AsLong(eventName + SaveProperty_Target);
			m_cost = propertyList.AsInt(eventName + SaveProperty_Cost);
			m_requiredXP = propertyList.AsInt(eventName + SaveProperty_RequiredXP);
			m_requiredCharacter = (CharacterDefines.Type)propertyList.AsInt(eventName + SaveProperty_RequiredCharacter);
			m_bannerImage = propertyList.AsString(eventName + SaveProperty_BannerImage);
			m_startTime = new DateTime(propertyList.AsLong(eventName + SaveProperty_StartTime), DateTimeKind.Utc);
			m_expiry = new DateTime(propertyList.AsLong(eventName + SaveProperty_Expiry), DateTimeKind.Utc);
			m_isClosed = propertyList.AsBool(eventName + SaveProperty_IsClosed);
			m_isHiddenEvent = propertyList.AsBool(eventName + SaveProperty_IsHidden);
			m_showInterstitial = propertyList.AsBool(eventName + SaveProperty_ShowInterstitial);
			m_specialTheme = propertyList.AsString(eventName + SaveProperty_SpecialTheme);
			m_specialZones = propertyList.AsString(eventName + SaveProperty_SpecialZones);
			m_specialBoss = propertyList.AsString(eventName + SaveProperty_SpecialBoss);
			m_specialLineUp = LineUpFromString(propertyList.AsString(eventName + SaveProperty_SpecialLineUp));
			m_progressRewards = RewardsFromString(propertyList.AsString(eventName + SaveProperty_ProgressRewards));
			m_rankingRewards = RewardsFromString(propertyList.AsString(eventName + SaveProperty_RankingRewards));
		}

		private static Classification ParseClassification(string name)
		{
			try
			{
				// Enum.Parse also accepts numeric strings. Null or unmatched text throws, and the
				// catch turns that into Unknown.
				return (Classification)Enum.Parse(typeof(Classification), name, true);
			}
			catch
			{
				return Classification.Unknown;
			}
		}

		/// <summary>
		/// Characters (CharacterDefines.Type names or values), comma separated, in slot order;
		/// empty gives no line-up.
		/// </summary>
		private static CharacterDefines.Type[] LineUpFromString(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			// Names past the slot count are dropped, and a name that does not parse becomes None.
			// Slots with no name keep the enum's zero value.
			string[] names = text.Split(',');
			CharacterDefines.Type[] lineUp = new CharacterDefines.Type[CharacterDefines.MaxLoadedCharacters];
			for (int i = 0; i < names.Length && i < lineUp.Length; ++i)
			{
				try
				{
					lineUp[i] = (CharacterDefines.Type)Enum.Parse(typeof(CharacterDefines.Type), names[i].Trim(), true);
				}
				catch
				{
					lineUp[i] = CharacterDefines.Type.None;
				}
			}
			return lineUp;
		}

		private static string LineUpToString(CharacterDefines.Type[] lineUp)
		{
			// Every slot is written by name, including the unfilled ones, so reloading gives the
			// same array back.
			return (lineUp == null) ? string.Empty : string.Join(",", Array.ConvertAll(lineUp, t => t.ToString()));
		}

		/// <summary>
		/// "threshold:productId:quantity" per reward, ';' between rewards; null rewards as empty.
		/// </summary>
		private static string RewardsToString(EventReward[] rewards)
		{
			if (rewards == null)
			{
				return string.Empty;
			}
			// For example, a reward with threshold 100, product "rings" and quantity 5 becomes
			// "100:rings:5"; two rewards are joined as "a;b".
			return string.Join(";", Array.ConvertAll(rewards, r => r.Threshold + ":" + r.ProductId + ":" + r.Quantity));
		}

		private static EventReward[] RewardsFromString(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			return Array.ConvertAll(text.Split(';'), r =>
			{
				string[] parts = r.Split(':');
				// Each entry needs three parts, with integer first and last parts. Text that does
				// not fit throws, and the exception leaves OnPropertyStoreLoad with the definition
				// only partly loaded.
				return new EventReward(int.Parse(parts[0]), parts[1], int.Parse(parts[2]));
			});
		}
	}
}
