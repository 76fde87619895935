/*
 * A singleton state machine runs the dash meter through three states, filling, charged and
 * dashing, then back to filling. IncreaseCharge adds charge only while filling, capped at
 * ChargeLimit, and Update moves the state on each frame. A full meter fires OnDashFilled. A double
 * tap or a public request then starts the dash once the current track piece allows it. While
 * dashing, the charge drains over the character's dash duration, and the drain pauses in tunnels
 * and deep into turns. At zero charge the dash ends only after IsSafeToStopDashing finds no gap or
 * drop close ahead, and run events reset everything through ResetState.
 */
using UnityEngine;
using SonicDash.Player;
using SonicDash.Cameras;
using SonicDash.Track;
using SonicDash.Inventory;
using SonicDash.SpriteBehaviour;
using SonicDash.Sprites;
using SonicDash.FTUE;

namespace SonicDash
{
/// <summary>
/// Chech if the dash can be filled and if is started the dash.
/// </summary>
public class Dashing : MonoSingleton<Dashing> 
{
	/// <summary>
	/// The cycle runs Filling to Charged to Dashing and back to Filling; only Update, FillDashMeter
	/// and ResetState assign it, and IsDashing reads it.
	/// </summary>
	private enum State 
	{ 
		Filling, 
		Charged, 
		Dashing
	}

	[SerializeField]
	private float m_progressOnTurnBeforePausingDash = 0.15f;	//If the player has a greater progress in the current turn than the value the dash gets paused so that the character doesn't go too fast on corners
	[SerializeField]
	private float m_extraChargeAwardedWhenPaused = 15.0f;		//How much extra charge the player gets awarded when his dash gets paused
	
	/// <summary>
	/// Full meter in charge units; IncreaseCharge and the pause award clamp to it, and
	/// GetChargeProgress divides by it.
	/// </summary>
	private const float ChargeLimit = 100.0f;
	/// <summary>
	/// Seconds of look-ahead: IsSafeToStopDashing multiplies the current speed by this to get the
	/// distance within which a gap or drop blocks ending the dash.
	/// </summary>
	public float m_gracePeriodTime;
	/// <summary>
	/// Charge level, in the same 0 to 100 units, at or below which every draining frame calls
	/// EndingDashing on the character's animation controller.
	/// </summary>
	public float m_lowChargeRemainingWarningThreshold;

	private State m_state = State.Filling;
	private float m_dashCharge = 0;
	private bool m_dashRequested = false;
	/// <summary>
	/// Zero means the drain is running; while paused it holds the charge the pause restored, and
	/// the drain branch in Update is skipped until it is cleared.
	/// </summary>
	private float m_dashPausedAt = 0.0f;
	private bool m_instantDashRequested = false;
	/// <summary>
	/// Final dash and head start skip the sprite duration bonus and its effect; both flags clear
	/// when the dash ends or the state resets.
	/// </summary>
	private bool m_doFinalDash = false;
	private bool m_doHeadStart = false;
	
	/// <summary>
	/// Make the dash start when it is possible.
	/// </summary>
	public void RequestInstantDash()
	{
		// Consumed by the next Update, which fills the meter and jumps to Charged with a request
		// already set, so the dash can start in that same frame.
		m_instantDashRequested = true;
	}
	
	/// <summary>
	/// Make the dash start when it is possible.
	/// </summary>
	public void RequestDash()
	{
		m_dashRequested = true;
	}

	/// <summary>
	/// Make the final dash start when it is possible.
	/// </summary>
	public void RequestFinalDash()
	{
		m_doFinalDash = true;
	}

	public void RequestHeadStart()
	{
		m_doHeadStart = true;
		// A head start is an instant dash with its flag set, so it skips filling and the sprite
		// duration bonus.
		RequestInstantDash();
	}


	/// <summary>
	/// Return true if is dashing.
	/// </summary>
	public bool IsDashing
	{
		get
		{
			return m_state == State.Dashing;
		}
	}
	
	/// <summary>
	/// Add the amount passed to the charge value.
	/// </summary>
	/// <param name="amount">Amount to add to charge</param>
	/// <returns>The current charge</returns>
	public float IncreaseCharge(float amount) 
	{                        
		SpriteInstance spriteInstance;
		// An equipped fill behaviour scales the gain before the state check, e.g. 10 with a
		// multiplier of 1.5 becomes 15.
		DashBarFillBehaviour fillBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<DashBarFillBehaviour>(out spriteInstance);
		if(fillBehaviour)
		{
			amount *= fillBehaviour.GetFillMultiplier(spriteInstance);
		}
			
		if(FTUEManager.Instance.GameplayTutorialInProgress)
		{
			amount *= FTUEManager.Instance.GetDashMultiplier();
		}
		
		// Charge only accumulates while Filling; in Charged or Dashing the amount is discarded and
		// the current value is still returned. E.g. 95 + 15 is clamped to 100.
		if (m_state == State.Filling) 
		{
			m_dashCharge += amount;
			if (m_dashCharge > ChargeLimit) 
			{
				m_dashCharge = ChargeLimit;
			}
		}

		return m_dashCharge;
	}

	/// <summary>
	/// Get the dash charge progress.
	/// </summary>
	/// <returns>A normalized value representing charge progress</returns>
	public float GetChargeProgress()
	{
		// Normalized from 0 to 1, e.g. a charge of 25 gives 0.25.
		return m_dashCharge / ChargeLimit;
	}

	/// <summary>
	/// Completely fill the dash meter.
	/// </summary>
	public void FillDashMeter() 
	{                        
		// Setting Filling with a full meter lets the next Update fire OnDashFilled and move to
		// Charged.
		m_state = State.Filling;
		m_dashCharge = ChargeLimit;
	}

	private void Start () 
	{             
		// Each registered event is delivered to the matching Event_ method below.
		HLEventDispatch.RegisterInterest("StartRunning", this);
        HLEventDispatch.RegisterInterest("EndRunning", this);
		HLEventDispatch.RegisterInterest("ExitTunnel", this);
		HLEventDispatch.RegisterInterest("StartTeamSwap", this);
		HLEventDispatch.RegisterInterest("TeamSwapCharacterSelected", this);
		HLEventDispatch.RegisterInterest("OnRevive", this);
	}

	public bool CanDash()
	{
		Character currentCharacter = Team.Instance.CurrentCharacter;
		// Gates only the double-tap path in Update; requests made through the public methods rely
		// on CanStartDashingAndClearRequestIfNeeded instead.
		return !currentCharacter.MainTrackMovementController.IsDeadState
			   && !currentCharacter.MainTrackMovementController.IsFallingState
			   && !currentCharacter.MainTrackMovementController.IsJumpingToEnerbeam()
			   && !currentCharacter.MainTrackMovementController.IsSlamming()
			   && !PauseSystem.Instance.IsPaused;
	}

	private void Update() 
	{
		// Resumes a paused dash once the character is out of tunnels and turns: clearing the pause
		// lets the drain branch run again, and the dashing camera is restored.
		if(m_dashPausedAt != 0 && !IsForcedStopNeeded())
		{
			m_dashPausedAt = 0;					
			CameraStateMachine.Instance.SetState(CameraStates.Dashing);
		}

		if (m_instantDashRequested)
		{
			m_dashCharge = ChargeLimit;
			m_dashRequested = true;
			m_dashPausedAt = 0;
			m_state = State.Charged;
			m_instantDashRequested = false;
		}

		// The exact comparison can match because IncreaseCharge clamps to ChargeLimit and the
		// other fill paths assign it directly.
		if (m_state == State.Filling && m_dashCharge == ChargeLimit) 
		{          					
			HLEventDispatch.GenerateEvent("OnDashFilled");
			m_state = State.Charged;
		}
		else if (m_state == State.Charged && !m_dashRequested) 
		{
			// In Charged with no request, a double tap while CanDash holds creates the request,
			// which the next Update acts on.
			if (SimpleGestureMonitor.Instance.DoubleTapDetected() && CanDash())
			{                       
				RequestDash();
			}
		}
		else if (m_state == State.Charged && m_dashRequested) 
		{
			// If the piece forbids starting, Update returns here and skips the dash-end block;
			// when the request was also cleared, a new double tap or request is needed.
			if(!CanStartDashingAndClearRequestIfNeeded())
			{
				return;
			}

			TracksManager.Instance.GetTrack(Track.Track.Type.Main).HideObjectsWhenDashing(false);
            HLEventDispatch.GenerateEvent("OnDashActivated");			
			PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedDash, 1);
			m_dashRequested = false;
			m_state = State.Dashing;				
			Team.Instance.CurrentCharacter.AnimationController.TriggerEnterDashing();		
			CameraStateMachine.Instance.SetState(CameraStates.Dashing);

			if (!m_doFinalDash && !m_doHeadStart)
			{
				SpriteInstance spriteInstance;
				DashDurationBehaviour dashDurationBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<DashDurationBehaviour>(out spriteInstance);
                if (dashDurationBehaviour != null && spriteInstance != null)
                {
                    spriteInstance.SetEffectActive(true);
                }
            }
        }
		else if(m_state == State.Dashing && m_dashCharge > 0 && m_dashPausedAt == 0 &&
                !Team.Instance.CurrentCharacter.MainTrackMovementController.IsFallingState)
        {
			// The drain branch runs only while not paused and not falling, so a fall freezes the
			// charge.
			float dashDuration = Team.Instance.CurrentCharacter.DashDuration;

			if(Team.Instance.CurrentCharacter.MainTrackMovementController.IsDeadState)
			{
				// Death empties the meter so the end-of-dash block below can stop the dash this
				// frame, subject to the safety check.
				m_dashCharge = 0;
			}

			if (!m_doFinalDash && !m_doHeadStart)
			{
				SpriteInstance spriteInstance;
				DashDurationBehaviour dashDurationBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<DashDurationBehaviour>(out spriteInstance);
				if(dashDurationBehaviour)
				{
					dashDuration += dashDurationBehaviour.GetExtraDuration(spriteInstance);
				}
            }

            // The full meter drains over the dash duration; e.g. 5 seconds gives 20 per second,
            // about 0.33 per frame at 60 fps.
            float drainRate = ChargeLimit/dashDuration;
			m_dashCharge -= drainRate * Time.deltaTime;
			if(m_dashCharge <= m_lowChargeRemainingWarningThreshold)
			{
				Team.Instance.CurrentCharacter.AnimationController.EndingDashing();
			}

			if(IsForcedStopNeeded())
			{
				// A tunnel or a deep turn pauses the drain and awards extra charge, e.g. 40 + 15 =
				// 55, or 90 + 15 capped to 100; the result is nonzero, which marks the pause.
				m_dashPausedAt = Mathf.Min(m_dashCharge + m_extraChargeAwardedWhenPaused, ChargeLimit);
				m_dashCharge = m_dashPausedAt;							
				CameraStateMachine.Instance.SetState(CameraStates.Following);										
			}

			// The drain can overshoot below zero; clamping lets the exact zero test below match.
			if (m_dashCharge < 0)
			{
                m_dashCharge = 0;
            }
		}

		// This block is outside the if/else chain, so a dash whose charge reached zero this frame
		// ends in the same Update.
		if(m_state == State.Dashing && m_dashCharge == 0)
		{
			//Handle dash grace time for areas that have casually shaped turns and would throw the character to the next piece where it could die
			if(!IsSafeToStopDashing())
			{
				// While unsafe, the state stays Dashing at zero charge, and the check repeats
				// every frame until it passes.
				return;
			}

			// Ending order: show track objects again, announce OnDashEnded, then reset the
			// animation, placeables and camera, and return to Filling with zero charge.
			TracksManager.Instance.GetTrack(Track.Track.Type.Main).HideObjectsWhenDashing(true);		
			HLEventDispatch.GenerateEvent("OnDashEnded");			
			Team.Instance.CurrentCharacter.AnimationController.TriggerExitDashing();						
			Team.Instance.CurrentCharacter.ClearPlaceablesAfterDash();
			CameraStateMachine.Instance.SetState(CameraStates.Following);	
			m_state = State.Filling;			
			SpriteInstance spriteInstance;
			DashDurationBehaviour dashDurationBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<DashDurationBehaviour>(out spriteInstance);
            if (dashDurationBehaviour != null && spriteInstance != null)
            {
                spriteInstance.SetEffectActive(false);
            }
			
			m_doHeadStart = false;
			m_doFinalDash = false;
			m_instantDashRequested = false;
		}
	}

	private bool IsSafeToStopDashing()
	{
		Character currentCharacter = Team.Instance.CurrentCharacter;
		// Distance covered during the grace period; e.g. speed 20 and grace 0.5 give 10 units,
		// compared as 100 against squared distances to avoid a square root.
		float currentSpeed = currentCharacter.TrackRunner.CurrentModifiedSpeed * m_gracePeriodTime;
		float currentSpeedSquared = currentSpeed * currentSpeed;

		TrackSegment currentSegment = currentCharacter.CurrentSegment;
		// Any missing segment or piece counts as unsafe, which keeps the dash running.
		if (currentSegment == null)
		{
			return false;
		}

		TrackSegment nextSegment = currentCharacter.CurrentTrack.GetNextSegment(currentSegment);
		if (nextSegment == null)
		{
			return false;
		}

		TrackSegment nextNextSegment = currentCharacter.CurrentTrack.GetNextSegment(nextSegment);
		if (nextNextSegment == null)
		{
			return false;
		}

		// A null CurrentLane falls back to the lane type's default value.
		TrackPiece currentPiece = currentSegment.GetPiece(currentCharacter.CurrentLane.GetValueOrDefault());
		if (currentPiece == null)
		{
			return false;
		}

		TrackPiece nextPiece = nextSegment.GetPiece(currentCharacter.CurrentLane.GetValueOrDefault());
		if (nextPiece == null)
		{
			return false;
		}

		//If the current piece is a gap or the next segment drops a level, it is not safe to stop dashing
		if (currentPiece.PieceType == TrackPiece.Type.Gap || nextSegment.DiffLevelWithPrevious(currentSegment, (int)currentPiece.PieceLane) < 0)
		{
			return false;
		}

		// If the next piece is close :O
		Vector3 nextPiecePosition = nextPiece.transform.position;
		// The next piece's gap, or a drop after it, only blocks stopping when that piece lies
		// within the grace distance.
		if ((nextPiecePosition - currentCharacter.CurrentPosition).sqrMagnitude < currentSpeedSquared)
		{
			//If the next piece is a gap or is preparing a fall, don't let the speed go down
			if (nextPiece.PieceType == TrackPiece.Type.Gap || nextNextSegment.DiffLevelWithPrevious(nextSegment, (int)nextPiece.PieceLane) < 0)
			{
				return false;
			}
		}

		//We're all good to let the speed play down to normal :D
		return true;
	}	

	private bool CanStartDashingAndClearRequestIfNeeded()
	{
		Character currentCharacter = Team.Instance.CurrentCharacter;
		TrackSegment currentSegment = currentCharacter.CurrentSegment;
		// Unlike IsForcedStopNeeded, this assumes a current segment and piece exist.
		TrackPiece currentPiece = currentSegment.GetPiece(currentCharacter.CurrentLane.GetValueOrDefault());

		// Cannot dash when in tunnel or in a turn
		if(currentPiece.PieceType == TrackPiece.Type.Tunnel || currentPiece.PieceType == TrackPiece.Type.TurnLeft || currentPiece.PieceType == TrackPiece.Type.TurnRight)
		{
			// Tunnels, turns and death clear the request, so a new one is needed; an enerbeam or
			// resurrection only defers it to a later frame.
			m_dashRequested = false;
			return false;
		}
		
		if(currentCharacter.isOnEnerbeam() || currentCharacter.MainTrackMovementController.IsJumpingToEnerbeam())
		{
			return false;			
		}
		if(currentCharacter.MainTrackMovementController.IsResurrecting())
		{
			return false;
		}		
		if(currentCharacter.MainTrackMovementController.IsDeadState)
		{
			m_dashRequested = false;
			return false;
		}

		return true;
	}

	private bool IsForcedStopNeeded()
	{
		// True for any tunnel piece, or for a left or right turn once segment progression reaches
		// m_progressOnTurnBeforePausingDash, e.g. 0.2 against 0.15; a missing character, segment
		// or piece means no stop.
		Character currentCharacter = Team.Instance.CurrentCharacter;
		if(currentCharacter == null)
		{
			return false;
		}

		TrackSegment currentSegment = currentCharacter.CurrentSegment;
		if(currentSegment == null)
		{
			return false;
		}

		TrackPiece currentPiece = currentSegment.GetPiece(currentCharacter.CurrentLane.GetValueOrDefault());
		if(currentPiece == null)
		{
			return false;
		}

		if(currentPiece.PieceType == TrackPiece.Type.Tunnel ||
			((currentPiece.PieceType == TrackPiece.Type.TurnLeft ||
			 currentPiece.PieceType == TrackPiece.Type.TurnRight) && Team.Instance.CurrentCharacter.CurrentSegmentProgression >= m_progressOnTurnBeforePausingDash))
		{
			return true;
		}

		return false;	
	}
	
	public void ResetState()
	{
		// Returns to Filling with an empty meter and turns off the sprite duration effect; called
		// on run start and end, and on revive during a final dash.
		m_dashCharge = 0;
		m_dashRequested = false;
		m_instantDashRequested = false;
		m_doHeadStart = false;
		m_doFinalDash = false;
		m_dashPausedAt = 0;
        m_state = State.Filling;
		SpriteInstance spriteInstance;
        DashDurationBehaviour dashDurationBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<DashDurationBehaviour>(out spriteInstance);
		if (dashDurationBehaviour != null && spriteInstance != null)
		{
			spriteInstance.SetEffectActive(false);
		}
	}

    private void Event_StartRunning()
    {
		ResetState();
    }
    
    private void Event_EndRunning(PlayerStateWriter writer, string reason)
    {
       ResetState();           
    }

	private void Event_OnRevive()
    {
        if(m_doFinalDash)
        {
            ResetState();
			// ResetState cleared the final-dash flag, so it is set again before the instant
			// request to keep the restarted dash free of the sprite duration bonus.
			m_doFinalDash = true;
            RequestInstantDash();
        }
    }

	private void Event_ExitTunnel()
	{
		// Clears a pause as soon as the tunnel is left, instead of waiting for the check at the
		// top of Update.
		if(m_dashPausedAt > 0)
		{
			m_dashPausedAt = 0;					
			CameraStateMachine.Instance.SetState(CameraStates.Dashing);
		}
	}

	private void Event_StartTeamSwap()
	{
		if(IsDashing)
		{
			Team.Instance.CurrentCharacter.AnimationController.TriggerExitDashing();
		}
	}

	private void Event_TeamSwapCharacterSelected()
	{
		if(m_dashPausedAt > 0)
		{
			// Re-enters the dashing animation for the newly selected character only when the dash
			// is paused.
			Team.Instance.CurrentCharacter.AnimationController.TriggerEnterDashing();		
		}
	}
}

}	//Namespace
