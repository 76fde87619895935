using UnityEngine;

namespace SonicDash.Track
{
	/// <summary>
	/// Asset listing a zone's scenic segment prefabs, loaded by name through Resources.
	/// </summary>
	public class TrackResourcesScenicData : ScriptableObject
	{
		/// <summary>
		/// Gets the zone's Scenic prefabs.
		/// </summary>
		public ScenicSegment[] Scenics
		{
			get{ return m_zoneScenics;}
		}
		
		[SerializeField]
		private ScenicSegment[] m_zoneScenics;	
	}
}
