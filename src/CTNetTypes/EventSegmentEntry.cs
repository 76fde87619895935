/*
 * Converts a long minimum score and an int percentage to and from an HLNetObjectMap under the keys
 * minScore and percentage; toObject and fromObject return null when either key fails.
 */
namespace CTNetTypes
{
	/// <summary>
	/// A band of players in a segmented event: the lowest score in it and the share of players at or
	/// above it.
	/// </summary>
	public class EventSegmentEntry : HLNetSerializableObject
	{
		public EventSegmentEntry()
		{
			m_minScore = 0L;
			// Nothing here keeps percentage within 0 to 100; any int, negative or above 100, is
			// passed to the map exactly as set.
			m_percentage = 0;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "minScore", m_minScore, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "percentage", m_percentage, false ))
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
		/// If percentage fails, minScore has already been overwritten on this instance.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "minScore", out m_minScore, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "percentage", out m_percentage, false ))
			{
				return false;
			}
			return true;
		}
		
		public static EventSegmentEntry fromObject(HLNetObjectMapInterface objectMap)
		{
			EventSegmentEntry result = new EventSegmentEntry();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public long MinScore
		{
			get
			{
				return m_minScore;
			}
			set
			{
				m_minScore = value;
			}
		}
		
		public int Percentage
		{
			get
			{
				return m_percentage;
			}
			set
			{
				m_percentage = value;
			}
		}
		
		private long m_minScore;
		private int m_percentage;
	};
}
