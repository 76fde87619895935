using UnityEngine;

namespace SonicDash.Track{
	/// <summary>
	/// Asset listing track piece prefabs for a zone or for Common, chosen by tier.
	/// </summary>
	public class TrackResourcesTrackData : ScriptableObject
	{
		/// <summary>
		/// Gets the zone's track piece prefabs.
		/// </summary>
		public TrackPiece[] TrackPieces
		{
			get{ return m_zonePieces;}
		}
		
		[SerializeField]
		private TrackPiece[] m_zonePieces;	
	}
}
