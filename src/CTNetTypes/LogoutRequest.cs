/*
 * Moves a logout request's three strings between properties and an HLNetObjectMap. serialize and
 * deserialize handle "deviceId", "facebookId" and "gamecenterId" in that sequence and stop at the
 * first failure, and toObject and fromObject return null when that happens.
 */
namespace CTNetTypes
{
	public class LogoutRequest : HLNetSerializableObject
	{
		public LogoutRequest()
		{
			m_deviceId = null;
			m_facebookId = null;
			m_gamecenterId = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "deviceId", m_deviceId, false ))
			{
				return false;
			}
			// From here on the third argument is true, the same flag these two keys use in
			// LoginRequest, while deviceId passes false there as here.
			if (!objectMap.serialize( "facebookId", m_facebookId, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "gamecenterId", m_gamecenterId, true ))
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
		/// Out arguments overwrite the fields in sequence, so a failure at "gamecenterId" has
		/// already replaced the other two.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "deviceId", out m_deviceId, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "facebookId", out m_facebookId, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "gamecenterId", out m_gamecenterId, true ))
			{
				return false;
			}
			return true;
		}
		
		public static LogoutRequest fromObject(HLNetObjectMapInterface objectMap)
		{
			LogoutRequest result = new LogoutRequest();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public string DeviceId
		{
			get
			{
				return m_deviceId;
			}
			set
			{
				m_deviceId = value;
			}
		}
		
		public string FacebookId
		{
			get
			{
				return m_facebookId;
			}
			set
			{
				m_facebookId = value;
			}
		}
		
		public string GamecenterId
		{
			get
			{
				return m_gamecenterId;
			}
			set
			{
				m_gamecenterId = value;
			}
		}
		
		private string m_deviceId;
		private string m_facebookId;
		private string m_gamecenterId;
	};
}
