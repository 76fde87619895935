/*
 * Moves the boss along the main track at a requested distance ahead of the current character. It
 * uses its own TrackRunner to follow the spline, and a virtual position that eases toward the
 * spline point plus an offset. MoveTo and MoveToImmediate only store targets; FixedUpdate applies
 * them each physics step. It finds the spline point again when the requested distance changes, on
 * enable, and after a revive. Horizontal placement follows the virtual position, height comes from
 * a damped velocity, and facing is chosen by LookAtCharacter or LookInMovementDirection. Origin
 * resets shift the transform, the virtual position and the runner together.
 */
using System;
using SonicDash.Player;
using UnityEngine;

namespace SonicDash.Boss
{
    public class BossMovementController : MonoBehaviour
    {
        private enum LookAt
        {
            MovementDirection, // Boss is looking in the dierction it is moving
            CurrentCharacter, // Boss is looking at the current character
        };

        [SerializeField]
        private float m_pullFactor = 20.0f;
        [SerializeField]
        private float m_airResistance = 0.001f;

        private Player.TrackRunner m_trackRunner;
        private Vector3 m_targetOffsetFromSpline = Vector3.zero;
        private float m_targetSplineOffsetFromCharacter;
        private float m_targetMovementSpeed;
        /// <summary>
        /// Starts at float.MaxValue so it differs from any requested offset, and the first
        /// FixedUpdate always places the runner.
        /// </summary>
        private float m_currentSplineOffsetFromSonic = float.MaxValue;

        private bool m_immediatelyMoveTo;
        /// <summary>
        /// Point the boss eases toward its target along. The rigidbody takes its horizontal
        /// position from here, while its height is driven by m_velocity.
        /// </summary>
        private Vector3 m_virtualPositon = Vector3.zero;
        private Rigidbody m_rigidbody;

        private bool m_recalculateSplinePosition;

        /// <summary>
        /// Vertical speed carried between physics steps; it is set to zero on an immediate move.
        /// </summary>
        private float m_velocity;

        private LookAt m_lookAtDirection;

        public Player.TrackRunner Runner
        {
            get { return m_trackRunner; }
        }

        private void Start()
        {
            m_rigidbody = GetComponent<Rigidbody>();

            // OnEnable runs before Start on the first enable, so this runner replaces the one
            // created there. The events registered next are dropped again in OnDestroy.
            m_trackRunner = new Player.TrackRunner(
                Track.TracksManager.Instance.GetTrack(Track.Track.Type.Main),
                Track.TrackPiece.Lane.Middle,
                Vector3.zero,
                Track.TrackResourcesManager.Instance.GetSpeedDescriptor(),
                null,
                null,
                0.0f
            );

            HLEventDispatch.RegisterInterest("ResetToOrigin", this);
            HLEventDispatch.RegisterInterest("OnRevive", this);
        }

        private void OnDestroy()
        {
            HLEventDispatch.UnregisterAllInterests(this);
        }

        private void OnEnable()
        {
            m_trackRunner = new Player.TrackRunner(
                Track.TracksManager.Instance.GetTrack(Track.Track.Type.Main),
                Track.TrackPiece.Lane.Middle,
                Vector3.zero,
                Track.TrackResourcesManager.Instance.GetSpeedDescriptor(),
                null,
                null,
                0.0f
            );
            // Forces the next FixedUpdate to place the new runner relative to the character, even
            // if the requested offset has not changed.
            m_recalculateSplinePosition = true;
        }

        private void FixedUpdate()
        {
            if (Team.Instance.CurrentCharacter == null)
            {
                return;
            }

            // The search point lies along world forward from the character. For example, an offset
            // of 15 searches from the character's position plus (0, 0, 15).
            if ((m_targetSplineOffsetFromCharacter != m_currentSplineOffsetFromSonic) || m_recalculateSplinePosition)
            {
                // Recalculate spline position if target position changes or recalculate flag is set
                m_trackRunner.RecalculatePosition(Team.Instance.CurrentCharacter.transform.position + (Vector3.forward * m_targetSplineOffsetFromCharacter));
                m_currentSplineOffsetFromSonic = m_targetSplineOffsetFromCharacter;
                m_recalculateSplinePosition = false; // Recalculated if needed
            }

            Vector3 oldPosition = transform.position;
            Vector3 oldTrackRunnerPosition = m_trackRunner.Position;
            // The runner advances with the character's speed multiplier so the boss keeps pace.
            // Its advance this step is then measured with the vertical part removed.
            m_trackRunner.Update(m_rigidbody.position, Team.Instance.CurrentCharacter.MainTrackMovementController.SpeedMultiplier);
            Vector3 trackRunnerFrameMovement = m_trackRunner.Position - oldTrackRunnerPosition;
            trackRunnerFrameMovement.y = 0.0f;

            Vector3 targetPosition = m_trackRunner.Position + m_targetOffsetFromSpline;

            Vector3 movement = Vector3.zero;

            if (m_immediatelyMoveTo)
            {
                // Boss is moving to new spline and needs to be moved immediately
                m_rigidbody.position = targetPosition;
                m_virtualPositon = targetPosition;
                m_immediatelyMoveTo = false;
                m_velocity = 0.0f;
            }
            else
            {
                Vector3 offsetFromTarget = m_virtualPositon - targetPosition;
                offsetFromTarget += trackRunnerFrameMovement; // Account for forward movement to make boss appear fixed to spline
                // Adding back the runner's advance measures the gap against last step's target.
                // This carries the boss along with the spline, and only the remaining gap closes
                // at m_targetMovementSpeed per second. For example, a gap of (4, 0, 0) at speed 2
                // with a 0.02 s step shrinks to (3.96, 0, 0). Because y was cleared, a rise or
                // drop of the spline is not carried over; it is closed at that speed instead.
                offsetFromTarget = Vector3.MoveTowards(offsetFromTarget, Vector3.zero, m_targetMovementSpeed * Time.deltaTime);

                m_virtualPositon = targetPosition + offsetFromTarget;

                // Work out desired movement vector by subtracting old position from virtual location
                movement = m_virtualPositon - oldPosition;

                // y velocity influences m_velocity
                var velocityChange = movement.y * m_pullFactor;

                // Characters decceleration
                float deceleration = m_velocity * -m_airResistance;

                // Apply acceleration / deceleration to our velocity
                m_velocity += velocityChange + deceleration;

                // Move towards desired target position, preserving rigidbody collisions
                Vector3 rigidBodyVelocity = m_virtualPositon;
                // The horizontal position comes straight from the virtual position, while the
                // height integrates m_velocity from the rigidbody's current height. For example, a
                // 0.1 rise with m_pullFactor 20 adds 2 to m_velocity, and m_airResistance 0.001
                // removes a thousandth of the old velocity each step.
                rigidBodyVelocity.y = m_rigidbody.position.y + m_velocity * Time.deltaTime;

                m_rigidbody.MovePosition(rigidBodyVelocity);
            }

            switch (m_lookAtDirection)
            {
                case LookAt.CurrentCharacter:
                    if (Team.Instance != null && Team.Instance.CurrentCharacter != null)
                    {
                        Player.Character character = Team.Instance.CurrentCharacter;
                        Vector3 lookAt = character.CharacterRigidBody.position - m_rigidbody.position;
                        Quaternion lookRotation = Quaternion.LookRotation(lookAt, Vector3.up);

                        m_rigidbody.MoveRotation(lookRotation);
                    }
                    break;

                case LookAt.MovementDirection:
                    Quaternion newRotation = Quaternion.LookRotation(movement, Vector3.up);
                    m_rigidbody.MoveRotation(newRotation);
                    break;
            }
        }

        /// <summary>
        /// Only stores the targets for FixedUpdate; a changed spline offset makes it find the
        /// spline point again there. movementSpeed is in units per second.
        /// </summary>
        public void MoveTo(float splineOffsetFromCharacter, Vector3 offsetFromSpline, float movementSpeed)
        {
            m_targetSplineOffsetFromCharacter = splineOffsetFromCharacter;
            m_targetOffsetFromSpline = offsetFromSpline;
            m_targetMovementSpeed = movementSpeed;
        }

        /// <summary>
        /// Requests a snap on the next FixedUpdate, which also clears the vertical velocity; with
        /// the zero speed, no easing happens until MoveTo sets one.
        /// </summary>
        public void MoveToImmediate(float splineOffsetFromCharacter, Vector3 offsetFromSpline)
        {
            m_targetSplineOffsetFromCharacter = splineOffsetFromCharacter;
            m_targetOffsetFromSpline = offsetFromSpline;
            m_targetMovementSpeed = 0.0f;
            m_immediatelyMoveTo = true;
        }

        /// <summary>
        /// Compares the virtual position, not the rigidbody, so lag in the spring-driven height
        /// does not count. For example, delta 0.5 accepts any squared distance up to 0.25.
        /// </summary>
        public bool IsAtDestination(float delta)
        {
            var targetPosition = m_trackRunner.Position + m_targetOffsetFromSpline;
            return (targetPosition - m_virtualPositon).sqrMagnitude <= (delta * delta);
        }

        public void LookAtCharacter()
        {
            m_lookAtDirection = LookAt.CurrentCharacter;
        }

        public void LookInMovementDirection()
        {
            m_lookAtDirection = LookAt.MovementDirection;
        }

        /// <summary>
        /// Applies the reset matrix to the boss's transform and shifts the virtual position by the
        /// reset's translation only. It then places the runner again at the new position.
        /// </summary>
        private void Event_ResetToOrigin(Matrix4x4 resetTransform)
        {
            Matrix4x4 newTransform = resetTransform * transform.localToWorldMatrix;

            transform.localPosition = Utils.Vector3Extensions.ExtractTranslationFromMatrix(ref newTransform);
            transform.localRotation = Utils.QuaternionExtensions.ExtractRotationFromMatrix(ref newTransform);

            var translation = Utils.Vector3Extensions.ExtractTranslationFromMatrix(ref resetTransform);
            m_virtualPositon += translation;
            m_trackRunner.RecalculatePosition(transform.localPosition);
        }

        /// <summary>
        /// Flags the runner to be placed again relative to the character on the next FixedUpdate.
        /// </summary>
        private void Event_OnRevive()
        {
            m_recalculateSplinePosition = true;
        }
    }
}
