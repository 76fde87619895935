/*
 * Holds an int status, a long lastMessageId, a long serverTime, an int playerStateVersion and an
 * eventsHash string, and converts them to and from an HLNetObjectMap, with toObject or fromObject
 * returning null when any key fails. playerStateVersion and eventsHash use the same keys and types
 * as in GetPlayerStateResponse and EventsFetchResponse.
 */
namespace CTNetTypes
{
	/// <summary>
	/// lastMessageId is the newest message waiting for the player; a higher value than the last one
	/// seen means new mail.
	/// </summary>
	public class KeepAliveResponse : HLNetSerializableObject
	{
		public KeepAliveResponse()
		{
			m_status = 0;
			// lastMessageId and serverTime are longs, while status and playerStateVersion are
			// ints; all four start at 0.
			m_lastMessageId = 0L;
			m_serverTime = 0L;
			m_playerStateVersion = 0;
			m_eventsHash = null;
		}
		
		/// <summary>
		/// Only eventsHash passes true as the last argument; the four numeric keys pass false.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "lastMessageId", m_lastMessageId, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "serverTime", m_serverTime, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "playerStateVersion", m_playerStateVersion, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "eventsHash", m_eventsHash, true ))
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
		/// Reads the five keys in serialize's order and returns false at the first failure, leaving
		/// the earlier fields on this instance already replaced.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "status", out m_status, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "lastMessageId", out m_lastMessageId, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "serverTime", out m_serverTime, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "playerStateVersion", out m_playerStateVersion, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "eventsHash", out m_eventsHash, true ))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// A failed read yields null, never a reply with only some of its fields read.
		/// </summary>
		public static KeepAliveResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			KeepAliveResponse result = new KeepAliveResponse();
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
		
		public long LastMessageId
		{
			get
			{
				return m_lastMessageId;
			}
			set
			{
				m_lastMessageId = value;
			}
		}
		
		public long ServerTime
		{
			get
			{
				return m_serverTime;
			}
			set
			{
				m_serverTime = value;
			}
		}
		
		public int PlayerStateVersion
		{
			get
			{
				return m_playerStateVersion;
			}
			set
			{
				m_playerStateVersion = value;
			}
		}
		
		public string EventsHash
		{
			get
			{
				return m_eventsHash;
			}
			set
			{
				m_eventsHash = value;
			}
		}
		
		private int m_status;
		private long m_lastMessageId;
		private long m_serverTime;
		private int m_playerStateVersion;
		private string m_eventsHash;
	};
}
