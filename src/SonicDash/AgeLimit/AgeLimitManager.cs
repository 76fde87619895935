using System;
using UnityEngine;

namespace SonicDash.AgeLimit
{
	/// <summary>
	/// Judges the age the age gate stored in the player state (-1 until the player gives one):
	/// below the minimum age, the listed features are blocked.
	/// </summary>
	public class AgeLimitManager : MonoSingleton<AgeLimitManager>
	{
		[SerializeField]
		private int m_minimumAge = 13;

		/// <summary>Names of the features blocked for players under the minimum age, e.g. "Social".</summary>
		[SerializeField]
		private string[] m_ageLimitedFeatures = new string[] { "Social" };

		public bool AgeNotSet
		{
			get { return PlayerState.Instance == null || PlayerState.Instance.PlayersAge < 0; }
		}

		public bool IsOldEnough
		{
			get { return !AgeNotSet && PlayerState.Instance.PlayersAge >= m_minimumAge; }
		}

		public bool IsFeatureBlocked(string feature)
		{
			return !IsOldEnough && Array.IndexOf(m_ageLimitedFeatures, feature) >= 0;
		}
	}
}
