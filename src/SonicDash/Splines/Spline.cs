/*
 * Builds a cubic Bezier segment between each pair of neighbouring child knots and answers position
 * queries against them. RecalulatePositions fills the knot, knot-type, arc-length and knot-start
 * tables together. The Knots property triggers that build on first use, and every query reads
 * these tables. A query takes a knot index and a t from 0 to 1 and returns a point plus distances
 * along the spline. The nearest-point search samples coarsely and then narrows with a ternary
 * search. The plane-crossing search finds a sign change and then bisects it.
 */
using UnityEngine;
using SonicDash.Splines.Type;

namespace SonicDash.Splines
{
    /// <summary>
    /// A Bezier spline through the knots under its transform (its children, in order). Each knot's
    /// forward sets the direction the curve leaves and enters it. Positions are cached in world
    /// space, so RecalulatePositions must run after the spline moves.
    /// </summary>
    public class Spline : BaseSpline
    {
        /// <summary>
        /// Steps per knot in the length look-up table; each knot holds LUTSize + 1 values.
        /// </summary>
        public const int LUTSize = 16;

        /// <summary>
        /// Both searches run this many iterations. In the ternary search each step keeps two thirds
        /// of the window, so a window of 2/16 in t ends about 6e-5 times as wide; bisection keeps
        /// half.
        /// </summary>
        private const int NearestRefineSteps = 24;

        /// <summary>
        /// Each transform is copied, so later moves of the children are not seen until
        /// RecalulatePositions runs again.
        /// </summary>
        private LightweightTransform[] m_knots;
        private KnotTrackType.Type[] m_knotTypes;
        /// <summary>
        /// Flat table with LUTSize + 1 entries per knot. Entry 0 stays zero and entry j holds the
        /// length up to t = j/16. The last knot's block stays all zero because no segment leaves
        /// it.
        /// </summary>
        private float[] m_lut;
        /// <summary>
        /// Distance from the spline's start to each knot; the last knot's entry equals
        /// m_totalLength.
        /// </summary>
        private float[] m_knotStarts;
        private float m_totalLength;

        private LightweightTransform[] Knots
        {
            get
            {
                // Builds all the tables lazily, the first time any query needs the knots.
                if (m_knots == null)
                {
                    RecalulatePositions();
                }
                return m_knots;
            }
        }

        public override int KnotCount { get { return Knots.Length; } }

        /// <summary>
        /// Reading Knots first makes sure m_totalLength has been computed before it is returned.
        /// </summary>
        public override float TotalLength { get { return Knots != null ? m_totalLength : 0f; } }

        public override LightweightTransform GetTailKnot()
        {
            // Knots is read first so that m_knots exists before its length is taken.
            return Knots[m_knots.Length - 1];
        }

        public override KnotTrackType.Type GetKnotType(int index)
        {
            return Knots != null ? m_knotTypes[index] : KnotTrackType.Type.Track;
        }

        public override LightweightTransform GetKnotTransform(int index)
        {
            return Knots[index];
        }

        public override float GetKnotLUTValue(int knotIndex, int lutIndex)
        {
            // Example: knot 2, entry 16 reads index 2 * 17 + 16 = 50.
            return Knots != null ? m_lut[knotIndex * (LUTSize + 1) + lutIndex] : 0f;
        }

        public override float GetKnotLength(int knotIndex)
        {
            // The final entry is the whole segment's length, which is zero for the last knot.
            return GetKnotLUTValue(knotIndex, LUTSize);
        }

        public override void RecalulatePositions()
        {
            int count = transform.childCount;
            // All five tables are replaced together, so they always share one knot count.
            m_knots = new LightweightTransform[count];
            m_knotTypes = new KnotTrackType.Type[count];
            m_lut = new float[count * (LUTSize + 1)];
            m_knotStarts = new float[count];
            m_totalLength = 0f;

            for (int i = 0; i < count; i++)
            {
                Transform knot = transform.GetChild(i);
                m_knots[i] = new LightweightTransform(knot);
                KnotTrackType knotType = knot.GetComponent<KnotTrackType>();
                m_knotTypes[i] = knotType != null ? knotType.m_type : KnotTrackType.Type.Track;
            }

            for (int i = 0; i < count; i++)
            {
                // Stored before this segment's length is added, so it marks where the knot begins.
                m_knotStarts[i] = m_totalLength;
                // The last knot has no outgoing segment to measure.
                if (i == count - 1)
                {
                    break;
                }

                Bezier.BezierControls controls = GetBezierControlsForKnots(i, i + 1);
                Vector3 previous = controls.m_p0;
                Vector3 point = Vector3.zero;
                Vector3 tangent = Vector3.zero;
                float length = 0f;
                for (int j = 1; j <= LUTSize; j++)
                {
                    Bezier.PointAndTangentAlongBezier(ref point, ref tangent, (float)j / LUTSize, controls);
                    // Sums 16 straight chords. A chord is never longer than the arc it spans, so
                    // tight bends measure slightly short.
                    length += Vector3.Distance(previous, point);
                    m_lut[i * (LUTSize + 1) + j] = length;
                    previous = point;
                }
                m_totalLength += length;
            }
        }

        public override Bezier.BezierControls GetBezierControlsForKnots(int knot0Index, int knot1Index)
        {
            LightweightTransform knot0 = Knots[knot0Index];
            // m_knots is safe to read here because Knots on the line above has already built it.
            LightweightTransform knot1 = m_knots[knot1Index];
            // The handles are a third of the chord long, so a straight run stays evenly paced.
            float handle = Vector3.Distance(knot0.Location, knot1.Location) / 3.0f;

            Bezier.BezierControls controls = new Bezier.BezierControls();
            controls.m_p0 = knot0.Location;
            controls.m_p1 = knot0.Location + knot0.Forwards * handle;
            // Set behind knot1 along its forward, so the curve arrives travelling in knot1's
            // facing.
            controls.m_p2 = knot1.Location - knot1.Forwards * handle;
            controls.m_p3 = knot1.Location;
            return controls;
        }

        public override float PointAndTangentAlongSpline(ref Vector3 point, ref Vector3 tangent, int knot, float t)
        {
            // Out-of-range segment indices are pulled onto the nearest real one; with 5 knots,
            // knot 7 becomes 3.
            knot = Mathf.Clamp(knot, 0, Mathf.Max(KnotCount - 2, 0));
            Bezier.PointAndTangentAlongBezier(ref point, ref tangent, t, GetBezierControlsForKnots(knot, knot + 1));
            // Returns the share of the segment's length covered, not t itself; these differ on
            // uneven curves.
            return FindRatio(knot, t);
        }

        /// <summary>
        /// The share of the knot's length covered at t, read from the look-up table.
        /// </summary>
        public override float FindRatio(int knot, float t)
        {
            float length = GetKnotLength(knot);
            // A zero-length segment gives 0 rather than dividing by zero.
            return length > 0f ? LengthAt(knot, t) / length : 0f;
        }

        public override SplinePosition FindNearestPointOnSpline(Vector3 position)
        {
            int bestKnot = 0;
            float bestT = 0f;
            float bestDistance = float.MaxValue;
            Vector3 point = Vector3.zero;
            Vector3 tangent = Vector3.zero;

            for (int knot = 0; knot < KnotCount - 1; knot++)
            {
                Bezier.BezierControls controls = GetBezierControlsForKnots(knot, knot + 1);
                // Both ends of each segment are sampled, so shared knots are tested twice. The
                // strict comparison below keeps the earlier segment on a tie.
                for (int j = 0; j <= LUTSize; j++)
                {
                    float t = (float)j / LUTSize;
                    Bezier.PointAndTangentAlongBezier(ref point, ref tangent, t, controls);
                    float distance = (point - position).sqrMagnitude;
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        bestKnot = knot;
                        bestT = t;
                    }
                }
            }

            // Narrow down between the neighbouring samples.
            Bezier.BezierControls best = GetBezierControlsForKnots(bestKnot, bestKnot + 1);
            // The window spans one sample on each side and is clamped to this segment, so the
            // refinement never moves into a neighbouring segment.
            float low = Mathf.Max(bestT - 1.0f / LUTSize, 0f);
            float high = Mathf.Min(bestT + 1.0f / LUTSize, 1f);
            for (int i = 0; i < NearestRefineSteps; i++)
            {
                float a = low + (high - low) / 3.0f;
                float b = high - (high - low) / 3.0f;
                Bezier.PointAndTangentAlongBezier(ref point, ref tangent, a, best);
                float distanceA = (point - position).sqrMagnitude;
                Bezier.PointAndTangentAlongBezier(ref point, ref tangent, b, best);
                float distanceB = (point - position).sqrMagnitude;
                // Keeps the part of the window nearer the smaller distance. This assumes the
                // distance has a single minimum inside the window.
                if (distanceA < distanceB)
                {
                    high = b;
                }
                else
                {
                    low = a;
                }
            }

            return MakePosition(bestKnot, (low + high) * 0.5f);
        }

        /// <summary>
        /// Finds where the spline crosses the plane through position facing along forward, the
        /// crossing nearest position when there are several. m_valid is false when it never does.
        /// </summary>
        public override SplinePosition FindAdjacentPointOnSpline(Vector3 position, Vector3 forward)
        {
            SplinePosition result = new SplinePosition();
            float bestDistance = float.MaxValue;
            Vector3 point = Vector3.zero;
            Vector3 tangent = Vector3.zero;

            for (int knot = 0; knot < KnotCount - 1; knot++)
            {
                Bezier.BezierControls controls = GetBezierControlsForKnots(knot, knot + 1);
                Bezier.PointAndTangentAlongBezier(ref point, ref tangent, 0f, controls);
                // The dot product's sign says which side of the plane through position the point
                // lies on.
                float previousSide = Vector3.Dot(point - position, forward);
                for (int j = 1; j <= LUTSize; j++)
                {
                    float t = (float)j / LUTSize;
                    Bezier.PointAndTangentAlongBezier(ref point, ref tangent, t, controls);
                    float side = Vector3.Dot(point - position, forward);
                    // A sign change between neighbouring samples brackets a crossing. A sample
                    // exactly on the plane matches the intervals on both sides of it.
                    if ((previousSide <= 0f && side >= 0f) || (previousSide >= 0f && side <= 0f))
                    {
                        float low = t - 1.0f / LUTSize;
                        float high = t;
                        for (int i = 0; i < NearestRefineSteps; i++)
                        {
                            float mid = (low + high) * 0.5f;
                            Bezier.PointAndTangentAlongBezier(ref point, ref tangent, mid, controls);
                            float midSide = Vector3.Dot(point - position, forward);
                            // Keeps whichever half still has the two sides at its ends.
                            if ((midSide <= 0f) == (previousSide <= 0f))
                            {
                                low = mid;
                            }
                            else
                            {
                                high = mid;
                            }
                        }

                        SplinePosition crossing = MakePosition(knot, (low + high) * 0.5f);
                        float distance = (crossing.m_position - position).sqrMagnitude;
                        // Only the crossing closest to position is kept. If there is no crossing,
                        // result stays a default SplinePosition.
                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            result = crossing;
                        }
                    }
                    previousSide = side;
                }
            }

            return result;
        }

        private float LengthAt(int knot, float t)
        {
            // Example: t = 0.5 gives step 8 and returns entry 8. t = 1 gives step 16, index 15 and
            // fraction 1, so it returns entry 16.
            float step = Mathf.Clamp01(t) * LUTSize;
            // Capping the index at LUTSize - 1 keeps index + 1 inside this knot's 17 entries.
            int index = Mathf.Min((int)step, LUTSize - 1);
            return Mathf.Lerp(GetKnotLUTValue(knot, index), GetKnotLUTValue(knot, index + 1), step - index);
        }

        private SplinePosition MakePosition(int knot, float t)
        {
            SplinePosition position = new SplinePosition();
            Vector3 tangent = Vector3.zero;
            // m_position is filled through the ref argument.
            position.m_segmentRatio = PointAndTangentAlongSpline(ref position.m_position, ref tangent, knot, t);
            position.m_spline = this;
            position.m_knotIndex = knot;
            position.m_t = t;
            // Distance from the spline's start is the knot's start plus the length covered within
            // its segment.
            position.m_splineDistance = m_knotStarts[knot] + LengthAt(knot, t);
            // The share of the whole spline; it is zero when the total length is zero.
            position.m_splineRatio = m_totalLength > 0f ? position.m_splineDistance / m_totalLength : 0f;
            position.m_valid = true;
            return position;
        }
    }
}
