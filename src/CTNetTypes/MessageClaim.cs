/*
 * Wraps a single long under the key "messageId" for an HLNetObjectMap. toObject and fromObject
 * return null when that one map call fails, and an unset claim sends 0.
 */
namespace CTNetTypes
{
	public class MessageClaim : HLNetSerializableObject
	{
		public MessageClaim()
		{
			m_messageId = 0L;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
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
			// The out argument overwrites m_messageId even when the read returns false.
			if (!objectMap.deserialize( "messageId", out m_messageId, false ))
			{
				return false;
			}
			return true;
		}
		
		public static MessageClaim fromObject(HLNetObjectMapInterface objectMap)
		{
			MessageClaim result = new MessageClaim();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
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
		
		private long m_messageId;
	};
}
