/*
 * Keeps a runner on the middle-lane spline of a track segment, holding a world position and
 * orientation read back from a Tracker. The constructor selects the segment's spline, projects the
 * given point onto it and resets the tracker there; FindNextSpline separately looks up the middle
 * spline of the segment that follows.
 */
using UnityEngine;
using SonicDash.Splines;
using SonicDash.Track;

namespace SonicDash.Player
{
	public class BeamRunner
	{
		public Vector3 m_position		= Vector3.zero;
		public Quaternion m_orientation = Quaternion.identity;

		Tracker m_tracker				= null;
		TrackSegment m_segment			= null;
		TrackPiece m_piece				= null;
		BaseSpline m_nextSpline			= null;
		BaseSpline m_spline				= null;
		
		/// <summary>
		/// The segment must have a middle piece, because CurrentSpline is dereferenced directly;
		/// the tracker must also exist before SetPosition, which resets it.
		/// </summary>
		public BeamRunner(Vector3 position, Track.Track track, TrackSegment segment)
		{
			SetSegment(track, segment);
			
			BaseSpline.SplinePosition splinePosition = CurrentSpline.FindNearestPointOnSpline(position);
			m_tracker = new Tracker();
			SetPosition(splinePosition);
		}

		public bool Valid
		{
			get { return null != m_piece && null != m_segment && null != m_spline; }
		}

		public Tracker Tracker
		{
			get { return m_tracker; }
		}

		public TrackSegment Segment
		{
			get { return m_segment; }
		}

		public TrackPiece Piece
		{
			get { return m_piece; }
		}

		public BaseSpline NextSpline
		{
			get { return m_nextSpline; }
		}

		public BaseSpline CurrentSpline
		{
			get { return m_spline; }
		}

		/// <summary>
		/// Every field is cleared first, so a null segment or a missing middle piece leaves Valid
		/// false instead of keeping the previous spline.
		/// </summary>
		public void SetSegment(Track.Track track, TrackSegment segment)
		{
			m_spline		= null;
			m_segment		= null;
			m_piece			= null;
			m_nextSpline 	= null;
			m_segment		= segment;
			if(null == m_segment)
			{
				return;
			}

			m_piece = m_segment.GetPiece(TrackPiece.Lane.Middle);            
			if(null == m_piece)
			{
				return;
			}
			
			m_spline = m_piece.Spline;
		}

		public void FindNextSpline(Track.Track track)
		{
			m_nextSpline = null;
			TrackSegment nextSegment = track.GetNextSegment(Segment);
			if(null == nextSegment)
			{
				return;
			}

			TrackPiece nextPiece  = nextSegment.GetPiece(TrackPiece.Lane.Middle);
			if(null == nextPiece)
			{
				return;
			}

			m_nextSpline = nextPiece.Spline;            
		}

		public void SetPosition(BaseSpline.SplinePosition position)
		{
		    m_tracker.Reset(position);
		    Tracker.GetTransform(ref m_position, ref m_orientation);
		}
	}
}
