/*
 * Batches PostNotificationMessage objects into one request. serialize hands the whole array to the
 * map's generic overload under the key messages, and deserialize reads it back typed as
 * PostNotificationMessage[].
 */
namespace CTNetTypes
{
	public class PostNotificationRequest : HLNetSerializableObject
	{
		public PostNotificationRequest()
		{
			// Starts null. The array set through Messages is stored by reference.
			m_messages = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize<PostNotificationMessage>( "messages", m_messages, false ))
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
			if (!objectMap.deserialize<PostNotificationMessage>( "messages", out m_messages, false ))
			{
				return false;
			}
			return true;
		}
		
		public static PostNotificationRequest fromObject(HLNetObjectMapInterface objectMap)
		{
			// Returns null when the messages key cannot be read, so the caller never gets a
			// partially built request.
			PostNotificationRequest result = new PostNotificationRequest();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public PostNotificationMessage[] Messages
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
		
		private PostNotificationMessage[] m_messages;
	};
}
