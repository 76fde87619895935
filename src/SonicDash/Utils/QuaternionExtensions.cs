/*
 * Rotation helpers. SmoothDamp eases a rotation toward a target by smoothing only its forward
 * direction, and ExtractRotationFromMatrix rebuilds a rotation from a matrix's axis columns.
 */
namespace SonicDash.Utils
{
	using UnityEngine;

	public static class QuaternionExtensions
	{
		/// <summary>
		/// The velocity argument must persist between calls. Roll is discarded, because the result
		/// is rebuilt from the smoothed forward vector with world up.
		/// </summary>
		public static Quaternion SmoothDamp(this Quaternion current, Quaternion target, ref Vector3 velocity, float smoothTime)
		{
			// A zero smoothTime, or a rotation already equal to the target, returns the target
			// directly.
			if (smoothTime == 0f)
			{
				return target;
			}

			if (current == target)
			{
				return target;
			}

			Vector3 c = current * Vector3.forward;
			Vector3 t = target * Vector3.forward;

			var smoothRotation = Vector3.SmoothDamp(c, t, ref velocity, smoothTime);
			return Quaternion.LookRotation(smoothRotation, Vector3.up);
		}

		/// <summary>
		/// Reads the third column as forward and the second as up; LookRotation normalises both, so
		/// the matrix scale does not matter.
		/// </summary>
		public static Quaternion ExtractRotationFromMatrix(ref Matrix4x4 matrix)
		{
			Vector3 forward;
			forward.x = matrix.m02;
			forward.y = matrix.m12;
			forward.z = matrix.m22;

			Vector3 upwards;
			upwards.x = matrix.m01;
			upwards.y = matrix.m11;
			upwards.z = matrix.m21;

			return Quaternion.LookRotation(forward, upwards);
		}
	}
}
