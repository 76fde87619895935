/*
 * A placeable that remembers the source object and track section it was spawned for, plus a
 * FixedUp flag stored as a bit.
 */
using System;
using UnityEngine;

namespace SonicDash.Track
{
	public class TrackObject : TrackPlaceable
	{
		public GameObject Source { get; private set; }
		public TrackSection Section { get; private set; }
		public bool FixedUp {
			get { return (m_flags & Flags.FixedUp) != 0; }
			set {
				if (value) m_flags |= Flags.FixedUp;
				else m_flags &= ~Flags.FixedUp;
			}
		}

		[Flags]
		private enum Flags
		{
			FixedUp = 1 << 0,
		}
		private Flags m_flags;

		public void OnSpawned(GameObject source, TrackSection section)
		{
			Source = source;
			// Clearing every flag makes a respawned instance start with FixedUp false.
			m_flags = 0;
			Section = section;
		}

	}
}
