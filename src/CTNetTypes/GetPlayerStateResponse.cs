/*
 * Holds an int status, an int playerStateVersion and a single PlayerStateDataPairArray, and
 * converts them to and from an HLNetObjectMap under the keys status, playerStateVersion and
 * playerState; toObject and fromObject return null when any key fails.
 */
namespace CTNetTypes
{
	public class GetPlayerStateResponse : HLNetSerializableObject
	{
		public GetPlayerStateResponse()
		{
			m_status = 0;
			// KeepAliveResponse carries an int under the same playerStateVersion key, and
			// PlayerStateDataTransaction holds an int conflictLocalBaseVersion of the same type.
			m_playerStateVersion = 0;
			m_playerState = null;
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
			// playerState is one PlayerStateDataPairArray object, not an array of them, and it
			// goes through the generic overload with false as the last argument.
			if (!objectMap.serialize<PlayerStateDataPairArray>( "playerState", m_playerState, false ))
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
		/// A failure at playerState leaves status and playerStateVersion already replaced on this
		/// instance.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "status", out m_status, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "playerStateVersion", out m_playerStateVersion, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<PlayerStateDataPairArray>( "playerState", out m_playerState, false ))
			{
				return false;
			}
			return true;
		}
		
		public static GetPlayerStateResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			GetPlayerStateResponse result = new GetPlayerStateResponse();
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
		
		public PlayerStateDataPairArray PlayerState
		{
			get
			{
				return m_playerState;
			}
			set
			{
				m_playerState = value;
			}
		}
		
		private int m_status;
		private int m_playerStateVersion;
		private PlayerStateDataPairArray m_playerState;
	};
}
