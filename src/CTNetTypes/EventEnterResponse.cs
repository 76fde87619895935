/*
 * Reads the server's reply to entering an event: a request status, an event id and the player's
 * rank. All three ints are passed with the flag false and read in the order status, eventId,
 * playerRank; the first key the map rejects stops deserialize, and fromObject then returns null.
 */
namespace CTNetTypes
{
	public class EventEnterResponse : HLNetSerializableObject
	{
		public EventEnterResponse()
		{
			m_status = 0;
			m_eventId = 0;
			m_playerRank = 0;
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
			if (!objectMap.serialize( "playerRank", m_playerRank, false ))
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
			if (!objectMap.deserialize( "status", out m_status, false ))
			{
				return false;
			}
			// Because the reply carries its own eventId, a caller with several enter requests in
			// flight can match each reply by this value rather than by arrival order.
			if (!objectMap.deserialize( "eventId", out m_eventId, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "playerRank", out m_playerRank, false ))
			{
				return false;
			}
			return true;
		}
		
		public static EventEnterResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			EventEnterResponse result = new EventEnterResponse();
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
		
		private int m_status;
		private int m_eventId;
		private int m_playerRank;
	};
}
