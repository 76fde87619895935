/*
 * Moves a logout reply between properties and an HLNetObjectMap: an int under "status", followed
 * by the same three string keys, flags and sequence as LogoutRequest. Each method stops at the
 * first map call that returns false, and toObject and fromObject turn that into null.
 */
namespace CTNetTypes
{
	public class LogoutResponse : HLNetSerializableObject
	{
		/// <summary>
		/// A new instance carries status 0 and null strings, which is what toObject sends if
		/// nothing is set.
		/// </summary>
		public LogoutResponse()
		{
			m_status = 0;
			m_deviceId = null;
			m_facebookId = null;
			m_gamecenterId = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "deviceId", m_deviceId, false ))
			{
				return false;
			}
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
		/// Because "status" is read first, a failure on any later key still leaves m_status
		/// overwritten by the map's value; fromObject keeps this from reaching callers by
		/// discarding the instance.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "status", out m_status, false ))
			{
				return false;
			}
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
		
		public static LogoutResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			LogoutResponse result = new LogoutResponse();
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
		
		private int m_status;
		private string m_deviceId;
		private string m_facebookId;
		private string m_gamecenterId;
	};
}
