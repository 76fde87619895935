/*
 * Serialized per-zone asset that supplies TrackResourcesManager with the zone's obstacle prefabs,
 * skybox, lighting, music clip and bend animation through read-only properties.
 */
using SonicDash.Skybox;
using UnityEngine;

namespace SonicDash.Track
{
	public class TrackResourcesZoneData : ScriptableObject
	{
		/// <summary>
		/// Gets the zone's track obstacle prefabs.
		/// </summary>
		public TrackObstacle[] Obstacles
		{
			get{ return m_zoneObstacles;}
		}
				
		public SkyboxController SkyBox
		{
			get{return m_skyboxController;}
		}
		
		public ZoneLighting Lighting
		{
			get{return m_zoneLighting;}
		}

		public AudioClip NormalMusic
		{
			get{return m_normalClip;}
		}
		
		/// <summary>
		/// LoadZone passes this animation to GlobalBendShader when it regenerates the bend for the
		/// zone.
		/// </summary>
		public Animation BendAnimation
		{
			get{return m_bendAnimation;}
		}
		
		[SerializeField]
		private TrackObstacle[] m_zoneObstacles;

		[SerializeField]
		private SkyboxController m_skyboxController;

		[SerializeField]
		private ZoneLighting m_zoneLighting;
	
		[SerializeField]
		private AudioClip m_normalClip;
		
		[SerializeField]
		private Animation m_bendAnimation;
	}
}
