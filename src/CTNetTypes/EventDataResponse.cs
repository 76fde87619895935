/*
 * Reads the server's state for one event into typed fields: scalar progress and rank values, a
 * closed flag, an optional reward string and two arrays of nested entries. serialize and
 * deserialize visit eleven keys in one fixed order, status through segments, and stop at the first
 * one the map rejects, after which toObject or fromObject returns null. The eight value-typed
 * fields are passed with the flag false; the reward string and both arrays, the three fields that
 * default to null, go with true.
 */
namespace CTNetTypes
{
	/// <summary>
	/// The server's view of one event for the local player: progress, the global total and its rate
	/// per hour, the leaderboard or segments, and the latest reward earned.
	/// </summary>
	public class EventDataResponse : HLNetSerializableObject
	{
		public EventDataResponse()
		{
			m_status = 0;
			m_eventId = 0;
			m_progress = 0;
			// The global totals are longs while the player's own progress is an int, so they can
			// pass 2,147,483,647 without wrapping.
			m_globalProgress = 0L;
			m_globalVelocity = 0L;
			m_playerRank = 0;
			m_rankUpThreshold = 0;
			m_eventClosed = false;
			m_latestReward = null;
			// Both arrays start null; code reading Leaderboard or Segments should handle null as
			// well as an empty array before indexing.
			m_leaderboard = null;
			m_segments = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "eventId", m_eventId, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "progress", m_progress, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "globalProgress", m_globalProgress, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "globalVelocity", m_globalVelocity, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "playerRank", m_playerRank, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "rankUpThreshold", m_rankUpThreshold, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "eventClosed", m_eventClosed, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "latestReward", m_latestReward, true ))
			{
				return false;
			}
			// The arrays use the generic overload with the element type named; a new array field
			// needs the same form with its own entry type.
			if (!objectMap.serialize<EventLeaderboardEntry>( "leaderboard", m_leaderboard, true ))
			{
				return false;
			}
			if (!objectMap.serialize<EventSegmentEntry>( "segments", m_segments, true ))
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
			// Keys are read in the same order serialize writes them; keep the two lists in step
			// when adding or removing a field.
			if (!objectMap.deserialize( "status", out m_status, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "eventId", out m_eventId, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "progress", out m_progress, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "globalProgress", out m_globalProgress, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "globalVelocity", out m_globalVelocity, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "playerRank", out m_playerRank, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "rankUpThreshold", out m_rankUpThreshold, false ))
			{
				return false;
			}
			// eventClosed is read like the other scalars, and nothing here clears progress, rank
			// or the arrays when it is true, so a closed event can still report them.
			if (!objectMap.deserialize( "eventClosed", out m_eventClosed, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "latestReward", out m_latestReward, true ))
			{
				return false;
			}
			if (!objectMap.deserialize<EventLeaderboardEntry>( "leaderboard", out m_leaderboard, true ))
			{
				return false;
			}
			// A failure on segments leaves the leaderboard already read into this object, but
			// fromObject drops the whole object, so callers never see that mix.
			if (!objectMap.deserialize<EventSegmentEntry>( "segments", out m_segments, true ))
			{
				return false;
			}
			return true;
		}
		
		public static EventDataResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			EventDataResponse result = new EventDataResponse();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public int Status
		{
			get
			{
				return m_status;
			}
			set
			{
				m_status = value;
			}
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
		
		public int Progress
		{
			get
			{
				return m_progress;
			}
			set
			{
				m_progress = value;
			}
		}
		
		public long GlobalProgress
		{
			get
			{
				return m_globalProgress;
			}
			set
			{
				m_globalProgress = value;
			}
		}
		
		public long GlobalVelocity
		{
			get
			{
				return m_globalVelocity;
			}
			set
			{
				m_globalVelocity = value;
			}
		}
		
		public int PlayerRank
		{
			get
			{
				return m_playerRank;
			}
			set
			{
				m_playerRank = value;
			}
		}
		
		public int RankUpThreshold
		{
			get
			{
				return m_rankUpThreshold;
			}
			set
			{
				m_rankUpThreshold = value;
			}
		}
		
		public bool EventClosed
		{
			get
			{
				return m_eventClosed;
			}
			set
			{
				m_eventClosed = value;
			}
		}
		
		public string LatestReward
		{
			get
			{
				return m_latestReward;
			}
			set
			{
				m_latestReward = value;
			}
		}
		
		public EventLeaderboardEntry[] Leaderboard
		{
			get
			{
				return m_leaderboard;
			}
			set
			{
				m_leaderboard = value;
			}
		}
		
		public EventSegmentEntry[] Segments
		{
			get
			{
				return m_segments;
			}
			set
			{
				m_segments = value;
			}
		}
		
		private int m_status;
		private int m_eventId;
		private int m_progress;
		private long m_globalProgress;
		private long m_globalVelocity;
		private int m_playerRank;
		private int m_rankUpThreshold;
		private bool m_eventClosed;
		/// <summary>
		/// Only the latest reward is held, as a single string; earlier rewards have no field here.
		/// </summary>
		private string m_latestReward;
		private EventLeaderboardEntry[] m_leaderboard;
		private EventSegmentEntry[] m_segments;
	};
}
