/*
 * Places the camera each frame at a set angle and distance from the current character. It smooths
 * the movement in the character's local space and aims at a look-ahead point.
 * m_rotateWithCharacter decides whether the angles and look-ahead are measured in the character's
 * frame or on world axes. m_rollMultiplier blends world up toward the character's up.
 */
using SonicDash.Utils;
using UnityEngine;
using SonicDash.Track;
using SonicDash.Player;

namespace SonicDash.Cameras
{
    public class CameraEnerbeam : MonoBehaviour
    {
        [SerializeField]
        private float m_longditudinalRotationAngle;
        [SerializeField]
        private bool m_rotateWithCharacter;
        [Tooltip("How much of the camera roll is applied to the camera. The roll is taken from the follow target.")]
        [Range(0, 1)]
        [SerializeField]
        private float m_rollMultiplier;
   
        [SerializeField]
        private float m_latitudinalRotationAngle = 180;
        [SerializeField]
        private float m_distanceFromTarget = 10;
        [SerializeField]
        private Vector3 m_lookAheadOffset = Vector3.zero;
        [Tooltip("x value for smoothing to the side of the follow target, y value for smoothing when the player changes height and z value for smoothing in forward direction")]
        [SerializeField]
        private Vector3 m_movementSmoothing = Vector3.zero;

        /// <summary>
        /// SmoothDamp velocity that must persist between frames for the damping to continue.
        /// </summary>
        private Vector3 m_positionSmoothingVec = Vector3.zero;

        private void Start()
        {
        }

        private void Update()
        {
            Character character = MonoSingleton<Team>.Instance.CurrentCharacter;

            if (character == null)
            {
                return;
            }

            Transform characterTransform = character.transform;

            Quaternion characterRotation = m_rotateWithCharacter ? characterTransform.rotation : Quaternion.identity;

            // Yaw by the latitudinal angle, then pitch by the longitudinal one. With the default
            // yaw of 180 and zero pitch, the camera sits m_distanceFromTarget straight behind
            // along -z.
            Quaternion rotation = Quaternion.AngleAxis(m_latitudinalRotationAngle, Vector3.up) * Quaternion.AngleAxis(m_longditudinalRotationAngle, Vector3.right);

            Vector3 direction = rotation * Vector3.forward;
            direction = characterRotation * direction;

            Vector3 desiredPosition = characterTransform.position + direction * m_distanceFromTarget;

            Vector3 relativeDesiredPosition = characterTransform.InverseTransformPoint(desiredPosition);
            // Working in the character's local space makes each smoothing axis follow its
            // sideways, vertical and forward directions.
            Vector3 relativeCurrentPosition = characterTransform.InverseTransformPoint(transform.position);

            Vector3 relativeSmoothedPosition = Vector3Extensions.SmoothDampIndependentAxis(relativeCurrentPosition, relativeDesiredPosition, ref m_positionSmoothingVec, m_movementSmoothing);

            Vector3 smoothedPosition = characterTransform.TransformPoint(relativeSmoothedPosition);

            Vector3 lookAhead = characterTransform.position + (characterRotation * m_lookAheadOffset);

            // The aim uses the unsmoothed desired position, so the view direction does not lag
            // while the position eases in.
            Vector3 lookAtDirection = lookAhead - desiredPosition;
            lookAtDirection.Normalize();

            transform.position = smoothedPosition;

            Vector3 up = Vector3.Lerp(Vector3.up, characterTransform.up, m_rollMultiplier);

            transform.rotation = Quaternion.LookRotation(lookAtDirection, up);
        }
    }
}
