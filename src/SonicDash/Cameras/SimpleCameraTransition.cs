/*
 * Blends the camera from its current pose and field of view into a new proxy's values over three
 * separately timed, curve-shaped phases: position, rotation and field of view. Prepare records
 * where the camera starts relative to the proxy, or to an optional pivot, and resets the progress
 * values, so it must run before the per-frame methods. Each call to ProcessTransformTransition or
 * ProcessFOVTransition advances its phases by frame time and adds a shrinking start offset onto
 * the target value. TransitionInProgress stays true while any phase is below one.
 */
using UnityEngine;

namespace SonicDash.Cameras
{
    public class SimpleCameraTransition : CameraTransition
    {
        /// <summary>
        /// Tuning for one transition: each phase has its own curve over progress 0 to 1 and a
        /// duration in seconds, and a duration of 0 finishes that phase on the first call.
        /// </summary>
        [System.Serializable]
        public struct CameraTransitionData
        {
            public AnimationCurve m_movementSmoothing;
			public float m_movementTime;
			public AnimationCurve m_rotationSmoothing;
			public float m_rotationTime;
			public AnimationCurve m_fovSmoothing;
			public float m_fovTime;
            public AnimationCurve m_objectToKeepInViewWeight;
            public GameObject m_rotationPivot;
        };
        [SerializeField]
        CameraTransitionData m_transitionData = new CameraTransitionData();

        /// <summary>
        /// Distance and look rotation from the pivot to the camera, captured in Prepare only when a
        /// pivot is set.
        /// </summary>
        float m_initialPivotDistance;
        Quaternion m_initialPivotRotation = Quaternion.identity;

        Vector3 m_positionLerpOffset;
		float m_positionLerpProgress;
		
		Quaternion m_rotationalLerpOffset;
		float m_rotationalLerpProgress;
		
		float m_fovOffset;
		float m_fovLerpProgress;
		
		
		public override void Prepare (Camera camera, CameraProxy newProxy)
		{
			m_positionLerpOffset = camera.transform.position - newProxy.transform.position;
			m_positionLerpProgress = 0;
			
			m_rotationalLerpOffset = Quaternion.Inverse (newProxy.transform.rotation) * camera.transform.rotation;
			m_rotationalLerpProgress = 0;

			if (m_transitionData.m_rotationPivot != null)
			{
				Vector3 startDir = camera.transform.position - m_transitionData.m_rotationPivot.transform.position;
				m_initialPivotRotation = Quaternion.LookRotation (startDir);
				m_initialPivotDistance = startDir.magnitude;
			}

            // Without a main camera, the FOV offset and progress keep their earlier values.
            if (CameraController.Instance.MainCamera != null)
            {
                m_fovOffset = CameraController.Instance.MainCamera.fieldOfView - newProxy.getFieldOfView();
                m_fovLerpProgress = 0;
            }
		}
		
		public override LightweightTransform ProcessTransformTransition (LightweightTransform from, LightweightTransform to)
		{
            LightweightTransform outputTransform = to;
			// Update Location
			if (m_positionLerpProgress < 1 && m_transitionData.m_movementSmoothing != null)
			{
				// Zero duration completes the phase at once and avoids dividing by zero.
				// Otherwise, e.g. 0.5 s at 0.02 s per frame adds 0.04 per call and reaches 1 after
				// 25 calls, clamped so it never overshoots.
				if (m_transitionData.m_movementTime == 0)
				{
					m_positionLerpProgress = 1;
				}
				else
				{
					m_positionLerpProgress += (Time.deltaTime / m_transitionData.m_movementTime);
					m_positionLerpProgress = Mathf.Clamp01 (m_positionLerpProgress);
				}
				
				// Simulate an ease-in-ease-out curve for the position lerp
				float smoothedProgress = m_transitionData.m_movementSmoothing.Evaluate (m_positionLerpProgress);
                // With a pivot, the direction is slerped and the distance lerped separately, so
                // the camera travels on an arc around the pivot.
                if (m_transitionData.m_rotationPivot != null)
                {
                    //transition from one axis of rotation to a general position
                    Vector3 targetDir = to.Location - m_transitionData.m_rotationPivot.transform.position;
                    Quaternion toRotation = Quaternion.LookRotation(targetDir);
                    float distanceToTarget = targetDir.magnitude;

                    // The swing begins from the pivot rotation and distance captured in Prepare.
                    Quaternion currentRot = Quaternion.Slerp(m_initialPivotRotation, toRotation, smoothedProgress);
                    float currentDis = Mathf.Lerp(m_initialPivotDistance, distanceToTarget, smoothedProgress);

                    // Pivot plus rotated forward times distance turns the blended direction and
                    // length back into a world point; at smoothed progress 1 this is exactly
                    // to.Location.
                    outputTransform.Location = (m_transitionData.m_rotationPivot.transform.position) + currentRot * Vector3.forward * currentDis;
                }
                else
                {
                    // e.g. an offset of (0,0,-4) at smoothed progress 0.5 puts the camera at the
                    // target plus (0,0,-2).
                    outputTransform.Location = (to.Location + Vector3.Lerp(m_positionLerpOffset, Vector3.zero, smoothedProgress));
                }
			}
			
			// Update Orientation
			if (m_rotationalLerpProgress < 1 && m_transitionData.m_rotationSmoothing != null)
			{
				if (m_transitionData.m_rotationTime == 0)
				{
					m_rotationalLerpProgress = 1;
				}
				else
				{
					m_rotationalLerpProgress += Time.deltaTime / m_transitionData.m_rotationTime;
					m_rotationalLerpProgress = Mathf.Clamp01 (m_rotationalLerpProgress);
				}
				
				// Simulate an ease-in-ease-out curve for the rotation lerp
				float smoothedProgress = m_transitionData.m_rotationSmoothing.Evaluate (m_rotationalLerpProgress);
                // Prepare stored Inverse(proxy)*camera, so at smoothed progress 0 this reproduces
                // the camera's starting rotation, and at 1 it equals the target's.
                outputTransform.Orientation = to.Orientation * Quaternion.Lerp(m_rotationalLerpOffset, Quaternion.identity, smoothedProgress);
			}
			
			// Update the transition being completed flag
			TransitionInProgress = (m_fovLerpProgress < 1 || m_positionLerpProgress < 1 || m_rotationalLerpProgress < 1);

            return outputTransform;
		}
		
		public override float ProcessFOVTransition (float from, float to)
		{
			// Update FOV
			if (m_fovLerpProgress < 1 && m_transitionData.m_fovSmoothing != null)
			{
				if (m_transitionData.m_fovTime == 0)
				{
					m_fovLerpProgress = 1;
				}
				else
				{
					m_fovLerpProgress += Time.deltaTime / m_transitionData.m_fovTime;
					m_fovLerpProgress = Mathf.Clamp01 (m_fovLerpProgress);
				}
				
				// Simulate an ease-in-ease-out curve for the FOV lerp
				float smoothedProgress = m_transitionData.m_fovSmoothing.Evaluate (m_fovLerpProgress);
                // e.g. camera 70 and proxy 60 give an offset of 10, so at smoothed progress 0.5
                // the result is 65.
                to += Mathf.Lerp(m_fovOffset, 0f, smoothedProgress);
			}

			return to;
		}

        private void calculatePreviousCameraFOVTransition(ref float fov)
        {
        }

        public void calculatePreviousCameraTransition(ref Vector3 targetPosition, ref Quaternion targetRotation)
        {
        }
    };
}
