/*
 * Moves a team character in and out of play during a team swap, using an eight-state machine
 * stepped each physics tick while the character is not hibernating. A swap enters Prepare: the
 * team's current character is forced to the middle lane and goes to Running. Any other character
 * plays Arriving, easing from behind the current one to its follow spot, then goes to Following.
 * In Following it is held at that spot each tick with its own animation turned off. Leaving eases
 * a follower back to OffScreen, which hibernates it and so halts the machine. Positions are the
 * current character's middle-lane location plus a side offset turned into that character's frame.
 */
using UnityEngine;
using SonicDash.Utils;
using SonicDash.Track;
using SonicDash.Player;

namespace SonicDash.Player.Components
{
    [System.Serializable]
    public class CharacterSwapController : MonoBehaviour
    {
        #region Private Member data
        private enum State
        {
            Idle,
            Prepare,
            Running,
            Following,
            Leaving,
            Arriving,
            OffScreen,
            SmoothIntoInactive
        }

        /// <summary>
        /// The Enter_ and Update_ methods below are not called within this class; they pair with
        /// the State values by name and run through this machine, which Awake builds over this
        /// component.
        /// </summary>
        StateMachine<State> m_stateMachine                  = null;

        float                       m_timer;
        /// <summary>
        /// Curve players for the leave and arrive eases, restarted from 0 whenever their state is
        /// entered.
        /// </summary>
        CurveRunner                 m_leavingPattern;
        CurveRunner                 m_arrivingPattern;

        CharacterSwapControllerParameters m_parameters      = null;

        CharacterBase m_character                           = null;
        #endregion

        #region Unity Interface
        void Awake()
        {
            CharacterBase character         = GetComponent<CharacterBase>();

            CharacterSwapControllerParametersOverride characterSwapControllerParameters = character.GetComponentInChildren<CharacterSwapControllerParametersOverride>();
            // A swap parameters override on the character or a child wins over the shared
            // defaults; the curves are taken from these parameters once, here.
            m_parameters                    = (null == characterSwapControllerParameters) ? CharacterDefaultParameters.Instance.m_characterSwapControllerParameters : characterSwapControllerParameters.m_characterSwapParameters;
            m_character                     = character;
            m_stateMachine                  = new StateMachine<State>(this);
            m_leavingPattern                = new CurveRunner(m_parameters.m_leavingCurve, 0, 1);
            m_arrivingPattern               = new CurveRunner(m_parameters.m_arrivingCurve, 0, 1);

            // The StartRunning event is handled by Event_StartRunning, which returns the machine
            // to Idle; OnDestroy drops the interest.
            HLEventDispatch.RegisterInterest("StartRunning", this);
        }

        void OnDestroy()
        {
            HLEventDispatch.UnregisterAllInterests(this);
        }

        void FixedUpdate()
        {
            // While hibernating, neither state changes nor the current state's update run. A
            // character sent OffScreen therefore stays frozen until CharacterBase.StartTeamSwap or
            // SetActive(true) clears Hibernate.
            if(m_character.Hibernate == false && m_stateMachine != null)
            {
                m_stateMachine.UpdateStateChanges();
                m_stateMachine.Update();
            }
        }
        #endregion

        #region event handling
        void Event_StartRunning()
        {
            m_stateMachine.SetState(State.Idle);
        }
        #endregion

        #region Public Utility
        public void StartArriving()
        {
            m_stateMachine.SetState(State.Arriving);
        }

        public void StartLeaving()
        {
            m_stateMachine.SetState(State.Leaving);
        }
        public void StartSwap()
        {
            m_stateMachine.SetState(State.Prepare);
        }

        public void Activate()
        {
            m_stateMachine.SetState(State.Running);
        }

        public void Deactivate()
        {
            m_stateMachine.SetState(State.Idle);
        }

        /// <summary>
        /// Done means a different end state for each role: a current character not yet Running, or
        /// a follower still arriving, reports false.
        /// </summary>
        public bool hasFinishedSwapping()
        {
            if(m_character == MonoSingleton<Team>.Instance.CurrentCharacter)
                return m_stateMachine.getState() == State.Running;
            else
                return m_stateMachine.getState() == State.Following;
        }
        #endregion

        #region State Preparing
        void Enter_Prepare()
        {
            // Speed increase is switched off for the length of the swap and switched back on only
            // in Enter_Running.
            if(m_character as Character != null)
                (m_character as Character).TrackRunner.IncreaseSpeed = false;

            if(m_character == MonoSingleton<Team>.Instance.CurrentCharacter)
            {
                // The current character is snapped to the middle lane, the lane that follower
                // positions are measured from.
                MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.ForceMoveToLane(TrackPiece.Lane.Middle);
			    m_stateMachine.SetState(State.Running);
            }
            else
            {
                m_stateMachine.SetState(State.Arriving);
            }
        }

        #endregion



        #region State Leaving
        void Enter_Leaving()
        {
            m_leavingPattern.Reset(0f);
        }

        void Update_Leaving()
        {
            m_leavingPattern.Update();

            Character currentCharacter  = MonoSingleton<Team>.Instance.CurrentCharacter;
            Vector3 trackForward        = currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle).Forwards;
            Vector3 trackLocation       = currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle).Location;
            
            Vector3 followOffset        = calculateFollowOffset();

            Vector3 target              = trackLocation + followOffset;
            // lag sits m_fallBackDistance behind the follow spot along the track. Leaving eases
            // from target to lag, and Arriving does the reverse. For example, a fall-back of 10
            // with the curve at 0.5 puts the character 5 units behind its spot.
            Vector3 lag                 = target - trackForward * m_parameters.m_fallBackDistance;

            m_character.transform.position = Vector3.Lerp(target, lag, m_leavingPattern.Evaluate());

            if(m_leavingPattern.Finished)
            {
                m_stateMachine.SetState(State.OffScreen);
            }
        }
        #endregion

        #region State OffScreen

        void Enter_OffScreen()
        {
            // Hibernate also stops this component's FixedUpdate, so OffScreen has no update step
            // and is left only through outside calls.
            m_character.Hibernate = true;
        }
        #endregion

        #region State Arriving
        void Enter_Arriving()
        {
            // Movement and animation are handed to this controller while it places the character.
            if(m_character.MainTrackMovementController != null)
            {
                m_character.MainTrackMovementController.Enabled = false;
            }
            if(m_character.AnimationController != null)
            {
                m_character.AnimationController.Enabled = false;
            }
            m_arrivingPattern.Reset(0f);
        }

        void Update_Arriving()
        {
            Character currentCharacter          = MonoSingleton<Team>.Instance.CurrentCharacter;
            Vector3 trackForward                = currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle).Forwards;
            Vector3 trackLocation               = currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle).Location;

            m_arrivingPattern.Update();

            Vector3 offset                      = calculateFollowOffset();

            Vector3 target                      = trackLocation + offset;
            Vector3 lag                         = target - trackForward * m_parameters.m_fallBackDistance;


            // With a rigidbody, MovePosition and MoveRotation move it through physics for this
            // tick; otherwise the transform is set directly. Either way the rotation copies the
            // current character's.
            if(m_character.CharacterRigidBody != null)
            {
                m_character.CharacterRigidBody.MovePosition(Vector3.Lerp(lag, target, m_arrivingPattern.Evaluate()) );
                m_character.CharacterRigidBody.MoveRotation(currentCharacter.transform.rotation);
            }
            else
            {
                m_character.transform.position      = Vector3.Lerp(lag, target, m_arrivingPattern.Evaluate());
                m_character.transform.rotation      = currentCharacter.transform.rotation;
            }


            if(m_arrivingPattern.Finished)
            {
                m_stateMachine.SetState(State.Following);
            }
        }
        #endregion

        #region State Following
        void Enter_Following()
        {
            if(m_character.MainTrackMovementController != null)
            {
                m_character.MainTrackMovementController.Enabled = false;
            }
            if(m_character.AnimationController != null)
            {
                m_character.AnimationController.Enabled = false;
            }

            // After both are disabled, the movement controller is turned back on only for a
            // character whose start lane is Middle. The animation controller stays off, so run
            // speed is fed from Update_Following.
            TrackPiece.Lane startLane = MonoSingleton<Team>.Instance.getStartLane(m_character.GetCharacterType());
            if(m_character.MainTrackMovementController != null)
            {
                m_character.MainTrackMovementController.Enabled = TrackPiece.Lane.Middle == startLane;
            }
        }

        void Update_Following()
        {
            Character currentCharacter = MonoSingleton<Team>.Instance.CurrentCharacter;
            Vector3 trackLocation = currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle).Location;

            // Unlike Arriving, there is no ease here: the follower is placed on its spot every
            // tick and faces along the middle lane.
            Vector3 offset = calculateFollowOffset();

            Vector3 target = trackLocation + offset;

            if(m_character.CharacterRigidBody != null)
            {
                m_character.CharacterRigidBody.MovePosition(target);
                m_character.CharacterRigidBody.MoveRotation(currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle).Orientation);
            }
            else
            {
                m_character.transform.position = target;
                m_character.transform.rotation = currentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle).Orientation;
            }

            var animationController = m_character.AnimationController;
            if(animationController != null)
            {
                // The current character's speed multiplier drives this character's run speed, so
                // both animate in step.
                animationController.SetSpeedProgress( currentCharacter.MainTrackMovementController.SpeedMultiplier );
            }
            else
            {
                m_character.GetComponent<Animator>().SetFloat(Animator.StringToHash(string.Empty), currentCharacter.MainTrackMovementController.SpeedMultiplier);
            }
        }
        #endregion

        #region State SmoothIntoInactive

        private void Enter_SmoothIntoInactive()
        {
            m_timer = 0.0f;
        }

        private void Update_SmoothIntoInactive()
        {
            m_timer += Time.deltaTime;
            // Eases from the lane centre out to the follow spot over m_characterSwapTime seconds.
            // For example, 0.25 s into a 0.5 s swap gives progress 0.5, and the clamp holds it at
            // 1 once time runs past.
            float progress = Mathf.Clamp01(m_timer / m_parameters.m_characterSwapTime);

            Character currentCharacter = MonoSingleton<Team>.Instance.CurrentCharacter;
            Vector3 offset = calculateFollowOffset();
            Vector3 target = MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle).Location + offset;
            Vector3 position = MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.getLaneTransform(TrackPiece.Lane.Middle).Location;
            m_character.transform.position = Vector3.Lerp(position, target, progress);
            m_character.transform.rotation = currentCharacter.transform.rotation;

            if(progress >= 1.0f)
            {
                m_stateMachine.SetState(State.Following);
            }
        }
        #endregion

        #region State Running
        void Enter_Running()
        {
            if(m_character as Character != null)
                (m_character as Character).TrackRunner.IncreaseSpeed = true;
        }
        #endregion

        /// <summary>
        /// Mirrors the side offset for a Left start lane, keeps it as is for any other lane, then
        /// turns it into the current character's frame. For example, (1.5, 0, -2) becomes (-1.5, 0,
        /// -2) for Left and is then rotated by that character's orientation, so it stays at the
        /// same side as the track turns.
        /// </summary>
        Vector3 calculateFollowOffset()
        {
            TrackPiece.Lane startLane       = MonoSingleton<Team>.Instance.getStartLane(m_character.GetCharacterType());
            Vector3 offset                  = m_parameters.m_swapOffsetFromCenterLane;

            if(startLane == TrackPiece.Lane.Left)
            {
                offset.x                    = -offset.x;
            }
            offset                          = MonoSingleton<Team>.Instance.CurrentCharacter.transform.TransformDirection(offset);
            return offset;
        }
        #region State Idle
        /// <summary>
        /// Idle has no behaviour; it is the rest state set by Deactivate and by the StartRunning
        /// event.
        /// </summary>
        void Enter_Idle()
        {
        }

        void Update_Idle()
        {
        }
        #endregion State Idle
    }
}
