/*
 * Moves a character along the Enerbeam track while it hangs below a point that runs along the
 * track's splines. Initialise and then SetUpHanger must run first, creating the BeamRunner at the
 * segment nearest the character and recording the launch offset; Enabled gates both the fixed-step
 * movement and the whip update. Each fixed step advances the runner by the speed descriptor's
 * speed, reduced while a launch offset remains, steps to the next segment at a spline end, then
 * places the rigidbody below the runner with a spring-damped swing driven by device tilt.
 * LateUpdate stretches the whip model from the hand bone to the runner.
 */
using System;
using UnityEngine;

using SonicDash.Gameplay;
using SonicDash.Objects;
using SonicDash.Splines;
using SonicDash.Track;
using SonicDash.Utils;
// ReSharper disable SuggestVarOrType_BuiltInTypes
// ReSharper disable SuggestVarOrType_SimpleTypes

namespace SonicDash.Player.Components
{
    /** Class to control Enerbeam movement around the track
     */
    [Serializable]
    public class EnerbeamController
    {
        /// <summary>
        /// Reads from m_parentTrack, which is set by Reset and SetUpHanger.
        /// </summary>
        public Track.Track.Type TrackType { get { return m_parentTrack.TrackType; } }
        public BeamRunner Runner { get { return m_beamTracker; } }
        
        public float EnerbeamHangingDistance { get { return m_parameters.m_enerbeamHangingDistance; } }
        public float EnerbeamLaunchTime { get { return m_parameters.m_enerbeamLaunchTime; } }
        public float EnerbeamInitialPullTime { get { return m_parameters.m_enerbeamLaunchPull; } }
        public float EnerbeamMaxAngle { get { return m_parameters.m_enerbeamMaxAngle; } }
        
        /// <summary>
        /// Needs m_beamTracker, which exists only after SetUpHanger succeeds; before that the
        /// access throws NullReferenceException.
        /// </summary>
        public float SplineProgress { get { return m_beamTracker.Tracker.SplineRatio; } }

        public SonicDash.Track.TrackSegment GetCurrentSegment ()
        {
            return m_beamTracker == null ? null : m_beamTracker.Segment;
        }

        public SonicDash.Track.TrackPiece GetCurrentPiece ()
        {
            return m_beamTracker == null ? null : m_beamTracker.Piece;
        }

        public SonicDash.Track.TrackPiece.Lane GetCurrentLane()
        {
            // Always the middle lane, whatever the runner's position.
            return TrackPiece.Lane.Middle;
        }

        public SonicDash.Track.Track GetCurrentTrack()
        {
            return m_parentTrack;
        }

        public bool Enabled {
            get { return m_enabled; }
            set {
                Sprites.SpriteInstance sprite;
                var effect = Inventory.SpriteInventory.Instance.GetEquippedBehaviour<SpriteBehaviour.EnerbeamDurationBehaviour>(out sprite);
                // Enabled still holds the old value here, so the sprite effect toggles only on a
                // real change and only while an Enerbeam duration behaviour is equipped.
                if (effect != null && sprite != null && Enabled != value)
                {
                    sprite.SetEffectActive(value);
                }
                m_enabled = value;

                // Whip visibility follows the enabled state.
                if (m_whipModel != null)
                {
                    m_whipModel.SetActive(value);
                }
            }
        }

        public int CalcEnerbeamTrackLength ()
        {
            int sprite_increment_metres = 0;
            Sprites.SpriteInstance spriteInstance;
            var extendTrackSetting = Inventory.SpriteInventory.Instance.GetEquippedBehaviour<SpriteBehaviour.EnerbeamDurationBehaviour>(out spriteInstance);
            if (extendTrackSetting) {
                sprite_increment_metres = extendTrackSetting.GetExtraDuration(spriteInstance, false);
            }
            
            // Minimum length plus the equipped sprite's extra duration: a minimum of 100 with 20
            // extra gives 120.
            return m_parameters.m_enerbeamMinLength + sprite_increment_metres;
        }

        public void Initialise (Character character, SpeedDescriptor speedDescriptor)
        {
            // First look for a override to the enerbeam parameter
            var overrideComponent = character.GetComponentInChildren<EnerbeamControllerParametersOverride>();
            // An override component anywhere under the character takes precedence over the shared
            // default parameters.
            m_parameters = (null == overrideComponent) ? CharacterDefaultParameters.Instance.m_enerbeamControllerParameters : overrideComponent.m_enerbeamParameters;

            m_character = character;
            
            // The whip is created once and kept across Initialise calls until Shutdown destroys
            // it.
            if (m_whipModel == null)
            {
                m_whipModel = UnityEngine.Object.Instantiate(m_parameters.m_enerbeamWhipModel) as GameObject;

                // Without a hand bone the whip stays unparented, and UpdateWhipModel then skips it
                // because it has no parent.
                if (m_character.HandBone != null)
                {
                    m_whipModel.transform.SetParent(m_character.HandBone.transform);
                    m_whipModel.transform.localPosition = Vector3.zero;
                    m_whipModel.transform.localRotation = Quaternion.identity;
                    m_whipModel.transform.localScale = Vector3.one;

                    // The whip prefab needs a child named "enerbeam_mesh"; Transform.Find returns
                    // null otherwise and the next call throws.
                    var whipMesh = m_whipModel.transform.Find("enerbeam_mesh");
                    whipMesh.gameObject.GetComponent<Renderer>().material.SetColor("enerbeam_color", m_character.EnerbeamWhipColour);
                }
            }

            m_movementSpeedDescriptor = speedDescriptor;

            // Reset hides the whip, disables the controller and fetches the Enerbeam track.
            Reset();
        }

        public void Reset ()
        {
            if (null != m_whipModel)
            {
                m_whipModel.SetActive(false);
            }

            Enabled = false;
            m_parentTrack = Track.TracksManager.Instance.GetTrack(Track.Track.Type.Enerbeam);
        }

        public void Shutdown ()
        {
            UnityEngine.Object.Destroy(m_whipModel);
            // Clearing the field lets the next Initialise create a fresh whip.
            m_whipModel = null;
        }

        /** Called to update character enerbeam
         * should only update using fixed update so no dependency on framerate
         */
        public void FixedUpdate(float timeDelta)
        {
            // Only update when on the track and when a delta time is positive:
            if (!Enabled || timeDelta <= 0.0f)
            {
                return;
            }

            // Movement along the track
            if (UpdateTracker())
            {
                // Update the position of the whole character
                UpdateCharacterPosition(timeDelta);
            }
        }

        public void LateUpdate()
        {
            UpdateWhipModel();
        }

        public void Update(float timeDelta)
        {
        }
        
        private bool UpdateTracker()
        {
            // Remaining launch offset drags the speed down, floored at zero: speed 20, offset
            // length 2 and drag factor 3 give 14, and a multiplier of 0.5 passes 7 to
            // AdvanceAlongSpline.
            var speed = m_movementSpeedDescriptor.GetSpeed();
            speed -= m_launchOffset.magnitude * m_parameters.m_enerbeamLaunchWhipLengthDragFactor;
            speed = Mathf.Max(speed, 0.0f);
            var speedDelta = speed * m_parameters.m_enerbeamSpeedMultiplier;

            // Without a valid runner this returns true without advancing.
            if (m_beamTracker != null && m_beamTracker.Valid)
            {
                // The following spline is looked up only while none is known.
                if (null == m_beamTracker.NextSpline)
                {
                    m_beamTracker.FindNextSpline(m_parentTrack);
                }

                // Update the tracker
                bool switchSpline = m_beamTracker.Tracker.AdvanceAlongSpline(speedDelta, m_beamTracker.NextSpline);
                // Copies the runner's transform into the fields read by UpdateCharacterPosition
                // and UpdateWhipModel.
                m_beamTracker.Tracker.GetTransform(ref m_beamTracker.m_position, ref m_beamTracker.m_orientation);

                // Switch thespline if required
                if (switchSpline && !MoveOntoNextSegment(m_beamTracker))
                {
                    // Something is wrong, reset the enerbeam
                    m_character.AnimationController.LeaveEnerbeam();
                    // Ends the enerbeam on the character; returning false skips this step's
                    // position update.
                    m_character.EnerbeamFinished();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Update the position and rotation of the character hanging below the enerbeam.
        /// </summary>
        /// <param name="timeDelta">The time step of the update.</param>
        private void UpdateCharacterPosition(float timeDelta)
        {
            if (null == m_character)
            {
                return;
            }

            // Update hanging angle
            var tiltValue = SimpleGestureMonitor.Instance.Tilt.x * m_parameters.m_enerbeamTiltSensitivity;
            // Tilt is clamped to [-1, 1], so the goal angle stays within plus or minus the maximum
            // angle: tilt 0.3 with sensitivity 5 gives 1.5, clamped to 1, which aims at the full
            // maximum angle.
            tiltValue = Mathf.Clamp(tiltValue, -1.0f, 1.0f);
            var goalHangingAngle = tiltValue * m_parameters.m_enerbeamMaxAngle;
            // A spring pulls the angle toward the goal and air resistance opposes the angular
            // velocity.
            var springForce = (goalHangingAngle - m_currentHangingAngle) * m_parameters.m_enerbeamUserPull;

            var airResistanceForce = m_currentHangingAngleVelocity * -m_parameters.m_enerbeamAirResistance;
            // Velocity updates before the angle, which then uses the new velocity. With goal 30,
            // current 10, pull 4, velocity 5, resistance 2 and step 0.02: force 80 - 10 = 70,
            // velocity 6.4, angle 10.128.
            m_currentHangingAngleVelocity += (springForce + airResistanceForce) * timeDelta;

            m_currentHangingAngle += m_currentHangingAngleVelocity * timeDelta;

            Quaternion hangingRotation = Quaternion.identity;
            // The swing rotates about the world forward axis, in degrees.
            hangingRotation.eulerAngles = Vector3.forward * m_currentHangingAngle;

            // Hangs straight down in world space, rotated by the swing, not by the runner's
            // orientation.
            var hangingOffset = hangingRotation * (Vector3.down * m_parameters.m_enerbeamHangingDistance);

            // Character is a set distance below the enerbeam at all times and the character's tilt against spline is affected by speed
            Vector3 characterPos = m_beamTracker.m_position + hangingOffset;
            // Shifted back along world forward by the hanging-behind distance.
            characterPos -= Vector3.forward * m_parameters.m_enerbeamHangingBehindDistance;

            // The launch offset starts as the gap between the character and the beam point and
            // eases to zero over about m_enerbeamLaunchPull seconds, so the character settles
            // smoothly into its hanging position.
            m_launchOffset = Vector3.SmoothDamp(m_launchOffset, Vector3.zero, ref m_launchOffsetVelocity, m_parameters.m_enerbeamLaunchPull);

            // Apply new positions
            m_character.CharacterRigidBody.MovePosition(characterPos + m_launchOffset);

            // Update char rotation
            m_characterRotation = Mathf.SmoothDamp(m_characterRotation, m_currentHangingAngleVelocity * m_parameters.m_enerbeamCharacterRotationFactor, ref m_characterRotationVelocity, m_parameters.m_enerbeamCharacterRotationSmoothing);

            // Character rotation, moves with spline and adds bank
            Quaternion bank = Quaternion.AngleAxis(m_characterRotation, Vector3.up);
            // Applied in order: runner orientation, then bank about up, then the swing.
            m_character.CharacterRigidBody.MoveRotation(m_beamTracker.m_orientation * bank * hangingRotation);

            
            // Each step pulls all magnetic objects within range toward the character.
            RingStreak.MagnetizeRingsAtDistanceFromCharacter(m_character.transform.position, m_parameters.m_enerbeamMagnetRange, m_parameters.m_enerbeamMagnetAttractionTime, Magnetizer.MagneticObject.All);
        }

        /// <summary>
        /// Called once per frame to update the whip model position and rotation
        /// </summary>
        private void UpdateWhipModel()
        {
            if (!Enabled)
            {
                return;
            }

            // Update whip position and rotation
            if (null != m_whipModel && null != m_whipModel.transform.parent && m_beamTracker != null && m_beamTracker.Valid)
            {
                Vector3 hangStart = m_whipModel.transform.parent.position;
                Vector3 hangEnd = m_beamTracker.m_position;

                Vector3 scale = m_whipModel.transform.localScale;
                Vector3 hangVector = hangEnd - hangStart;
                // The whip points from the hand bone at the beam point; z scale is half the
                // distance between them, so 6 units apart gives a z scale of 3.
                m_whipModel.transform.LookAt(hangEnd);
                scale.z = Vector3.Magnitude(hangVector) * 0.5f;

                m_whipModel.transform.localScale = scale;
            }
        }


        public bool SetUpHanger(Track.Track parentTrack)
        {
            m_parentTrack = parentTrack;

            // Returns false when the track has no segment near the character, leaving the runner
            // as it was.
            TrackSegment currentSegment = m_parentTrack.FindNearestSegment(m_character.transform.position);

            if (currentSegment == null)
            {
                // Failed to initialise
                return false;
            }

            // Initialise Movement
            m_beamTracker = new BeamRunner(m_character.transform.position, m_parentTrack, currentSegment);

            // Clears swing and bank state so nothing carries over from an earlier run.
            m_currentHangingAngle = 0.0f;
            m_currentHangingAngleVelocity = 0.0f;
            m_characterRotation = 0.0f;
            m_characterRotationVelocity = 0.0f;

            // Recalculate initial position
            RecalculatePosition(parentTrack, m_character.transform.position);

            // Initial character offset (for handing back to player)
            m_launchOffset = m_character.transform.position - m_beamTracker.m_position;

            return true;
        }

        private void RecalculatePosition(Track.Track parentTrack, Vector3 newPosition)
        {
            // Find closest point on spline to keep us closest to the players current position
            m_parentTrack = parentTrack;

            BaseSpline.SplinePosition nextSplinePos = new BaseSpline.SplinePosition();

            float minDistance = float.MaxValue;
            // Each segment's second piece supplies the spline, so every segment needs at least two
            // pieces. If all segments are null, index 0 is used with a default spline position; an
            // empty list skips the update.
            int trackIndex = 0;

            for (int i = 0; i < m_parentTrack.m_segments.Count; ++i )
            {
                TrackSegment segment = m_parentTrack.m_segments[i];

                if (segment == null)
                {
                    continue;
                }

                TrackPiece currentPiece = segment.Pieces[1];
                BaseSpline.SplinePosition pos = currentPiece.Spline.FindNearestPointOnSpline(newPosition);

                if (Vector3.Distance(pos.m_position, newPosition) < minDistance)
                {
                    nextSplinePos = pos;
                    minDistance = Vector3.Distance(pos.m_position, newPosition);
                    trackIndex = i;
                }
            }

            if (trackIndex < m_parentTrack.m_segments.Count)
            {
                // Puts the runner on the nearest segment at the nearest spline point.
                m_beamTracker.SetSegment(m_parentTrack, m_parentTrack.m_segments[trackIndex]);
                m_beamTracker.SetPosition(nextSplinePos);
            }
        }

        // Move along splines in same direction as previous spline
        private bool MoveOntoNextSegment(BeamRunner tracker)
        {
            // Find the next piece in the segment
            TrackSegment nextSegment = m_parentTrack.GetNextSegment(tracker.Segment);

            // A missing next segment ends the enerbeam through UpdateTracker.
            if (null == nextSegment)
            {
                // Haven't found a valid piece for the next segment in this lane - Problem!
                return false;
            }

            tracker.SetSegment(m_parentTrack, nextSegment);
            
            return true;
        }

        // Private variables
        EnerbeamControllerParameters m_parameters;
        Character m_character;

        private GameObject m_whipModel;

        // Track (hanging)
        private Track.Track m_parentTrack;
        private BeamRunner m_beamTracker;

        /// <summary>
        /// Starts as the character's offset from the beam point, reduces speed in UpdateTracker and
        /// decays to zero in UpdateCharacterPosition.
        /// </summary>
        private Vector3 m_launchOffset = Vector3.zero;
        private Vector3 m_launchOffsetVelocity = Vector3.zero;

        /// <summary>
        /// Source of the base speed for each fixed step.
        /// </summary>
        private SpeedDescriptor m_movementSpeedDescriptor;

        private bool m_enabled;

        /// <summary>
        /// Swing angle in degrees and its velocity, integrated by the spring model.
        /// </summary>
        private float m_currentHangingAngle;
        private float m_currentHangingAngleVelocity;

        /// <summary>
        /// Bank angle and its SmoothDamp velocity, driven by the swing velocity.
        /// </summary>
        private float m_characterRotation;
        private float m_characterRotationVelocity;
    }
}
