/*
 * Holds one leaderboard row (player id, name, score, rank, a vip flag and a PlayerSnapshot that
 * starts as null) and converts it to and from an HLNetObjectMap under fixed string keys. toObject
 * wraps serialize and fromObject wraps deserialize, and each turns a false result into null, so
 * callers receive a whole object or nothing. GetFriendLeaderboardResponse carries an array of
 * these rows.
 */
namespace CTNetTypes
{
	public class EventLeaderboardEntry : HLNetSerializableObject
	{
		public EventLeaderboardEntry()
		{
			m_playerId = 0L;
			m_name = null;
			m_score = 0L;
			m_rank = 0;
			m_vip = false;
			m_snapshot = null;
		}
		
		/// <summary>
		/// Writes the six keys in order and returns false at the first key the map rejects, leaving
		/// the earlier keys already in the map; name and snapshot pass true as the last argument,
		/// while the numeric and bool fields pass false.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "playerId", m_playerId, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "name", m_name, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "score", m_score, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "rank", m_rank, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "vip", m_vip, false ))
			{
				return false;
			}
			if (!objectMap.serialize<PlayerSnapshot>( "snapshot", m_snapshot, true ))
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
		
		/// <summary>
		/// Reads in the same key order as serialize; a direct call that returns false can leave
		/// this instance with some fields replaced and the rest unchanged, which fromObject avoids
		/// by reading into a new instance.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "playerId", out m_playerId, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "name", out m_name, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "score", out m_score, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "rank", out m_rank, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "vip", out m_vip, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<PlayerSnapshot>( "snapshot", out m_snapshot, true ))
			{
				return false;
			}
			return true;
		}
		
		public static EventLeaderboardEntry fromObject(HLNetObjectMapInterface objectMap)
		{
			EventLeaderboardEntry result = new EventLeaderboardEntry();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public long PlayerId
		{
			get
			{
				return m_playerId;
			}
			set
			{
				m_playerId = value;
			}
		}
		
		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}
		
		public long Score
		{
			get
			{
				return m_score;
			}
			set
			{
				m_score = value;
			}
		}
		
		public int Rank
		{
			get
			{
				return m_rank;
			}
			set
			{
				m_rank = value;
			}
		}
		
		public bool Vip
		{
			get
			{
				return m_vip;
			}
			set
			{
				m_vip = value;
			}
		}
		
		public PlayerSnapshot Snapshot
		{
			get
			{
				return m_snapshot;
			}
			set
			{
				m_snapshot = value;
			}
		}
		
		private long m_playerId;
		private string m_name;
		private long m_score;
		private int m_rank;
		private bool m_vip;
		private PlayerSnapshot m_snapshot;
	};
}
