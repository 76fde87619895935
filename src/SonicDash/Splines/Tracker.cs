using UnityEngine;

namespace SonicDash.Splines
{
    /// <summary>
    /// Walks a position along a spline by distance, and onto the next spline when it runs off the
    /// end (or off the start when reversed).
    /// </summary>
    public class Tracker
    {
        private BaseSpline.SplinePosition m_position;

        public bool IsReverse { get; set; }

        /// <summary>
        /// How far along the current spline the tracker is, 0 to 1.
        /// </summary>
        public float SplineRatio { get { return m_position.m_splineRatio; } }

        public void Reset(BaseSpline.SplinePosition position)
        {
            m_position = position;
        }

        public BaseSpline.SplinePosition GetSplinePosition()
        {
            return m_position;
        }

        public void GetTransform(ref Vector3 position, ref Quaternion rotation)
        {
            if (m_position.m_valid && m_position.m_spline != null)
            {
                BaseSpline.GetTransform(ref position, ref rotation, m_position, IsReverse);
            }
        }

        /// <summary>
        /// Moves speed times the frame time along the spline. Returns true when the move ran off
        /// the end: the tracker carries on along next, or without a next spline stays at the end.
        /// </summary>
        public bool AdvanceAlongSpline(float speed, BaseSpline next)
        {
            BaseSpline spline = m_position.m_spline;
            if (spline == null)
            {
                return false;
            }

            float distance = speed * Time.deltaTime;
            float along = m_position.m_splineDistance + (IsReverse ? -distance : distance);
            bool movedOn = IsReverse ? along < 0f : along > spline.TotalLength;

            if (movedOn && next != null)
            {
                along = IsReverse ? along + next.TotalLength : along - spline.TotalLength;
                spline = next;
            }

            m_position = PositionAt(spline, along, m_position.m_offset);
            return movedOn;
        }

        /// <summary>
        /// Jumps to the start of the next knot, or onto the start of next past the last one.
        /// Returns true when it moved onto next.
        /// </summary>
        public bool AdvanceToNextKnot(BaseSpline next)
        {
            BaseSpline spline = m_position.m_spline;
            int knot = m_position.m_knotIndex + 1;
            if (knot <= spline.KnotCount - 2)
            {
                float along = 0f;
                for (int i = 0; i < knot; i++)
                {
                    along += spline.GetKnotLength(i);
                }
                m_position = PositionAt(spline, along, m_position.m_offset);
                return false;
            }

            if (next != null)
            {
                m_position = PositionAt(next, 0f, m_position.m_offset);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The position the given distance along the spline (clamped to its ends).
        /// </summary>
        private static BaseSpline.SplinePosition PositionAt(BaseSpline spline, float distance, Vector3 offset)
        {
            float total = spline.TotalLength;
            distance = Mathf.Clamp(distance, 0f, total);

            int knot = 0;
            float inKnot = distance;
            int lastKnot = spline.KnotCount - 2;
            while (knot < lastKnot && inKnot > spline.GetKnotLength(knot))
            {
                inKnot -= spline.GetKnotLength(knot);
                knot++;
            }

            // Inverts the knot's length table to find the curve parameter for the distance.
            float knotLength = spline.GetKnotLength(knot);
            float t = 1f;
            for (int i = 1; i <= Spline.LUTSize; i++)
            {
                float lutValue = spline.GetKnotLUTValue(knot, i);
                if (inKnot <= lutValue)
                {
                    float previous = spline.GetKnotLUTValue(knot, i - 1);
                    float step = lutValue > previous ? (inKnot - previous) / (lutValue - previous) : 0f;
                    t = (i - 1 + step) / Spline.LUTSize;
                    break;
                }
            }

            BaseSpline.SplinePosition position = new BaseSpline.SplinePosition();
            Vector3 tangent = Vector3.zero;
            spline.PointAndTangentAlongSpline(ref position.m_position, ref tangent, knot, t);
            position.m_offset = offset;
            position.m_spline = spline;
            position.m_knotIndex = knot;
            position.m_t = t;
            position.m_segmentRatio = knotLength > 0f ? Mathf.Clamp01(inKnot / knotLength) : 0f;
            position.m_splineDistance = distance;
            position.m_splineRatio = total > 0f ? distance / total : 0f;
            position.m_valid = true;
            return position;
        }
    }
}
