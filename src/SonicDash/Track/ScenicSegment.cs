using UnityEngine;

namespace SonicDash.Track
{
	/// <summary>
	/// Holds portions of the scenery that surround the track environment.
	/// </summary>
	public class ScenicSegment : MonoBehaviour
	{
		/// <summary>
		/// These counts describe how many track pieces one scenic covers when lined up with the
		/// pieces named.
		/// </summary>
		public const int NumSegmentsStraightScenicCovers = 4; // Means there are 4 straight pieces that a turn and a straight can cover when lined up
		public const int NumSegmentsForkScenicCovers = 4; // Means there are 4 fork pieces that a turn and a fork can cover when lined up
		public const int NumSegmentsStartScenicCovers = 6; // Means there are 6 start pieces that a fork and a start can cover when lined up

		/// <summary>
		/// The type of scenic segment.
		/// </summary>
		public enum Type
		{
			Straight = 0,
			TurnLeft = 1,
			TurnRight = 2,
			Fork = 3,
			Start = 4,
		}

		/// <summary>
		/// The type of this scenic segment.
		/// </summary>
		public Type m_type;

		/// <summary>
		/// Setup the scenic segment for rendering.
		/// </summary>
		private void Awake()
		{
			// Only devices with high-end or low-end scenics, and with batching and combining
			// available, merge the scenery meshes.
			if (SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.HighEndScenics) ||
				SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.LowEndScenics))
			{
				if (SupportedFeatures.IsBatchingAndCombiningSupported())
				{
					// Static batching merges the children's meshes into combined ones, so they
					// should not move relative to each other after this.
					StaticBatchingUtility.Combine(gameObject);
				}
			}
		}
	}
}
