/*
 * Runs a tutorial checkpoint: when the player enters it, it waits a set real-time delay, then
 * ramps the game time scale from 1 down to 0 and holds there until the player performs one of the
 * configured actions (dash or a swipe direction). OnPlayerEnter decides whether the checkpoint
 * applies, backs up the FTUEManager input locks and sets m_active. Update then drives the delay,
 * the ramp, the gesture overlays and the success check on each unpaused frame. On success the
 * scale returns to 1 and the locks are restored, with a forced jump or roll on the following frame
 * for up or down checkpoints. Event_EndRunning shuts everything down.
 */
namespace SonicDash.Objects
{
    using System.Runtime.CompilerServices;
    using SonicDash.FTUE;
    using SonicDash.Gameplay;
    using SonicDash.Player;
    using SonicDash.UI;
    using SonicDash.Utils;
    using UnityEngine;

    /// <summary>
    /// Pooled instances are configured from a template checkpoint by Spawn, which copies every
    /// serialized setting below through its property.
    /// </summary>
    public class SlowdownCheckpoint : MonoBehaviour, Visitable
    {
        /// <summary>
        /// Length in seconds of the ramp. Update sets TimeScaler.Game to 1 minus the elapsed ramp
        /// time over this value, so with 2 the scale reaches 0.5 after 1 second and 0 after 2.
        /// </summary>
        [SerializeField]
        private float m_slowDownTime = 2f;
        /// <summary>
        /// Input lock values FTUEManager had when the player entered. OnPlayerEnter fills them and
        /// Update writes them back when the checkpoint finishes.
        /// </summary>
        private bool m_LeftDisabledBackup;
        private bool m_RightDisabledBackup;
        private bool m_JumpDisabledBackup;
        private bool m_RollDisabledBackup;
        /// <summary>
        /// When set, Update skips the delay and the ramp entirely, and OnPlayerEnter reports the
        /// tutorial as completed for this run.
        /// </summary>
        [SerializeField]
        private bool m_tutorialEndCheckpoint;
        /// <summary>
        /// Real-time delay in seconds between entering and the start of the ramp. The time scale is
        /// not changed during it.
        /// </summary>
        [SerializeField]
        private float m_DialogueBeforeSlowDownTime;
        /// <summary>
        /// Each EndOn flag enables one action that completes the checkpoint. Any one of the enabled
        /// actions is enough, and each enabled action also shows its own overlay while waiting.
        /// </summary>
        [SerializeField]
        private bool m_endOnDash = true;
        [SerializeField]
        private bool m_endOnSwipeLeft;
        [SerializeField]
        private bool m_endOnSwipeRight;
        [SerializeField]
        private bool m_endOnSwipeUp;
        [SerializeField]
        private bool m_endOnSwipeDown;
        /// <summary>
        /// Lane filters checked in OnPlayerEnter: 1 is Left, 2 is Middle, 3 is Right. Entering in a
        /// filtered lane leaves the checkpoint inactive.
        /// </summary>
        [SerializeField]
        private bool m_ignoreLane1;
        [SerializeField]
        private bool m_ignoreLane2;
        [SerializeField]
        private bool m_ignoreLane3;
        /// <summary>
        /// Moves the character one lane toward the middle when the ramp starts.
        /// </summary>
        [SerializeField]
        private bool m_SetToMiddleLane;
        [SerializeField]
        private bool m_CancelDashOnEnter;
        /// <summary>
        /// Skips the checkpoint when a per-run PlayerStats counter shows that an enabled action was
        /// already performed this run.
        /// </summary>
        [SerializeField]
        private bool m_ignoreIfActionPerformedThisRun;
        [SerializeField]
        private bool m_rewindTextCyclers;
        /// <summary>
        /// Update only does work while this is true. It is set on enter and cleared on success, on
        /// the forced-action frame, or in Event_EndRunning.
        /// </summary>
        private bool m_active;
        /// <summary>
        /// Real seconds since entering, clamped to the delay plus the ramp length.
        /// </summary>
        private float m_timer;
        /// <summary>
        /// Set on a successful up or down swipe, so the jump or roll is forced on the next unpaused
        /// frame rather than in the frame the swipe was detected.
        /// </summary>
        private bool m_ForceJumpNextFrame;
        private bool m_ForceRollNextFrame;
        /// <summary>
        /// Optional telemetry component that Spawn adds when the template has one. It is triggered
        /// only on a successful action.
        /// </summary>
        [HideInInspector]
        public FTUEActionTelemetryEvent m_ftueEvent;
        /// <summary>
        /// Pool handle shared by all checkpoints and filled by the first Spawn call. Later calls
        /// reuse that handle.
        /// </summary>
        private static nwPrefabPool.PoolIdentifier s_checkpointPool = null;

        /// <summary>
        /// Double dispatch for the visitor: hands the visitor this object typed as
        /// SlowdownCheckpoint.
        /// </summary>
        public void Accept(SonicDash.Utils.Visitor vistior)
        {
            vistior.Visit<SlowdownCheckpoint>(this);
        }

        public bool IgnoreIfActionPerformedThisRun
        {
            get => 
                this.m_ignoreIfActionPerformedThisRun;
            set => 
                this.m_ignoreIfActionPerformedThisRun = value;
        }

        public bool TutorialEndCheckpoint
        {
            get => 
                this.m_tutorialEndCheckpoint;
            set => 
                this.m_tutorialEndCheckpoint = value;
        }

        public float SlowDownTime
        {
            get => 
                this.m_slowDownTime;
            set => 
                this.m_slowDownTime = value;
        }

        public float DialogueBeforeSlowDownTime
        {
            get => 
                this.m_DialogueBeforeSlowDownTime;
            set => 
                this.m_DialogueBeforeSlowDownTime = value;
        }

        public bool EndOnDash
        {
            get => 
                this.m_endOnDash;
            set => 
                this.m_endOnDash = value;
        }

        public bool EndOnSwipeLeft
        {
            get => 
                this.m_endOnSwipeLeft;
            set => 
                this.m_endOnSwipeLeft = value;
        }

        public bool EndOnSwipeRight
        {
            get => 
                this.m_endOnSwipeRight;
            set => 
                this.m_endOnSwipeRight = value;
        }

        public bool EndOnSwipeUp
        {
            get => 
                this.m_endOnSwipeUp;
            set => 
                this.m_endOnSwipeUp = value;
        }

        public bool EndOnSwipeDown
        {
            get => 
                this.m_endOnSwipeDown;
            set => 
                this.m_endOnSwipeDown = value;
        }

        public bool IgnoreOnLane1
        {
            get => 
                this.m_ignoreLane1;
            set => 
                this.m_ignoreLane1 = value;
        }

        public bool IgnoreOnLane2
        {
            get => 
                this.m_ignoreLane2;
            set => 
                this.m_ignoreLane2 = value;
        }

        public bool IgnoreOnLane3
        {
            get => 
                this.m_ignoreLane3;
            set => 
                this.m_ignoreLane3 = value;
        }

        public bool SetToMiddleLane
        {
            get => 
                this.m_SetToMiddleLane;
            set => 
                this.m_SetToMiddleLane = value;
        }

        public bool CancelDashOnEnter
        {
            get => 
                this.m_CancelDashOnEnter;
            set => 
                this.m_CancelDashOnEnter = value;
        }

        public bool RewindTextCyclers
        {
            get => 
                this.m_rewindTextCyclers;
            set => 
                this.m_rewindTextCyclers = value;
        }

        /// <summary>
        /// Takes an instance from the pool and copies every setting from the template source onto
        /// it. If the source carries an FTUEActionTelemetryEvent, a new one is added to the
        /// instance and its five fields are copied. Parenting comes last, and SetParent keeps the
        /// instance's world position.
        /// </summary>
        public static SlowdownCheckpoint Spawn(SlowdownCheckpoint source, nwPrefabPool prefabPool, Transform parent)
        {
            if (s_checkpointPool == null)
            {
                s_checkpointPool = prefabPool.GetPool("SlowdownCheckpoint");
            }
            SlowdownCheckpoint component = prefabPool.Spawn(s_checkpointPool).GetComponent<SlowdownCheckpoint>();
            component.TutorialEndCheckpoint = source.TutorialEndCheckpoint;
            component.SlowDownTime = source.SlowDownTime;
            component.DialogueBeforeSlowDownTime = source.DialogueBeforeSlowDownTime;
            component.EndOnDash = source.EndOnDash;
            component.IgnoreOnLane1 = source.IgnoreOnLane1;
            component.IgnoreOnLane2 = source.IgnoreOnLane2;
            component.IgnoreOnLane3 = source.IgnoreOnLane3;
            component.EndOnSwipeLeft = source.EndOnSwipeLeft;
            component.EndOnSwipeRight = source.EndOnSwipeRight;
            component.EndOnSwipeUp = source.EndOnSwipeUp;
            component.EndOnSwipeDown = source.EndOnSwipeDown;
            component.SetToMiddleLane = source.SetToMiddleLane;
            component.CancelDashOnEnter = source.CancelDashOnEnter;
            component.IgnoreIfActionPerformedThisRun = source.IgnoreIfActionPerformedThisRun;
            component.RewindTextCyclers = source.RewindTextCyclers;
            FTUEActionTelemetryEvent event2 = source.gameObject.GetComponent<FTUEActionTelemetryEvent>();
            if (event2 != null)
            {
                component.m_ftueEvent = component.gameObject.AddComponent<FTUEActionTelemetryEvent>();
                component.m_ftueEvent.StepName = event2.StepName;
                component.m_ftueEvent.StepID = event2.StepID;
                component.m_ftueEvent.EventPriority = event2.EventPriority;
                component.m_ftueEvent.RequiresFTUEToBeActive = event2.RequiresFTUEToBeActive;
                component.m_ftueEvent.PhaseToSendOn = event2.PhaseToSendOn;
            }
            component.transform.SetParent(parent);
            return component;
        }

        /// <summary>
        /// Filters the entry by lane and by actions already done this run, then arms the
        /// checkpoint. Each filter returns before any state is touched, so a filtered entry leaves
        /// the locks, the time scale and the dash as they were.
        /// </summary>
        public void OnPlayerEnter()
        {
            // CurrentLane is nullable. When it is null, none of the lane comparisons match, so no
            // lane filter applies.
            SonicDash.Track.TrackPiece.Lane? currentLane = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentLane;
            if (this.m_ignoreLane1 && (currentLane == SonicDash.Track.TrackPiece.Lane.Left))
            {
                return;
            }
            if (this.m_ignoreLane2 && (currentLane == SonicDash.Track.TrackPiece.Lane.Middle))
            {
                return;
            }
            if (this.m_ignoreLane3 && (currentLane == SonicDash.Track.TrackPiece.Lane.Right))
            {
                return;
            }
            if (this.IgnoreIfActionPerformedThisRun)
            {
                if (this.EndOnDash && (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.UsedDash_Run) > 0L))
                {
                    return;
                }
                // Left and right swipes share the single ChangedLane_Run counter, so one lane
                // change this run skips a checkpoint that wants either direction.
                if ((this.EndOnSwipeLeft || this.EndOnSwipeRight) && (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.ChangedLane_Run) > 0L))
                {
                    return;
                }
                if (this.EndOnSwipeUp && (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.JumpedInTheAir_Run) > 0L))
                {
                    return;
                }
                if (this.EndOnSwipeDown && (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.UsedRoll_Run) > 0L))
                {
                    return;
                }
            }
            // Reported before the dash check below, so a tutorial end checkpoint counts as
            // completed even when it does not become active.
            if (this.TutorialEndCheckpoint)
            {
                MonoSingleton<FTUEManager>.Instance.TutorialCompletedThisRun();
            }
            // A dash checkpoint entered while already dashing does not activate. Otherwise the
            // dash meter is filled so the player is able to dash, and the timer restarts from 0.
            if (!this.EndOnDash || !MonoSingleton<Dashing>.Instance.IsDashing)
            {
                if (this.EndOnDash)
                {
                    MonoSingleton<Dashing>.Instance.FillDashMeter();
                }
                this.m_active = true;
                this.m_timer = 0f;
            }
            // Runs after the activation test, so cancelling a dash here does not make a dash
            // checkpoint that was skipped become active.
            if (this.CancelDashOnEnter && MonoSingleton<Dashing>.Instance.IsDashing)
            {
                MonoSingleton<Dashing>.Instance.ResetState();
            }
            if (this.RewindTextCyclers)
            {
                HLEventDispatch.GenerateEvent("RewindTutorialMessage");
            }
            // Backups are taken before anything changes. During the delay the lock for each wanted
            // swipe is turned on; for example, EndOnSwipeLeft true locks left. When the ramp
            // starts, Update flips each lock to the opposite value.
            this.m_LeftDisabledBackup = MonoSingleton<FTUEManager>.Instance.LeftDisabled;
            this.m_RightDisabledBackup = MonoSingleton<FTUEManager>.Instance.RightDisabled;
            this.m_JumpDisabledBackup = MonoSingleton<FTUEManager>.Instance.JumpDisabled;
            this.m_RollDisabledBackup = MonoSingleton<FTUEManager>.Instance.RollDisabled;
            MonoSingleton<FTUEManager>.Instance.LeftDisabled = this.EndOnSwipeLeft;
            MonoSingleton<FTUEManager>.Instance.RightDisabled = this.EndOnSwipeRight;
            // Registers this object for the EndRunning event. The forced jump and roll paths and
            // Event_EndRunning unregister it again.
            HLEventDispatch.RegisterInterest("EndRunning", this);
        }

        /// <summary>
        /// On each unpaused frame while active, exactly one of three branches runs: the pending
        /// forced jump, the pending forced roll, or the wait-and-check phase. Running only one
        /// branch per frame is what gives the forced actions their one-frame delay.
        /// </summary>
        public void Update()
        {
            if (this.m_active && !MonoSingleton<PauseSystem>.Instance.IsPaused)
            {
                if (this.m_ForceJumpNextFrame)
                {
                    // Jump is unlocked only around ForceJump, then set back to the value saved on
                    // enter.
                    MonoSingleton<FTUEManager>.Instance.JumpDisabled = false;
                    MonoSingleton<Team>.Instance.CurrentCharacter.MainTrackMovementController.ForceJump();
                    MonoSingleton<FTUEManager>.Instance.JumpDisabled = this.m_JumpDisabledBackup;
                    this.m_active = false;
                    HLEventDispatch.UnregisterInterest("EndRunning", this);
                    this.m_ForceJumpNextFrame = false;
                }
                else if (this.m_ForceRollNextFrame)
                {
                    MonoSingleton<FTUEManager>.Instance.RollDisabled = false;
                    // A down action in the air becomes a slam, with the slam overlay shown when
                    // FTUEManager's ShowKnucklesTutorial is set. On the ground it becomes a roll.
                    if (MonoSingleton<Team>.Instance.CurrentCharacter.isInAir())
                    {
                        MonoSingleton<Team>.Instance.CurrentCharacter.MainTrackMovementController.ForceSlam();
                        if (MonoSingleton<FTUEManager>.Instance.ShowKnucklesTutorial)
                        {
                            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.knuckle_slam);
                        }
                    }
                    else
                    {
                        MonoSingleton<Team>.Instance.CurrentCharacter.MainTrackMovementController.ForceRoll();
                    }
                    MonoSingleton<FTUEManager>.Instance.RollDisabled = this.m_RollDisabledBackup;
                    this.m_active = false;
                    HLEventDispatch.UnregisterInterest("EndRunning", this);
                    this.m_ForceRollNextFrame = false;
                }
                else
                {
                    if (!this.m_tutorialEndCheckpoint)
                    {
                        // slowDownNotStarted is true on the frame the timer is still at or before the
                        // dialogue time, so the lock change and the lane snap below happen once,
                        // on the frame the slowdown starts.
                        bool slowDownNotStarted = this.m_timer <= this.DialogueBeforeSlowDownTime;
                        // Time.unscaledDeltaTime ignores Unity's time scale, so the delay and the
                        // ramp run in real seconds. For example, with a delay of 1 and a ramp of
                        // 2, the timer is clamped at 3.
                        this.m_timer = Mathf.Clamp(this.m_timer + Time.unscaledDeltaTime, 0f, this.SlowDownTime + this.DialogueBeforeSlowDownTime);
                        if (this.m_timer > this.DialogueBeforeSlowDownTime)
                        {
                            if (slowDownNotStarted)
                            {
                                // From here on, only the wanted actions are unlocked while time
                                // slows.
                                MonoSingleton<FTUEManager>.Instance.LeftDisabled = !this.EndOnSwipeLeft;
                                MonoSingleton<FTUEManager>.Instance.RightDisabled = !this.EndOnSwipeRight;
                                MonoSingleton<FTUEManager>.Instance.JumpDisabled = !this.EndOnSwipeUp;
                                MonoSingleton<FTUEManager>.Instance.RollDisabled = !this.EndOnSwipeDown;
                                // Moves one lane toward the middle from either edge. A player
                                // already in the middle lane is not moved.
                                if (this.SetToMiddleLane)
                                {
                                    if (MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.GetCurrentLane() == SonicDash.Track.TrackPiece.Lane.Right)
                                    {
                                        MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.SwitchLanes(TrackRunner.Direction.Left, true);
                                    }
                                    if (MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.GetCurrentLane() == SonicDash.Track.TrackPiece.Lane.Left)
                                    {
                                        MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.SwitchLanes(TrackRunner.Direction.Right, true);
                                    }
                                }
                            }
                            // Linear ramp: with a delay of 1 and a ramp of 2, a timer of 2 gives 1
                            // - 1/2 = 0.5, and a timer of 3 gives 0, where it stays because the
                            // timer is clamped.
                            TimeScaler.Game = 1f - ((this.m_timer - this.DialogueBeforeSlowDownTime) / this.SlowDownTime);
                        }
                    }
                    // Gives up when time has stopped on a dash checkpoint but the player cannot
                    // dash. The locks are restored here because Event_EndRunning does not touch
                    // them. No telemetry is sent on this path.
                    if ((TimeScaler.Game <= 0f) && (this.EndOnDash && !MonoSingleton<Dashing>.Instance.CanDash()))
                    {
                        MonoSingleton<FTUEManager>.Instance.LeftDisabled = this.m_LeftDisabledBackup;
                        MonoSingleton<FTUEManager>.Instance.RightDisabled = this.m_RightDisabledBackup;
                        MonoSingleton<FTUEManager>.Instance.JumpDisabled = this.m_JumpDisabledBackup;
                        MonoSingleton<FTUEManager>.Instance.RollDisabled = this.m_RollDisabledBackup;
                        this.Event_EndRunning(null, null);
                    }
                    else
                    {
                        // The overlay for each enabled action is requested again on every frame
                        // while waiting.
                        if (this.EndOnSwipeLeft)
                        {
                            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.gesture_left);
                        }
                        if (this.EndOnSwipeRight)
                        {
                            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.gesture_right);
                        }
                        if (this.EndOnSwipeUp)
                        {
                            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.gesture_up);
                        }
                        if (this.EndOnSwipeDown)
                        {
                            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.gesture_down);
                        }
                        if (this.EndOnDash)
                        {
                            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ftue_text_box);
                        }
                        // Success means any enabled action was detected this frame, either through
                        // the dash state or through a swipe from SimpleGestureMonitor.
                        if ((this.EndOnDash && MonoSingleton<Dashing>.Instance.IsDashing) || ((this.EndOnSwipeLeft && SimpleGestureMonitor.Instance.SwipeLeftDetected) || ((this.EndOnSwipeRight && SimpleGestureMonitor.Instance.SwipeRightDetected) || ((this.EndOnSwipeUp && SimpleGestureMonitor.Instance.SwipeUpDetected) || (this.EndOnSwipeDown && SimpleGestureMonitor.Instance.SwipeDownDetected)))))
                        {
                            TimeScaler.Game = 1f;
                            // With &=, the left or right lock stays on only if it was on at entry
                            // and is still on now. Jump and roll are simply restored.
                            MonoSingleton<FTUEManager>.Instance.LeftDisabled &= this.m_LeftDisabledBackup;
                            MonoSingleton<FTUEManager>.Instance.RightDisabled &= this.m_RightDisabledBackup;
                            MonoSingleton<FTUEManager>.Instance.JumpDisabled = this.m_JumpDisabledBackup;
                            MonoSingleton<FTUEManager>.Instance.RollDisabled = this.m_RollDisabledBackup;
                            // Up takes precedence over down when both are enabled. The action's
                            // own lock stays on until the forced action runs next frame, and
                            // m_active stays true so that branch is reached.
                            if (this.EndOnSwipeUp)
                            {
                                this.m_ForceJumpNextFrame = true;
                                MonoSingleton<FTUEManager>.Instance.JumpDisabled = true;
                            }
                            else if (this.EndOnSwipeDown)
                            {
                                this.m_ForceRollNextFrame = true;
                                MonoSingleton<FTUEManager>.Instance.RollDisabled = true;
                            }
                            else
                            {
                                // Dash and sideways swipes finish at once.
                                this.m_active = false;
                            }
                            // Each open overlay is closed only if its page is loaded in
                            // GuiPageRegistry.
                            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ftue_text_box))
                            {
                                OverlayPage textBoxPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.ftue_text_box);
                                if (textBoxPage != null)
                                {
                                    textBoxPage.Close();
                                }
                            }
                            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.gesture_left))
                            {
                                OverlayPage leftPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.gesture_left);
                                if (leftPage != null)
                                {
                                    leftPage.Close();
                                }
                            }
                            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.gesture_right))
                            {
                                OverlayPage rightPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.gesture_right);
                                if (rightPage != null)
                                {
                                    rightPage.Close();
                                }
                            }
                            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.gesture_up))
                            {
                                OverlayPage upPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.gesture_up);
                                if (upPage != null)
                                {
                                    upPage.Close();
                                }
                            }
                            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.gesture_down))
                            {
                                OverlayPage downPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.gesture_down);
                                if (downPage != null)
                                {
                                    downPage.Close();
                                }
                            }
                            // This is the only place the telemetry fires: after a successful
                            // action.
                            if (this.m_ftueEvent != null)
                            {
                                this.m_ftueEvent.TriggerFTUEActionTelemetryEvent();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shuts the checkpoint down: unregisters from EndRunning, sets the game scale back to 1,
        /// deactivates and closes any open tutorial overlays. Update also calls it directly when a
        /// dash checkpoint stalls. The FTUE input locks are left as they are.
        /// </summary>
        private void Event_EndRunning(PlayerStateWriter writer, string reason)
        {
            HLEventDispatch.UnregisterInterest("EndRunning", this);
            TimeScaler.Game = 1f;
            this.m_active = false;
            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ftue_text_box))
            {
                OverlayPage textBoxPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.ftue_text_box);
                if (textBoxPage != null)
                {
                    textBoxPage.Close();
                }
            }
            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.gesture_left))
            {
                OverlayPage leftPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.gesture_left);
                if (leftPage != null)
                {
                    leftPage.Close();
                }
            }
            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.gesture_right))
            {
                OverlayPage rightPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.gesture_right);
                if (rightPage != null)
                {
                    rightPage.Close();
                }
            }
            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.gesture_up))
            {
                OverlayPage upPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.gesture_up);
                if (upPage != null)
                {
                    upPage.Close();
                }
            }
            if (OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.gesture_down))
            {
                OverlayPage downPage = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.gesture_down);
                if (downPage != null)
                {
                    downPage.Close();
                }
            }
        }
    }
}
