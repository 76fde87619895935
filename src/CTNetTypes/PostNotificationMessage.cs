/*
 * Pairs one notification text with an array of long recipient ids and converts the pair to and
 * from an HLNetObjectMap. The message goes first, then recipientIds through the generic long
 * overload. Either step failing ends the call with false, which toObject and fromObject turn into
 * null.
 */
namespace CTNetTypes
{
	/// <summary>
	/// One notification text and the players it goes to.
	/// </summary>
	public class PostNotificationMessage : HLNetSerializableObject
	{
		public PostNotificationMessage()
		{
			m_message = null;
			// Both fields start null until the properties are set. RecipientIds keeps the caller's
			// array by reference, not a copy, so later changes to that array show up here.
			m_recipientIds = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "message", m_message, false ))
			{
				return false;
			}
			if (!objectMap.serialize<long>( "recipientIds", m_recipientIds, false ))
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
			if (!objectMap.deserialize( "message", out m_message, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<long>( "recipientIds", out m_recipientIds, false ))
			{
				return false;
			}
			return true;
		}
		
		public static PostNotificationMessage fromObject(HLNetObjectMapInterface objectMap)
		{
			PostNotificationMessage result = new PostNotificationMessage();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public string Message
		{
			get
			{
				return m_message;
			}
			set
			{
				m_message = value;
			}
		}
		
		public long[] RecipientIds
		{
			get
			{
				return m_recipientIds;
			}
			set
			{
				m_recipientIds = value;
			}
		}
		
		private string m_message;
		private long[] m_recipientIds;
	};
}
