/*
 * Holds one entry of a player's friend list and converts it to and from an HLNetObjectMap.
 * serialize and deserialize walk the same four keys in the same order and stop at the first one
 * the map rejects; toObject and fromObject wrap them and return null instead of a partly built
 * result.
 */
namespace CTNetTypes
{
	/// <summary>
	/// type 0 is a friend met through a social network (facebookId or gamecenterId set), 1 a custom
	/// friend added by friend code.
	/// </summary>
	public class ActiveFriend : HLNetSerializableObject
	{
		public ActiveFriend()
		{
			m_playerId = 0L;
			m_type = 0;
			m_facebookId = null;
			m_gamecenterId = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "playerId", m_playerId, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "type", m_type, false ))
			{
				return false;
			}
			// The two ids, null for a custom friend under the type rule above, are passed with the
			// flag true, while playerId and type go with false.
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
		
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			// Each out argument overwrites its field as it is read, so after a failure the fields
			// up to the failing key have changed; fromObject discards such an object.
			if (!objectMap.deserialize( "playerId", out m_playerId, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "type", out m_type, false ))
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
		
		public static ActiveFriend fromObject(HLNetObjectMapInterface objectMap)
		{
			ActiveFriend result = new ActiveFriend();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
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
		
		public int Type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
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
		
		private long m_playerId;
		private int m_type;
		private string m_facebookId;
		private string m_gamecenterId;
	};
}
