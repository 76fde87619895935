using System;
using System.Collections.Generic;
using UnityEngine;
using SonicDash.Objects;

namespace SonicDash.Track
{
	public class TrackSection : MonoBehaviour
	{
		/// <summary>
		/// All the track segments in this section.
		/// </summary>
		private List<TrackSegment> m_segments;

		/// <summary>
		/// Objects populating this section.
		/// </summary>
		private List<TrackObject> m_objects;

		/// <summary>
		/// All the track segments in this section.
		/// </summary>
		public List<TrackSegment> Segments { get { return m_segments; } }

		/// <summary>
		/// Objects populating this section.
		/// </summary>
		public List<TrackObject> Objects{ get { return m_objects; } }

		/// <summary>
		/// The section has been spawned.
		/// </summary>
		public void OnSpawn()
		{
			// The list is kept across spawns and only cleared on despawn, so it is allocated once
			// per instance.
			if(m_segments == null)
				m_segments = new List<TrackSegment>(20);
		}

		/// <summary>
		/// This section has been despawned.
		/// </summary>
		public void OnDespawn()
		{
			if(m_segments != null)
				m_segments.Clear();

			// Despawn objects too.
			if(m_objects != null)
			{
				for(int a = 0; a < m_objects.Count; a++)
				{
					// Ring streaks have to be despawned specially.
					RingStreak RingStreakObj = m_objects[a].GetComponent<RingStreak>();
					// Missed rings are counted before despawning, while the streak still reports
					// its active rings.
					if(RingStreakObj != null)
					{
						// However, we still have to count the un-collected rings as missed.
						// Ring streak might animate on it's own for a while - ignore that.
						MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(	PlayerStats.GenericStat.RingsMissedAprox,
																			RingStreakObj.GetNumOfActiveRings());

						// The streak is despawned by its own routine and then still despawned
						// through the pool below, so both calls run for ring streaks.
						RingStreak.Despawn(RingStreakObj, TrackResourcesManager.ObjectPools);
					}

					TrackResourcesManager.ObjectPools.Despawn(m_objects[a].gameObject);
				}

				m_objects.Clear();
			}
		}

		/// <summary>
		/// Called when one of the track's segments have moved.
		/// </summary>
		public void OnSegmentsMoved()
		{
			// An empty segment list means the section is despawned or not yet filled, so ring
			// positions are left alone; this throws if OnSpawn never ran.
			if(m_segments.Count == 0)
				return;

			// Update ring positions.
			RingStreak.UpdateRingPositions(true, this);
		}

		/// <summary>
		/// Adds an object to us.
		/// </summary>
		/// <param name="takeOwnership">Should we take ownership of the object?</param>
		public void AddObject(TrackObject trackObject, bool takeOwnership)
		{
			if(m_objects == null)
				m_objects = new List<TrackObject>(10);

			// Duplicates are skipped so OnDespawn returns each object to the pool only once.
			if(m_objects.Contains(trackObject) == false)
				m_objects.Add(trackObject);

			// Take the ownership, as segments will move often.
			if(takeOwnership)
				trackObject.transform.parent = transform;
		}
	}
}
