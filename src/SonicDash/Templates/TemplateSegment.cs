using UnityEngine;
using System.Collections.Generic;
using SonicDash.Track;

namespace SonicDash.Templates
{
	/// <summary>
	/// This is the base class for all templates that can be used be the generation system.
	/// </summary>
	public class TemplateSegment : MonoBehaviour
	{
        /// <summary>
        /// A path to the default prefab for template segments in resources.
        /// </summary>
        public const string TemplateSegmentPrefabURL = "Assets/Dash Assets/Prefabs/Track/Templates/TemplateSegment.prefab";
        
        /// <summary>
		/// The pieces that make up this template. In order
		/// </summary>
		[SerializeField]
		private TrackPiece[] m_pieces = new TrackPiece[3];

		/// <summary>
		/// The positional ends of this template - correspond to indices for pieces
		/// </summary>
		[SerializeField]
		private Vector3[] m_endPositions = new Vector3[3];

		/// <summary>
		/// The rotational ends of this template - correspond to indices for pieces
		/// </summary>
		[SerializeField]
		private Quaternion[] m_endRotations = new Quaternion[3];
		
		/// <summary>
		/// The type of this template. 
		/// </summary>
		public TrackSegment.Type m_type;

		/// <summary>
		/// The obstacles that are inside this template
		/// </summary>
		[SerializeField]
		public List<GameObject> m_obstacles = new List<GameObject>();

		/// <summary>
		/// The collectibles and other objects that are inside this template
		/// </summary>
		[SerializeField]
		public List<GameObject> m_objects = new List<GameObject>();

		/// <summary>
		/// Indicates whether a section of the track is going into a tunnel. 
		/// </summary>
		[SerializeField]
		private bool[] m_goingToTunnels = new bool[3];
		
		/// <summary>
		/// Indicates if the score for this segment should be supressed.  This is useful for
		/// cases where set pieces are used that have deep waters in them, only the start
		/// of the template should receive shallow and deep octos.
		/// </summary>
		public bool m_suppressScoring;

		/// <summary>
		/// The pieces that make up this template. In order
		/// </summary>
		public TrackPiece[] Pieces
		{
			// The getter hands out the array itself, so callers can change its elements in place.
			get
			{
				return m_pieces;
			}
			
			private set
			{
				m_pieces = value;
			}
		}

		/// <summary>
		/// The positional ends of this template - correspond to indices for pieces
		/// </summary>
		public Vector3[] EndPositions
		{
			get
			{
				return m_endPositions;
			}
			
			private set
			{
				m_endPositions = value;
			}
		}

		/// <summary>
		/// The rotational ends of this template - correspond to indices for pieces
		/// </summary>
		public Quaternion[] EndRotations
		{
			get
			{
				return m_endRotations;
			}
			
			private set
			{
				m_endRotations = value;
			}
		}

		/// <summary>
		/// Whether a particular section of this template is going to a tunnel or not.
		/// </summary>
		public bool[] GoingToTunnels
		{
			get
			{
				return m_goingToTunnels;
			}
			
			private set
			{
				m_goingToTunnels = value;
			}
		}

		/// <summary>
		/// Whether is segment is a fork segment type or not.
		/// </summary>
		public bool IsFork()
		{
			// Only the four fork types count as forks; any other segment type returns false.
			if (m_type == TrackSegment.Type.ForkLeft || m_type == TrackSegment.Type.ForkRight ||
			    	m_type == TrackSegment.Type.ForkSplit || m_type == TrackSegment.Type.Fork3)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The obstacles that are inside this template
		/// </summary>
		public List<GameObject> Obstacles
		{
			// The public setter swaps the whole list; anything holding the previous list keeps the
			// old one.
			get
			{
				return m_obstacles;
			}
			
			set
			{
				m_obstacles = value;
			}
		}

		/// <summary>
		/// The collectibles and other objects that are inside this template
		/// </summary>
		public List<GameObject> Objects
		{
			get
			{
				return m_objects;
			}
			
			set
			{
				m_objects = value;
			}
		}
	}
}
