/*
 * Moves two strings between properties and an HLNetObjectMap under the keys "k" and "v", both
 * passed with false. LoginResponse and PlayerStateDataPairArray carry arrays of this type.
 */
namespace CTNetTypes
{
	public class PlayerStateDataPair : HLNetSerializableObject
	{
		public PlayerStateDataPair()
		{
			m_k = null;
			m_v = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "k", m_k, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "v", m_v, false ))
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
		/// A failure at "v" returns false after m_k has already been overwritten; fromObject hides
		/// that by returning null.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "k", out m_k, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "v", out m_v, false ))
			{
				return false;
			}
			return true;
		}
		
		public static PlayerStateDataPair fromObject(HLNetObjectMapInterface objectMap)
		{
			PlayerStateDataPair result = new PlayerStateDataPair();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public string K
		{
			get
			{
				return m_k;
			}
			set
			{
				m_k = value;
			}
		}
		
		public string V
		{
			get
			{
				return m_v;
			}
			set
			{
				m_v = value;
			}
		}
		
		private string m_k;
		private string m_v;
	};
}
