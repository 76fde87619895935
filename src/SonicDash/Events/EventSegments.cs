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

		public void CreateFromServerData(CTNetTypes.EventSegmentEntry[] entries)
		{
			m_segments.Clear();
			for (int i = 0; i < entries.Length; ++i)
			{
				Add(entries[i].MinScore, entries[i].Percentage);
			}
			Sort();
		}

		private void Add(long minScore, float percentage)
		{
			m_segments.Add(new Segment { m_minScore = minScore, m_percentage = percentage });
		}

		private void Sort()
		{
			m_segments.Sort((a, b) => b.m_minScore.CompareTo(a.m_minScore));
		}

		private static string SaveProperty_Count = "_Segments_Count";
		private static string SaveProperty_MinScore = "_Segments_MinScore_";
		private static string SaveProperty_Percentage = "_Segments_Percentage_";

		/// <summary>
		/// Static so a missing set of segments saves as nothing and loads back as null.
		/// </summary>
		public static void OnPropertyStoreSave(EventSegments segments, HLPropertyList propertyList, string name)
		{
			if (segments != null)
			{
				propertyList.AddProperty(name + SaveProperty_Count, segments.m_segments.Count);
				for (int i = 0; i < segments.m_segments.Count; ++i)
				{
					propertyList.AddProperty(name + SaveProperty_MinScore + i, segments.m_segments[i].m_minScore);
					propertyList.AddProperty(name + SaveProperty_Percentage + i, segments.m_segments[i].m_percentage.ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		public static EventSegments OnPropertyStoreLoad(HLPropertyList propertyList, string name)
		{
			if (!propertyList.PropertyValid(name + SaveProperty_Count))
			{
				return null;
			}
			EventSegments segments = new EventSegments();
			int count = propertyList.AsInt(name + SaveProperty_Count);
			for (int i = 0; i < count; ++i)
			{
				segments.Add(propertyList.AsLong(name + SaveProperty_MinScore + i), float.Parse(propertyList.AsString(name + SaveProperty_Percentage + i), CultureInfo.InvariantCulture));
			}
			return segments;
		}
	}
}
