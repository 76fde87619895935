/*
 * The player-controlled runner as a Unity component. At Start it picks its tuning parameters,
 * initialises its movement, collision, beam, animation and invincibility parts, and registers by
 * name for run, team-swap, tunnel and cutscene events; the Event_ methods carry the matching
 * names. It moves in one of two modes: the main track movement controller or the beam controller.
 * Track queries ask whichever is enabled, trying the main controller first. Each frame, unless
 * hibernating, Update counts down the power-up timers kept in a bit-flag set and then updates the
 * parts. Hits go through TakeSoftHit, and coroutines wait for a landing before awarding touchdown
 * score.
 */
using System.Collections;

using UnityEngine;

using SonicDash.Rings;
using SonicDash.Gameplay;
using SonicDash.FTUE;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Inventory;
using SonicDash.SpriteBehaviour;
using SonicDash.Objects;
using SonicDash.Sprites;
using SonicDash.Track;
using SonicDash.Utils;
using SonicDash.Player.Components;

namespace SonicDash.Player
{
	/// <summary>
	/// The player, controlling movement, animation, and communicating state to the game.
	/// </summary>
	public class Character : CharacterBase
	{
		/// Status flags for abilities.
		[System.Flags]
		private enum Flags
		{
			/// <summary>
			/// Each mode owns one bit of m_flags. Bit 0 is not assigned, so SmashMode is 2,
			/// MagnetMode 4, ShieldMode 8 and ScoreDoublerMode 16.
			/// </summary>
			SmashMode			= 1 << 1,
			MagnetMode			= 1 << 2,
			ShieldMode			= 1 << 3,
			ScoreDoublerMode	= 1 << 4,
		}

		/// <summary>
		/// Initialised in Start with this character. OnTriggerEnter forwards collisions to it only
		/// while CurrentTrack is not null.
		/// </summary>
		[SerializeField] private TrackCollisionController m_trackCollision = null;

		[SerializeField] private Invincibility m_invincibility = null;

		/// <summary>
		/// Hidden, together with colliders and shadow, on the frame hibernation begins, and shown
		/// again on the first non-hibernating Update.
		/// </summary>
		[SerializeField] private GameObject m_renderableGameObject = null;
		[SerializeField] private GameObject m_headBone = null;
		[SerializeField] private GameObject m_handBone = null;
		[SerializeField] private GameObject m_skeletonRoot = null;
		/// <summary>
		/// Destroyed and set to null in Start where projector shadows are unsupported, which is why
		/// every later use checks it for null.
		/// </summary>
		[SerializeField] private GameObject m_shadow = null;
		[SerializeField] private GameObject m_shieldObject = null;

		[SerializeField] private GameObject m_spriteTargetCenter = null;
		[SerializeField] private GameObject m_spriteTargetLeft = null;
		[SerializeField] private GameObject m_spriteTargetRight = null;

		[SerializeField] private NearMissController m_nearMissDetector = null;
		[SerializeField] private JumpDetectionController m_jumpDetector = null;

		/// <summary>
		/// Stays null until Start, so any parameter-backed property read before Start throws a
		/// NullReferenceException.
		/// </summary>
		private CharacterParameters	m_parameters	= null;

		/// <summary>
		/// Recorded in Update before the controllers' Update calls, so it is the position from
		/// before this Update's movement steps.
		/// </summary>
		private Vector3 m_previousPosition;

		/// <summary>
		/// Seconds remaining for each mode. UpdatePowerUpAbilities counts a timer down only while
		/// its flag is set, and the mode ends once the timer drops below zero.
		/// </summary>
		private float m_smashModeTimer;
		private float m_magnetModeTimer;
		private float m_shieldModeTimer;
		private float m_scoreDoublerModeTimer;

		/// <summary>
		/// Cleared to 0 in Event_StartRunning. This turns every mode off without calling the Set
		/// methods, so no expire animation or sprite-effect change happens there.
		/// </summary>
		private BitFlags32 m_flags = 0;

		[SerializeField] private EnerbeamController m_beamController			= new EnerbeamController();
		[SerializeField] private Color m_enerbeamWhipColour					= Color.white;

		public static float SpeedTimer { get; private set; }
		public TrackCollisionController TrackCollisionController { get { return m_trackCollision; } }

		public Invincibility Invincibility { get { return m_invincibility; } }

		public EnerbeamController EnerbeamController { get { return m_beamController; } }

		/// <summary>
		/// Always comes from the main controller, even while the beam is active, so speed and rail
		/// queries built on it ignore the beam.
		/// </summary>
		public TrackRunner TrackRunner { get { return m_MainTrackMovementController.TrackRunner; } }
		public string StateText { get { return m_MainTrackMovementController.StateName; } }

		public bool IsAlive { get; private set; }

		public GameObject HeadBone { get { return m_headBone; } }
		public GameObject HandBone { get { return m_handBone; } }
		public GameObject RenderableGameObject { get { return m_renderableGameObject; } }


		public GameObject SpriteTargetCenter { get { return m_spriteTargetCenter; } }
		public GameObject SpriteTargetLeft { get { return m_spriteTargetLeft; } }
		public GameObject SpriteTargetRight { get { return m_spriteTargetRight; } }

		public Color EnerbeamWhipColour { get { return m_enerbeamWhipColour; } }

		/// <summary>
		/// Reads the beam runner's current position and orientation into the two out parameters.
		/// </summary>
		public void GetEnerbeamTransform(
			out Vector3 enerbeamPosition,
			out Quaternion enerbeamRotation )
		{
			enerbeamPosition = m_beamController.Runner.m_position;
			enerbeamRotation = m_beamController.Runner.m_orientation;
		}

		public NearMissController NearMissDetector { get { return m_nearMissDetector; } }
		public JumpDetectionController JumpDetector { get { return m_jumpDetector; } }


		public float DashingChargePerRing { get { return m_parameters.m_dashingChargePerRing; } }
		public float DashDuration { get { return m_parameters.m_dashDuration; } }
		public float DashingSpeedMultiplier { get { return m_parameters.m_dashingSpeedMultiplier; } }

		public float EnerbeamHangingDistance	{ get { return m_beamController.EnerbeamHangingDistance; } }
		public float EnerbeamLaunchTime			{ get { return m_beamController.EnerbeamLaunchTime; } }
		public float EnerbeamInitialPullTime	{ get { return m_beamController.EnerbeamInitialPullTime; } }
		public float EnerbeamMaxAngle			{ get { return m_beamController.EnerbeamMaxAngle; } }
		

		/// <summary>
		/// Returns the number of revives this player currently has.
		/// </summary>
		public int MaxNumRevives( bool advert )
		{
			// Passing advert as true forces the free-revive product. Otherwise that product is
			// chosen only while the per-run FreeVideoRevive stat is above zero.
			bool hasFreeVideoReviveLeft = advert || (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.FreeVideoRevive_Run) > 0);
			string reviveCode = hasFreeVideoReviveLeft ? "Revive_UsedFreeRevive" : "Revive";
			VendorProduct reviveProduct = MonoSingleton<Vendor>.Instance.GetProduct(reviveCode);
			// The revive count is the number of cost entries on the chosen vendor product. A
			// product with three costs gives three revives.
			return reviveProduct.GetCostIndexCount();
		}
		
		
		public int MaxNumAdRevives { get { return m_parameters.m_numAdRevives; } }

		public float CooldownTimeBetweenNearMisses { get { return m_parameters.m_cooldownTimeBetweenNearMisses; } }

		public int GetReviveCost( int index )
		{
			// The bound comes from the vendor product, but the cost comes from
			// m_parameters.m_reviveCosts. With three revives, indexes 0 to 2 read that array, and
			// index 3 or -1 returns 0.
			if ((index >= 0) && (index < MaxNumRevives(false)))
			{
				return m_parameters.m_reviveCosts[index];
			}
			else
			{
				return 0;
			}
		}
		
		/// <summary>
		/// Gets the current track that SonicDash is traveling on.
		/// </summary>
		public Track.Track CurrentTrack
		{
			get
			{
				// The main controller wins when both are enabled. When neither is enabled the
				// result is null, which the trigger and clear-placeables code depend on.
				if ((m_MainTrackMovementController != null) && m_MainTrackMovementController.Enabled)
				{
					return m_MainTrackMovementController.TrackRunner.GetCurrentTrack();
				}
				if ((m_beamController != null) && m_beamController.Enabled)
				{
					return m_beamController.GetCurrentTrack();
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the current segment that SonicDash is traveling on.
		/// </summary>
		public TrackSegment CurrentSegment
		{
			get
			{
				if ((m_MainTrackMovementController != null) && m_MainTrackMovementController.Enabled)
				{
					return m_MainTrackMovementController.TrackRunner.GetCurrentSegment();
				}
				if ( (m_beamController != null) && m_beamController.Enabled)
				{
					return m_beamController.GetCurrentSegment();
				}
				return null;
			}
		}

		/// <summary>
		/// Matches CurrentSegment while a controller is enabled. When neither is enabled, it still
		/// asks the disabled controllers, main first, so a segment can be reported between modes.
		/// </summary>
		public TrackSegment LastKnownSegment
		{
			get
			{
				if ((m_MainTrackMovementController != null) && m_MainTrackMovementController.Enabled)
				{
					return m_MainTrackMovementController.TrackRunner.GetCurrentSegment();
				}
				if( m_beamController != null && m_beamController.Enabled)
				{
					return m_beamController.GetCurrentSegment();
				}


				// No current segment, one of these may be valid
				if (m_MainTrackMovementController != null )
				{
					return m_MainTrackMovementController.TrackRunner.GetCurrentSegment();
				}

				if ( m_beamController != null )
				{
					return m_beamController.GetCurrentSegment();
				}
				return null;
			}//end get
		}//end LastKnownSegment



		/// <summary>
		/// Gets the current piece that SonicDash is traveling on.
		/// </summary>
		public TrackPiece CurrentPiece
		{
			get
			{
				if ((m_MainTrackMovementController != null) && m_MainTrackMovementController.Enabled)
				{
					return m_MainTrackMovementController.TrackRunner.GetCurrentPiece();
				}
				if ((m_beamController != null) && m_beamController.Enabled)
				{
					return m_beamController.GetCurrentPiece();
				}
				return null;
			}
		}


		/// <summary>
		/// Gets the target piece that SonicDash is heading towards.
		/// </summary>
		public TrackPiece TargetPiece
		{
			get
			{
				if ((m_MainTrackMovementController != null) && m_MainTrackMovementController.Enabled)
				{
					return m_MainTrackMovementController.TrackRunner.GetTargetPiece();
				}
				// The beam has no separate target, so its current piece is returned as the target.
				if ((m_beamController != null) && m_beamController.Enabled)
				{
					return m_beamController.GetCurrentPiece();
				}
				return null;
			}
		}

		/// <summary>
		/// Returns the current lane, if one can be found.
		/// </summary>
		public TrackPiece.Lane? CurrentLane
		{
			get
			{
				if ((m_MainTrackMovementController != null) && m_MainTrackMovementController.Enabled)
				{
					return m_MainTrackMovementController.TrackRunner.GetCurrentLane();
				}
				// The beam has no lanes, so it always reports Middle. Null means neither
				// controller is enabled.
				if ((m_beamController != null) && m_beamController.Enabled)
				{
					return TrackPiece.Lane.Middle;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the progress through the current segment between 0 and 1.
		/// </summary>
		public float CurrentSegmentProgression
		{
			get
			{
				if ((m_MainTrackMovementController != null) && m_MainTrackMovementController.Enabled)
				{
					return m_MainTrackMovementController.TrackRunner.SplineProgress;
				}
				if ((m_beamController != null) && m_beamController.Enabled)
				{
					return m_beamController.SplineProgress;
				}
				// Falls back to 0 when no controller is enabled.
				return 0.0f;
			}
		}

		public Vector3 CurrentPosition { get { return transform.position; } }
		public Vector3 PreviousPosition { get { return m_previousPosition; } }
		public float VariableGapProportionOfTotalJumpDistance { get { return m_parameters.m_variableGapProportionOfTotalJumpDistance; } }
		public float JumpTimeLength { get { return m_MainTrackMovementController.JumpTimeLength; } }
		public float JumpHeight { get { return m_MainTrackMovementController.JumpHeight; } }
		public float SpringJumpHeight { get { return m_MainTrackMovementController.SpringJumpHeight; } }

		public float CurrentBaseSpeed { get { return TrackRunner.CurrentSpeed; } }
		/// <summary>
		/// Base speed scaled by the controller's multiplier. For example, a base of 20 and a
		/// multiplier of 1.5 give 30.
		/// </summary>
		public float CurrentActualSpeed { get { return TrackRunner.CurrentSpeed * MainTrackMovementController.SpeedMultiplier; } }


		/// <summary>
		/// Gets the character's visual representation into the correct state to 'run'.
		/// </summary>
		public void SetActive( bool active )
		{
			// When activated, the runner rejoins the middle lane at the rigidbody position of the
			// character Team reports as current, and its swap controller is switched off.
			base.SetActive( active );
			AnimationController.Enabled = active;
			MainTrackMovementController.Enabled = active;
			if (active)
			{
				Character finishedSwapper = MonoSingleton<Team>.Instance.CurrentCharacter;
				
				MainTrackMovementController.RejoinTrack(finishedSwapper.CharacterRigidBody.position, TrackPiece.Lane.Middle);
				m_characterSwapController.Deactivate();
			}
		}

		public void RemoveMainTrackMovementController( Track.Track.Type destinationLevel )
		{
			// Leaves neither movement controller enabled, so track queries return null or 0 until
			// one is switched back on.
			m_MainTrackMovementController.Enabled = false;
			DisableBeamController();
		}

		public void MoveToBeam()
		{
			// The main controller is disabled first so that track queries switch to the beam. Then
			// the beam is hung on the Enerbeam track.
			m_MainTrackMovementController.Enabled = false;
			EnableBeamController();
			m_beamController.SetUpHanger( TracksManager.Instance.GetTrack( Track.Track.Type.Enerbeam ) );
			// The tutorial page shows only when the parameters name one and the first-time flow
			// still wants it. EnerbeamFinished hides it and marks it complete.
			if( m_parameters.m_enerbeamTutorialPage != OverlayPageIdentifier.none && FTUEManager.Instance.ShowEnerbeamTutorial )
			{
				OverlaySystem.Instance.ShowPage( m_parameters.m_enerbeamTutorialPage );
			}

			TracksManager.Instance.RemovePlaceablesNearEndOfEnerbeam();
		}

		public int CalcEnerbeamTrackLength()
		{
			return m_beamController.CalcEnerbeamTrackLength();
		}

		/// <summary>
		/// Returns if the player is over a gap.
		/// </summary>
		/// <returns></returns>
		public bool isOverGap()
		{
			// Debug invincibility or disabled input always reports no gap, so the runner cannot
			// fall.
			if (m_parameters.m_debugInvincible || !EnableInput)
			{
				return false;
			}
			else
			{
				return TrackRunner.isOverGap();
			}
		}

		/// <summary>
		/// Returns if the player is in the air.
		/// </summary>
		/// <returns></returns>
		public bool isInAir()
		{
			// True while jumping or in the falling state. WaitForRejoinTrack polls this to detect
			// a landing.
			return m_MainTrackMovementController.IsJumping || m_MainTrackMovementController.IsFallingState;
		}

		/// <summary>
		/// Returns if the player is on the rails.
		/// </summary>
		/// <returns></returns>
		public bool isOnRails()
		{
			// Uses the main track runner whatever mode is active, and reports false when it has no
			// current piece.
			if (TrackRunner.GetCurrentPiece() != null)
			{
				return TrackRunner.GetCurrentPiece().IsRail;
			}
			return false;
		}

		/// <summary>
		/// True only while the beam controller exists and is enabled.
		/// </summary>
		public bool isOnEnerbeam()
		{
			if( m_beamController != null )
			{
				return m_beamController.Enabled;
			}
			return false;
		}


		/// <summary>
		/// Seeks out any obstacles and banishes them to allow a clean recover after a dash.
		/// </summary>
		public void ClearPlaceablesAfterDash()
		{
			// Banishes placeables within the dash clear distance of the runner in every segment of
			// the current track. CurrentTrack is read on each pass, so a controller must be
			// enabled or the null track throws.
			for (int i = 0; i < CurrentTrack.m_segments.Count; i++)
			{
				CurrentTrack.BanishPlaceablesAround(CurrentTrack.m_segments[i], CurrentPosition, m_parameters.m_dashEndClearDistance, true, true);
			}
		}

		public void ClearPlaceablesAfterRevive()
		{
			// Same sweep as after a dash, but uses the after-revive clear distance.
			for (int i = 0; i < CurrentTrack.m_segments.Count; i++)
			{
				CurrentTrack.BanishPlaceablesAround(CurrentTrack.m_segments[i], CurrentPosition, m_parameters.m_afterReviveClearDistance, true, true);
			}
		}

		/// <summary>
		/// Does the character have a power up that protect it against threats?
		/// </summary>
		/// <param name="obstacle"></param>
		/// <returns></returns>
		public bool ProtectedAgainst( TrackObstacle.Type obstacle )
		{
			// Mines map to Mine and traps to Spike. Every other obstacle type stays None.
			ProtectionAbility.ThreatType type = ProtectionAbility.ThreatType.None;
			if( obstacle == TrackObstacle.Type.Mine )
			{
				type = ProtectionAbility.ThreatType.Mine;
			}
			if( obstacle == TrackObstacle.Type.Trap )
			{
				type = ProtectionAbility.ThreatType.Spike;
			}

			return ProtectedAgainst( type );
		}

		/// <summary>
		/// Does the character have a power up that protect it against threats?
		/// </summary>
		/// <param name="enemy">Specific enemy which the player has hit.</param>
		/// <returns></returns>
		public bool ProtectedAgainst( Enemy enemy )
		{
			ProtectionAbility.ThreatType type = ProtectionAbility.ThreatType.None;
			// Both bee kinds share the BuzzBomber threat. Unlisted kinds map to None.
			switch( enemy.m_kind )
			{
				case Enemy.Kind.MotoBug:
					type = ProtectionAbility.ThreatType.MotoBug;
					break;
				case Enemy.Kind.Bee:
				case Enemy.Kind.BeeWithAttack:
					type = ProtectionAbility.ThreatType.BuzzBomber;
					break;
				case Enemy.Kind.Crab:
					type = ProtectionAbility.ThreatType.Crabmeat;
					break;

				default:
					type = ProtectionAbility.ThreatType.None;
					break;
			}

			return ProtectedAgainst( type );
		}

		/// <summary>
		/// Does the character have a power up that will protect it against this threat?
		/// </summary>
		/// <param name="threat"></param>
		/// <returns></returns>
		public bool ProtectedAgainst( ProtectionAbility.ThreatType threat )
		{
			// None is never protected against.
			if ( threat == ProtectionAbility.ThreatType.None )
			{
				return false;
			}

			// Not yet working.
			return false;
		}

		private void Start()
		{
			// A parameter override found on this object or its children takes precedence over the
			// shared default parameters.
			CharacterParametersOverride parameterOverrides = GetComponentInChildren<CharacterParametersOverride>();
			m_parameters = parameterOverrides == null
				? MonoSingleton<CharacterDefaultParameters>.Instance.m_characterParameters
				: parameterOverrides.m_characterParameters;

			// The rigidbody and its interpolation setting are set before base.Start runs.
			m_rigidBody = GetComponent<Rigidbody>();
			m_rigidBody.interpolation = m_parameters.m_rigidbodyInterpolation;

			base.Start();

			// Both movement controllers get the same speed descriptor. Event_StartRunning
			// reinitialises the beam with a fresh one at each run.
			m_MainTrackMovementController.Initialise(this, TrackResourcesManager.Instance.GetSpeedDescriptor());
			m_trackCollision.Initialise(this);
			m_beamController.Initialise( this, TrackResourcesManager.Instance.GetSpeedDescriptor() );
			m_animationController.Initialise(this);
			m_invincibility.Initialise( this );

			HLEventDispatch.RegisterInterest("ResetRunning", this);
			// StartRunning is registered with Highest priority and EndRunning with Lowest. The
			// other events use the default.
			HLEventDispatch.RegisterInterest("StartRunning", this, HLEventDispatch.Priority.Highest);
			HLEventDispatch.RegisterInterest("EndRunning", this, HLEventDispatch.Priority.Lowest);
			HLEventDispatch.RegisterInterest("FinishTeamSwap", this);
			HLEventDispatch.RegisterInterest("EnterTunnel", this);
			HLEventDispatch.RegisterInterest("ExitTunnel", this);
			HLEventDispatch.RegisterInterest("ResetToOrigin", this);
			HLEventDispatch.RegisterInterest("CutsceneFinished", this);
			HLEventDispatch.RegisterInterest("TeamSwapCharacterSelected", this);
			HLEventDispatch.RegisterInterest("EndTeamSwap", this);

			// the projected shadow was added too late, and the rig isn't setup to include it
			// so we turn it off here when not supported
			if (!SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.CharacterProjectorShadows)
				&& m_shadow != null)
			{
				UnityEngine.Object.Destroy(m_shadow);
				m_shadow = null;
			}
		}

		/// <summary>
		/// Shuts the beam down, then removes every event registration this object made so the
		/// dispatcher stops targeting it.
		/// </summary>
		private void OnDestroy()
		{
			m_beamController.Shutdown();
			HLEventDispatch.UnregisterAllInterests(this);
		}


		private void FixedUpdate()
		{
			// Hibernating characters skip physics-step movement entirely.
			if( Hibernate )
			{
				return;
			}
			if (m_MainTrackMovementController != null)
			{
				m_MainTrackMovementController.FixedUpdate(TimeDelta.Delta);
			}

			if (m_beamController != null)
			{
				m_beamController.FixedUpdate(TimeDelta.Delta);
			}
		}

		private void Update()
		{
			if( Hibernate )
			{
				// hide the renderer so ghosts track can remove them behind they transform
				if (m_renderableGameObject != null && m_renderableGameObject.activeSelf)
				{
					m_renderableGameObject.SetActive(false);
					// we also want the physics colliders disabled because they're not in a valid position
					m_trackCollision.DisableAllColliders();
					if (m_shadow != null)
					{
						m_shadow.SetActive(false);
					}
				}
				return;
			}
			else if (m_renderableGameObject != null && !m_renderableGameObject.activeSelf)
			{
				m_renderableGameObject.SetActive(true);
				// On waking, only the standard collider is re-enabled, not every collider that was
				// disabled.
				m_trackCollision.EnableStandardCollider();
				if (m_shadow != null)
				{
					m_shadow.SetActive(true);
				}
			}
			
			m_previousPosition = transform.position;

			// Checked every frame, and only when the ability-levels singleton exists in the scene.
			if (CharacterAbilityLevels.Instance != null)
			{
				// We have to do this here because the client needs to subscribe to the ability changed event, and not all scenes where the client is alive
				CharacterAbilityLevels.Instance.CheckAbilityStatus(m_animationController, m_characterDefineType);
			}

			// Power-up timers are updated before movement, invincibility, beam and animation, in
			// that order.
			UpdatePowerUpAbilities();

			if (m_MainTrackMovementController != null)
			{
				m_MainTrackMovementController.Update(TimeDelta.Delta);
			}

			if (m_invincibility != null)
			{
				m_invincibility.Update( TimeDelta.Delta );
			}

			if (m_beamController != null)
			{
				m_beamController.Update(TimeDelta.Delta);
			}

			if (m_animationController != null)
			{
				m_animationController.Update();
			}
		}

		private void LateUpdate()
		{
			if ( m_beamController != null )
			{
				m_beamController.LateUpdate();
			}
		}

		/// <summary>
		/// Handles any update functions for any ability that is time-limited based off tokens.
		/// </summary> 
		private void UpdatePowerUpAbilities()
		{
			// Only the magnet posts an event when it ends. A timer of exactly 0 ends only on a
			// later frame, once it goes negative. Timers count with Time.deltaTime, not the
			// TimeDelta.Delta the controllers receive.
			if (IsInMagnetMode())
			{
				m_magnetModeTimer -= Time.deltaTime;
				if (m_magnetModeTimer < 0.0f)
				{
					SetMagnetMode(false, Magnetizer.MagneticObject.All);
					HLEventDispatch.GenerateEvent("OnMagnetEnded");
				}
			}
			if (m_flags.isSet((int)Flags.SmashMode))
			{
				m_smashModeTimer -= Time.deltaTime;
				if (m_smashModeTimer < 0.0f)
				{
					SetSmashMode(false);
				}
			}
			if (m_flags.isSet((int)Flags.ShieldMode))
			{
				m_shieldModeTimer -= Time.deltaTime;
				if (m_shieldModeTimer < 0.0f)
				{
					SetShieldMode(false);
				}
			}
			if (m_flags.isSet((int)Flags.ScoreDoublerMode))
			{
				m_scoreDoublerModeTimer -= Time.deltaTime;
				if (m_scoreDoublerModeTimer < 0.0f)
				{
					SetScoreDoublerMode(false);
				}
			}
		}

		/// <summary>
		/// Ruthlessly kill the player. Gotta go fast...
		/// </summary>
		public void KillPlayer()
		{
			// IsAlive is cleared before EndRunning is raised, so listeners see a dead runner. The
			// writer is disposed once dispatch returns.
			IsAlive = false;

			PlayerStats.Instance.ResetStat(PlayerStats.Stat.DamageAvoidedDistance_Run);

			using (PlayerStateWriter writer = new PlayerStateWriter("End of Run"))
			{
				HLEventDispatch.GenerateEvent("EndRunning", writer, "Completed");
			}
		}

		/// <summary>
		/// Raises the death event without changing IsAlive or ending the run.
		/// </summary>
		public void GenerateOnPlayerDeathEvent()
		{
			PlayerStats.Instance.ResetStat(PlayerStats.Stat.DamageAvoidedDistance_Run);

			using (PlayerStateWriter writer = new PlayerStateWriter("OnPlayerDeath"))
			{
				HLEventDispatch.GenerateEvent("OnPlayerDeath", writer);
			}
		}

		/// <summary>
		/// Ring losses burst from the skeleton root's transform.
		/// </summary>
		public Transform GetRingExplosionPosition()
		{
			return m_skeletonRoot.transform;
		}

		/// <summary>
		/// Change the logical state of the player into something less productive.
		/// </summary>
		private void DoStumble()
		{
			// Grants invincibility and plays the stumble. Invincibility's own update decides when
			// it ends.
			m_invincibility.Invincible = true;
			m_animationController.TriggerStumble();
		}

		/// <summary>
		/// Respawn the player.
		/// </summary>
		public void Revive()
		{
			// Zeroing the timers leaves the flags set, so the next UpdatePowerUpAbilities takes
			// each active mode below zero and ends it through its Set method. The smash timer is
			// left as it is.
			PlayerStats.Instance.ResetStat(PlayerStats.Stat.DamageAvoidedDistance_Run);
			m_invincibility.Invincible = true;
			m_invincibility.JustRespawned = true;
			m_MainTrackMovementController.SetReviveCountDown();

			// Reset powerup timers to make sure things work when power up switch back on again.
			m_magnetModeTimer = 0;
			m_shieldModeTimer = 0;
			m_scoreDoublerModeTimer = 0;
		}

		/// <summary>
		/// Respond to a light damage event, causing a non-fatal hit to our character.
		/// </summary>
		public void TakeSoftHit( bool tripForwardIfDeath )
		{
			PlayerStats.Instance.ResetStat(PlayerStats.Stat.DamageAvoidedDistance_Run);

			// Shields destroy on impact.
			if (IsInShieldMode())
			{
				// The shield stays up until its shortened timer runs out, so it does not vanish on
				// this frame.
				BreakShield();
				DoStumble();
			}
			// Survive the hit, but lose the held rings.
			else if (Scoring.Instance.CurrentHeldRings > 0)
			{
				// Ring loss uses the held count before ResetCurrentHeldRings clears it, so this
				// order is required.
				DoStumble();

				// Tell the ring giving module to lose our Rings.
				RingExplosion.Instance.TriggerRingLoss(Scoring.Instance.CurrentHeldRings);

				// Kill our combo.
				if (!UnbreakableComboController.Instance.CharacterHasUnbreakableCombo(m_characterDefineType))
				{
					Combo.Instance.BreakCombo();
				}
				else if (Combo.Instance.ComboCount > 0)
				{
					// Plays the protected-combo animation on the character Team reports as
					// current, not necessarily this one.
					Team.Instance.CurrentCharacter.AnimationController.ProtectedCombo();
					OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_combo_protected);
				}

				SpriteInstance spriteIn;
				BankDroppedRingsBehaviour sis = SpriteInventory.Instance.GetEquippedBehaviour<BankDroppedRingsBehaviour>(out spriteIn);
				if (sis)
				{
					// Banked rings are truncated toward zero. For example, 40 rings at a 0.25
					// multiplier bank 10, while 3 rings give 0.75, which becomes 0, so nothing is
					// banked and no pop-up appears.
					int NumRingsToBank = (int)((float)Scoring.Instance.CurrentHeldRings * sis.GetMultiplier(spriteIn, false));

					if (NumRingsToBank != 0)
					{
						Scoring.Instance.BankRingsAmount(NumRingsToBank);

						spriteIn.SetEffectActive(true);
						// Show pop-up.
						OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.sprite_ingame_feedback, delegate (OverlayPage page)
						{
							// The page callback casts the shown page to SpriteBehaviourOverlay and
							// uses the captured sprite and banked count.
							SpriteBehaviourOverlay sisInfoHolder = (SpriteBehaviourOverlay)page;
							sisInfoHolder.SetUpRingsBankedOverlay(spriteIn.DisplayImage, spriteIn.Parent.PrimaryColour, NumRingsToBank);

						});
					}
				}

				Scoring.Instance.ResetCurrentHeldRings();

			}
			// Take the hit.
			else
			{
				// With no shield and no held rings, the hit is fatal. The flag is passed on to
				// choose how the death plays.
				m_MainTrackMovementController.TriggerDeathState(tripForwardIfDeath);
			}
		}

		public bool IsDebugInvincible()
		{
			return m_parameters.m_debugInvincible;
		}

		public void SetShieldActive(bool active)
		{
			if (m_shieldObject)
			{
				m_shieldObject.SetActive(active);
			}
		}

		private void OnDrawGizmos()
		{
			// Skipped for orthographic cameras. The runner gizmos are drawn only in play mode
			// after two seconds of real time.
			if (UnityEngine.Camera.current.orthographic)
				return;

			if (this.TrackRunner == null)
				return;

			if (Application.isPlaying && Time.realtimeSinceStartup > 2f)
			{
				this.TrackRunner.DrawGizmos();
			}

			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(transform.position, 0.1f);
		}

		private void Event_ResetToOrigin(Matrix4x4 resetTransform)
		{
            // Pre-multiplying applies the reset in world space. A reset translating by -1000 on z
            // moves a runner at z 1000 to z 0.
            Matrix4x4 m1 = resetTransform * this.transform.localToWorldMatrix;

            this.transform.position = Vector3Extensions.ExtractTranslationFromMatrix(ref m1);

            this.transform.rotation = QuaternionExtensions.ExtractRotationFromMatrix(ref m1);

            MainTrackMovementController.ResetToOrigin( resetTransform );

			// After the controller is reset, the track runner recomputes its place on the track
			// from the moved position.
			m_MainTrackMovementController.TrackRunner.RecalculatePosition( transform.position );
		}

		private void Event_ResetRunning()
		{
			m_beamController.Reset();
		}

		private void Event_StartRunning()
		{
			// Each run starts at the origin with every power-up mode off and the parts reset.
			transform.position = Vector3.zero;
			transform.rotation = Quaternion.identity;
			m_flags = 0;
			TrackPiece.Lane startLane = MonoSingleton<Team>.Instance.getStartLane(this);

			m_MainTrackMovementController.Reset(Vector3.zero, startLane, TrackResourcesManager.Instance.GetSpeedDescriptor());
			m_trackCollision.Reset();
			m_beamController.Initialise(this, TrackResourcesManager.Instance.GetSpeedDescriptor());
			m_animationController.Reset();
			m_invincibility.Reset();
			m_characterSwapController.Deactivate();

			EnableInput = true;
			IsAlive = true;

			// Only the character starting in the middle lane is shown and driven. The others
			// hibernate, which hides them and skips their updates.
			Hibernate = (startLane != TrackPiece.Lane.Middle);

			m_renderableGameObject.transform.position = Vector3.zero;

			SetShieldActive(false);

			BonusReviveController.Instance.Reset( GetCharacterType() );
		}

		private void Event_EndRunning(PlayerStateWriter writer, string reason)
		{
			// Both movement controllers are turned off at the end of a run.
			m_MainTrackMovementController.Enabled = false;
			DisableBeamController();
			m_animationController.Reset();

			// Reset powerup timers to make sure things work when power up switch back on again.
			m_magnetModeTimer = 0;
			m_shieldModeTimer = 0;
			m_scoreDoublerModeTimer = 0;
		}

		private void Event_FinishTeamSwap()
		{
			EnableInput = true;
			// Restores input and speed growth once a team swap completes.
			m_MainTrackMovementController.TrackRunner.IncreaseSpeed = true;
		}

		private void Event_EnterTunnel()
		{
			m_animationController.EnterTunnel();
		}

		private void Event_ExitTunnel()
		{
			m_animationController.ExitTunnel();
		}

		private void Event_CutsceneFinished()
		{
			// Finishing the cutscene and selecting a team-swap character both take the runner out
			// of the intro.
			m_MainTrackMovementController.TriggerLeaveIntro();
		}

		private void Event_TeamSwapCharacterSelected()
		{
			m_MainTrackMovementController.TriggerLeaveIntro();
		}

		private void Event_EndTeamSwap()
		{
			IsAlive = true;
		}

		private void SplinePoolTraversalFinished()
		{
			// Starts rail grinding once the spline traversal completes.
			m_MainTrackMovementController.TriggerRailGrinding();
		}

		private void DirectionalSpringTraversalFinished()
		{
			// The main controller is re-enabled and the beam turned off before the runner's track
			// position is recomputed.
			m_MainTrackMovementController.Enabled = true;
			DisableBeamController();
			// The track runner picks up where the spring put the runner, in the lane nearest to it.
			m_MainTrackMovementController.TrackRunner.RecalculatePosition(m_MainTrackMovementController.TrackRunner.GetCurrentTrack(), transform.position, TrackPiece.Lane.Any);
		}

		public void EnerbeamFinished()
		{
			// The main controller is re-enabled, then set falling before it rejoins the track at
			// the runner's current position in any lane.
			m_MainTrackMovementController.Enabled = true;
			DisableBeamController();
			m_MainTrackMovementController.TriggerFalling();
			m_MainTrackMovementController.RejoinTrack(transform.position, TrackPiece.Lane.Any);
			if (FTUEManager.Instance.ShowEnerbeamTutorial)
			{
				OverlaySystem.Instance.HidePage(m_parameters.m_enerbeamTutorialPage);
			}
			// Marks the tutorial complete whether or not its page was shown. The coroutine then
			// waits for the landing.
			FTUEManager.Instance.CompleteEnerbeamTutorial();
			StartCoroutine(WaitForRejoinTrack());
		}

		public void EnterHighRails()
		{
			StartCoroutine(WaitForEnterRails());
		}

		/// <summary>
		/// Runs in two phases: first it waits each frame until the runner reaches rails, then until
		/// it leaves them. Only then does it start waiting for the landing.
		/// </summary>
		private IEnumerator WaitForEnterRails()
		{
			while (!isOnRails())
			{
				yield return null;
			}

			while (isOnRails())
			{
				yield return null;
			}

			StartCoroutine(WaitForRejoinTrack());
		}

		private IEnumerator WaitForRejoinTrack()
		{
			// The 0.1-second wait comes before the first isInAir check, so a landing is counted
			// only after that delay.
			yield return new WaitForSeconds(.1f);
			while (isInAir())
			{
				yield return null;
			}

			// A landing adds one touchdown to the score and turns the clouds off.
			Scoring.Instance.AddScore(Scoring.ScoreCriteria.Touchdown, 1);
			LightingManager.Instance.SetCloudsActive(false);
		}

		private void EnableBeamController()
		{
			// Gyro input is requested whenever the beam is enabled and released in
			// DisableBeamController, keeping the two in step.
			m_beamController.Enabled = true;
			SimpleGestureMonitor.Instance.RequestGyroEnabled();
		}

		private void DisableBeamController()
		{
			m_beamController.Enabled = false;
			SimpleGestureMonitor.Instance.RequestGyroDisabled();
		}

		private void OnTriggerEnter(Collider collider)
		{
			if (CurrentTrack != null)
			{
				m_trackCollision.OnTriggerEnter(collider);
			}
		}

		public void SetMagnetMode(bool activate, Magnetizer.MagneticObject magnetType)
		{
			float addedTime = 0.0f;

			// has an appropriate sprite? magnet all or magnet rings
			if (magnetType == Magnetizer.MagneticObject.Rings || magnetType == Magnetizer.MagneticObject.All)
			{
				SpriteInstance spriteIn;
				RingMagnetDurationBehaviour rmdb = SpriteInventory.Instance.GetEquippedBehaviour<RingMagnetDurationBehaviour>(out spriteIn);

				if (rmdb)
				{
					addedTime = rmdb.GetExtraDuration(spriteIn, false);
					spriteIn.SetEffectActive(activate);
				}
			}

			m_flags.set((int)Flags.MagnetMode, activate);
			if (activate)
			{
				AnimationController.MagnetCollect();
				HLEventDispatch.GenerateEvent("OnMagnetActivated", magnetType);
                // Duration is the base plus the sprite bonus. For example, a base of 10 and an
                // extra 5 give 15 seconds.
                m_magnetModeTimer = m_parameters.m_magnetModeDuration + addedTime;

            }
            else
			{
				// Turning off leaves the timer as it is. UpdatePowerUpAbilities ignores it while
				// the flag is clear.
				AnimationController.MagnetExpire();
			}
		}

		public void SetShieldMode(bool activate)
		{
			float addedTime = 0.0f;

			SpriteInstance spriteIn;
			// The shield sprite's effect follows activate both ways. Its extra duration is used
			// only when activating.
			ShieldDurationBehaviour sdb = SpriteInventory.Instance.GetEquippedBehaviour<ShieldDurationBehaviour>(out spriteIn);
			if (sdb)
			{
				spriteIn.SetEffectActive(activate);
				addedTime = sdb.GetExtraDuration(spriteIn, false);
			}

			m_flags.set((int)Flags.ShieldMode, activate);
			// The shield object is shown or hidden together with the flag.
			SetShieldActive(activate);
			if (activate)
			{
				AnimationController.ShieldCollect();
				m_shieldModeTimer = m_parameters.m_shieldModeDuration + addedTime;
			}
			else
			{
				AnimationController.ShieldExpire();
			}
		}

		public void BreakShield()
		{
			// Shortens but never lengthens the shield. A timer of 8 with a break time of 0.5
			// becomes 0.5, while 0.2 stays 0.2.
			m_shieldModeTimer = Mathf.Min(m_shieldModeTimer, m_parameters.m_shieldBreakTime);
		}

		public void SetScoreDoublerMode(bool activate)
		{
			float addedTime = 0.0f;

			SpriteInstance spriteIn;
			TwoTimesMultiplierDurationBehaviour ttmdb = SpriteInventory.Instance.GetEquippedBehaviour<TwoTimesMultiplierDurationBehaviour>(out spriteIn);
			if (ttmdb)
			{
				spriteIn.SetEffectActive(activate);
				// The value from GetDurationFactor is added to the base duration in seconds, like
				// the other modes' extra durations.
				addedTime = ttmdb.GetDurationFactor(spriteIn, false);
			}

			m_flags.set(((int)Flags.ScoreDoublerMode), activate);
			if (activate)
			{
				AnimationController.ScoreDoublerCollect();
				m_scoreDoublerModeTimer = m_parameters.m_scoreDoublerModeDuration + addedTime;
			}
			else
			{
				AnimationController.ScoreDoublerExpire();
			}
		}


		/// <summary>
		/// In smash mode the runner breaks through what it hits instead of being hurt, for the
		/// smash mode time.
		/// </summary>
		public void SetSmashMode(bool activate)
		{
			// Smash mode has no sprite bonus and no animations. Turning it off leaves its timer
			// unchanged.
			m_flags.set((int)Flags.SmashMode, activate);
			if (activate)
			{
				m_smashModeTimer = m_parameters.m_smashModeDuration;
			}
		}

		public bool IsInSmashMode()
		{
			return m_flags.isSet((int)Flags.SmashMode);
		}

		public bool IsInMagnetMode()
		{
			return m_flags.isSet((int)Flags.MagnetMode);
		}

		public bool IsInShieldMode()
		{
			return m_flags.isSet((int)Flags.ShieldMode);
		}

		public bool IsInScoreDoublerMode()
		{
			return m_flags.isSet((int)Flags.ScoreDoublerMode);
		}
	}
}
