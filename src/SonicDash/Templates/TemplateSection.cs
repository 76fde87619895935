using System;
using SonicDash.Track;
using UnityEngine;

namespace SonicDash.Templates
{
	/// <summary>
	/// Template Sections are Segments that are stitched together to make larger sections of track 
	/// which can then be used by the gameplay procedural generation code.
	/// </summary>
	public class TemplateSection : MonoBehaviour
	{
		/// <summary>
		/// The type of track at the start of this section.
		/// </summary>
		public Track.Track.Type m_type;

		/// <summary>
		/// The segments that make up this section.
		/// </summary>
		public TemplateSegment[] m_templateSegments;

		/// <summary>
		/// The 'scenic theme' of this section
		/// </summary>
		[SerializeField, HideInInspector]
		private Themes m_themes;
		
		/// <summary>
		/// An override for the difficultymin setting
		/// </summary>
		[HideInInspector]
		public float m_difficultyMin = 1f;

		/// <summary>
		/// An override for the difficultyMax setting
		/// </summary>
		[HideInInspector]
		public float m_difficultyMax = 1f;

		/// <summary>
		/// Set per section in the inspector; these flags are read-only from code.
		/// </summary>
		[SerializeField]
		private bool m_isTutorial;
			
		[SerializeField]
		private bool m_isGroundRails;
		
		[SerializeField]
		private bool m_isTunnelExit;
		
		[SerializeField]
		private bool m_isBossTemplate;
		
		[SerializeField]
		private bool m_isShadowEventTemplate;
		
		/// <summary>
		/// Checks if this template section is a tutorial
		/// </summary>
		public bool IsTutorial
		{
			get
			{
				return m_isTutorial;
			}
		}
		
		public bool IsGroundRails
		{
			get
			{
				return m_isGroundRails;
			}
		}
		
		public bool IsTunnelExit
		{
			get
			{
				return m_isTunnelExit;
			}
		}
		
		public bool IsBossTemplate
		{
			get
			{
				return m_isBossTemplate;
			}
		}
		
		public bool IsShadowEventTemplate
		{
			get
			{
				return m_isShadowEventTemplate;
			}
		}

		/// <summary>
		/// Flags values, so a section can carry several themes at once, for example Rings | Orbs is
		/// 5.
		/// </summary>
		[Flags]
		public enum Themes
		{
			Rings = 1,
			Enemies = 2,
			Orbs = 4
		}

		/// <summary>
		/// Checks to see if this section 'themes' on a particular scenic; useful when
		/// checking to see if certain environment and scenic combinations should be exempt 
		/// from being used at the same time, i.e (Orb Ghosts on the highway)
		/// </summary>
		public Themes SectionThemes
		{
			get
			{
				return m_themes;
			}
			set
			{
				m_themes = value;
			}
		}

		/// <summary>
		/// Checks to see if this section contains a junction inside it.
		/// </summary>
		public TrackSegment.Type? ContainsJuntion()
		{						
			// Returns the type of the first fork segment found, or null when the section has none;
			// later forks are not reported.
			for (int i = 0; i < m_templateSegments.Length; ++i)
			{
				if (m_templateSegments[i].IsFork())
				{
					return m_templateSegments[i].m_type;
				}
			}
			return null;
		}
	}
}
