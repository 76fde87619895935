using System.Collections.Generic;
using System.Globalization;

namespace SonicDash.Events
{
	/// <summary>
	/// The segments of a global event's standings: each is the lowest score that reaches a
	/// percentage of the field (segment 0 the best, e.g. the top 1%). Kept best first.
	/// </summary>
	public class EventSegments
	{
		private class Segment
		{
			public long m_minScore;
			public float m_percentage;
		}

		private List<Segment> m_segments = new List<Segment>();

		public int GetNumEntries()
		{
			return m_segments.Count;
		}

		/// <summary>
		/// The index of the best segment whose minimum the score reaches; GetNumEntries() when it
		/// reaches none.
		/// </summary>
		public int CalcSegment(long score)
		{
			int index = 0;
			while (index < m_segments.Count && score < m_segments[index].m_minScore)
			{
				index++;
			}
			return index;
		}

		public float GetPercentage(int index)
		{
			if (index >= 0 && index < m_segments.Count)
			{
				return m_segments[index].m_percentage;
			}
			return 0.0f;
		}

		public long GetMinScore(int index)
		{
			if (index >= 0 && index < m_segments.Count)
			{
				return m_segments[index].m_minScore;
			}
			return 0;
		}

		private void Add(long minScore, float percentage)
		{
			m_segments.Add(new Segment { m_minScore = minScore, m_percentage = percentage });
		}

		private void Sort()
		{
			m_segments.Sort((a, b) => b.m_minScore.CompareTo(a.m_minScore));
		}
	}
}
