/*
 * Wraps one MessageItem for posting together with two strings, buildType and playerFullName, and
 * maps all three to and from an HLNetObjectMap under those keys. The message goes through the
 * generic overload typed MessageItem. The two strings go through the plain overload with the third
 * argument true, where message passes false.
 */
namespace CTNetTypes
{
	public class PostMessageRequest : HLNetSerializableObject
	{
		public PostMessageRequest()
		{
			// All three fields start null, so a fresh request hands a null message to the map and
			// the map's handling of it decides the result.
			m_message = null;
			m_buildType = null;
			m_playerFullName = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize<MessageItem>( "message", m_message, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "buildType", m_buildType, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "playerFullName", m_playerFullName, true ))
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
			if (!objectMap.deserialize<MessageItem>( "message", out m_message, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "buildType", out m_buildType, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "playerFullName", out m_playerFullName, true ))
			{
				return false;
			}
			return true;
		}
		
		public static PostMessageRequest fromObject(HLNetObjectMapInterface objectMap)
		{
			// The fields are read into a fresh instance, so a failed read never alters an existing
			// request and the caller sees only null.
			PostMessageRequest result = new PostMessageRequest();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public MessageItem Message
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
		
		public string BuildType
		{
			get
			{
				return m_buildType;
			}
			set
			{
				m_buildType = value;
			}
		}
		
		public string PlayerFullName
		{
			get
			{
				return m_playerFullName;
			}
			set
			{
				m_playerFullName = value;
			}
		}
		
		private MessageItem m_message;
		private string m_buildType;
		private string m_playerFullName;
	};
}
