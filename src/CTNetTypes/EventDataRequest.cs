/*
 * Wraps one event id under the key eventId and converts it to and from an HLNetObjectMap. The key
 * is passed with the flag false; toObject and fromObject return null if the map rejects it.
 */
namespace CTNetTypes
{
	public class EventDataRequest : HLNetSerializableObject
	{
		public EventDataRequest()
		{
			// An EventId that is never set is sent as 0; nothing here rejects it.
			m_eventId = 0;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "eventId", m_eventId, false ))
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
			if (!objectMap.deserialize( "eventId", out m_eventId, false ))
			{
				return false;
			}
			return true;
		}
		
		public static EventDataRequest fromObject(HLNetObjectMapInterface objectMap)
		{
			EventDataRequest result = new EventDataRequest();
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
		
		private int m_eventId;
	};
}
