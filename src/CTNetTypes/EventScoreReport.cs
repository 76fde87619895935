/*
 * Reports a score for one event, identified by an int eventId, together with a PlayerSnapshot that
 * starts as null, and converts them to and from an HLNetObjectMap. PlayerStateDataTransaction
 * serializes one of these under its eventScore key.
 */
namespace CTNetTypes
{
	public class EventScoreReport : HLNetSerializableObject
	{
		public EventScoreReport()
		{
			m_eventId = 0;
			// score is a long, while HiScoreReport keeps its score as an int, so a value such as
			// 3000000000 fits here but not there, because the int range ends at 2147483647.
			m_score = 0L;
			m_snapshot = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "eventId", m_eventId, false ))
			{
				return false;
			}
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
		/// Stops at the first failing key, so a failure at snapshot still leaves eventId and score
		/// overwritten on this instance.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "eventId", out m_eventId, false ))
			{
				return false;
			}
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
		
		public static EventScoreReport fromObject(HLNetObjectMapInterface objectMap)
		{
			EventScoreReport result = new EventScoreReport();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public int EventId
		{
			get
			{
				return m_eventId;
			}
			set
			{
				m_eventId = value;
			}
		}
		
		public long Score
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
		
		private int m_eventId;
		private long m_score;
		private PlayerSnapshot m_snapshot;
	};
}
