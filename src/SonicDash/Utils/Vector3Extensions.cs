using UnityEngine;

namespace SonicDash.Utils
{
    /// <summary>
    /// Extension helpers; the smoothing methods advance by Time.deltaTime inside Mathf.SmoothDamp.
    /// </summary>
    public static class Vector3Extensions
    {

        /// <summary>
        /// Like Vector3.Lerp, but doesn't clamp t.
        /// </summary>
        /// <returns>The lerp.</returns>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="t">T.</param>
        public static Vector3 LerpUnclamped(this Vector3 from, Vector3 to, float t)
        {
            // t outside 0..1 extrapolates, e.g. t = 2 from 0 to 1 gives 2.
            return new Vector3(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t);
        }

        // Gradually changes a vector towards a desired goal over time.
        // The vector is smoothed in a direction independently,
        // which avoids using Vector magnitude in the velocity and smoothTime calculation

        /// <summary>
        /// Vector3 based function
        /// </summary>
        /// <param name="current">Current.</param>
        /// <param name="target">Target.</param>
        /// <param name="currentVelocity">Current velocity.</param>
        public static Vector3 SmoothDampIndependentAxis(this Vector3 current, Vector3 target, ref Vector3 currentVelocity, Vector3 smoothTime)
        {
            // With a zero frame step the vector and the velocity are both left untouched.
            if (Time.deltaTime == 0)
            {
                return current;
            }

            // Components are copied because Mathf.SmoothDamp needs a ref float, and a field of a
            // ref Vector3 is written back after.
            float x = currentVelocity.x;
            float y = currentVelocity.y;
            float z = currentVelocity.z;

            Vector3 ret = Vector3.zero;
            // Each axis uses its own smooth time, so axes can settle at different rates.
            ret.x = Mathf.SmoothDamp(current.x, target.x, ref x, smoothTime.x);
            ret.y = Mathf.SmoothDamp(current.y, target.y, ref y, smoothTime.y);
            ret.z = Mathf.SmoothDamp(current.z, target.z, ref z, smoothTime.z);

            currentVelocity.x = x;
            currentVelocity.y = y;
            currentVelocity.z = z;

            return ret;
        }


        /// <summary>
        /// Gradually changes a vector towards a desired goal over time.
        /// The vector is smoothed in a direction independently,
        /// which avoids using Vector magnitude in the velocity and smoothTime calculation
        /// </summary>
        /// <returns>The damp angle independent axis.</returns>
        /// <param name="current">Current.</param>
        /// <param name="target">Target.</param>
        /// <param name="currentVelocity">Current velocity.</param>
        /// <param name="smoothTime">Smooth time.</param>
        public static Vector3 SmoothDampAngleIndependentAxis(this Vector3 current, Vector3 target, ref Vector3 currentVelocity, Vector3 smoothTime)
        {
            if (Time.deltaTime == 0)
            {
                return current;
            }

            float x = currentVelocity.x;
            float y = currentVelocity.y;
            float z = currentVelocity.z;

            Vector3 ret = Vector3.zero;
            // SmoothDampAngle takes the shortest way round in degrees, so the result may fall
            // outside 0..360.
            ret.x = Mathf.SmoothDampAngle(current.x, target.x, ref x, smoothTime.x);
            ret.y = Mathf.SmoothDampAngle(current.y, target.y, ref y, smoothTime.y);
            ret.z = Mathf.SmoothDampAngle(current.z, target.z, ref z, smoothTime.z);

            currentVelocity.x = x;
            currentVelocity.y = y;
            currentVelocity.z = z;

            return ret;
        }

        /// <summary>
        /// Returns the translation from the matrix (backwards row order Unity matrix-> Vector3)
        /// </summary>
        /// <returns><see cref="Vector3"/></returns>
        /// <param name="matrix">Take in Matrix4x4 for the extraction</param>
        public static Vector3 ExtractTranslationFromMatrix(ref Matrix4x4 matrix)
        {
            Vector3 translate;
            // Translation sits in the fourth column of a Unity Matrix4x4.
            translate.x = matrix.m03;
            translate.y = matrix.m13;
            translate.z = matrix.m23;

            return translate;
        }
    }
}
