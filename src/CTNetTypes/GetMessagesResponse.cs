/*
 * Holds an int status and an array of MessageItem and converts them to and from an HLNetObjectMap;
 * toObject and fromObject return null when either key fails.
 */
namespace CTNetTypes
{
	public class GetMessagesResponse : HLNetSerializableObject
	{
		public GetMessagesResponse()
		{
			m_status = 0;
			// Messages is null on a new instance, not an empty array.
			m_messages = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			// The array goes through the generic overload with MessageItem as its element type and
			// false as the last argument.
			if (!objectMap.serialize<MessageItem>( "messages", m_messages, false ))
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
		/// A failure at messages leaves status already replaced on this instance.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "status", out m_status, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<MessageItem>( "messages", out m_messages, false ))
			{
				return false;
			}
			return true;
		}
		
		public static GetMessagesResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			GetMessagesResponse result = new GetMessagesResponse();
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
		
		public MessageItem[] Messages
		{
			get
			{
				return m_messages;
			}
			set
			{
				m_messages = value;
			}
		}
		
		private int m_status;
		private MessageItem[] m_messages;
	};
}
