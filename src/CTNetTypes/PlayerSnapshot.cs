/*
 * Moves two long values between properties and an HLNetObjectMap under "playerData1" and
 * "playerData2". Either failing call makes serialize or deserialize return false, and makes
 * toObject or fromObject return null.
 */
namespace CTNetTypes
{
	public class PlayerSnapshot : HLNetSerializableObject
	{
		public PlayerSnapshot()
		{
			m_playerData1 = 0L;
			m_playerData2 = 0L;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "playerData1", m_playerData1, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "playerData2", m_playerData2, false ))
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
		/// If "playerData2" fails, m_playerData1 has already been overwritten, which is why
		/// fromObject works on a throwaway instance.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "playerData1", out m_playerData1, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "playerData2", out m_playerData2, false ))
			{
				return false;
			}
			return true;
		}
		
		public static PlayerSnapshot fromObject(HLNetObjectMapInterface objectMap)
		{
			PlayerSnapshot result = new PlayerSnapshot();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public long PlayerData1
		{
			get
			{
				return m_playerData1;
			}
			set
			{
				m_playerData1 = value;
			}
		}
		
		public long PlayerData2
		{
			get
			{
				return m_playerData2;
			}
			set
			{
				m_playerData2 = value;
			}
		}
		
		private long m_playerData1;
		private long m_playerData2;
	};
}
