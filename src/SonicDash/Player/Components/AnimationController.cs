/*
 * Drives one or more Animators for a character by writing each named parameter to every non-null
 * Animator in its list at once. Initialise picks the tuning parameters, stores the character,
 * enables the controller and resets the animators. Update then derives a lean value from lane
 * changes on each call, switches the track-type bools and feeds a pitch-scaled speed. The public
 * Enter/Exit, Trigger and Collect/Expire methods are thin wrappers that map game events onto
 * animator bools, triggers and floats through SetBool, SetTrigger and SetFloat.
 */
using UnityEngine;
using System.Collections.Generic;
using SonicDash.Player;

namespace SonicDash.Player.Components
{
    [System.Serializable]
    public class AnimationController
    {
        /// <summary>
        /// Which track surface the character is on; each value maps to one of the EnableTrack,
        /// EnableRails and EnableBeam bools.
        /// </summary>
        private enum TrackType
        {
            Main = 0,
            Rails,
            Enerbeam
        }

        /// <summary>
        /// Last track type written, so SetTrackType only touches the animators on a change. Because
        /// it starts at Main, a first Main frame writes nothing and the animators keep their own
        /// defaults.
        /// </summary>
        private TrackType m_currentTrackType = TrackType.Main;

		Character			m_character				= null;
        AnimationControllerParameters m_parameters   = null;


        /// <summary>
        /// Last ability level sent, letting UpgradableAbilityLevel skip repeat writes.
        /// </summary>
        float m_abilityLevel                        = 0.0f;

        #region Constants
        /// <summary>
        /// Parameter names are hashed once per instance, so every write uses the int overload
        /// rather than hashing a string on each call.
        /// </summary>
        int m_reset							        = Animator.StringToHash("On_Reset");
        int m_jumpHash						        = Animator.StringToHash("Enable_Jump");		
        int m_speedHash						        = Animator.StringToHash("Speed_Value");	
        int m_rollHash						        = Animator.StringToHash("Enable_Roll");	
        int m_rollTriggerHash				        = Animator.StringToHash("On_Roll"); 
        int m_rollPFXHash					        = Animator.StringToHash("On_Roll_PFX"); 
        int m_rollStartHash					        = Animator.StringToHash("On_RollStart_PFX");
        int m_directionHash					        = Animator.StringToHash("Direction_Value");
        int m_landHash						        = Animator.StringToHash("On_Land");
        int m_slamHash						        = Animator.StringToHash("On_Slam");
        int m_slamEndHash					        = Animator.StringToHash("On_SlamEnd");
        int m_deathRebound					        = Animator.StringToHash("On_Death_Rebound");
        int m_deathFinish					        = Animator.StringToHash("On_Death");	
        int m_onRevive						        = Animator.StringToHash("On_Revive");	
        int m_deathTrip						        = Animator.StringToHash("On_Death_Trip");	
        int m_railGlide						        = Animator.StringToHash("Enable_Grind");
        int m_celebrate						        = Animator.StringToHash("On_Celebrate");
        int m_falling						        = Animator.StringToHash("Falling_Value");
        int m_onGoingToRails				        = Animator.StringToHash("On_GoingToRails");
        int m_railsHop						        = Animator.StringToHash("On_Rail_Hop");
        int m_smashMode						        = Animator.StringToHash("On_Dash_Kill");
        int m_rewind						        = Animator.StringToHash("Rewind");
        int m_railJump						        = Animator.StringToHash("Enable_Rail_Jump");
        int m_stumble						        = Animator.StringToHash("On_Stumble");
        int m_springJump					        = Animator.StringToHash("Spring_Jump_Value");
        int m_springToGround 				        = Animator.StringToHash("Enable_Spring_To_Ground");
        int m_onRunIntoGap					        = Animator.StringToHash("On_Run_Into_Gap");
        int m_intro							        = Animator.StringToHash("On_Intro");	
        int m_introShort					        = Animator.StringToHash("On_Intro_Short");
        int m_enterDashing					        = Animator.StringToHash("On_EnterDashing");
        int m_exitDashing					        = Animator.StringToHash("On_ExitDashing");
        int m_dashing						        = Animator.StringToHash("Enable_Dashing");
        int m_dashingEnding					        = Animator.StringToHash("Enable_DashingEnding");
        int m_protectedCombo				        = Animator.StringToHash("On_Protected_Combo");
        int m_transitionRun					        = Animator.StringToHash("Enable_Transition_Run");
        int m_killMotoBug					        = Animator.StringToHash("On_Kill_MotoBug");
        int m_killCrab						        = Animator.StringToHash("On_Kill_Crab");
        int m_killBee						        = Animator.StringToHash("On_Kill_Bee");
        int m_killBeeAttack					        = Animator.StringToHash("On_Kill_BeeAttack");
        int m_killMine						        = Animator.StringToHash("On_Kill_Mine");
        int m_onEnableEnerbeam				        = Animator.StringToHash("On_Enable_Enerbeam");
        int m_onDisableEnerbeam				        = Animator.StringToHash("On_Disable_Enerbeam");
        int m_enerbeamDirection				        = Animator.StringToHash("Enerbeam_Direction_Value");
        int m_onRingCollect					        = Animator.StringToHash("On_Ring_Collect");
        int m_onOrbCollect					        = Animator.StringToHash("On_Orb_Collect");
        int m_onMagnetCollect				        = Animator.StringToHash("On_Magnet_Collect");
        int m_onMagnetExpire				        = Animator.StringToHash("On_Magnet_Expire");
        int m_onShieldCollect				        = Animator.StringToHash("On_Shield_Collect");
        int m_onShieldExpire				        = Animator.StringToHash("On_Shield_Expire");
        int m_onSmashCollect				        = Animator.StringToHash("On_Smash_Collect");
        int m_onSmashExpire					        = Animator.StringToHash("On_Smash_Expire");
        int m_onScoreDoublerCollect			        = Animator.StringToHash("On_ScoreDoubler_Collect");
        int m_onScoreDoublerExpire			        = Animator.StringToHash("On_ScoreDoubler_Expire");
        int m_onLargeRingsCollect			        = Animator.StringToHash("On_Large_Rings_Collect");
        int m_onSmallRingsCollect			        = Animator.StringToHash("On_Small_Rings_Collect");
        int m_onRSRCollect					        = Animator.StringToHash("On_RSR_Collect");
        int m_onHooped						        = Animator.StringToHash("On_Hooped");
        int m_onForceTailsRevive			        = Animator.StringToHash("On_Force_Tails_Revive");
        int m_onBonusAbility1Unlocked		        = Animator.StringToHash("On_Bonus_Ability_1_Unlocked");
        int m_onBonusAbility2Unlocked		        = Animator.StringToHash("On_Bonus_Ability_2_Unlocked");
        int m_upgradableAbilityLevel		        = Animator.StringToHash("Upgradable_Ability_Level");
        int m_onBankRings					        = Animator.StringToHash("On_Bank_Rings");
        int m_amountBankRings				        = Animator.StringToHash("Amount_Bank_Rings");
        int m_passedMotoBug					        = Animator.StringToHash("On_PassedMotoBug");
        int m_onEnterTunnel					        = Animator.StringToHash("On_EnterTunnel");
        int m_onExitTunnel					        = Animator.StringToHash("On_ExitTunnel");
        int m_enableTrack					        = Animator.StringToHash("EnableTrack");
        int m_enableRails					        = Animator.StringToHash("EnableRails");
        int m_enableBeam					        = Animator.StringToHash("EnableBeam");
        int m_tailsReviveAbilityTrigger		        = Animator.StringToHash("On_Tails_Ability");
        #endregion

        #region Serialized Fields
        /// <summary>
        /// Every parameter write goes to all entries; null entries are skipped, so the list may
        /// hold gaps.
        /// </summary>
        [SerializeField]
        List<Animator>              m_animator		= null;
        #endregion

        #region Accessors
        /// <summary>
        /// False until Initialise, and Update returns at once while false; the swap controller
        /// clears it to take over the character.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Reads m_parameters, so this is valid only after Initialise.
        /// </summary>
        public float ReviveFromGapAnimDuration
        {
            get { return m_parameters.m_reviveFromGapAnimationLength; }
        }

        public float ReviveFromGroundAnimDuration
        {
            get { return m_parameters.m_reviveFromGroundAnimationLength; }
        }
        #endregion

        public void Initialise( Character character )
        {
            // A parameters override on the character or any child wins; otherwise the shared
            // default parameters are used.
            AnimationControllerParametersOverride animationControllerParameters = character.GetComponentInChildren<AnimationControllerParametersOverride>();
            m_parameters = (null == animationControllerParameters) ? CharacterDefaultParameters.Instance.m_animationControllerParameters : animationControllerParameters.m_animationParameters;

			m_character	= character;
            Enabled     = true;

			for( int i=0; i<m_animator.Count; i++ )
			{
				if( m_animator[i] != null )
				{
					// Silences each Animator's warnings, so writing a parameter that a given
					// animator does not define logs nothing.
					m_animator[i].logWarnings = false;
				}
			}			

			// Puts every animator into the neutral state before the first Update.
			Reset();
        }

        /// <summary>
        /// This class is not a component, so Unity does not call this; the owner must call it each
        /// frame.
        /// </summary>
        public void Update()
        {
            if(!Enabled)
            {
                return;
            }
            // Also covers a character with no track runner yet, because lean, track type and speed
            // all read from it.
            if(null == m_character || m_character.TrackRunner == null)
            {
                return;
            }

            // Lean applies only off rails, while a lane change is in progress and a lean curve is
            // set. Any other frame writes 0, so the lean settles back to upright.
            if(!m_character.isOnRails() && m_character.TrackRunner.ChangingLanes && m_parameters.m_leanCurve != null)
            {
                float progress                  = m_character.TrackRunner.ChangingLaneProgress;
                // Progress through the lane change is mapped through the curve and mirrored for
                // left moves. For example, progress 0.5 with a curve value of 0.8 gives 0.8 moving
                // right and -0.8 moving left.
                float value                     = m_parameters.m_leanCurve.Evaluate(progress);
                if(m_character.TrackRunner.ChangingLanesDirection == TrackRunner.Direction.Left)
                {
                    value                       = -value;
                }

                SetDirection(value);
            }
            else
            {
                SetDirection(0.0f);
            }

            // Enerbeam is checked before rails, so a character reporting both is treated as on the
            // beam.
            if(m_character.isOnEnerbeam())
            {
                SetTrackType(TrackType.Enerbeam);
            }
            else if(m_character.isOnRails())
            {
                SetTrackType(TrackType.Rails);
            }
            else
            {
                SetTrackType(TrackType.Main);
            }

            float speed = m_character.TrackRunner.CurrentSpeed;
            // eulerAngles.x runs from 0 to 360 degrees, so a tilt of -5 degrees reads as 355; the
            // multiplier curve is keyed on that range. For example, speed 20 with a curve value of
            // 1.2 at the current pitch writes 24.
            float pitch = m_character.TrackRunner.Orientation.eulerAngles.x;
            speed *= m_parameters.m_gradientAnimationMultiplier.Evaluate(pitch);
            SetSpeedProgress(speed);
        }

        void SetTrackType(TrackType trackType)
        {
            // All three bools are written together, so exactly one is true after a change.
            if(m_currentTrackType != trackType)
            {
                SetBool(m_enableBeam, trackType == TrackType.Enerbeam);
                SetBool(m_enableRails, trackType == TrackType.Rails);
                SetBool(m_enableTrack, trackType == TrackType.Main);
                m_currentTrackType = trackType;
            }
        }

        /// <summary>
        /// Returns every held state bool to off and fires the exit triggers for dashing and tunnel,
        /// then the reset trigger. It leaves the enerbeam pair in its disabled state and also turns
        /// the lighting manager's clouds off, a side effect outside the animators.
        /// </summary>
        public void Reset()
		{
            SetDirection(0.0f);
            ExitJump();
            ExitRoll();
            TriggerExitDashing();
            ExitRailGlide();
            ExitRailJump();
            LeaveEnerbeam();
            DisableTransitionRun();
            ExitRewind();
            ExitTunnel();

			LightingManager.Instance.SetCloudsActive(false);
			
			SetTrigger(m_reset);
		}
		
		/// <summary>
		/// Clears the jump bool before firing the land trigger, so the animator does not stay in
		/// jump.
		/// </summary>
		public void TriggerLanding()
		{
            ExitJump();
			SetTrigger(m_landHash);
		}
		
		public void TriggerRailsHop()
		{
			SetTrigger(m_railsHop);
		}
		
		
		public void TriggerSlam()
		{
			SetTrigger(m_slamHash);
		}
		
		public void TriggerSlamEnd()
		{
			SetTrigger(m_slamEndHash);
		}
		
		public void TriggerSmashModeKill()
		{
			SetTrigger(m_smashMode);
		}
		
		public void TriggerKillMotoBug()
		{
			SetTrigger(m_killMotoBug);
		}
		
		public void TriggerKillCrab()
		{
			SetTrigger(m_killCrab);
		}
		
		public void TriggerKillBee()
		{
			SetTrigger(m_killBee);
		}
		
		public void TriggerKillBeeAttack()
		{
			SetTrigger(m_killBeeAttack);
		}
		
		public void TriggerKillMine()
		{
			SetTrigger(m_killMine);
		}
		
		
		/// <summary>
		/// Sets the roll bool and fires three triggers together: the roll itself, its start effect
		/// and the roll effect.
		/// </summary>
		public void EnterRoll()
		{
			SetBool(m_rollHash, true);
			SetTrigger(m_rollTriggerHash);
			SetTrigger(m_rollStartHash);
			SetTrigger(m_rollPFXHash);
		}
		
		/// <summary>
		/// Only clears the bool; the triggers fired on entry are not touched here.
		/// </summary>
		public void ExitRoll()
		{
			SetBool(m_rollHash, false);
		}
		
		public void TriggerRollPFX()
		{
			SetTrigger(m_rollPFXHash);
		}
		
		public void EnterJump()
		{
			SetBool(m_jumpHash, true);
		}
		
		public void ExitJump()
		{
			SetBool(m_jumpHash, false);
		}

        public void EnterRailJump()
        {
            SetBool(m_railJump, true);
        }

        public void ExitRailJump()
        {
            SetBool(m_railJump, false);
        }
		
		public void EnterRailGlide()
		{
			SetBool(m_railGlide, true);
		}
		
		public void ExitRailGlide()
		{
            SetBool(m_railGlide, false);
		}
		
		public void TriggerReboundDeath()
		{
			SetTrigger(m_deathRebound);
		}
		
		public void TriggerTripDeath()
		{
			SetTrigger(m_deathTrip);
		}
		
		public void TriggerDeathFinish()
		{
			SetTrigger(m_deathFinish);
		}
		
		public void TriggerCelebration()
		{
			SetTrigger(m_celebrate);
		}
		
		public void TriggerStumble()
		{
			SetTrigger(m_stumble);
		}
		
		public void SetSpringToGround(bool springToGorund)
		{
			SetBool(m_springToGround, springToGorund);
		}
		
		
		/// <summary>
		/// Called from Update each frame with the pitch-scaled speed, and from the swap
		/// controller's Following state with the lead character's speed multiplier.
		/// </summary>
		public void SetSpeedProgress(float speedProgress)
		{
			SetFloat(m_speedHash, speedProgress);
		}

        public void SetFall(float fallProgress)
        {
            SetFloat(m_falling, fallProgress);
        }
		
		void SetDirection(float dir)
		{
			SetFloat(m_directionHash, dir);
		}
		
		public void EnterRewind()
		{
			SetBool(m_rewind, true);
		}
		
		public void ExitRewind()
		{
			SetBool(m_rewind, false);
		}
		
		/// <summary>
		/// Entering pairs a one-shot trigger with the held Enable_Dashing bool. Exiting fires its
		/// own trigger and clears both the dashing and dashing-ending bools.
		/// </summary>
		public void TriggerEnterDashing()
		{
			SetTrigger(m_enterDashing);
			SetBool(m_dashing, true);
		}
		
		public void TriggerExitDashing()
		{
			SetTrigger(m_exitDashing);
			SetBool(m_dashing, false);
			SetBool(m_dashingEnding, false);
		}

        /// <summary>
        /// Marks the tail of a dash; TriggerExitDashing clears it again.
        /// </summary>
        public void EndingDashing()
        {
            SetBool(m_dashingEnding, true);
        }
		
		public void ProtectedCombo()
		{
			SetTrigger(m_protectedCombo);
		}
		
		public void SetSpringJumpValue(float value)
		{
			SetFloat(m_springJump, value);
		}

        /// <summary>
        /// One flag chooses between the short and the full intro trigger.
        /// </summary>
        public void TriggerIntro(bool shortVersion)
        {
            SetTrigger(shortVersion ? m_introShort : m_intro);
        }

        public void TriggerFallIntoGap()
        {
            SetTrigger(m_onRunIntoGap);
        }
		
		public void EnableTransitionRun()
		{
			SetBool(m_transitionRun, true);
		}
		
		public void DisableTransitionRun()
		{
			SetBool(m_transitionRun, false);
		}
		
		/// <summary>
		/// Enable and disable are held as an opposed pair of bools rather than triggers, and the
		/// beam direction is zeroed both on entering and on leaving.
		/// </summary>
		public void JumpOnEnerbeam()
		{
			SetBool(m_onEnableEnerbeam, true);
			SetBool(m_onDisableEnerbeam, false);

			SetFloat(m_enerbeamDirection, 0.0f);
		}

		public void SetEnerbeamDirection(float direction)
		{
			SetFloat(m_enerbeamDirection, direction);
		}

		public void LeaveEnerbeam()
		{
			SetBool(m_onEnableEnerbeam, false);
			SetBool(m_onDisableEnerbeam, true);

			SetFloat(m_enerbeamDirection, 0.0f);
		}
		
		/// <summary>
		/// Each pickup's Collect and Expire set its two bools to opposite values, so after either
		/// call the animator sees exactly one of them true.
		/// </summary>
		public void MagnetCollect()
		{
			SetBool(m_onMagnetCollect, true);
			SetBool(m_onMagnetExpire, false);
		}
		
		public void MagnetExpire()
		{
			SetBool(m_onMagnetCollect, false);
			SetBool(m_onMagnetExpire, true);
		}
		
		public void ShieldCollect()
		{
			SetBool(m_onShieldCollect, true);
			SetBool(m_onShieldExpire, false);
		}
		
		public void ShieldExpire()
		{
			SetBool(m_onShieldCollect, false);
			SetBool(m_onShieldExpire, true);
		}
		
		public void SmashCollect()
		{
			SetBool(m_onSmashCollect, true);
			SetBool(m_onSmashExpire, false);
		}
		
		public void SmashExpire()
		{
			SetBool(m_onSmashCollect, false);
			SetBool(m_onSmashExpire, true);
		}
		
		public void ScoreDoublerCollect()
		{
			SetBool(m_onScoreDoublerCollect, true);
			SetBool(m_onScoreDoublerExpire, false);
		}
		
		public void ScoreDoublerExpire()
		{
			SetBool(m_onScoreDoublerCollect, false);
			SetBool(m_onScoreDoublerExpire, true);
		}
		
		public void RingCollected()
		{
			SetTrigger(m_onRingCollect);
		}
		
		public void OrbCollected()
		{
			SetTrigger(m_onOrbCollect);
		}
		
		public void LargeRingsCollect()
		{
			SetTrigger(m_onLargeRingsCollect);
		}
		
		public void SmallRingsCollect()
		{
			SetTrigger(m_onSmallRingsCollect);
		}
		
		public void RSRCollect()
		{
			SetTrigger(m_onRSRCollect);
		}
		
		/// <summary>
		/// The ring count is written as a float before the trigger fires, so the amount is already
		/// set when the animator reacts.
		/// </summary>
		public void BankRings(int ringsBanking)
		{
			SetFloat(m_amountBankRings, ringsBanking);
			SetTrigger(m_onBankRings);
		}
		
		/// <summary>
		/// These bools are only ever set true here; Reset does not clear them.
		/// </summary>
		public void OnBonusAbility1Unlocked()
		{
			SetBool(m_onBonusAbility1Unlocked, true);
		}
		
		public void OnBonusAbility2Unlocked()
		{
			SetBool(m_onBonusAbility2Unlocked, true);
		}
		
		/// <summary>
		/// Writes only when the level changes. Because m_abilityLevel starts at 0, an initial level
		/// of 0 is never sent.
		/// </summary>
		public void UpgradableAbilityLevel(float f)
		{
			if(f != m_abilityLevel)
			{
				SetFloat(m_upgradableAbilityLevel, f);
				m_abilityLevel = f;
			}
		}
		public void Hooped()
        {
            SetTrigger(m_onHooped);
        }

        public void Revive()
        {
            SetTrigger(m_onRevive);
        }

        public void GoingToRails()
        {
            SetTrigger(m_onGoingToRails);
        }
        
        public void PassedMotoBug()
        {
            SetTrigger(m_passedMotoBug);
        }

        public void EnterTunnel()
        {
            SetTrigger(m_onEnterTunnel);
        }

        public void ExitTunnel()
        {
            SetTrigger(m_onExitTunnel);
        }

        public void SetTailsReviveTrigger()
        {
            SetTrigger(m_tailsReviveAbilityTrigger);
        }

        public void TriggerForceTailsRevive()
        {
            SetTrigger(m_onForceTailsRevive);
        }
		
		/// <summary>
		/// The three writers share one pattern: walk the animator list and apply the write to each
		/// non-null entry.
		/// </summary>
		void SetFloat(int hash, float val)
		{
			for( int i=0; i<m_animator.Count; i++)
			{
				if( m_animator[i] != null )
				{
					m_animator[i].SetFloat(hash, val);
				}
			}
		}
		
		void SetBool(int hash, bool val)
		{
			for( int i=0; i<m_animator.Count; i++)
			{
				if( m_animator[i] != null )
				{
					m_animator[i].SetBool(hash, val);
				}
			}
		}
		
		void SetTrigger(int hash)
		{
			for( int i=0; i<m_animator.Count; i++)
			{
				if( m_animator[i] != null )
				{
					m_animator[i].SetTrigger(hash);
				}
			}
		}
    }
}
