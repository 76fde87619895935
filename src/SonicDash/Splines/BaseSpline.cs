using System;
using UnityEngine;

namespace SonicDash.Splines
{
    /// <summary>
    /// Base spline abstract class that provides methods for  
    /// interchanging different Spline Types
    /// </summary>
    public abstract class BaseSpline : MonoBehaviour
    {
        /// <summary>
        /// Struct used for knob ertical surface detection
        /// </summary>
        public struct SplinePosition
        {
            /// <summary>
            /// Position on global plane for release of spline
            /// </summary>
            public Vector3 m_position;
            /// <summary>
            /// Vector of length (forward, up, right)
            /// </summary>
            public Vector3 m_offset;
            /// <summary>
            /// Spline found on vertical surface to test against
            /// </summary>
            public BaseSpline m_spline;
            /// <summary>
            /// Index of Nearest Knot to represent best match of track
            /// </summary>
            public int m_knotIndex;
            /// <summary>
            /// Limit Value of LUT Table
            /// </summary>
            public float m_t;
            /// <summary>
            /// Ratio found on the spline
            /// </summary>
            public float m_segmentRatio;
            /// <summary>
            /// Nearest distance in spline
            /// </summary>
            public float m_splineDistance;
            /// <summary>
            /// Ratio from spline to position
            /// </summary>
            public float m_splineRatio;
            /// <summary>
            /// Valid indentifier of struct initialized with data
            /// </summary>
            public bool m_valid;
        }

        /// <summary>
        /// Number of knots along this spline.
        /// </summary>
        public abstract int KnotCount { get; }

        /// <summary>
        /// Return the last knot transform of the spline.
        /// Used for continuous track walking.
        /// </summary>
        public abstract LightweightTransform GetTailKnot();
        /// <summary>
        /// Total length of this spline
        /// </summary>
        public abstract float TotalLength { get; }

        /// <summary>
        /// Retrieve a track type for a specific knot index
        /// </summary>
        /// <param name="index">Ordinal index of knot.</param>
        public abstract KnotTrackType.Type GetKnotType(int index);

        /// <summary>
        /// Retrieve a transform for a specific knot index
        /// </summary>
        /// <param name="index">Ordinal index of knot.</param>
        public abstract LightweightTransform GetKnotTransform(int index);

        /// <summary>
        /// Places position and rotation at a SplinePosition: the Bezier point between the knot and
        /// the next, plus the offset turned into the track's tangent frame.
        /// </summary>
        public static void GetTransform(ref Vector3 position, ref Quaternion rotation, SplinePosition splinePosition, bool reverse)
        {
            BaseSpline spline = splinePosition.m_spline;
            // Uses knot m_knotIndex + 1, so the index must be below KnotCount - 1.
            SonicDash.Splines.Type.Bezier.BezierControls m_bezierControls = spline.GetBezierControlsForKnots(splinePosition.m_knotIndex, splinePosition.m_knotIndex + 1);

            Vector3 trackTangent = Vector3.zero;
            SonicDash.Splines.Type.Bezier.PointAndTangentAlongBezier(ref position, ref trackTangent, splinePosition.m_t, m_bezierControls);
            // Up is blended between the two knots by m_segmentRatio, so the roll changes smoothly
            // along the segment.
            Vector3 trackNormal = Vector3.Lerp(spline.GetKnotTransform(splinePosition.m_knotIndex).Up, spline.GetKnotTransform(splinePosition.m_knotIndex + 1).Up, splinePosition.m_segmentRatio);

            // The offset is in the track's frame, so it follows the tangent and the blended roll.
            position += Quaternion.LookRotation(trackTangent, trackNormal) * splinePosition.m_offset;

            //calculate forward transform
            if (reverse == true)
                rotation = Quaternion.LookRotation(-trackTangent, trackNormal);
            else
                rotation = Quaternion.LookRotation(trackTangent, trackNormal);
        }

        /// <summary>
        /// Find the point on the spline nearest to the given position
        /// </summary>
        /// <param name="position">Position to search from.</param>
        public abstract BaseSpline.SplinePosition FindNearestPointOnSpline(Vector3 position);

        /// <summary>
        /// Returns the transform at the given knot and distance before the next knot.
        /// Useful for track walking.
        /// </summary>
        public abstract float PointAndTangentAlongSpline(ref Vector3 point, ref Vector3 tangent, int knot, float t);

        /// <summary>
        /// Find the point on the spline adjacent to the given position along the given forward direction
        /// </summary>
        public abstract SplinePosition FindAdjacentPointOnSpline(Vector3 position, Vector3 forward);

        public abstract float FindRatio(int knot, float t);
        public abstract SonicDash.Splines.Type.Bezier.BezierControls GetBezierControlsForKnots(int knot0Index, int knot1Index);

        /// <summary>
        /// Retrieve the LUT value at the given index for the given knot
        /// </summary>
        /// <param name="knotIndex">Ordinal index of knot.</param>
        /// <param name="lutIndex">Ordinal index of LUT</param>
        public abstract float GetKnotLUTValue(int knotIndex, int lutIndex);

        /// <summary>
        /// Retrieve the length of a specific knot index
        /// </summary>
        /// <param name="knotIndex">Ordinal index of knot.</param>
        public abstract float GetKnotLength(int knotIndex);

        /// <summary>
        /// Recalulate the positions of the track
        /// </summary>
        public abstract void RecalulatePositions();


    }
}
