/*
 * Holds an int status, an eventsHash string and an EventEntry array, and converts them to and from
 * an HLNetObjectMap in that key order. KeepAliveResponse carries an eventsHash under the same key.
 * toObject and fromObject return null when any key fails.
 */
namespace CTNetTypes
{
	public class EventsFetchResponse : HLNetSerializableObject
	{
		public EventsFetchResponse()
		{
			m_status = 0;
			m_eventsHash = null;
			// Events starts as null rather than as an empty array, so code that reads it from a
			// new instance must handle null.
			m_events = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "eventsHash", m_eventsHash, true ))
			{
				return false;
			}
			// The array goes through the generic overload with false as the last argument, whereas
			// eventsHash passes true.
			if (!objectMap.serialize<EventEntry>( "events", m_events, false ))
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
			if (!objectMap.deserialize( "eventsHash", out m_eventsHash, true ))
			{
				return false;
			}
			if (!objectMap.deserialize<EventEntry>( "events", out m_events, false ))
			{
				return false;
			}
			return true;
		}
		
		public static EventsFetchResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			EventsFetchResponse result = new EventsFetchResponse();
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
		
		public EventEntry[] Events
		{
			get
			{
				return m_events;
			}
			set
			{
				m_events = value;
			}
		}
		
		private int m_status;
		private string m_eventsHash;
		private EventEntry[] m_events;
	};
}
