using SonicDash.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Track
{
	/// <summary>
	/// Serves instances of scenic segments for the tracks in game, and keeps tracks of how scenics are used throughout a run.
	/// </summary>
	public class ScenicGenerator : MonoBehaviour
	{
		/// <summary>
		/// Each scenic segment type has a different set of scenic segments to be pooled from.
		/// </summary>
		private List<ScenicSegment>[] m_currentZoneAvailableSegments = new List<ScenicSegment>[EnumUtilities.GetCount<ScenicSegment.Type>()];

		/// <summary>
		/// Each scenic segment type needs to know which index its at in the current lists - we want equal use.
		/// </summary>
		private int[] m_currentSegmentIndex = new int[EnumUtilities.GetCount<ScenicSegment.Type>()];

		/// <summary>
		/// Getter for the ScenicGenerator Instance.
		/// </summary>
		public static ScenicGenerator Instance
		{
			get; private set;
		}

		/// <summary>
		/// Initilisation - all lists must have entries created ready to be used.
		/// </summary>
		private void Awake()
		{
			Instance = this;
			for (int i = 0; i < EnumUtilities.GetCount<ScenicSegment.Type>(); ++i)
			{
				m_currentZoneAvailableSegments[i] = new List<ScenicSegment>();
			}
		}

		/// <summary>
		/// Retrieves the next scenic segment template of the chosen type available.
		/// </summary>
		/// <param name="type">The scenic type.</param>
		/// <returns></returns>
		public ScenicSegment GetNextScenicSegment(ScenicSegment.Type type)
		{
			int seg_type = (int)type;

			// When every segment of this type has been handed out, only this type is reshuffled
			// and its index reset.
			if (m_currentSegmentIndex[seg_type] >= m_currentZoneAvailableSegments[seg_type].Count)
			{
				GenerateCurrentSegments(false, false, type);
			}

			// Choose the next available scenic segment.
			++m_currentSegmentIndex[seg_type];
			
			// The template is only used for its name to find the pool; the returned segment is a
			// spawned instance.
			nwPrefabPool.PoolIdentifier identifier = TrackResourcesManager.TrackPools.GetPool(m_currentZoneAvailableSegments[seg_type][m_currentSegmentIndex[seg_type] - 1].name);
			return TrackResourcesManager.TrackPools.Spawn(identifier).GetComponent<ScenicSegment>();
		}

		/// <summary>
		/// Generates the current seguments.
		/// </summary>
		/// <param name="changedZone">Whether this method is being called because the new zone has stared.</param>
		/// <param name="changeAll">Whether all segments should be set to be used from start.</param>
		/// <param name="type">The specific scenic type to re-randomise</param>		
		public void GenerateCurrentSegments(bool changedZone, bool changeAll, ScenicSegment.Type? type)
		{
			// Remember the start segment in case we are about to swap zones. None has been served
			// yet when no straight was used since the lists were last filled.
			int index = m_currentSegmentIndex[(int)ScenicSegment.Type.Straight] - 1;
			ScenicSegment start_segment = null;
			if (!changedZone && index >= 0)
			{
				start_segment = m_currentZoneAvailableSegments[(int)ScenicSegment.Type.Straight][index];
			}

			// Insert all the segments from the new zone - if there is one
			if (changedZone == true)
			{
				// Clear existing ScenicSegments
				for (int i = 0; i < EnumUtilities.GetCount<ScenicSegment.Type>(); ++i)
				{
					m_currentZoneAvailableSegments[i].Clear();
				}

				// Sift the scenics, by type, into separate lists.
				for (int i = 0; i < TrackResourcesManager.Instance.ZoneScenicPieces.Length; ++i)
				{
					int segment_type = (int)TrackResourcesManager.Instance.ZoneScenicPieces[i].m_type;
					m_currentZoneAvailableSegments[segment_type].Add(TrackResourcesManager.Instance.ZoneScenicPieces[i]);
				}
			}

			// Randomise the lists and reset the use index
			for (int i = 0; i < EnumUtilities.GetCount<ScenicSegment.Type>(); ++i)
			{
				// If we're not re-randomising, skip to next type
				if (!changeAll && !changedZone)
				{
					// On a single-type reshuffle only the matching type is shuffled; a null type
					// shuffles nothing.
					if (type != (ScenicSegment.Type)i || type == null)
					{
						continue;
					}
				}
				
				// Place segments of the same type in a random order and make them available to use from the start.
				Utilities.Shuffle(m_currentZoneAvailableSegments[i]);
				// Resetting to 0 lets every segment of the type be served once more before the
				// next reshuffle.
				m_currentSegmentIndex[i] = 0;
			}

			// In case we were randomising the current zone (not going to a new one), prevent the same start segment from being generated twice.
			if ((changedZone == false) && (m_currentZoneAvailableSegments[(int)ScenicSegment.Type.Straight][0] == start_segment))
			{
				m_currentZoneAvailableSegments[(int)ScenicSegment.Type.Straight].RemoveAt(0);
				m_currentZoneAvailableSegments[(int)ScenicSegment.Type.Straight].Add(start_segment);
			}
		}
		
		/// <summary>
		/// Despawns the scenic segment back to the pool.
		/// </summary>
		/// <param name="scenic">The scenic segment to despawn.</param>
		public void DespawnScenic(ScenicSegment scenic)
		{
			TrackResourcesManager.TrackPools.Despawn(scenic.gameObject);
		}

		/// <summary>
		/// Called during game over to reset the generator.
		/// </summary>
		public void Unload()
		{
			// Only the lists are emptied; the use indices remain until the next zone change resets
			// them.
			for (int i = 0; i < EnumUtilities.GetCount<ScenicSegment.Type>(); ++i)
			{
				m_currentZoneAvailableSegments[i].Clear();
			}
		}
	}
}
