/*
 * Holds the server's answer to a player-state upload and converts it to and from an
 * HLNetObjectMap. Each direction handles status, playerStateVersion and transactionCount in that
 * order and fails on the first key the map rejects. CTNetUploadPlayerState reads status from the
 * response map itself first. It builds this object through fromObject only when that status equals
 * CTNet.Status.OK, so on any other status the two counters are never read.
 */
namespace CTNetTypes
{
	/// <summary>
	/// transactionCount transactions were applied, giving playerStateVersion. A state changed
	/// elsewhere since baseVersion is answered with CTNet.Status.PlayerStateConflict instead.
	/// </summary>
	public class PlayerStateUploadResponse : HLNetSerializableObject
	{
		public PlayerStateUploadResponse()
		{
			m_status = 0;
			m_playerStateVersion = 0;
			m_transactionCount = 0;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "playerStateVersion", m_playerStateVersion, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "transactionCount", m_transactionCount, false ))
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
			// Fields are overwritten in order, so a failure on a later key leaves an object called
			// directly with status already replaced; fromObject discards such an object.
			if (!objectMap.deserialize( "status", out m_status, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "playerStateVersion", out m_playerStateVersion, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "transactionCount", out m_transactionCount, false ))
			{
				return false;
			}
			return true;
		}
		
		public static PlayerStateUploadResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			PlayerStateUploadResponse result = new PlayerStateUploadResponse();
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
		
		public int PlayerStateVersion
		{
			get
			{
				return m_playerStateVersion;
			}
			set
			{
				m_playerStateVersion = value;
			}
		}
		
		public int TransactionCount
		{
			get
			{
				return m_transactionCount;
			}
			set
			{
				m_transactionCount = value;
			}
		}
		
		private int m_status;
		private int m_playerStateVersion;
		private int m_transactionCount;
	};
}
