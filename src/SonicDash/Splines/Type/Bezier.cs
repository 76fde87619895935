using UnityEngine;

namespace SonicDash.Splines.Type
{
    /// <summary>
    /// Cubic Bezier maths used by the splines: a curve from m_p0 to m_p3 pulled by m_p1 and m_p2.
    /// </summary>
    public static class Bezier
    {
        [System.Serializable]
        public struct BezierControls
        {
            public Vector3 m_p0;
            public Vector3 m_p1;
            public Vector3 m_p2;
            public Vector3 m_p3;
        }

        /// <summary>
        /// Point and unit tangent at t (0 to 1) along the curve.
        /// </summary>
        public static void PointAndTangentAlongBezier(ref Vector3 point, ref Vector3 tangent, float t, BezierControls controls)
        {
            float u = 1.0f - t;
            point = (u * u * u) * controls.m_p0 + (3.0f * u * u * t) * controls.m_p1 + (3.0f * u * t * t) * controls.m_p2 + (t * t * t) * controls.m_p3;

            tangent = (3.0f * u * u) * (controls.m_p1 - controls.m_p0) + (6.0f * u * t) * (controls.m_p2 - controls.m_p1) + (3.0f * t * t) * (controls.m_p3 - controls.m_p2);
            // A curve whose controls meet (two knots at one place) has no direction of its own.
            tangent = tangent.sqrMagnitude > 0.0f ? tangent.normalized : (controls.m_p3 - controls.m_p0).normalized;
        }
    }
}
