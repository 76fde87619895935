/*
 * Holds the status and sent count the server returns for a notification post. It converts both int
 * fields to and from an HLNetObjectMap under status and sent, stopping at the first failure.
 */
namespace CTNetTypes
{
	public class PostNotificationResponse : HLNetSerializableObject
	{
		public PostNotificationResponse()
		{
			m_status = 0;
			// Both start at 0, so a response built locally reports status 0 and nothing sent until
			// its properties are set.
			m_sent = 0;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "sent", m_sent, false ))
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
			if (!objectMap.deserialize( "sent", out m_sent, false ))
			{
				return false;
			}
			return true;
		}
		
		public static PostNotificationResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			PostNotificationResponse result = new PostNotificationResponse();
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
		
		public int Sent
		{
			get
			{
				return m_sent;
			}
			set
			{
				m_sent = value;
			}
		}
		
		private int m_status;
		private int m_sent;
	};
}
