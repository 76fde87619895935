/*
 * Describes one reward as a long threshold, a product id string and an int quantity, and converts
 * it to and from an HLNetObjectMap under the keys threshold, productId and quantity; toObject and
 * fromObject return null when serialize or deserialize fails.
 */
namespace CTNetTypes
{
	public class EventRewardEntry : HLNetSerializableObject
	{
		public EventRewardEntry()
		{
			m_threshold = 0L;
			m_productId = null;
			m_quantity = 0;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "threshold", m_threshold, false ))
			{
				return false;
			}
			// productId passes false as the last argument, the same as the numeric fields, whereas
			// name in EventLeaderboardEntry passes true.
			if (!objectMap.serialize( "productId", m_productId, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "quantity", m_quantity, false ))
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
			if (!objectMap.deserialize( "threshold", out m_threshold, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "productId", out m_productId, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "quantity", out m_quantity, false ))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// A failed read discards the new instance, so no half-filled reward reaches the caller.
		/// </summary>
		public static EventRewardEntry fromObject(HLNetObjectMapInterface objectMap)
		{
			EventRewardEntry result = new EventRewardEntry();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public long Threshold
		{
			get
			{
				return m_threshold;
			}
			set
			{
				m_threshold = value;
			}
		}
		
		public string ProductId
		{
			get
			{
				return m_productId;
			}
			set
			{
				m_productId = value;
			}
		}
		
		public int Quantity
		{
			get
			{
				return m_quantity;
			}
			set
			{
				m_quantity = value;
			}
		}
		
		private long m_threshold;
		private string m_productId;
		private int m_quantity;
	};
}
