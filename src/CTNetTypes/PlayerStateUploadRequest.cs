/*
 * Carries a player-state upload as a CTNet message. toObject writes its two fields into a fresh
 * HLNetObjectMap for JSON encoding, and fromObject reads them back into a new instance, both under
 * the same key strings. Either direction stops at the first field the map rejects and returns null
 * rather than a half-filled result.
 */
namespace CTNetTypes
{
	/// <summary>
	/// The transactions queued since baseVersion, the player state version the server last gave.
	/// </summary>
	public class PlayerStateUploadRequest : HLNetSerializableObject
	{
		public PlayerStateUploadRequest()
		{
			// A new request reports base version 0 and no transactions until both properties are
			// set.
			m_baseVersion = 0;
			m_transactions = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			// Any field failure makes the whole call false, so transactions is never written once
			// baseVersion fails.
			if (!objectMap.serialize( "baseVersion", m_baseVersion, false ))
			{
				return false;
			}
			if (!objectMap.serialize<PlayerStateDataTransaction>( "transactions", m_transactions, false ))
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
			if (!objectMap.deserialize( "baseVersion", out m_baseVersion, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<PlayerStateDataTransaction>( "transactions", out m_transactions, false ))
			{
				return false;
			}
			return true;
		}
		
		public static PlayerStateUploadRequest fromObject(HLNetObjectMapInterface objectMap)
		{
			PlayerStateUploadRequest result = new PlayerStateUploadRequest();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public int BaseVersion
		{
			get
			{
				return m_baseVersion;
			}
			set
			{
				m_baseVersion = value;
			}
		}
		
		public PlayerStateDataTransaction[] Transactions
		{
			get
			{
				return m_transactions;
			}
			set
			{
				m_transactions = value;
			}
		}
		
		private int m_baseVersion;
		private PlayerStateDataTransaction[] m_transactions;
	};
}
