using System;

using UnityEngine;

using System.Collections.Generic;


using SonicDash.Track;

using SonicDash.Gameplay;

using SonicDash.Objects;

using SonicDash.Cameras;


namespace SonicDash.Player.Components
{
[System.Serializable]

public class MainTrackMovementController
{
    public enum CauseOfDeath
    {
        DeathNotDead,
        DeathFall,
        DeathOnTrack,
        DeathTallCollision //Head-on collision with a tall object - e.g. a tunnel

    }

	private MainTrackMovementControllerParameters m_parameters;
	private Utils.StateMachine<State> m_stateMachine;

	private TrackRunner m_trackRunner;
	private float m_previousJumpHeight;
	private Vector3 m_previousPosition;
	private LightweightTransform m_previousVirtualTransform;
	private Vector3 m_accelerationStartDirection;
	private float m_lerpToTargetPosition;

	private Utils.CurveRunner m_jumpPattern;
	private Utils.CurveRunner m_slamPattern;
	private Utils.CurveRunner m_rollingPattern;
	private Utils.CurveRunner m_dashpaddingPattern;
    private Utils.CurveRunner m_accelerationCurve;

	private Utils.CurveRunner m_deathReboundPatternY;
	private Utils.CurveRunner m_deathTripPatternY;

	private Character m_character;
	private float m_fallingVelocity;
	private float m_initialFallVelocity;
	private float m_vulnerableToEnemysGracePeriodTimer;
	private CauseOfDeath m_causeOfDeath = CauseOfDeath.DeathNotDead;

	private bool m_dashSegmentChecked = false;


	private int m_rollsInCurrentRollStreak = 0;
	private float m_rollStreakCoolDownTimer = 0f;
	private float m_reviveSpeedMultiplierCountdown = 0f;
	private Vector3 m_sourceRevivePosition = Vector3.zero;
	

	//Dash extenstion variables
	private float m_dashFixedJumpLength;
	private float m_dashFixedJumpHeight;
	private float m_dashFixedJumpTime;
	private float m_dashFixedJumpVeriticalSpeed;
    private enum FloorCheckResult
    {
        AboveTrack,
        OnTrack,
        BelowTrack,
        FallingIntoGap
    };
	//END Dash extension variables
    private enum State
	{
        Running,
        Jumping,
        Slamming,
        Rolling,
        Falling, //Falling happens when the player slams or jumps above the ground, then the ground is removed (ballerinas)
        DeathRebounding,
        DeathTrip,
        DeathLayingOnTrack,
        DeathFalling,
        RailGrinding,
        RailGrindingLaneChanging,
        JumpingToRails,
        SpringJump,
        DecideResurrection,
        Resurrecting,
        AnimatedResurrecting,
        DashFixedJump, //Used by Dashing when not on the same slope
        JumpingToEnerbeam,
        PerformingIntro,
        DashPadding,
        RunIntoGap
    }

	private float m_deathFallTimer;
	private bool m_wasAboveTrack = false;
	private float m_jumpHeight;
	private Vector3 m_jumpDirection;

    public void ResetToOrigin(Matrix4x4 resetTransform)
    {
            // Moves the cached positions into the new origin so the next update does not see a
            // jump equal to the shift.
            m_previousPosition = resetTransform.MultiplyPoint3x4(m_previousPosition);
            m_previousVirtualTransform.Location = resetTransform.MultiplyPoint3x4(m_previousVirtualTransform.Location);
            m_previousVirtualTransform.Orientation = Utils.QuaternionExtensions.ExtractRotationFromMatrix(ref resetTransform) * m_previousVirtualTransform.Orientation;
    }


	private Vector3 m_jumpStartPosition;
	private float m_maxTime;
	private float m_apexTime;
	private float m_initialVeriticalSpeed;
	private bool m_abortingJump;
	private bool m_speedingUpToFullRun;
	private bool m_shortIntro;
	private float m_onRailsLaneChangePreviousProgress;
	private bool m_jumpRailToRail;
	public static bool s_sentBugTelemetry = false;
	
	private GameObject m_rollUnderAssistObstacle;

	private Vector3 m_springJumpStartPosition;
	private float m_springJumpVeriticalSpeed;
	private float m_apexHeight;

    /// <summary>
    /// Constructor
    /// </summary>
	public MainTrackMovementController()
	{
		m_sourceRevivePosition = Vector3.zero;
		m_jumpDirection = Vector3.zero;
		m_previousPosition = Vector3.zero;
		m_accelerationStartDirection = Vector3.zero;
		m_lerpToTargetPosition = 1f;
	}

	public bool Enabled
	{
		get;
		set;
	}

	public bool TrackerPaused
	{
		get;
		set;
	}

	public float SpeedMultiplier
	{
		get;
		private set;
	}

	public bool IsRolling
	{
		get;
		private set;
	}

	public bool IsJumping
	{
		get { return m_stateMachine.getState() == State.Jumping; }
	}

	public bool IsSpringJumping
	{
		get { return m_stateMachine.getState() == State.SpringJump; }
	}

	public bool IsFallingState
	{
		get { return m_stateMachine.getState() == State.Falling; }
	}

	public bool IsDeadState
	{
		get
		{
			return m_stateMachine.getState() == State.DeathLayingOnTrack ||
				m_stateMachine.getState() == State.DeathRebounding ||
				m_stateMachine.getState() == State.DeathTrip ||
				m_stateMachine.getState() == State.DeathFalling ||
				m_stateMachine.getState() == State.DecideResurrection ||
				m_stateMachine.getState() == State.RunIntoGap;
		}
	}

	public CauseOfDeath CauseOfDeathValue
	{
		get { return m_causeOfDeath; }
	}

	public TrackRunner TrackRunner
	{
		get { return m_trackRunner; }
	}

	public float JumpTimeLength
	{
		// The jump lasts as long as the time of the curve's last key; a curve with no keys throws
		// here.
		get { return m_parameters.m_jumpingHeight.keys[m_parameters.m_jumpingHeight.keys.Length - 1].time; }
	}

	public float JumpHeight
	{
		get { return m_parameters.m_jumpHeight; }
	}

	public float SpringJumpHeight
	{
		get { return m_parameters.m_springJumpArcHeight; }
	}

	public string StateName
	{
		get { return m_stateMachine != null ? m_stateMachine.getState().ToString() : "none"; }
	}
	
	/// <summary>
	/// Initialise the character movement.
    /// Called once directly after character is spawned.
	/// </summary>
	/// <param name="character">Character reference</param>
	public void Initialise( Character character, Utils.SpeedDescriptor speedDescriptor )
	{
		m_character = character;

		MainTrackMovementControllerParametersOverride parametersOverride = character.GetComponentInChildren<MainTrackMovementControllerParametersOverride>();

		// A per-character override component replaces the default parameters as a whole.
		m_parameters = parametersOverride == null ? CharacterDefaultParameters.Instance.m_mainTrackMovementControllerParameters : parametersOverride.m_mainTrackMovementParameters;

		SonicDash.Track.Track p = TracksManager.Instance.GetTrack( SonicDash.Track.Track.Type.Main );

		m_trackRunner = new TrackRunner( p, TrackPiece.Lane.Any, m_character.transform.position, speedDescriptor, m_parameters.m_laneChangeRatio, m_parameters.m_laneChangeRatioRails, m_parameters.m_laneChangeAcceptableHightLimit );

		m_jumpPattern = new Utils.CurveRunner( m_parameters.m_jumpingHeight, 0f, 1f );
		m_slamPattern = new Utils.CurveRunner( m_parameters.m_slamSpeed );
		m_rollingPattern = new Utils.CurveRunner( m_parameters.m_rollingSpeedMultiplier );
		m_dashpaddingPattern = new Utils.CurveRunner(m_parameters.m_dashpaddingSpeedMultiplier);
        // Set to its end, so the dashpad speed curve counts as finished until a dashpad starts it.
        m_dashpaddingPattern.Reset(m_dashpaddingPattern.GetDuration());

        m_accelerationCurve = new Utils.CurveRunner(m_parameters.m_postEventAcceleration, 0f, 1f);
        m_accelerationCurve.Reset(m_accelerationCurve.GetDuration());

        m_deathReboundPatternY = new Utils.CurveRunner(m_parameters.m_deathReboundVelocityY);
        m_deathTripPatternY = new Utils.CurveRunner(m_parameters.m_deathTripVelocityY);

		// Methods are found by name as Enter_, Update_, Exit_ and the registered prefixes followed
		// by the state name; renaming a state means renaming its methods as well.
		m_stateMachine = new Utils.StateMachine<State>( this );
		m_stateMachine.RegisterExtendedMethod( "UpdateInput" );
		m_stateMachine.RegisterExtendedMethod( "GetMovementMultiplier" );
		m_stateMachine.RegisterExtendedMethod( "OnCollisionEnter" );
		m_stateMachine.RegisterExtendedMethod( "isVulnerableToEnemies");

		SpeedMultiplier = 0f;
		m_causeOfDeath = CauseOfDeath.DeathNotDead;
	}
	
	/// <summary>
	/// Initialise the character movement.
    /// Called whenever the character is revived.
	/// </summary>
	/// <param name="closestPostion">The closest position to the track (used episode outro)</param>
	/// <param name="lane">The lane</param>
	public void Reset( Vector3 closestPostion, TrackPiece.Lane lane, Utils.SpeedDescriptor speedDescriptor )
	{
		SonicDash.Track.Track p = TracksManager.Instance.GetTrack( SonicDash.Track.Track.Type.Main );
		// Built from the character's current transform; the rigidbody is then snapped onto the
		// track found.
		m_trackRunner = new TrackRunner( p, TrackPiece.Lane.Any, m_character.transform.position, speedDescriptor, m_parameters.m_laneChangeRatio, m_parameters.m_laneChangeRatioRails  , m_parameters.m_laneChangeAcceptableHightLimit );
		m_character.CharacterRigidBody.position = m_trackRunner.Position;
		m_character.CharacterRigidBody.rotation = m_trackRunner.Orientation;
		m_previousPosition = m_character.CharacterRigidBody.position;

		m_trackRunner.Reset();
		
		m_stateMachine.SetState( State.Running );
        // Set to finished and then reset to 0 a few lines down; the later reset wins, so the
        // acceleration curve starts from zero after a reset.
        m_accelerationCurve.Reset(m_accelerationCurve.GetDuration());
		m_jumpPattern.Reset( 0f );
		m_slamPattern.Reset( 0f );
		m_rollingPattern.Reset( 0f );
		m_dashpaddingPattern.Reset(m_dashpaddingPattern.GetDuration());
		m_accelerationCurve.Reset(0f);
		m_reviveSpeedMultiplierCountdown = 0f;

		m_accelerationStartDirection = Vector3.zero;
		Enabled = true;
		m_causeOfDeath = CauseOfDeath.DeathNotDead;
	}
	
    /// <summary>
    /// Sets a 'grace period' after revive in which the character gets a temporary spped boost
    /// </summary>
	public void SetReviveCountDown()
	{
		m_reviveSpeedMultiplierCountdown = m_parameters.m_speedMultiplierOnRevive.m_Duration;
	}
	
    /// <summary>
    /// Instantly kill player.
    /// </summary>
	public void ForceDeath()
	{
		m_stateMachine.SetState( State.DeathRebounding );		
	}

    //EXTERNAL DASH METHODS
    private void UpdateAutoJump()
    {
        //detect 'fixed jump' proximity
        //don't do it if the player speed has been set to 0
        if (m_character.TrackRunner.CurrentModifiedSpeed == 0) return;
        //don't do it if we're not dashing & we haven't just respawned
        if (!Dashing.Instance.IsDashing && !m_character.Invincibility.JustRespawned)
        {
            return;
        }
        bool gapJumpHandled = false;
        if (m_character.CurrentPiece.PieceType == TrackPiece.Type.Gap)
        {
            // The gap piece is handled from its first quarter (or once the runner is over the gap)
            // up to halfway; later on, the switch to its own piece is left to the rest of the
            // code.
            if (m_character.TrackRunner.SplineProgress > 0.25f || m_character.TrackRunner.isOverGap())
            {
                if (m_character.TrackRunner.SplineProgress < 0.5f && (m_stateMachine.getState() == State.Running || m_stateMachine.getState() == State.RailGrinding || m_stateMachine.getState() == State.RailGrindingLaneChanging))
                {
                    gapJumpHandled = true;
                    //make sure there's a piece afterwards
                    if (m_character.CurrentPiece.Spline.KnotCount >= 3)
                    {
                        Vector3 targetPositionLocal3 = m_character.CurrentPiece.Spline.GetKnotTransform(2).Location;
                        // Converts into the current segment's frame so z is the distance forward
                        // to the landing point.
                        Vector3 targetPositionLocal2 = Quaternion.Inverse(m_character.CurrentSegment.transform.rotation) * (targetPositionLocal3 - m_character.CurrentPosition);
                        m_dashFixedJumpLength = targetPositionLocal2.z;
                        m_dashFixedJumpHeight = 0;
                        m_stateMachine.SetState(State.DashFixedJump);
                    }
                }
            }
        }
        // Covers changing lanes into a gap on the target lane; it is skipped if the gap under the
        // current piece was already handled this step.
        if (!gapJumpHandled && m_character.TrackRunner.IsTargetLaneCurrentPositionGap(m_character.TrackRunner.GetTargetLane()))
        {
            //make sure there's a piece afterwards
            if (m_character.TargetPiece.Spline.KnotCount >= 3)
            {
                Vector3 targetPositionLocal3 = m_character.TargetPiece.Spline.GetKnotTransform(2).Location;
                Vector3 targetPositionLocal2 = Quaternion.Inverse(m_character.CurrentSegment.transform.rotation) * (targetPositionLocal3 - m_character.CurrentPosition);
                m_dashFixedJumpLength = targetPositionLocal2.z;
                m_dashFixedJumpHeight = 0;
                m_stateMachine.SetState(State.DashFixedJump);
            }
        }
        //detect slope change
        if (m_character.TrackRunner.SplineProgress < 0.25f)
        {
            m_dashSegmentChecked = false;
        }
        else if (!m_dashSegmentChecked)
        {
            //check if we're moving into a new slope change
            if (m_character.TrackRunner.SplineProgress > 0.25f &&
                m_stateMachine.getState() == State.Running)
            {
                //change segment
                m_dashSegmentChecked = true;
                TrackSegment nextSegment = m_character.CurrentTrack.GetNextSegment(m_character.CurrentSegment);
                if (nextSegment != null)
                {
                    for (var i = 0; i < nextSegment.TrackObstacles.Count; i++)
                    {
                        // A negative difference means the next segment is higher in this lane. The
                        // test does not depend on the loop index, so the loop acts only as "the
                        // next segment has any obstacles".
                        if (nextSegment.DiffLevelWithPrevious(m_character.CurrentSegment, (int)m_character.CurrentLane.GetValueOrDefault()) < 0)
                        { //player jumping onto higher ground
                            Vector3 piecePosition = nextSegment.GetPiece(m_character.CurrentLane.GetValueOrDefault()).transform.position;

                            Vector3 targetPositionLocal = Quaternion.Inverse(nextSegment.transform.rotation) * (piecePosition - m_character.CurrentPosition);
                            m_dashFixedJumpLength = targetPositionLocal.z; //do fixed jump
                            // A non-zero height makes the fixed jump land on top of the raised
                            // track.
                            m_dashFixedJumpHeight = targetPositionLocal.y; //fix on top of track
                            m_stateMachine.SetState(State.DashFixedJump);
                            break;
                        }
                    }
                }
            }
        }
    }
    //END DASH EXTENSION

    /// <summary>
    /// Updates the character movement using the fixed timestep.
    /// </summary>
    /// <param name="timeDelta">Time since last call.</param>
    public void Update(float timeDelta)
    {
		if ( null == m_character.CharacterRigidBody )
		{
			return;
		}
		
        if (!Enabled)
        {
            return;
        }

		if (m_character.EnableInput == true)
		{
	        UpdateInput();
		}
    }
    
    /// <summary>
    /// Updates the character movement using the FixedUpdate() method.
    /// </summary>
    /// <param name="timeDelta">Fixed Delta</param>
	public void FixedUpdate(float timeDelta)
	{
		// Counts even while disabled or without a rigidbody, so the roll-streak cooldown still
		// runs out.
		m_rollStreakCoolDownTimer += Time.deltaTime;

		if ( null == m_character.CharacterRigidBody )
		{
			return;
		}

		// Recorded before the Enabled check, so RejoinTrack can measure the last step's movement
		// even after the controller is disabled.
		m_previousPosition = m_character.CharacterRigidBody.position;
	
	    if ( !Enabled )
	    {
	        return;
	    }

        // Pending state changes are applied before the multiplier is read, so this step's speed
        // follows the new state.
        m_stateMachine.UpdateStateChanges();
		m_accelerationCurve.Update();

		m_vulnerableToEnemysGracePeriodTimer = Mathf.Max( m_vulnerableToEnemysGracePeriodTimer - Time.deltaTime, 0f );
		
		float speedMultiplier = 0f;
		if( TrackerPaused == false )
		{
			speedMultiplier = GetMovementMultiplier();
			if ( m_character.isOnRails() )
			{
				speedMultiplier *= m_parameters.m_railsSpeedMultiplier;
			}

	        if ( m_reviveSpeedMultiplierCountdown > 0f )
	        {
				//revive grace period
				m_reviveSpeedMultiplierCountdown -= timeDelta;
				if ( m_reviveSpeedMultiplierCountdown < 0f )
				{
					m_reviveSpeedMultiplierCountdown = 0f;
				}
				
				//speed blend is based on countdown
				float blend = ( m_parameters.m_speedMultiplierOnRevive.m_Duration - m_reviveSpeedMultiplierCountdown ) / m_parameters.m_speedMultiplierOnRevive.m_Duration;
				
				//scale by special velocity curve
				float speedMultiplierRevive = m_parameters.m_speedMultiplierOnRevive.m_ProgressCurve.Evaluate( blend );
	
				//map to min-max defined in param
				speedMultiplierRevive = Mathf.Lerp( m_parameters.m_speedMultiplierOnRevive.m_minSpeed, m_parameters.m_speedMultiplierOnRevive.m_MaxSpeed, speedMultiplierRevive );
	
	            speedMultiplier *= speedMultiplierRevive;
	        }
	    }

		SpeedMultiplier = speedMultiplier;
	    // The runner moves along the track before the state update, so states read this step's
	    // track position.
	    m_trackRunner.Update( m_character.CharacterRigidBody.position, speedMultiplier );
		// Clamped to [0, 1]; at 1 the virtual position is the track position itself.
		m_lerpToTargetPosition += ( TimeDelta.Delta * 0.5f );
		m_lerpToTargetPosition = Mathf.Clamp01( m_lerpToTargetPosition );
	
	    m_stateMachine.Update();
	    // Saved after the state update; states that subtract m_previousVirtualTransform get
	    // movement relative to the end of the last step.
	    CalculateVirtualTrackPosition(out m_previousVirtualTransform);

		if ( !m_trackRunner.LaneValid )
		{
			UpdateInvalidState();
		}

        // Runs after the state update, so a fixed jump chosen here begins on the next step's state
        // changes.
        UpdateAutoJump();

    }
    
    /// <summary>
    /// Triggers the "dashpadding" roll.
    /// </summary>
    public void TriggerDashpadding()
    {
        m_stateMachine.SetState( State.DashPadding, true );
    }
    
    public void RejoinTrack( Vector3 closestPosition, TrackPiece.Lane lane )
    {
		SonicDash.Track.Track p = TracksManager.Instance.GetTrack( SonicDash.Track.Track.Type.Main );
        m_trackRunner.RecalculatePosition( p, closestPosition, lane );
		m_lerpToTargetPosition = 0f;

		//velocity of player at the time we detect he's stopped over the gap
		Vector3 freefallDirection = m_character.CharacterRigidBody.position - m_previousPosition;
		
		//set this so we can use it to interpolate out the difference between this position and where we intersected with the track 
		m_accelerationStartDirection = freefallDirection;
		CalculateVirtualTrackPosition(out m_previousVirtualTransform);
    }
    
    /// <summary>
    /// Stop current switching from happening
    /// </summary>
    public void CancelLaneSwitch()
    {
        m_trackRunner.CancelSwitch();
    }
    
    /// <summary>
    /// Instantly kill player.
	/// We also provide the direction of the trip
    /// </summary>
	public void TriggerDeathState( bool tripForward )
	{
		m_stateMachine.SetState( tripForward ? State.DeathTrip : State.DeathRebounding );		
	}
	
    public void TriggerJumpToRails()
    {
		m_stateMachine.SetState( State.JumpingToRails );
    }
	
	public void TriggerSpringJump()
	{
		m_stateMachine.SetState( State.SpringJump );
	}
	
	public void TriggerRailGrinding()
	{
		m_stateMachine.SetState( State.RailGrinding );
	}
	
	public void TriggerJumpToEnerbeam()
	{
		m_stateMachine.SetState( State.JumpingToEnerbeam );
	}

	public void TriggerIntro( bool shortVersion )
	{
		m_stateMachine.SetState( State.PerformingIntro );
		m_shortIntro = shortVersion;
	}

	/// <summary>
	/// This gives the character a 'jump' of speed forward when leaving the intro state
	/// </summary>
	public void TriggerLeaveIntro()
	{
		m_accelerationCurve.Reset(0f);
		m_speedingUpToFullRun = true;
	}

	/// <summary>
	/// Forces a 'falling' state
	/// </summary>
	public void TriggerFalling()
	{
		m_stateMachine.SetState( State.Falling );
	}

	private Nullable<TrackRunner.Direction> UpdateInputSwitchLanes()
	{
		// How far above the track the character is, so the runner can refuse a lane change beyond
		// the allowed height.
		float verticalOffset = m_character.CharacterRigidBody.position.y - m_trackRunner.Position.y;

		if( SimpleGestureMonitor.Instance.SwipeLeftDetected && FTUE.FTUEManager.Instance.LeftDisabled == false )
		{
			TrackPiece.Lane leftLane = TrackPiece.Lane.Right;
			
			if( m_trackRunner.GetCurrentLane() == TrackPiece.Lane.Right )
			{
				leftLane = TrackPiece.Lane.Middle;
			}
			else if( m_trackRunner.GetCurrentLane() == TrackPiece.Lane.Middle )
			{
				leftLane = TrackPiece.Lane.Left;
			}
			
			// Swiping into a lane over a gap is blocked while dashing. When already in the left
			// lane, leftLane stays Right and the check is skipped.
			if( leftLane != TrackPiece.Lane.Right && Dashing.Instance.IsDashing && m_trackRunner.IsTargetLaneCurrentPositionGap( leftLane ) )
			{
				return null;
			}
			
			if( m_trackRunner.SwitchLanes( TrackRunner.Direction.Left, false, verticalOffset ) )
			{
				return TrackRunner.Direction.Left;
			}
		}
		else if( SimpleGestureMonitor.Instance.SwipeRightDetected && FTUE.FTUEManager.Instance.RightDisabled == false )
		{
			TrackPiece.Lane rightLane = TrackPiece.Lane.Left;
			
			if( m_trackRunner.GetCurrentLane() == TrackPiece.Lane.Left )
			{
				rightLane = TrackPiece.Lane.Middle;
			}
			else if( m_trackRunner.GetCurrentLane() == TrackPiece.Lane.Middle )
			{
				rightLane = TrackPiece.Lane.Right;
			}
			
			if( rightLane != TrackPiece.Lane.Left && Dashing.Instance.IsDashing && m_trackRunner.IsTargetLaneCurrentPositionGap( rightLane ) )
			{
				return null;
			}
			
			if( m_trackRunner.SwitchLanes( TrackRunner.Direction.Right, false, verticalOffset ) )
			{
				return TrackRunner.Direction.Right;
			}
		}
		
		return null;
	}
	
    private void UpdateInput()
    {
        m_stateMachine.CallExtendedMethod( "UpdateInput" );
    }
	
    /// <summary>
    /// Try to do a roll if possible, otherwise revert to standard running.
    /// </summary>
    private void RollIfPossible()
    {
        if (IsRollPossible() == true)
        {
            m_stateMachine.SetState(State.Rolling, true);
		    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedRoll, 1);
        }
	}

	/// <summary>
	/// See of rolling is possible
	/// </summary>
	private bool IsRollPossible()
	{
		//Dashing also cancels rolling
		if (Dashing.Instance.IsDashing)
		{
			return false;
		}

		//Has ran out of amount of rolls per streak.
		if ( m_rollsInCurrentRollStreak >= m_parameters.m_numRollsPerRollStreak )
		{
			return false;
		}

		//Has ran out of cool down time
		if ( m_parameters.m_minTimeBetweenRollStreaks >= m_rollStreakCoolDownTimer )
		{
			return false;
		}

		//Under tutorial
		if( FTUE.FTUEManager.Instance.RollDisabled )
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Attempts to jump if possible.
	/// </summary>
	public void ForceJump()
	{
		JumpIfPossible();
	}
	
	/// <summary>
	/// Attempts to roll if possible.
	/// </summary>
	public void ForceRoll()
	{
		RollIfPossible();
	}
	
	/// <summary>
	/// Attempts to slam if possible.
	/// </summary>
	public void ForceSlam()
	{
		SlamIfPossible();
	}
	
	/// <summary>
	/// Attempts to jump if possible.
	/// </summary>
	private void JumpIfPossible()
	{
		if ( Dashing.Instance.IsDashing == true )
		{
			//Can't jump while dashing - duh!
			return;
		}

		//Under tutorial
		if( FTUE.FTUEManager.Instance.JumpDisabled )
		{
			//Can't jump under FTUE
			return;
		}

        m_stateMachine.SetState(State.Jumping);
        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.JumpedInTheAir, 1);
    }
    
    private void SlamIfPossible()
    {
		if( Dashing.Instance.IsDashing == true )
		{
			//Can't slam while dashing
			return;
		}
		
		if( FTUE.FTUEManager.Instance.RollDisabled )
		{
			//Can't slam under FTUE
			return;
		}
		
        m_stateMachine.SetState(State.Slamming);
    }
    
	public void OnCollisionEnter( TrackCollisionController.CollisionData collisionData )
	{
		if( collisionData.m_result == TrackCollisionController.Result.Hard )
		{
			if(collisionData.m_collider.transform.parent != null)
			{
			    TrackObstacle tmp =  collisionData.m_collider.GetComponentInParent<TrackObstacle>();

				// This assumes every hard collider under a parent has a TrackObstacle above it; if
				// it does not, tmp is null and this throws.
				if(tmp.m_type == TrackObstacle.Type.HalfHeightGapBlocker ||
					tmp.m_type == TrackObstacle.Type.HeightGapBlocker)
					{
						m_causeOfDeath = CauseOfDeath.DeathTallCollision;
					}
			}
		}

		m_stateMachine.CallExtendedMethod( "OnCollisionEnter", collisionData );
	}

	public bool isVulnerabletoEnemies()
	{
		if( FTUE.FTUEManager.Instance.GameplayTutorialInProgress )
		{
			return false;
		}
		
		if( m_vulnerableToEnemysGracePeriodTimer > 0f )
		{
			return false;
		}

		bool extendedMethodExists;
		// States without this method count as vulnerable; rolling, jumping, falling, slamming and
		// dash padding are not.
		bool result = m_stateMachine.CallExtendedMethod<bool>( "isVulnerableToEnemies", out extendedMethodExists );

		if( extendedMethodExists == false )
		{
			return true;
		}

		if( result == true )
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Check to see if there are bonus or free revives left
	/// </summary>
	public bool isAbleToResurrect()
	{
		return Team.Instance.CanRevive( true ) || Team.Instance.CanRevive( false );
	}

	/// <summary>
	/// Check to see if game is in the revived state.
	/// </summary>
	public bool IsResurrecting()
	{
		return ( m_stateMachine.getState() == State.Resurrecting || m_stateMachine.getState() == State.AnimatedResurrecting );
	}
	
	public bool IsJumpingToEnerbeam()
	{
		return ( m_stateMachine.getState() == State.JumpingToEnerbeam );
	}

	/// <summary>
	/// Check to see if game is in the slamming state.
	/// </summary>
	public bool IsSlamming()
	{
		return ( m_stateMachine.getState() == State.Slamming );
	}
	
    private void UpdateInvalidState()
    {
		// Off the main track, an invalid lane drops the character down to a valid one; on the main
		// track it is reported once per process, since the flag is static.
		if( m_trackRunner.TrackType != SonicDash.Track.Track.Type.Main )
		{
			//invalid lane logic
			RejoinTrack( TrackRunner.Position, TrackPiece.Lane.Any );
			m_stateMachine.SetState( State.Falling );
		}
        // if we're out of bounds of the track, send telemetry
		else if ( !s_sentBugTelemetry)
		{
			Analytics.Telemetry.SendBugTrackingTelemetry( TracksManager.TrackBugTracker );
			s_sentBugTelemetry = true;
		}
    }

    private float GetMovementMultiplier()
    {
        bool extendedMethodExists;
        float multiplier = m_stateMachine.CallExtendedMethod<float>( "GetMovementMultiplier", out extendedMethodExists );

        if( false == extendedMethodExists )
        {
            multiplier = 1f;
        }
		
        if( true == Dashing.Instance.IsDashing ) 
        {
            // Dashing takes priority over the dashpad curve, and that curve does not advance while
            // dashing.
            multiplier *= Team.Instance.CurrentCharacter.DashingSpeedMultiplier;
        }
		else if( m_dashpaddingPattern.Finished == false )
		{
			m_dashpaddingPattern.Update();
			multiplier *= m_dashpaddingPattern.Evaluate();
		}
        
        return multiplier;
    }
	
	private void CalculateVirtualTrackPosition(out LightweightTransform transform)
	{
		// Adds the freefall motion saved at the moment of rejoining; the lerp below fades from
		// that point toward the real track position.
		Vector3 lastDirection = m_character.CharacterRigidBody.position + m_accelerationStartDirection;
		//never go underground
		if ( lastDirection.y < m_trackRunner.Position.y )
		{
			lastDirection.y = m_trackRunner.Position.y;
		}
		transform = new LightweightTransform();
		// m_lerpToTargetPosition grows by half the frame delta per step, so the blend from the old
		// point to the track takes about 2 s of game time after RejoinTrack sets it to 0.
		transform.Location = Vector3.Lerp( lastDirection, m_trackRunner.Position, m_lerpToTargetPosition );
		transform.Orientation = m_trackRunner.Orientation;
	}

	/// <param name="position">Position.</param>
	/// <param name="distanceToTrack">Distance to track.</param>
	/// <param name="landOnTrack">Whether we should land on the track.</param>
	private FloorCheckResult CheckForFloor( Vector3 position, out float distanceToTrack, bool landOnTrack, bool fallIfUnderTrack )
	{
		//get virtual track posiiton
		Vector3 trackPosition = m_trackRunner.Position;
		// Past halfway through a lane change the target lane's height is used, since the character
		// is by then closer to that lane.
		if ( m_trackRunner.ChangingLanes && m_trackRunner.ChangingLaneProgress > 0.5f )
		{
			//if we change lanes use the target lane to make the collision more accurate
			trackPosition = m_trackRunner.getLaneTransform( m_trackRunner.GetTargetLane() ).Location;
		}
		
		//in general we want as much tolerance as possible in the collision system with 3D models
		//however we don't want that inside gaps as it would cause falling false positives
		float collisionTolerance = m_character.isOverGap() ? 0f : m_parameters.m_groundIntersectionTolerance;
		
		// Positive means above the track. Only below-track contact uses the ground tolerance;
		// above the track it must be within 0.01 to count as on it.
		distanceToTrack = position.y - trackPosition.y;
        bool collideBelowTrack = position.y < trackPosition.y && Mathf.Abs( distanceToTrack ) <= collisionTolerance;
        bool collideAboveTrack = position.y >= trackPosition.y && Mathf.Abs( distanceToTrack ) <= 0.01f;

		if ( !m_character.isOverGap() )
		{
	        if ( collideBelowTrack || collideAboveTrack )
	        {
				if( landOnTrack )
				{
					m_stateMachine.SetState( m_character.isOnRails() ? State.RailGrinding : State.Running );
					m_character.AnimationController.TriggerLanding();
				}
	
				return FloorCheckResult.OnTrack;
	        }
    	}

		// Over a gap even a touching contact counts as falling, because OnTrack is never returned
		// there.
		if ( position.y < ( trackPosition.y - collisionTolerance ) || ( m_character.isOverGap() && ( collideBelowTrack || collideAboveTrack ) ) )
		{
			if( fallIfUnderTrack )
			{
	            // Only below the lowest tracker position is the character really off every layer;
	            // above it, it just falls to the next layer down.
	            if ( position.y < m_trackRunner.getLowestTrackerPosition().y )
	            {
					//if track (usually main track)
					if( TrackRunner.GetCurrentTrack().TrackType == SonicDash.Track.Track.Type.Main )
					{
						//under debug we observe normally
						if( m_character.IsDebugInvincible() || Dashing.Instance.IsDashing )
						{
							return FloorCheckResult.OnTrack;
						}
						m_stateMachine.SetState( State.DeathFalling ); //this burns and kills the player
					}
					else
					{
						//we respawn to lane below and fall
						RejoinTrack( position, TrackRunner.GetCurrentLane() );
						m_stateMachine.SetState( State.Falling, true );
					}
	            }
	            else
	            {
					m_stateMachine.SetState( State.Falling );
				}
			}

			return m_character.isOverGap() ? FloorCheckResult.FallingIntoGap : FloorCheckResult.BelowTrack;
		}
		
		return FloorCheckResult.AboveTrack;
	}

	/// <summary>
	/// State method
	/// </summary>
	private void Enter_AnimatedResurrecting()
	{
		m_character.EnableInput = false;
		m_character.AnimationController.SetTailsReviveTrigger();
		m_sourceRevivePosition = m_character.TrackRunner.Position;
		
		//we need to move to the nearest lane without a gap
		m_character.TrackRunner.AdvanceCurrentLaneToNearestNonGap( m_character.transform.position );
		
		m_character.AnimationController.TriggerForceTailsRevive();
	}
	
	private void Exit_AnimatedResurrecting()
	{
		m_character.EnableInput = true;
	}
	
	private void Update_AnimatedResurrecting()
	{
		float reviveTime = 0;
		
		if ( m_causeOfDeath == CauseOfDeath.DeathFall )
		{
			reviveTime = m_character.AnimationController.ReviveFromGapAnimDuration;
		}
		else
		{
			reviveTime = m_character.AnimationController.ReviveFromGroundAnimDuration;
		}
		
		// Normalised progress through the revive animation; the death cause picks the gap or the
		// ground version.
		float elapsedTime = m_stateMachine.getTimeInState() / reviveTime;
		
		//check end conditions
		if ( elapsedTime > 1.0f )
		{
			MonoSingleton<UI.MenuBloomTransition>.Instance.StartTransition( 0.13f, false );
			
			//clear on revive
			m_character.ClearPlaceablesAfterRevive();
			
			HLEventDispatch.GenerateEvent( "OnRevive", null );
			m_character.Revive();
			m_stateMachine.SetState( State.Running );
		}
		else
		{
			//the character needs to glide to the final destination, so we interpolated horizontal position between two values
			float movementBlend = m_parameters.m_animatedReviveHorizontalMovement.Evaluate( elapsedTime );
			Vector3 position = Vector3.Lerp( m_sourceRevivePosition, m_character.TrackRunner.Position, movementBlend );
			
			//update position
			m_character.transform.position = position;
		}
	}
	
	private float GetMovementMultiplier_AnimatedResurrecting()
	{
		return 0f;
	}
    
    private void Enter_DashFixedJump()
    {
        // Gravity is negative, so (0.5 × g) × t² below is subtracted as a positive term and the
        // launch speed comes out upward.
        float characterGravity = -9.8f * m_parameters.m_dashFixedJumpGravityMultiplier;
        // Divides by the current speed, which the caller rejects when it is zero; a negative
        // length (target behind) gives a negative time, and the jump then lands on its first
        // update.
        m_dashFixedJumpTime = m_dashFixedJumpLength / m_character.TrackRunner.CurrentModifiedSpeed; //set whole jump time, don't subtract time per frame. Actual yVelocity has to be calculated from time though
        // Solves h = v0·t + ½·g·t² for the launch speed so the arc ends at the fixed height
        // exactly when the fixed time runs out. Example: with multiplier 1, g = -9.8, length 10 at
        // speed 20 gives t = 0.5 s; for h = 0 that is v0 = (0 + 4.9 × 0.25) / 0.5 = 2.45 up.
        m_dashFixedJumpVeriticalSpeed = (m_dashFixedJumpHeight - (0.5f * characterGravity) * (m_dashFixedJumpTime * m_dashFixedJumpTime)) / m_dashFixedJumpTime;
        m_character.AnimationController.EnterJump();
    }

    private void Update_DashFixedJump()
    {
        float characterGravity = -9.8f * m_parameters.m_dashFixedJumpGravityMultiplier;
        Vector3 newCharacterPosition = m_character.CharacterRigidBody.position;
        LightweightTransform trackTransform;
        CalculateVirtualTrackPosition(out trackTransform);
        Vector3 distanceDifference = trackTransform.Location - m_character.CharacterRigidBody.position;
        // Only the track's horizontal movement is copied; the vertical motion comes from the
        // ballistic speed alone.
        distanceDifference -= Vector3.Project(distanceDifference, Vector3.up);

        newCharacterPosition += distanceDifference;

        // Velocity is integrated before position (semi-implicit Euler), so the landing height
        // drifts slightly from the value aimed for; the jump ends on the timer, not on a floor
        // check.
        m_dashFixedJumpVeriticalSpeed += characterGravity * Time.deltaTime;

        newCharacterPosition += Vector3.up * m_dashFixedJumpVeriticalSpeed * Time.deltaTime;
        // The remaining time counts down from the value set on entry; landing is decided only by
        // this countdown.
        m_dashFixedJumpTime -= Time.deltaTime;
        if (m_dashFixedJumpTime <= 0)
        {
            m_stateMachine.SetState(m_character.isOnRails() ? State.RailGrinding : State.Running);
            m_character.AnimationController.TriggerLanding();
        }
        m_character.CharacterRigidBody.MovePosition(newCharacterPosition); //use physics, not transform
    }


    private void Exit_DashFixedJump()
    {
    }
    private float GetMovementMultiplier_DashFixedJump()
    {
        return 1;
    }
	
	private void Enter_DashPadding()
	{
		m_dashpaddingPattern.Reset(0f);

		if( IsRolling == true )
		{
			m_character.AnimationController.TriggerRollPFX();
		}
		else
		{
			m_character.AnimationController.EnterRoll();
			
		}
		
		m_character.AnimationController.SetFall( 0f );
		m_character.TrackCollisionController.EnableRollingCollider();
		IsRolling = true;
		m_rollsInCurrentRollStreak ++;
	}
	
	private void Exit_DashPadding()
	{
		m_character.AnimationController.ExitRoll();
		m_character.TrackCollisionController.EnableStandardCollider();
		IsRolling = false;

		// Only a streak of two or more starts the roll cooldown; a single roll leaves the timer
		// running.
		if ( m_rollsInCurrentRollStreak > 1 )
		{
			m_rollStreakCoolDownTimer = 0f;
		}
		m_rollsInCurrentRollStreak = 0;
		// Gives a short window after a roll in which enemies do no harm.
		m_vulnerableToEnemysGracePeriodTimer = m_parameters.m_rollEnemyInvulnerabilityGraceTime;
    }
    
    private void UpdateInput_DashPadding()
    {
        UpdateInput_Rolling();
    }

    private void Update_DashPadding()
    {
		Update_Running();

		//Dashpadding cancels rolling after end of curve
		if( m_dashpaddingPattern.Finished == true )
		{
			UpdateLeaveRolling();
		}
	}

	private void OnCollisionEnter_DashPadding( TrackCollisionController.CollisionData data )
	{
		//Don't fall here during dashpadding - just ignore objects.
	}

	private float GetMovementMultiplier_DashPadding()
	{
		//Movement multiplier controlled by the curve
		return 1f;
	}

	private bool isVulnerableToEnemies_DashPadding()
	{
		return false;
	}

	private void Enter_DeathFalling()
	{
		m_deathFallTimer = 0f;
		m_fallingVelocity = m_initialFallVelocity;
		m_initialFallVelocity = 0f;
		m_character.AnimationController.SetFall( 0f );
		PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.Deaths, 1 );
		FTUE.FTUEManager.Instance.FirstRunTelemetry();
	}
	
	private void Update_DeathFalling()
	{
		//get virtual track posiiton
		Vector3 charPos = m_character.CharacterRigidBody.position;
		
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);
		
		//add difference
		Vector3 trackMovement = trackPosition.Location - m_character.CharacterRigidBody.position;
		trackMovement -= Vector3.Project( trackMovement, Vector3.up ); //remove Y-axis
		charPos += trackMovement;
		
		//animate fall
		m_fallingVelocity -= m_parameters.m_fallingAcceleration * Time.deltaTime;
		Vector3 down = Vector3.up * m_fallingVelocity * TimeDelta.Delta;
		charPos += down;

		m_character.CharacterRigidBody.MovePosition( charPos ); //use physics, not transform
				
		m_deathFallTimer += Time.deltaTime;
		// The IsAlive check stops the revive decision or kill from running every frame once the
		// player is dead.
		if ( m_deathFallTimer > m_parameters.m_deathFallTime && m_character.IsAlive == true )
		{
			m_causeOfDeath = CauseOfDeath.DeathFall;
			if( isAbleToResurrect() )
			{
				m_stateMachine.SetState( State.DecideResurrection );
			}
			else
			{
				m_character.GenerateOnPlayerDeathEvent();
				m_character.KillPlayer();
			}
		}
	}
	
	private float GetMovementMultiplier_DeathFalling()
	{
		return 0f;
	}
	
	private void Enter_DeathLayingOnTrack()
	{
		m_character.AnimationController.TriggerDeathFinish();
        m_character.AnimationController.SetFall( 0f );
		PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.Deaths, 1 );
		FTUE.FTUEManager.Instance.FirstRunTelemetry();
	}
	
	private void Update_DeathLayingOnTrack()
	{
		// A character's own bonus revive skips the lying-on-track delay.
		if( BonusReviveController.Instance.CanUseCharacterBonusRevive( m_character.GetCharacterType() ) )
		{
			m_stateMachine.SetState( State.DecideResurrection );
		}
		else
		{			
			if( m_stateMachine.getTimeInState() > m_parameters.m_deathLyingOnTrackDelay )
			{
				// Keeps a tall-collision cause when it was recorded by OnCollisionEnter.
				if( m_causeOfDeath != CauseOfDeath.DeathTallCollision )
				{
					m_causeOfDeath = CauseOfDeath.DeathOnTrack;
				}
				if( isAbleToResurrect() )
				{
					m_stateMachine.SetState( State.DecideResurrection );
				}
				else
				{
					m_character.GenerateOnPlayerDeathEvent();
					m_character.KillPlayer();
				}
			}
		}
	}
	
	private float GetMovementMultiplier_DeathLayingOnTrack()
	{
		return 0f;
	}

	private void Enter_DeathRebounding()
	{
		//trigger animation that aligns with decay curve over deathRebounding
		m_character.AnimationController.TriggerReboundDeath();

		//start timer
		m_deathReboundPatternY.Reset( 0f );

        m_character.AnimationController.SetFall( 0f );
	}
	
	private void Update_DeathRebounding()
	{
		m_deathReboundPatternY.Update();

		//animate using modified value
		Vector3 velocity = new Vector3( 0f, m_deathReboundPatternY.Evaluate(), m_parameters.m_deathReboundZVelocity );

		//normalise to time
		Vector3 localDelta = m_character.transform.TransformDirection( velocity ) * Time.deltaTime;
		
		//add to current position
		Vector3 worldPosition = m_character.transform.position + localDelta;

		//Y-velocity is negative on last frame - the only time we should check the track for a floor position
		if( velocity.y < 0f )
		{
			m_trackRunner.RecalculatePosition( m_trackRunner.GetCurrentTrack(), worldPosition, TrackPiece.Lane.Any );

			//run check
			float distanceToTrack;
			switch ( CheckForFloor(worldPosition, out distanceToTrack, false, false) )
			{
				case FloorCheckResult.AboveTrack:
					break;
				case FloorCheckResult.OnTrack:
				case FloorCheckResult.BelowTrack:
					m_stateMachine.SetState( State.DeathLayingOnTrack );
					worldPosition.y = m_trackRunner.Position.y;
					break;
				case FloorCheckResult.FallingIntoGap:
					m_stateMachine.SetState( State.DeathFalling );
					break;
			}
		}

		//update character
		m_character.transform.position = worldPosition;
	}
	
	private float GetMovementMultiplier_DeathRebounding()
	{
		return 0f;
	}
	
	private void Enter_DeathTrip()
	{
		//trigger animation that aligns with decay curve over deathRebounding
		m_character.AnimationController.TriggerTripDeath();
		
		//start timer
		m_deathTripPatternY.Reset( 0f );

        m_character.AnimationController.SetFall( 0f );
	}
	
	private void Update_DeathTrip()
	{
		m_deathTripPatternY.Update();

		//animate using modified value
		Vector3 velocity = new Vector3( 0f, m_deathTripPatternY.Evaluate(), m_character.TrackRunner.CurrentSpeed * m_parameters.m_deathTripZVelocitySpeedMultiplier );

		//normalise to time
		Vector3 localDelta = m_character.transform.TransformDirection( velocity ) * Time.deltaTime;
		
		//add to current position
		Vector3 worldPosition = m_character.transform.position + localDelta;

		//Y-velocity is negative on last frame - the only time we should check the track for a floor position
		if( velocity.y < 0f )
		{
			m_trackRunner.RecalculatePosition( m_trackRunner.GetCurrentTrack(), worldPosition, TrackPiece.Lane.Any );
			float dist = worldPosition.y - m_trackRunner.Position.y;
			if ( !m_character.isOverGap() && (worldPosition.y < m_trackRunner.Position.y || dist <= 0.01f) )
			{
				m_stateMachine.SetState( State.DeathLayingOnTrack );
				worldPosition.y = m_trackRunner.Position.y;
			}
		}

		//update character
		m_character.transform.position = worldPosition;
	}
	
	private float GetMovementMultiplier_DeathTrip()
	{
		return 0f;
	}

	/// <summary>
	/// State method
	/// </summary>
	private void Enter_DecideResurrection()
	{
        // Speed gains stop for the rest of this decision.
        this.TrackRunner.IncreaseSpeed = false;
		m_character.GenerateOnPlayerDeathEvent();
		
		//is character ability availiable
		if( BonusReviveController.Instance.UseCharacterBonusRevive( m_character.GetCharacterType() ) )
		{
			//trigger free revive
			m_stateMachine.SetState( State.AnimatedResurrecting );
			PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.FreeCharacterAbilityRevive, 1 );
			PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.UsedRevive, 1 );
			Analytics.Telemetry.A24_RunRevive( "Free", "CharacterAbility", 0 );
            UI.OverlaySystem.Instance.ShowPage(UI.OverlayPageIdentifier.ingame_freerevive);
        }
		else //is sprite available
		{
			Sprites.SpriteInstance spriteInstance;
			SpriteBehaviour.FreeReviveBehaviour spriteBehaviour = Inventory.SpriteInventory.Instance.GetEquippedBehaviour<SpriteBehaviour.FreeReviveBehaviour>( out spriteInstance );
			// Checked in order: character ability, then an equipped sprite, then the revive
			// dialog. Input stays off only on the dialog path.
			if( spriteBehaviour && spriteBehaviour.HasFreeRevive() )
			{
				spriteBehaviour.UseFreeRevive();
				PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.FreeSpriteRevive, 1 );
				Team.Instance.FreeRevive("Sprite Ability");

				int revivesUsed = spriteBehaviour.InitialNumRevives - spriteBehaviour.RevivesRemaining;
				UI.OverlaySystem.Instance.ShowPage( UI.OverlayPageIdentifier.sprite_ingame_feedback,
				delegate( UI.OverlayPage overlayPage ) 
				{
						((UI.Content.SpriteBehaviourOverlay) overlayPage).SetUpFreeReviveOverlay( spriteInstance.DisplayImage, spriteInstance.Parent.PrimaryColour, revivesUsed, spriteBehaviour.InitialNumRevives );
				} );
			}
			else //is in-person revive availiable
			{
				m_character.EnableInput = false;
				UI.DialogSystem.Instance.ShowPage(UI.DialogPageIdentifier.revive);
			}
		}
	}
	
	public void Resurrect()
	{
		m_stateMachine.SetState( State.Resurrecting );
	}
	
	public void ResurrectNoDialog()
	{
		m_stateMachine.SetState( State.Resurrecting );
	}

	private float GetMovementMultiplier_DecideResurrection()
	{
		return 0f;
	}

	private void Enter_Falling()
	{
		m_fallingVelocity = m_initialFallVelocity;
		m_initialFallVelocity = 0f;
		m_wasAboveTrack = false;
		m_character.AnimationController.SetFall( 2f );
	}

	private void Exit_Falling()
	{
		if( m_character.JumpDetector != null )
		{
			m_character.JumpDetector.gameObject.SetActive( false );
		}

	}
	
	private void UpdateInput_Falling()
	{
		UpdateInputSwitchLanes();
		
		if( m_character.isOnRails() == false  && SimpleGestureMonitor.Instance.SwipeDownDetected == true && Dashing.Instance.IsDashing == false && FTUE.FTUEManager.Instance.RollDisabled == false )
		{
			m_stateMachine.SetState( State.Slamming );
		}
	}

	private void Update_Falling()
	{
		//get virtual track posiiton
		Vector3 charPos = m_character.CharacterRigidBody.position;
		
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);
		
		//add difference
		Vector3 trackMovement = trackPosition.Location - m_previousVirtualTransform.Location;
		trackMovement -= Vector3.Project( trackMovement, Vector3.up ); //remove Y-axis
		charPos += trackMovement;
		
		//hack to get vector to movement to 'land' on ground
		Vector3 offsetDirection = Vector3.Normalize( trackPosition.Location - charPos );
		
		//animate fall
		m_fallingVelocity -= m_parameters.m_fallingAcceleration * Time.deltaTime;
		// The fall speed goes negative over time, so minus the direction times it moves toward the
		// track.
		Vector3 down = -offsetDirection * m_fallingVelocity * TimeDelta.Delta;
		charPos += down;

		bool onGround = false;
		float distanceToTrack;
		switch( CheckForFloor( charPos, out distanceToTrack, false, false ) )
		{
			case FloorCheckResult.AboveTrack:
				m_wasAboveTrack = true;
				break;
			case FloorCheckResult.BelowTrack:
				onGround = true;
				
				//pass fall test
				//	-or-
				//check to see if we can collide with a track
				if( m_wasAboveTrack || m_character.IsDebugInvincible() || Dashing.Instance.IsDashing )
				{
					m_stateMachine.SetState( m_character.isOnRails() ? State.RailGrinding : State.Running );
					m_character.AnimationController.TriggerLanding();
				}
				else
				{
					//not above track - collide up and rejoin
					var trackRunner = TrackRunner;
					if (trackRunner.GetCurrentTrack().TrackType != SonicDash.Track.Track.Type.Main)
					{
						//move upwards onto main track in same lane
						RejoinTrack(charPos, trackRunner.GetCurrentLane());
					}
					else
					{
						m_stateMachine.SetState(State.DeathFalling);
					}
				}
				break;
			case FloorCheckResult.OnTrack:
				m_stateMachine.SetState( m_character.isOnRails() ? State.RailGrinding : State.Running );
				m_character.AnimationController.TriggerLanding();
				onGround = true;
				break;
			case FloorCheckResult.FallingIntoGap:
				onGround = true;
				{
					var trackRunner = TrackRunner;
					if (trackRunner.GetCurrentTrack().TrackType != SonicDash.Track.Track.Type.Main)
					{
						//fall down to main track, also in same lane
						RejoinTrack(charPos, trackRunner.GetCurrentLane());
					}
					else
					{
						m_stateMachine.SetState(State.DeathFalling);
					}
				}
				break;
		}
		
		//Handle when player falls, if the camera is following.
		if( true == onGround && CameraStateMachine.Instance.IsInState(CameraStates.EnerBeamFollowing) )
		{
			CameraStateMachine.Instance.SetState(CameraStates.Following);
		}
		
		Quaternion rotation = m_character.CharacterRigidBody.rotation;
		Quaternion normalRotation = m_character.TrackRunner.Orientation;
		Vector3 _forward = normalRotation * Vector3.forward;
		normalRotation.SetLookRotation( _forward, Vector3.up );
		// The body is turned back upright over about a quarter second.
		rotation = Quaternion.Lerp( rotation, normalRotation, Time.deltaTime * 4 );

		m_character.CharacterRigidBody.MovePosition( charPos ); //use physics, not transform
		m_character.CharacterRigidBody.MoveRotation( rotation );
	}
	
	private void OnCollisionEnter_Falling( TrackCollisionController.CollisionData data )
	{
		Ray ray = new Ray( m_character.HeadBone.transform.position, m_character.transform.forward );
		RaycastHit hit;
		// A hit from the head forward within 10 units means a head-on crash; anything else is a
		// trip or a soft hit.
		if ( data.m_collider.Raycast( ray, out hit, 10f ) )
		{
			m_stateMachine.SetState( State.DeathRebounding );
		}
		else
		{
			if ( m_parameters.m_replaceTripWithSofthit )
			{
				m_character.TakeSoftHit(true);
			}
			else
			{
				m_stateMachine.SetState( State.DeathTrip );
			}
		}
	}

	private float GetMovementMultiplier_Falling()
	{
		return 1f;
	}

	private bool isVulnerableToEnemies_Falling()
	{
		return false;
	}
	
	private void Enter_Jumping()
	{
		m_jumpPattern.Reset( 0f );
		m_previousJumpHeight = 0f;
		m_character.AnimationController.EnterJump();
		m_jumpHeight = m_parameters.m_jumpHeight;
		
		//save the jump direction
		m_jumpDirection = m_character.TrackRunner.Orientation * Vector3.up;

		if ( m_character.JumpDetector != null )
		{
			m_character.JumpDetector.gameObject.SetActive( true );
		}
	}

	
	private void UpdateInput_Jumping()
	{
        UpdateInputSwitchLanes();
		
		if( m_character.isOnRails() == false && SimpleGestureMonitor.Instance.SwipeDownDetected == true )
		{
			SlamIfPossible();
		}
	}
	
	private void Update_Jumping()
	{
		m_jumpPattern.Update();
		
		//get virtual track posiiton
		Vector3 charPos = m_character.CharacterRigidBody.position;
		
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);
		
		//add difference
		Vector3 trackMovement = trackPosition.Location - m_previousVirtualTransform.Location;
		// The track movement is taken out along the jump's up axis so the track's slope does not
		// add to or take from the jump curve; height comes only from the curve.
		trackMovement -= Vector3.Project( trackMovement, m_jumpDirection );
		charPos += trackMovement;
		
		//cal current position in jump curve
		float jumpingOffsetBlend = m_jumpPattern.Evaluate();
		
		float jumpHeight = jumpingOffsetBlend * m_jumpHeight;
		// The curve gives absolute height, so only the change since the last frame is applied, on
		// top of the position the body already has.
		float jumpOffset = jumpHeight - m_previousJumpHeight;
		m_previousJumpHeight = jumpHeight;
		
		charPos += ( m_jumpDirection * jumpOffset );

		m_character.CharacterRigidBody.MovePosition( charPos ); //use physics, not transform

		Vector3 eulerRotation = m_trackRunner.Orientation.eulerAngles;
		Quaternion intendedRotation = Quaternion.Euler( new Vector3( 0f, eulerRotation.y, 0f ) );
		m_character.CharacterRigidBody.MoveRotation( intendedRotation ); //use physics, not transform


		float distanceToTrack;
		// A landing sets the state inside CheckForFloor (landOnTrack true); returning here stops
		// the finished-curve check from overriding it with Falling.
		if ( CheckForFloor( charPos, out distanceToTrack, true, false) == FloorCheckResult.OnTrack )
		{
			return;
		}
		
		//check for land if over curve
		//and proceed to switch back to run if we land
		if( m_jumpPattern.Finished == true )
		{
			m_stateMachine.SetState( State.Falling );
		}
	}
	
	private void OnCollisionEnter_Jumping( TrackCollisionController.CollisionData data )
	{
		Ray ray = new Ray( m_character.HeadBone.transform.position, m_character.transform.forward );
		RaycastHit hit;
		if ( data.m_collider.Raycast( ray, out hit, 10f ) )
		{
			m_stateMachine.SetState( State.DeathRebounding );
		}
		else
		{
			if ( m_parameters.m_replaceTripWithSofthit )
			{
				m_character.TakeSoftHit(true);
			}
			else
			{
				m_stateMachine.SetState( State.DeathTrip );
			}
		}
	}
	
	private void Exit_Jumping()
	{
		// When the jump turns into a fall, the jump detector stays active; Exit_Falling turns it
		// off later.
		if ( m_stateMachine.GetPendingState() != State.Falling && m_character.JumpDetector != null )
		{
			m_character.JumpDetector.gameObject.SetActive( false );
		}

		m_character.AnimationController.ExitJump();
	}
	
	private float GetMovementMultiplier_Jumping()
	{
		return 1f;
	}

	private bool isVulnerableToEnemies_Jumping()
	{
		return false;
	}
	
	private void Enter_JumpingToEnerbeam()
	{
		m_character.AnimationController.JumpOnEnerbeam();
		LightingManager.Instance.SetCloudsActive( true );
	}
	
	private void Update_JumpingToEnerbeam()
	{
		float currentTimeInState = m_stateMachine.getTimeInState();
		if( currentTimeInState > m_character.EnerbeamLaunchTime )
		{
			m_character.MoveToBeam();
			CameraStateMachine.Instance.SetState( CameraStates.EnerBeamFollowing );
		}
		else
		{
			LightweightTransform trackPosition;
			CalculateVirtualTrackPosition(out trackPosition);
			
			Vector3 targetPosition = trackPosition.Location;
			// A jump of more than 1 unit in height (a layer change) keeps the current height
			// instead of snapping.
			if( Mathf.Abs( targetPosition.y - m_character.CharacterRigidBody.position.y ) > 1f )
			{
				targetPosition.y = m_character.CharacterRigidBody.position.y;
			}
			
			m_character.CharacterRigidBody.MovePosition( targetPosition );
			m_character.CharacterRigidBody.MoveRotation( trackPosition.Orientation );
		}
	}
	
	private void Exit_JumpingToEnerbeam()
	{
	}
	
	private float GetMovementMultiplier_JumpingToEnerbeam()
	{
		return 1f;
	}
	
	private void Enter_JumpingToRails()
	{
		m_abortingJump = false;
		SonicDash.Track.Track p = TracksManager.Instance.GetTrack( SonicDash.Track.Track.Type.Rails );
		// Switching to the rails track here moves TrackRunner.Position to the rails, and the jump
		// arc aims at that point.
		TrackRunner.RecalculatePosition( p, m_character.transform.position, TrackPiece.Lane.Any );
		m_character.AnimationController.SetSpringToGround( false );
		m_character.AnimationController.GoingToRails();
		LightingManager.Instance.SetCloudsActive( true );
		
		//record jump info
		m_jumpStartPosition = m_character.transform.position;
		float gravity = -9.8f * m_parameters.m_jumpToRailsGravityMultiplier;
		
		//height to reach
		Vector3 charToRails = TrackRunner.Position - m_jumpStartPosition; //the vector between character and the track
		// The apex is this far above the start: the rail height relative to the character plus the
		// arc height set above the rails.
		float trueHeightAboveStart = charToRails.y + m_parameters.m_jumpToRailsArcHeightAboveRails; //just the height above the character
		
		//calculate initial verticalSpeed needed to reach the task
		float temp2 = Mathf.Sqrt( -2.0f * gravity * trueHeightAboveStart );
		
		// Time to the apex, v0 / -g. Example: g = -9.8, h = 4.9 gives v0 = 9.8 and an apex time of
		// 1 s.
		m_apexTime = -temp2 / gravity;
		
		//calculate max time
		//(assuming gravity)
		float toMaxTime = Mathf.Sqrt( 2.0f * m_parameters.m_jumpToRailsArcHeightAboveRails / -gravity );
		m_maxTime = toMaxTime + m_apexTime;
		
		//save initial vertical speed
		m_initialVeriticalSpeed = temp2;
		m_character.EnterHighRails();
	}
	
	private void UpdateInput_JumpingToRails()
	{
		UpdateInputSwitchLanes();
	}
	
	private void Update_JumpingToRails()
	{
		//x & z arc
		Vector3 direction = TrackRunner.Position - m_jumpStartPosition;
		Vector3 directionXZ = direction;
		directionXZ.y = 0.0f;
		
		float totalTime = m_stateMachine.getTimeInState();
		float gravity = -9.8f * m_parameters.m_jumpToRailsGravityMultiplier;
		// Despite the name this is a displacement, y(t) = v0·t + ½·g·t², measured from the start
		// height and not added per frame.
		float verticalSpeed = m_initialVeriticalSpeed * totalTime + ( 0.5f * gravity * totalTime * totalTime ); //this is the yOffset equation
		float horizonalSpeed = directionXZ.magnitude / m_maxTime;
		// Horizontal travel is linear over the whole jump, so the full XZ distance to the moving
		// track position is covered exactly at m_maxTime.
		float horizonalOffset  = horizonalSpeed * totalTime; //no real physics here, apart from fake 'velocity' over the time it will take to reach the apex, so we get a straight diag line to the target
		
		//determine direction
		directionXZ.Normalize();
		
		//determine offset
		Vector3 offset = ( directionXZ * horizonalOffset ) + ( Vector3.up * verticalSpeed );
		Vector3 position = m_jumpStartPosition + offset;

		//ensure we reach the target within time limit
		m_character.CharacterRigidBody.MovePosition( position ); //physics instead

		//update character animation layers
		if ( totalTime > m_apexTime )
		{
			// The animation value runs 0 to 1 while rising and 1 to 2 while falling, so one blend
			// parameter covers both halves.
			m_character.AnimationController.SetSpringJumpValue( ( totalTime - m_apexTime ) / ( m_maxTime - m_apexTime ) + 1 );
		}
		else
		{
			m_character.AnimationController.SetSpringJumpValue( totalTime / m_apexTime );
		}

		// When time runs out the character is put on the rails whatever the exact height; the arc
		// is built to meet them at that moment.
		if( totalTime > m_maxTime  )
		{
			//time expired
			m_character.AnimationController.TriggerLanding();
			m_stateMachine.SetState( State.RailGrinding );
		}
	}

	private void Exit_JumpingToRails()
	{
		// Set only at entry, so exits always play the rail glide animation.
		if ( false == m_abortingJump )
		{
			//aborted jumps look weird if the character turns a cartwheel!
			m_character.AnimationController.EnterRailGlide();
		}

		m_character.AnimationController.SetSpringJumpValue( 0f );
	}

	private float GetMovementMultiplier_JumpingToRails()
	{
		return 0;
	}
	
	private void Enter_PerformingIntro()
	{
		m_character.AnimationController.ExitJump();
		m_character.AnimationController.SetFall( 0f );
		m_character.AnimationController.TriggerIntro( m_shortIntro );

		//this only becomes true within the out only - we detect it and force a state exit below
		m_speedingUpToFullRun = false;
	}
	
	private void Update_PerformingIntro()
	{
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);

		//physics updates
		m_character.CharacterRigidBody.MovePosition( trackPosition.Location );
		m_character.CharacterRigidBody.MoveRotation( trackPosition.Orientation );

		//speeding up post look-out pan
		if( m_speedingUpToFullRun == true && m_accelerationCurve.Finished == true )
		{
			m_stateMachine.SetState( State.Running );
		}
	}
	
	private void OnCollisionEnter_PerformingIntro( TrackCollisionController.CollisionData data )
	{
		m_stateMachine.SetState( State.DeathRebounding );
	}
	
	private float GetMovementMultiplier_PerformingIntro()
	{
		if( m_speedingUpToFullRun == true )
		{
            return Mathf.Lerp(m_parameters.m_introSpeedMultiplier, 1f, m_accelerationCurve.Evaluate());
		}

		//default speed during the intro
		return m_parameters.m_introSpeedMultiplier;
	}
	
	private void Enter_RailGrinding()
	{
		m_character.AnimationController.EnterRailGlide();
		m_character.AnimationController.ExitJump();
		m_character.AnimationController.SetFall( 0f );
		
		//we check generally for 'above track' and 'below track' in this state
		//when we first enter, there is a collision backlog, which we need to clear in a single frame
		m_character.CharacterRigidBody.MovePosition( this.TrackRunner.Position );
	}
	
	private void Exit_RailGrinding()
	{
		if ( m_stateMachine.GetPendingState() != State.RailGrindingLaneChanging )
		{
			m_character.AnimationController.ExitRailGlide();
		}
	}
	
	private void UpdateInput_RailGrinding()
	{
		Nullable<TrackRunner.Direction> railsHop = UpdateInputSwitchLanes();
		
		if( railsHop.HasValue == true )
		{
			switch ( railsHop.Value )
			{
				case TrackRunner.Direction.Left:
				case TrackRunner.Direction.Right:
					m_stateMachine.SetState( State.RailGrindingLaneChanging );
					break;
			}
		}
		
		if( SimpleGestureMonitor.Instance.SwipeUpDetected )
		{
			JumpIfPossible();
		}
	}
	
	private void Update_RailGrinding()
	{
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);
		
		Vector3 targetPosition = trackPosition.Location;
		if( Mathf.Abs( targetPosition.y - m_character.CharacterRigidBody.position.y ) > 1f )
		{
			targetPosition.y = m_character.CharacterRigidBody.position.y;
		}
		
		// A pending state is a lane hop, so the floor check is skipped and the height kept. The
		// body is moved here and again at the end of the method.
		if( m_stateMachine.HasPendingState() )
		{
			//pending state is either 'left' or 'right' so we subvert the floor check code
			targetPosition.y = m_character.CharacterRigidBody.position.y;
			m_character.CharacterRigidBody.MovePosition( targetPosition );
			m_character.CharacterRigidBody.MoveRotation( trackPosition.Orientation ); //use physics, not transform
		}
		else if( false == m_trackRunner.ChangingLanes )
		{
			float distanceToTrack;
			switch( CheckForFloor( targetPosition, out distanceToTrack, false, false ) )
			{
				case FloorCheckResult.AboveTrack:
					m_stateMachine.SetState( State.Falling );
					targetPosition.y = m_character.CharacterRigidBody.position.y;
					break;
				case FloorCheckResult.OnTrack:
				case FloorCheckResult.BelowTrack:
					if( m_character.TrackRunner.LaneValid && !m_character.isOnRails() )
					{
						m_stateMachine.SetState( State.Running );
					}
					targetPosition.y -= distanceToTrack;
					break;
			}
		}
		m_character.CharacterRigidBody.MovePosition( targetPosition );
		m_character.CharacterRigidBody.MoveRotation( trackPosition.Orientation ); //use physics, not transform
	}

	private void Enter_RailGrindingLaneChanging()
	{
		m_onRailsLaneChangePreviousProgress = 0f;
		
		//if lanes are roughly the same height, we can do the simple bounce animation
		//	however if we are jumping between layers, we need to do additional height interpolation as well
		//	-- this also determines what animation is used below --
		Vector3 currentLanePosition = m_character.TrackRunner.getLaneTransform( m_character.TrackRunner.GetCurrentLane() ).Location;
		Vector3 targetLanePosition = m_character.TrackRunner.getLaneTransform( m_character.TrackRunner.GetTargetLane() ).Location;
		
		// Lanes within 1 unit of height use the hop curve directly; otherwise only the change in
		// curve value is added to the current height.
		m_jumpRailToRail = Mathf.Abs( currentLanePosition.y - targetLanePosition.y ) < 1f;
		
		m_character.AnimationController.TriggerRailsHop();
	}
	
	private void Exit_RailGrindingLaneChanging()
	{
		if ( m_stateMachine.GetPendingState() != State.RailGrinding )
		{
			//aborted hops look weird if the character turns a cartwheel!
			m_character.AnimationController.ExitRailGlide();
		}
	}
	
	private void UpdateInput_RailGrindingLaneChanging()
	{
		UpdateInputSwitchLanes();
	}

	private void Update_RailGrindingLaneChanging()
	{
		if ( m_jumpRailToRail )
		{
			Update_RailGrindingLaneChanging_RailToRail();
		}
		else
		{
			Update_RailGrindingLaneChanging_RailToUnknown();
		}
	}
	
	private void Update_RailGrindingLaneChanging_RailToRail()
	{
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);
		
		//start with track position
		Vector3 targetPosition = trackPosition.Location;

		
		if( m_trackRunner.ChangingLanes )
		{
			//get line to follow
			Vector3 currentLanePosition = m_character.TrackRunner.getLaneTransform( m_character.TrackRunner.GetCurrentLane() ).Location;
			Vector3 targetLanePosition = m_character.TrackRunner.getLaneTransform( m_character.TrackRunner.GetTargetLane() ).Location;
			
			//track target position
			Vector3 lanePosition = Vector3.Lerp( currentLanePosition, targetLanePosition, m_trackRunner.ChangingLaneProgress );
			
			//get height
			float heightOffset = m_parameters.m_railsLaneChangeJumpHeight.Evaluate( m_trackRunner.ChangingLaneProgress );
			lanePosition += ( Vector3.up * heightOffset );
			
			targetPosition = lanePosition;
		}
		else
		{
			HandleGridingFloorCheck( ref targetPosition );
		}
		
		//overwrite final value
		m_character.CharacterRigidBody.MovePosition( targetPosition );
		m_character.CharacterRigidBody.MoveRotation( trackPosition.Orientation ); //use physics, not transform
	}
	
	private void Update_RailGrindingLaneChanging_RailToUnknown()
	{
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);
		
		//start with track position
		Vector3 targetPosition = trackPosition.Location;
		targetPosition.y = m_character.CharacterRigidBody.position.y;
		
		if( m_trackRunner.ChangingLanes )
		{
			//this vs last frame
			float heightOffsetPrevious = m_parameters.m_railsLaneChangeJumpHeight.Evaluate( m_onRailsLaneChangePreviousProgress );
			float heightOffset = m_parameters.m_railsLaneChangeJumpHeight.Evaluate( m_trackRunner.ChangingLaneProgress );
			
			//adjust
			targetPosition.y += heightOffset - heightOffsetPrevious;
			
			//cache
			m_onRailsLaneChangePreviousProgress = m_trackRunner.ChangingLaneProgress;
		}
		else
		{
			HandleGridingFloorCheck( ref targetPosition );
		}
		
		//overwrite final value
		m_character.CharacterRigidBody.MovePosition( targetPosition );
		m_character.CharacterRigidBody.MoveRotation( trackPosition.Orientation ); //use physics, not transform
	}

	/// <summary>
	/// This is used by Update_RailGrindingLaneChanging functions as a CheckForFloor variant
	/// </summary>
	private void HandleGridingFloorCheck( ref Vector3 position )
	{
		float distanceToTrack;
		switch( CheckForFloor( position, out distanceToTrack, true, false ) )
		{
			case FloorCheckResult.AboveTrack:
				m_stateMachine.SetState( State.Falling );
				position.y = m_character.CharacterRigidBody.position.y;
				break;
			case FloorCheckResult.OnTrack:
			case FloorCheckResult.BelowTrack:
				position.y -= distanceToTrack;
				break;
		}
	}

	private void Enter_Resurrecting()
	{
		//we need to move to the nearest lane without a gap
		m_character.TrackRunner.AdvanceCurrentLaneToNearestNonGap( m_character.transform.position );
		
		//fade
		MonoSingleton<UI.MenuBloomTransition>.Instance.StartTransition( 0.13f, false );
		
		//clear on revive
		m_character.ClearPlaceablesAfterRevive();
		
		HLEventDispatch.GenerateEvent( "OnRevive", null );
		m_character.Revive();

		//exit state
		m_stateMachine.SetState( State.Running );
	
		//reset animation
		m_character.AnimationController.Reset();
        m_character.AnimationController.Revive();
	}
	
	private void Exit_Resurrecting()
	{
		m_character.EnableInput = true;
	}
	
	private float GetMovementMultiplier_Resurrecting()
	{
		return 0f;
	}
	
	private void Enter_Rolling()
	{
		m_rollingPattern.Reset( 0f );

		if( IsRolling == true )
		{
			m_character.AnimationController.TriggerRollPFX();
		}
		else
		{
			m_character.AnimationController.EnterRoll();
			
		}

		if( m_character.GetCharacterType() == Constants.CharacterDefines.Type.Shadow )
		{
			MonoSingleton<Gameplay.ShadowMineSweepController>.Instance.SpawnAttack();
		}
		
		m_character.AnimationController.SetFall( 0f );
		m_character.TrackCollisionController.EnableRollingCollider();

		IsRolling = true;
		m_rollsInCurrentRollStreak ++;

		//temp assist removal
		m_rollUnderAssistObstacle = null;
	}
	
	private void Exit_Rolling()
	{
		m_character.AnimationController.ExitRoll();
		m_character.TrackCollisionController.EnableStandardCollider();
		IsRolling = false;

		if ( m_rollsInCurrentRollStreak > 1 )
		{
			m_rollStreakCoolDownTimer = 0f;
		}
		m_rollsInCurrentRollStreak = 0;
		m_vulnerableToEnemysGracePeriodTimer = m_parameters.m_rollEnemyInvulnerabilityGraceTime;
	}
	
	private void UpdateInput_Rolling()
	{
		UpdateInputSwitchLanes();
		
		if( SimpleGestureMonitor.Instance.SwipeUpDetected )
		{
			JumpIfPossible();
		}

		// A fresh down swipe restarts the roll timer and adds to the streak without leaving the
		// state.
		if( SimpleGestureMonitor.Instance.SwipeDownDetected &&IsRollPossible() )
		{
			// Enter_Rolling is called directly, so the exit and enter hooks of the state machine
			// are not run.
			Enter_Rolling();
		}
	}

	private void Update_Rolling()
	{
		Update_Running();
		
		m_rollingPattern.Update();
		
		//check for land if over curve
		//and proceed to switch back to run if we land
		if( m_rollingPattern.Finished == true )
		{
			UpdateLeaveRolling();
		}
	}
	
	/// <summary>
	/// Helper function to retun the nearest bee or obstacle to roll under.
	/// </summary>
	private GameObject GetClosestObjectToRollUnder( Vector3 direction, float angle )
	{
		Utils.BitFlags32 flags2 = new Utils.BitFlags32();
		flags2.setIndex( (int)TrackObstacle.Type.Medium, true );
		flags2.setIndex( (int)TrackObstacle.Type.High, true );
		float assistDist = m_trackRunner.CurrentSpeed * m_parameters.m_rollUnderAssistTime;
		float beeDist;
		
		TrackObstacle nearestBee = m_trackRunner.GetCurrentTrack().GetNearestObstacleInArc( 
			m_trackRunner.GetCurrentSegment(),
			m_character.CharacterRigidBody.position,
			direction,
			90f, 
			assistDist,
			m_trackRunner.GetCurrentLane(), 
			flags2,
			out beeDist );

		//check against enemies too!
		float beeEnemyDist;
		Enemy nearestBeeEnemy = Enemy.GetClosestEnemyOfTypeInArc( m_character.CharacterRigidBody.position, direction, angle, assistDist, Enemy.Kind.Bee, m_trackRunner.GetCurrentLane(), out beeEnemyDist );
		if ( nearestBeeEnemy != null && nearestBee != null )
		{
			// The nearer of the obstacle and the enemy wins. Note the obstacle search uses a fixed
			// 90° arc, while the enemy search uses the angle passed in.
			return beeEnemyDist < beeDist ? nearestBeeEnemy.gameObject : nearestBee.gameObject;
		}
		//if one result null...
		else if ( nearestBeeEnemy != null )
		{
			return nearestBeeEnemy.gameObject;
		}
		else if ( nearestBee != null )
		{
			return nearestBee.gameObject;
		}
		
		return  null;
	}

	/// <summary>
	/// Should we stay in the roll while the player holds down the roll swipe?
	/// </summary>
	private void UpdateLeaveRolling()
	{
		//find obstacle
		if ( m_rollUnderAssistObstacle == null )
		{
			//check forward and back
			Vector3 direction = this.m_character.CharacterRigidBody.transform.forward;
			GameObject objectToRollUnder = GetClosestObjectToRollUnder( direction, 90.0f );
			if ( objectToRollUnder != null )
			{
				m_rollUnderAssistObstacle = objectToRollUnder;
			}
			else
			{
				objectToRollUnder = GetClosestObjectToRollUnder( -direction, 90.0f );
				if ( objectToRollUnder != null )
				{
					m_rollUnderAssistObstacle = objectToRollUnder;
				}
				else
				{
					m_stateMachine.SetState( State.Running );
				}

			}
		}
		else
		{
            //Nothing to roll under anymore, or it's outside grid size
			if ( Vector3.Dot( this.m_character.CharacterRigidBody.transform.forward, m_rollUnderAssistObstacle.transform.position - m_character.CharacterRigidBody.position ) < 0)
			{
				if ((m_rollUnderAssistObstacle.transform.position - m_character.CharacterRigidBody.position).sqrMagnitude > Mathf.Pow(TrackSettings.GridSize * 0.5f, 2f))
				{
					m_stateMachine.SetState( State.Running );
				}
			}
		}
	}
	
	private void OnCollisionEnter_Rolling( TrackCollisionController.CollisionData data )
	{
		m_stateMachine.SetState( State.DeathRebounding );
	}
	
	private float GetMovementMultiplier_Rolling()
	{
		//we slow down in a roll, right??
		return m_rollingPattern.Evaluate();
	}
	
	private bool isVulnerableToEnemies_Rolling()
	{
		return false;
	}
	
	private void Enter_RunIntoGap()
	{
		//start timer
		m_deathFallTimer = 0f;
		m_character.AnimationController.SetFall( 0f );
		m_character.AnimationController.TriggerFallIntoGap();
		PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.Deaths, 1 );
		FTUE.FTUEManager.Instance.FirstRunTelemetry();
	}
	
	private void Update_RunIntoGap()
	{
		//track animation
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);
		
		m_character.CharacterRigidBody.MovePosition( trackPosition.Location ); //use physics, not transform
		
		//track falling
		m_deathFallTimer += Time.deltaTime;
		if ( m_deathFallTimer > m_parameters.m_deathFallTime && m_character.IsAlive == true )
		{
			m_causeOfDeath = CauseOfDeath.DeathFall;
			if( isAbleToResurrect() )
			{
				m_stateMachine.SetState( State.DecideResurrection );
			}
			else
			{
				m_character.GenerateOnPlayerDeathEvent();
				m_character.KillPlayer();
			}
		}
	}
	
	private float GetMovementMultiplier_RunIntoGap()
	{
		return 0f;
	}
	
	private void UpdateInput_Running()
	{
		UpdateInputSwitchLanes();
		
		if( SimpleGestureMonitor.Instance.SwipeUpDetected )
		{
			JumpIfPossible();
		}
	    else if ( SimpleGestureMonitor.Instance.SwipeDownDetected )
	    {
			RollIfPossible();
		}
	}
	
	private void Enter_Running()
	{
		//we need to exit the jump so the transform animation resets (and we get back to foot == y0
		m_character.AnimationController.ExitJump();
		m_character.AnimationController.SetFall( 0f );
		m_character.transform.position = TrackRunner.Position;

		//make sure character does not jump using collision
		if ( m_character.JumpDetector != null )
		{
			m_character.JumpDetector.gameObject.SetActive( false );
		}
	}

	private void Update_Running()
	{
		//get track position
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);

		Vector3 targetPosition = trackPosition.Location;
		
		//fix y if lanes are different
		if( Mathf.Abs( targetPosition.y - m_character.CharacterRigidBody.position.y ) > 1f )
		{
			targetPosition.y = m_character.CharacterRigidBody.position.y;
		}

		if( m_stateMachine.HasPendingState() )
		{
			//pending state is either 'left' or 'right' so we subvert the floor check code
			targetPosition.y = m_character.CharacterRigidBody.position.y;
			// Set directly instead of MovePosition, so lane-change frames skip interpolation and
			// floor checks.
			m_character.CharacterRigidBody.position = targetPosition;
			m_character.CharacterRigidBody.rotation = trackPosition.Orientation;
			return;
		}
		
		float distanceToTrack;
		switch ( CheckForFloor(targetPosition, out distanceToTrack, false, false) )
		{
			case FloorCheckResult.AboveTrack:
				m_stateMachine.SetState( State.Falling );
				targetPosition.y = m_character.CharacterRigidBody.position.y;
				break;
			case FloorCheckResult.OnTrack:
			case FloorCheckResult.BelowTrack:
				// Reaching a valid rail lane from running moves the character to rail grinding.
				if ( m_character.TrackRunner.LaneValid && m_character.isOnRails() )
				{
					m_stateMachine.SetState( State.RailGrinding );
				}
                targetPosition.y -= distanceToTrack;
				break;
			case FloorCheckResult.FallingIntoGap:
				m_stateMachine.SetState( State.RunIntoGap );
				break;
		}
		
	    m_character.CharacterRigidBody.MovePosition( targetPosition );
        m_character.CharacterRigidBody.MoveRotation( trackPosition.Orientation ); //use physics, not transform
	}

	private void OnCollisionEnter_Running( TrackCollisionController.CollisionData data )
	{
		m_stateMachine.SetState( State.DeathRebounding );
	}

	private float GetMovementMultiplier_Running()
	{
		return 1f;
	}

	private void Enter_Slamming()
	{
		m_slamPattern.Reset( 0f );
		m_character.AnimationController.ExitJump();
		m_character.AnimationController.EnterRoll();
		m_character.AnimationController.TriggerSlam();
	}
	
	private void Exit_Slamming()
	{
		if( m_stateMachine.GetPendingState() != State.Rolling)
		{
			m_character.AnimationController.ExitRoll();
		}
	}
	
	private void UpdateInput_Slamming()
	{
		UpdateInputSwitchLanes();
	}
	
	private void Update_Slamming()
	{
		m_slamPattern.Update();
		
		//get virtual track posiiton
		Vector3 charPos = m_character.CharacterRigidBody.position;
		
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);
		
		//add difference
		Vector3 trackMovement = trackPosition.Location - m_previousVirtualTransform.Location;
		trackMovement -= Vector3.Project( trackMovement, Vector3.up ); //remove Y-axis
		charPos += trackMovement;
		
		//animate slam
		float slamVelocity = m_slamPattern.Evaluate();
		Vector3 down = Vector3.down * slamVelocity * TimeDelta.Delta;
		charPos += down;
		
		float distanceToTrack;
		switch( CheckForFloor( charPos, out distanceToTrack, false, false ) )
		{
            case FloorCheckResult.OnTrack:
			case FloorCheckResult.BelowTrack:
				//snap onto the track
				charPos.y = m_trackRunner.Position.y;
				m_character.AnimationController.TriggerSlamEnd();
				RollIfPossible();
		        HLEventDispatch.GenerateEvent("OnGroundSlam");
				break;
			case FloorCheckResult.AboveTrack:
				break;
			case FloorCheckResult.FallingIntoGap:
				m_stateMachine.SetState( State.Falling );
				break;
		}
		
		m_character.CharacterRigidBody.MovePosition( charPos ); //use physics, not transform
	}
	
	private void OnCollisionEnter_Slamming( TrackCollisionController.CollisionData data )
	{
		m_stateMachine.SetState( State.DeathRebounding );
    }
	
	private float GetMovementMultiplier_Slamming()
	{
		return 1f;
	}

	private bool isVulnerableToEnemies_Slamming()
	{
		return false;
	}
	
	private void Enter_SpringJump()
	{
		//calculate vertical speed needed (v1) to reach a set height (h) given the gravity we have decided (g)
		//m_parameters.m_springJumpArcHeight is 'h'
		//
		//	v1 = root( -2 * g * h );
		
		
		//adjust gravity to match the parameter multiplier (should be higher value for 'juice')
		float gravity = -9.8f * m_parameters.m_springJumpGravityMultiplier;
	
		m_springJumpStartPosition = m_character.transform.position;
		m_apexHeight = m_springJumpStartPosition.y + m_parameters.m_springJumpArcHeight;
		m_character.AnimationController.SetSpringToGround( true );
		// v1 = sqrt(-2·g·h). Example: multiplier 2 gives g = -19.6; with h = 2.5, v1 = sqrt(98) ≈
		// 9.9.
		m_springJumpVeriticalSpeed = Mathf.Sqrt( -2f * gravity * m_parameters.m_springJumpArcHeight );
	}
	
	private void UpdateInput_SpringJump()
	{
		UpdateInputSwitchLanes();
		
		if( SimpleGestureMonitor.Instance.SwipeDownDetected )
		{
			SlamIfPossible();
		}
	}
	
	private void Update_SpringJump()
	{
		float gravity = -9.8f * m_parameters.m_springJumpGravityMultiplier;
		
		//get virtual track posiiton
		Vector3 charPos = m_character.CharacterRigidBody.position;
		
		LightweightTransform trackPosition;
		CalculateVirtualTrackPosition(out trackPosition);
		
		//add difference
		Vector3 trackMovement = trackPosition.Location - m_character.CharacterRigidBody.position;
		trackMovement -= Vector3.Project( trackMovement, Vector3.up );
		charPos += trackMovement;
		
		//animate using physics equations
		m_springJumpVeriticalSpeed += gravity * Time.deltaTime;
		charPos += Vector3.up * m_springJumpVeriticalSpeed * Time.deltaTime;

		// The floor is checked only on the way down, so a spring launched while touching the track
		// does not land on its first frame.
		if ( m_springJumpVeriticalSpeed <= 0f )
		{
			float aniTrackHeight = m_trackRunner.Position.y;

			// Gives 1 at the apex and 2 at track height, carrying on from the 0 to 1 range used
			// while rising. Example: apex 10, track 0, char at 5 gives 0.5 + 1 = 1.5. If the apex
			// equals the track height this divides by zero.
			float jumpCompletionRatio = Mathf.Abs( (m_apexHeight - charPos.y) / Mathf.Abs( (m_apexHeight - aniTrackHeight) ) ) + 1;
			
			m_character.AnimationController.SetSpringJumpValue( jumpCompletionRatio );

			float distanceToTrack;
			switch( CheckForFloor( charPos, out distanceToTrack, false, false ) )
			{
				case FloorCheckResult.AboveTrack:
					break;
				case FloorCheckResult.OnTrack:
				case FloorCheckResult.BelowTrack:
					m_stateMachine.SetState( m_character.isOnRails() ? State.RailGrinding : State.Running );
					m_character.AnimationController.TriggerLanding();
					break;
				case FloorCheckResult.FallingIntoGap:
					m_stateMachine.SetState( State.DeathFalling );
					break;
			}       
		}
		else
		{
			// The rising half maps 0 to 1 as height climbs to the arc height; it is clamped so
			// overshoot stays at 1.
			float jumpCompletionRatio = Mathf.Clamp01( (charPos.y - m_springJumpStartPosition.y) / m_parameters.m_springJumpArcHeight );
			m_character.AnimationController.SetSpringJumpValue( jumpCompletionRatio );
		}

		m_character.CharacterRigidBody.MovePosition( charPos ); //use physics, not transform
	}
	
	private void Exit_SpringJump()
	{
		m_character.AnimationController.SetSpringJumpValue(0f);
	}
	
	private float GetMovementMultiplier_SpringJump()
	{
		return 1f;
	}
}

}
