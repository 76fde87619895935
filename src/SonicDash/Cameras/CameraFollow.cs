/*
 * Follows either an assigned target or, when none is set, the current character. It places the
 * camera at a set angle and distance and aims at a look-ahead point. When the character is on an
 * enerbeam, the follow point moves to the enerbeam transform with its own offset and look-ahead. A
 * second smoothing pass then runs in the enerbeam track's rotated frame. Position is smoothed per
 * axis in the camera's previous frame, and rotation per Euler axis, each with velocity state kept
 * across frames.
 */
using SonicDash.Track;
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.Cameras
{
    /// <summary>
    /// Base class for handling camera follow behaviour
    /// </summary>
    public class CameraFollow : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_followTarget;
        [SerializeField]
        private float m_latitudinalRotationAngle;
        [SerializeField]
        private float m_longditudinalRotationAngle;
        [Tooltip("How much of the camera roll is applied to the camera. The roll is taken from the follow target.")]
        [Range(0, 1)]
        [SerializeField]
        private float m_rollMultiplier;
        [SerializeField, Tooltip("x value for smoothing to the side of the follow target, y value for smoothing when the player changes height and z value for smoothing in forward direction")]
        private Vector3 m_movementSmoothing = Vector3.zero;

        [SerializeField]
        private float m_distanceFromTarget = 10;

        [SerializeField]
        private Vector3 m_lookAheadOffset = Vector3.zero;

        [SerializeField, Tooltip("x value for pitch smoothing, y value for yaw smoothing, z value for roll smoothing")]
        private Vector3 m_rotationSmoothing = Vector3.zero;

        [SerializeField]
        private bool m_followEnerbeam = true;
        [SerializeField]
        private Vector3 m_enerbeamOffset = new Vector3(0.0f, -3.0f, 0.0f);
        [SerializeField]
        private Vector3 m_enerbeamLookAhead = new Vector3(0.0f, 0.0f, 4.0f);
        [SerializeField]
        private Vector3 m_enerbeamMovementSmoothing = Vector3.zero;

        /// <summary>
        /// Velocity states for the three smoothing passes: local position, rotation and the
        /// enerbeam world pass. Each must keep its value between frames.
        /// </summary>
        private Vector3 m_positionSmoothingVec = Vector3.zero;
        private Vector3 m_rotationSmoothingVec = Vector3.zero;
        private Vector3 m_globalSmoothingVec = Vector3.zero;

        public void Start()
        {
        }

        public void Update()
        {
            Vector3 currentLookAheadOffset = m_lookAheadOffset;
            Vector3 currentMovementSmoothing = m_movementSmoothing;

            bool followGlobal = false;

            LightweightTransform followTransform;

            if (m_followTarget == null)
            {
                var character = Player.Team.Instance.CurrentCharacter;

                if (character == null)
                {
                    return;
                }

                // Follow the character
                followTransform = new LightweightTransform(character.transform);

                // Enerbeam following applies only on the character path; an assigned
                // m_followTarget is tracked as it is.
                if (character.isOnEnerbeam() && m_followEnerbeam)
                {
                    Vector3 robotPosition;
                    Quaternion robotRotation;
                    character.GetEnerbeamTransform(out robotPosition, out robotRotation);

                    // Following enerbeam
                    followTransform = new LightweightTransform(robotPosition + m_enerbeamOffset, robotRotation);
                    currentLookAheadOffset += m_enerbeamLookAhead;
                    followGlobal = true;
                }
            }
            else
            {
                // Follow the target
                followTransform = new LightweightTransform(m_followTarget.transform);
            }

            Vector3 previousPosition = transform.position;
            Quaternion previousRotation = transform.rotation;

            // Yaw then pitch, applied in the follow target's frame below. For example, zero for
            // both puts the camera m_distanceFromTarget ahead of the target along its forward
            // axis.
            Quaternion spatialOffset = Quaternion.AngleAxis(m_latitudinalRotationAngle, Vector3.up) * Quaternion.AngleAxis(m_longditudinalRotationAngle, Vector3.right);

            Vector3 direction = spatialOffset * Vector3.forward;
            direction = followTransform.Orientation * direction;

            Vector3 desiredPosition = followTransform.Location + direction * m_distanceFromTarget;

            // The desired point is expressed relative to the camera's previous position and
            // rotation. Smoothing therefore starts from zero, and each axis follows the camera's
            // own right, up and forward.
            Vector3 relativeDesiredPosition = Quaternion.Inverse(previousRotation) * ( desiredPosition - previousPosition );
            Vector3 relativeCurrentPosition = Vector3.zero;

            Vector3 relativeSmoothedPosition = Vector3Extensions.SmoothDampIndependentAxis(relativeCurrentPosition, relativeDesiredPosition, ref m_positionSmoothingVec, currentMovementSmoothing);
        
            Vector3 smoothedPosition = previousRotation * relativeSmoothedPosition + previousPosition;

            if (followGlobal)
            {
                // If the camera is following on globally rotating tracks (such as enerbeam) we apply additional smoothing using world space coordinates
                // This allows different smoothing values to be applied when moving towards/away from the track rotation

                Quaternion currentTrackRotation = TracksManager.Instance.GetTrackRotation(Track.Track.Type.Enerbeam);

                // Only the first pass's step, not a full position, is damped again, so this pass
                // can only slow movement further along each track axis.
                Vector3 relativeSmoothedPositionWorldSpace = Quaternion.Inverse(currentTrackRotation) * (smoothedPosition - previousPosition);
                Vector3 relativeCurrentPositionWorldSpace = Vector3.zero;

                Vector3 relativeSmoothedPositionWorldSpaceSmoothed = Vector3Extensions.SmoothDampIndependentAxis(relativeCurrentPositionWorldSpace, relativeSmoothedPositionWorldSpace, ref m_globalSmoothingVec, m_enerbeamMovementSmoothing);

                smoothedPosition = currentTrackRotation * relativeSmoothedPositionWorldSpaceSmoothed + previousPosition;
            }

            transform.position = smoothedPosition;

            // The look-ahead includes the enerbeam's extra offset when active. The aim starts from
            // the smoothed position, so it points at the look-ahead from where the camera actually
            // is.
            Vector3 lookAhead = followTransform.Location + (followTransform.Orientation * currentLookAheadOffset);

            Vector3 lookAtDirection = lookAhead - smoothedPosition;
            lookAtDirection.Normalize();

            Vector3 up = Vector3.Lerp(Vector3.up, followTransform.Up, m_rollMultiplier);

            Quaternion targetRotation = Quaternion.LookRotation(lookAtDirection, up);

            Vector3 targetRotationEuler = targetRotation.eulerAngles;
            Vector3 previousRotationEuler = previousRotation.eulerAngles;

            // Euler angles are smoothed separately from the previous frame's rotation, so changes
            // in the target rotation reach the camera gradually, per axis.
            Vector3 actualRotationEuler = Vector3Extensions.SmoothDampAngleIndependentAxis(previousRotationEuler, targetRotationEuler, ref m_rotationSmoothingVec, m_rotationSmoothing);

            transform.rotation = Quaternion.Euler(actualRotationEuler);
        }
    }
}
