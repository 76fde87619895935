/*
 * Pairs an int score with a PlayerSnapshot that starts as null and converts them to and from an
 * HLNetObjectMap; PlayerStateDataTransaction serializes one of these under its hiScore key.
 */
namespace CTNetTypes
{
	public class HiScoreReport : HLNetSerializableObject
	{
		public HiScoreReport()
		{
			// score is an int, unlike the long in EventScoreReport, so it tops out at 2147483647.
			m_score = 0;
			m_snapshot = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "score", m_score, false ))
			{
				return false;
			}
			if (!objectMap.serialize<PlayerSnapshot>( "snapshot", m_snapshot, true ))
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
		/// A failure at snapshot leaves score already replaced on this instance.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "score", out m_score, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<PlayerSnapshot>( "snapshot", out m_snapshot, true ))
			{
				return false;
			}
			return true;
		}
		
		public static HiScoreReport fromObject(HLNetObjectMapInterface objectMap)
		{
			HiScoreReport result = new HiScoreReport();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public int Score
		{
			get
			{
				return m_score;
			}
			set
			{
				m_score = value;
			}
		}
		
		public PlayerSnapshot Snapshot
		{
			get
			{
				return m_snapshot;
			}
			set
			{
				m_snapshot = value;
			}
		}
		
		private int m_score;
		private PlayerSnapshot m_snapshot;
	};
}
