/*
 * Carries the server's status and the id of a posted message. It converts both to and from an
 * HLNetObjectMap under the keys status and messageId and fails on the first one the map rejects.
 */
namespace CTNetTypes
{
	public class PostMessageResponse : HLNetSerializableObject
	{
		public PostMessageResponse()
		{
			m_status = 0;
			// messageId is a 64-bit long while status is an int. Both start at 0, so a response
			// that was never filled reads as status 0 with id 0.
			m_messageId = 0L;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "messageId", m_messageId, false ))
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
			if (!objectMap.deserialize( "messageId", out m_messageId, false ))
			{
				return false;
			}
			return true;
		}
		
		public static PostMessageResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			PostMessageResponse result = new PostMessageResponse();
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
		
		public long MessageId
		{
			get
			{
				return m_messageId;
			}
			set
			{
				m_messageId = value;
			}
		}
		
		private int m_status;
		private long m_messageId;
	};
}
