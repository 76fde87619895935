/*
 * Reads the server's reply to a custom friend add or remove: a request status, an outcome code and
 * a player id. All three keys are passed with the flag false and read in order; the first one the
 * map rejects makes fromObject return null.
 */
namespace CTNetTypes
{
	/// <summary>
	/// result: 1 added or removed, 2 not found, 3 friend limit reached, 4 already friends.
	/// </summary>
	public class CustomFriendResponse : HLNetSerializableObject
	{
		public CustomFriendResponse()
		{
			m_status = 0;
			// A default of 0 matches none of the listed result codes, so a default-constructed
			// object cannot be mistaken for a server outcome.
			m_result = 0;
			m_playerId = 0L;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "result", m_result, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "playerId", m_playerId, false ))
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
			if (!objectMap.deserialize( "result", out m_result, false ))
			{
				return false;
			}
			// CTNetRemoveCustomFriend turns a failure here on an OK reply into ParseBarResponse,
			// even though status and result were already read.
			if (!objectMap.deserialize( "playerId", out m_playerId, false ))
			{
				return false;
			}
			return true;
		}
		
		public static CustomFriendResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			CustomFriendResponse result = new CustomFriendResponse();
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
		
		public int Result
		{
			get
			{
				return m_result;
			}
			set
			{
				m_result = value;
			}
		}
		
		public long PlayerId
		{
			get
			{
				return m_playerId;
			}
			set
			{
				m_playerId = value;
			}
		}
		
		private int m_status;
		private int m_result;
		private long m_playerId;
	};
}
