/*
 * Holds one event definition and converts it to and from an HLNetObjectMap across twenty keys.
 * serialize and deserialize visit the keys in the same fixed order, from eventId to
 * rankingRewards, and stop at the first one the map rejects, after which toObject or fromObject
 * returns null. Seven of the eight strings and both reward arrays are passed with the flag true;
 * title, like every number and boolean, is passed with false, which makes it the one string
 * handled that way.
 */
namespace CTNetTypes
{
	/// <summary>
	/// One event definition as the server holds it. Times are Unix seconds (UTC), duration is in
	/// seconds. classification follows EventDefinition.Classification.
	/// </summary>
	public class EventEntry : HLNetSerializableObject
	{
		public EventEntry()
		{
			m_eventId = 0;
			m_classification = 0;
			// title starts null like the other strings, yet it is the only one passed with the
			// flag false, so a new entry reaches serialize with a null under that flag unless
			// Title is set first.
			m_title = null;
			m_info = null;
			m_criteria = null;
			// target is the only long among the numeric requirements, so values above int range
			// fit only here.
			m_target = 0L;
			m_cost = 0;
			// cost, requiredXP and requiredCharacter default to 0 and are all passed with the flag
			// false, so a new entry sends zeros for them unless set.
			m_requiredXP = 0;
			m_requiredCharacter = 0;
			m_bannerImage = null;
			// With Unix seconds, an event ends at startTime + duration: a start of 1,000,000 and a
			// duration of 3,600 end at 1,003,600, one hour later. Both are longs, so the sum stays
			// in long arithmetic.
			m_startTime = 0L;
			m_duration = 0L;
			// Both flags are off in a new entry until set or read from the map.
			m_hidden = false;
			m_showInterstitial = false;
			m_specialTheme = null;
			m_specialZones = null;
			m_specialBoss = null;
			m_specialLineUp = null;
			// The two reward arrays share EventRewardEntry and differ only by key, so swapping
			// progressRewards and rankingRewards would mix the two lists with no error.
			m_progressRewards = null;
			m_rankingRewards = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "eventId", m_eventId, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "classification", m_classification, false ))
			{
				return false;
			}
			// title is written third, after eventId and classification, so a failure on it leaves
			// every later key unwritten in the map toObject was building; toObject then drops that
			// map.
			if (!objectMap.serialize( "title", m_title, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "info", m_info, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "criteria", m_criteria, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "target", m_target, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "cost", m_cost, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "requiredXP", m_requiredXP, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "requiredCharacter", m_requiredCharacter, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "bannerImage", m_bannerImage, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "startTime", m_startTime, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "duration", m_duration, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "hidden", m_hidden, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "showInterstitial", m_showInterstitial, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "specialTheme", m_specialTheme, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "specialZones", m_specialZones, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "specialBoss", m_specialBoss, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "specialLineUp", m_specialLineUp, true ))
			{
				return false;
			}
			// Both arrays go through the generic overload with EventRewardEntry named; the strings
			// above use the plain overload, so a new array field needs this form.
			if (!objectMap.serialize<EventRewardEntry>( "progressRewards", m_progressRewards, true ))
			{
				return false;
			}
			if (!objectMap.serialize<EventRewardEntry>( "rankingRewards", m_rankingRewards, true ))
			{
				return false;
			}
			return true;
		}
		
		public HLNetObjectMap toObject()
		{
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if (!serialize( objectMap ))
			{
				return null;
			}
			return objectMap;
		}
		
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			// Keys are read in the order serialize writes them; a failure leaves the fields up to
			// that key overwritten and the rest at their earlier values, which fromObject hides by
			// returning null.
			if (!objectMap.deserialize( "eventId", out m_eventId, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "classification", out m_classification, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "title", out m_title, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "info", out m_info, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "criteria", out m_criteria, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "target", out m_target, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "cost", out m_cost, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "requiredXP", out m_requiredXP, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "requiredCharacter", out m_requiredCharacter, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "bannerImage", out m_bannerImage, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "startTime", out m_startTime, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "duration", out m_duration, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "hidden", out m_hidden, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "showInterstitial", out m_showInterstitial, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "specialTheme", out m_specialTheme, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "specialZones", out m_specialZones, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "specialBoss", out m_specialBoss, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "specialLineUp", out m_specialLineUp, true ))
			{
				return false;
			}
			if (!objectMap.deserialize<EventRewardEntry>( "progressRewards", out m_progressRewards, true ))
			{
				return false;
			}
			if (!objectMap.deserialize<EventRewardEntry>( "rankingRewards", out m_rankingRewards, true ))
			{
				return false;
			}
			return true;
		}
		
		public static EventEntry fromObject(HLNetObjectMapInterface objectMap)
		{
			EventEntry result = new EventEntry();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public int EventId
		{
			get
			{
				return m_eventId;
			}
			set
			{
				m_eventId = value;
			}
		}
		
		/// <summary>
		/// Stored as a plain int; nothing here checks it against EventDefinition.Classification.
		/// </summary>
		public int Classification
		{
			get
			{
				return m_classification;
			}
			set
			{
				m_classification = value;
			}
		}
		
		public string Title
		{
			get
			{
				return m_title;
			}
			set
			{
				m_title = value;
			}
		}
		
		public string Info
		{
			get
			{
				return m_info;
			}
			set
			{
				m_info = value;
			}
		}
		
		public string Criteria
		{
			get
			{
				return m_criteria;
			}
			set
			{
				m_criteria = value;
			}
		}
		
		public long Target
		{
			get
			{
				return m_target;
			}
			set
			{
				m_target = value;
			}
		}
		
		public int Cost
		{
			get
			{
				return m_cost;
			}
			set
			{
				m_cost = value;
			}
		}
		
		public int RequiredXP
		{
			get
			{
				return m_requiredXP;
			}
			set
			{
				m_requiredXP = value;
			}
		}
		
		public int RequiredCharacter
		{
			get
			{
				return m_requiredCharacter;
			}
			set
			{
				m_requiredCharacter = value;
			}
		}
		
		public string BannerImage
		{
			get
			{
				return m_bannerImage;
			}
			set
			{
				m_bannerImage = value;
			}
		}
		
		public long StartTime
		{
			get
			{
				return m_startTime;
			}
			set
			{
				m_startTime = value;
			}
		}
		
		/// <summary>
		/// Seconds per the summary; a duration of 0 makes the end equal to StartTime.
		/// </summary>
		public long Duration
		{
			get
			{
				return m_duration;
			}
			set
			{
				m_duration = value;
			}
		}
		
		/// <summary>
		/// hidden travels as its own key beside the list data; nothing in this type filters entries
		/// by it.
		/// </summary>
		public bool Hidden
		{
			get
			{
				return m_hidden;
			}
			set
			{
				m_hidden = value;
			}
		}
		
		public bool ShowInterstitial
		{
			get
			{
				return m_showInterstitial;
			}
			set
			{
				m_showInterstitial = value;
			}
		}
		
		public string SpecialTheme
		{
			get
			{
				return m_specialTheme;
			}
			set
			{
				m_specialTheme = value;
			}
		}
		
		public string SpecialZones
		{
			get
			{
				return m_specialZones;
			}
			set
			{
				m_specialZones = value;
			}
		}
		
		public string SpecialBoss
		{
			get
			{
				return m_specialBoss;
			}
			set
			{
				m_specialBoss = value;
			}
		}
		
		public string SpecialLineUp
		{
			get
			{
				return m_specialLineUp;
			}
			set
			{
				m_specialLineUp = value;
			}
		}
		
		public EventRewardEntry[] ProgressRewards
		{
			get
			{
				return m_progressRewards;
			}
			set
			{
				m_progressRewards = value;
			}
		}
		
		public EventRewardEntry[] RankingRewards
		{
			get
			{
				return m_rankingRewards;
			}
			set
			{
				m_rankingRewards = value;
			}
		}
		
		private int m_eventId;
		private int m_classification;
		private string m_title;
		private string m_info;
		private string m_criteria;
		private long m_target;
		private int m_cost;
		private int m_requiredXP;
		private int m_requiredCharacter;
		private string m_bannerImage;
		private long m_startTime;
		private long m_duration;
		private bool m_hidden;
		private bool m_showInterstitial;
		private string m_specialTheme;
		private string m_specialZones;
		private string m_specialBoss;
		private string m_specialLineUp;
		/// <summary>
		/// Either array may be null on an entry built in code; check before iterating.
		/// </summary>
		private EventRewardEntry[] m_progressRewards;
		private EventRewardEntry[] m_rankingRewards;
	};
}
