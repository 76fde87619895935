/*
 * Wraps an array of PlayerStateDataPair under the single key "playerStateData" for an
 * HLNetObjectMap, using the generic map calls with the third argument true. toObject and
 * fromObject return null when that call fails.
 */
namespace CTNetTypes
{
	public class PlayerStateDataPairArray : HLNetSerializableObject
	{
		public PlayerStateDataPairArray()
		{
			m_playerStateData = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize<PlayerStateDataPair>( "playerStateData", m_playerStateData, true ))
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
			if (!objectMap.deserialize<PlayerStateDataPair>( "playerStateData", out m_playerStateData, true ))
			{
				return false;
			}
			return true;
		}
		
		public static PlayerStateDataPairArray fromObject(HLNetObjectMapInterface objectMap)
		{
			PlayerStateDataPairArray result = new PlayerStateDataPairArray();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		/// <summary>
		/// Returns the stored array itself, so element changes made through it show up in the next
		/// serialize.
		/// </summary>
		public PlayerStateDataPair[] PlayerStateData
		{
			get
			{
				return m_playerStateData;
			}
			set
			{
				m_playerStateData = value;
			}
		}
		
		private PlayerStateDataPair[] m_playerStateData;
	};
}
