/*
 * Drives whole game runs through a simulated engine host and checks the effects on the game's
 * singletons. Each test builds a scene with RunTestScene and may place its own template sections
 * of segments holding rings, power-ups, obstacles or objects where the runner will reach them. It
 * then starts a run and advances time with EngineHost.Run, Step and RunUntil, or with
 * HostTests.WaitFor. Along the way it asserts on tracks, scoring, stats, cameras, menus and
 * dialogs. Some tests start a new player instead and steer the game through typed commands, and
 * every test ends by asserting that EngineHost recorded no exceptions.
 */
using System.Collections.Generic;
using SonicDash;
using SonicDash.Cameras;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Objects;
using SonicDash.Player;
using SonicDash.Rings;
using SonicDash.Templates;
using SonicDash.Track;
using SonicDash.UI;
using UnityEngine;
using Xunit;
using static Host.Scenes;

namespace Game.Tests
{
    /// <summary>
    /// Every fact first builds a scene, starts a new player or starts an event run, and only then
    /// reads the Instance singletons. The assertions therefore see the state of that run.
    /// </summary>
    public class RunTests : EngineTest
    {
        /// <summary>Hears the events a test waits on.</summary>
        class Heard
        {
            /// <summary>
            /// Names keeps every arrival in order, duplicates included, so the tests only check it
            /// with Contains.
            /// </summary>
            public readonly List<string> Names = new List<string>();

            /// <summary>
            /// Interest is registered in the constructor, so a Heard has to exist before the event
            /// it should catch is raised.
            /// </summary>
            public Heard(params string[] events)
            {
                foreach (string name in events)
                {
                    HLEventDispatch.RegisterInterest(name, this);
                }
            }

            /// <summary>
            /// Each handler appends the bare event name, the same string the tests later look for.
            /// </summary>
            void Event_EnterTunnel() { Names.Add("EnterTunnel"); }
            void Event_ExitTunnel() { Names.Add("ExitTunnel"); }
            void Event_FinishTeamSwap() { Names.Add("FinishTeamSwap"); }
        }

        /// <summary>
        /// Scene setup has to go Build, then Boot, then StartRun; the runner only exists after
        /// StartRun. Null sections and levelSeconds are handed to RunTestScene.Build as they are,
        /// which is how the tests without custom content get the scene's own track.
        /// </summary>
        static Character StartedRun(TemplateSection[] sections = null, float[] levelSeconds = null)
        {
            // The build is passed as a lambda so that EngineHost carries it out itself.
            EngineHost.Build(() => RunTestScene.Build(sections, levelSeconds));
            RunTestScene.Boot();
            RunTestScene.StartRun();
            return RunTestScene.Runner;
        }

        [Fact]
        public void ARunStartsFromTheLandingPageAndEndsOnTheResults()
        {
            Character runner = StartedRun();
            // Just after StartRun the tracks are running and the current mission's object is
            // active.
            Assert.True(TracksManager.Instance.IsRunning);
            SonicDash.Missions.Mission mission = SonicDash.Missions.MissionManager.Instance.GetCurrentMission(true);
            Assert.True(mission.gameObject.activeSelf);
            Assert.True(CameraStateMachine.Instance.IsInState(CameraStates.Following));
            // The main camera proxy has to be the one on the "Follow camera" sibling of the camera
            // state machine.
            Assert.Equal(CameraStateMachine.Instance.transform.parent.Find("Follow camera").GetComponent<CameraProxy>(), CameraController.Instance.MainProxy);
            // One second of game time is enough for the score to rise above zero.
            EngineHost.Run(1f);
            Assert.True(SonicDash.Gameplay.Scoring.Instance.GetTotalScore() > 0);

            // The run flags and the mission object are checked right after KillPlayer with no step
            // in between, so ending the run happens inside that call.
            runner.KillPlayer();
            Assert.False(GameFlow.Instance.RunInProgress);
            Assert.False(TracksManager.Instance.IsRunning);
            Assert.False(mission.gameObject.activeSelf);
            // RunUntil gives false if the condition is not met within 5 seconds, and that fails
            // the assertion.
            Assert.True(EngineHost.RunUntil(() => MenuSystem.Instance.CurrentPageID == (int)MenuPageIdentifier.results, 5f));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void RunsAlongTheTrackAndActsOnSwipes()
        {
            Character runner = StartedRun();
            float startZ = runner.transform.position.z;
            EngineHost.Run(0.5f);
            // The runner must cover more than 5 units in half a second, so its forward speed has
            // to be above 10 units per second.
            Assert.True(runner.transform.position.z > startZ + 5f);

            RunTestScene.Swipe(Vector2.left);
            EngineHost.Run(0.5f);
            Assert.Equal(TrackPiece.Lane.Left, runner.CurrentLane);
            // The left lane sits at x = -TrackPiece.Width, compared to two decimal places; the
            // right lane sits at +TrackPiece.Width further down.
            Assert.Equal(-TrackPiece.Width, runner.transform.position.x, 2);

            RunTestScene.Swipe(Vector2.up);
            // Three frames after the swipe up, the jump has already lifted the runner above 0.5.
            EngineHost.Step(3);
            Assert.True(runner.MainTrackMovementController.IsJumping);
            Assert.True(runner.transform.position.y > 0.5f);

            // Down in the air slams to the ground and rolls on.
            RunTestScene.Swipe(Vector2.down);
            // The state is read before any step, so a swipe down in the air switches to Slamming
            // within the Swipe call itself.
            Assert.Equal("Slamming", runner.StateText);
            EngineHost.Step(3);
            Assert.Equal("Rolling", runner.StateText);
            // Three frames later the slam has put the runner back on the ground at y = 0 and it
            // rolls.
            Assert.Equal(0f, runner.transform.position.y, 2);
            Assert.Empty(EngineHost.Exceptions);
        }


        [Fact]
        public void TrackStreamsSectionsByDifficultyThroughATunnelWhichPicksTheStageBonusAndChangesZone()
        {
            // The easy section is plain track; the hard one holds a tunnel piece between two
            // straights, and streaming that tunnel raises the tunnel events.
            TemplateSection easy = PlainSection("Easy", 1f, 1f);
            TemplateSection hard = Section("Hard", 2f, 10f,
                Segment("Hard-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight),
                Segment("Hard-1", TrackSegment.Type.Tunnel, TrackPiece.Type.Tunnel),
                Segment("Hard-2", TrackSegment.Type.Normal, TrackPiece.Type.Straight));
            // The track is built from these two sections with one levelSeconds entry each.
            Character runner = StartedRun(new[] { easy, hard }, new[] { 6f, 1000f });
            // Heard is created before any stepping, so tunnel events raised during the loop below
            // are caught.
            Heard heard = new Heard("EnterTunnel", "ExitTunnel");
            // Each tunnel picks the next stage's score bonus: here always distance, three times over.
            RunTestScene.Set(StageScoreMultiplier.Instance, "m_possibleCriterias", new[] { Scoring.ScoreCriteria.DistanceCovered });
            RunTestScene.Set(StageScoreMultiplier.Instance, "m_possibleMultipliers", new[] { 3f });
            // The distance score is taken before and after one second, before any tunnel, to give
            // the plain rate.
            float distanceScore = Scoring.Instance.GetTotalScoreFromCriteria(Scoring.ScoreCriteria.DistanceCovered);
            EngineHost.Run(1f);
            float rate = Scoring.Instance.GetTotalScoreFromCriteria(Scoring.ScoreCriteria.DistanceCovered) - distanceScore;
            Track main = TracksManager.Instance.GetTrack(Track.Type.Main);
            List<string> sections = new List<string>();
            // Over 300 frames, each live segment's name is cut after its last '-' and the text is
            // recorded the first time it turns up. This gives the order in which sections streamed
            // in.
            for (int i = 0; i < 300; i++)
            {
                foreach (TrackSegment segment in main.m_segments)
                {
                    string section = segment.name.Substring(segment.name.LastIndexOf('-') + 1);
                    if (!sections.Contains(section))
                    {
                        sections.Add(section);
                    }
                }
                EngineHost.Step();
                // Each frame no more than six segments may be alive on the main track.
                Assert.True(main.m_segments.Count <= 6);
            }
            // Behind the runner segments went back to their pools; ahead new ones came.
            Assert.True(main.m_segments[0].SegmentNumber > 10);
            // Start comes from the scene itself, ahead of the two given sections.
            Assert.Equal(new[] { "Start", "Easy", "Hard" }, sections.ToArray());
            Assert.Contains("EnterTunnel", heard.Names);
            Assert.Contains("ExitTunnel", heard.Names);
            Assert.Equal(Scoring.ScoreCriteria.DistanceCovered, StageScoreMultiplier.Instance.GetCurrentCriteria);
            distanceScore = Scoring.Instance.GetTotalScoreFromCriteria(Scoring.ScoreCriteria.DistanceCovered);
            EngineHost.Run(1f);
            // After the tunnel, one second of distance score should be about three times the plain
            // rate, give or take 3. For example, a rate of 20 allows 57 to 63.
            Assert.InRange(Scoring.Instance.GetTotalScoreFromCriteria(Scoring.ScoreCriteria.DistanceCovered) - distanceScore, 3f * rate - 3f, 3f * rate + 3f);

            Assert.Equal("Zone1", TrackResourcesManager.Instance.CurrentZoneID);
            // ChangeZone starts a reload, and RunUntil waits for it to finish. In this scene the
            // zone goes from Zone1 to Zone3, and the rebuilt track starts again at z = 0.
            HLEventDispatch.GenerateEvent("ChangeZone");
            Assert.True(EngineHost.RunUntil(() => !TracksManager.Instance.IsLoading, 5f));
            Assert.Equal("Zone3", TrackResourcesManager.Instance.CurrentZoneID);
            Assert.Equal(0f, main.m_segments[0].transform.position.z, 2);
            Assert.Empty(EngineHost.Exceptions);
        }


        [Fact]
        public void CollectsASideLanesRingsAndOrbsAndBanksTheRingsAtTheEnd()
        {
            TemplateSegment rings = Segment("Rings-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            // Three gold rings and two blue ones lie in the left lane. The asserts below count the
            // blue ones as orbs.
            AddRingStreak(rings, TrackPiece.Lane.Left, 2f, Ring.Type.Gold, Ring.Type.Gold, Ring.Type.Gold, Ring.Type.Blue, Ring.Type.Blue);
            Character runner = StartedRun(new[] { Section("Rings", 1f, 10f, rings) });
            float charge = Dashing.Instance.GetChargeProgress();
            // The streak lies in the left lane, where the runner goes.
            RunTestScene.Swipe(Vector2.left);
            EngineHost.Run(2f);

            // At least three held rings, one for each gold ring of the streak.
            Assert.True(Scoring.Instance.CurrentHeldRings >= 3);
            // Held rings equal the run's collected-rings stat, so nothing was dropped on the way.
            Assert.Equal(Scoring.Instance.CurrentHeldRings, PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_Run));
            Assert.True(PlayerStats.Instance.GetStat(PlayerStats.Stat.OrbsCollected_Run) >= 2);
            Assert.True(Scoring.Instance.GetTotalScoreFromCriteria(Scoring.ScoreCriteria.RingsCollected) > 0);
            Assert.True(Combo.Instance.ComboCount >= 2);
            // Charge progress is compared with its value at the start, so collecting has to raise
            // it.
            Assert.True(Dashing.Instance.GetChargeProgress() > charge);

            int held = Scoring.Instance.CurrentHeldRings;
            // On death the held rings are banked into RingsBanked_Run and the held count goes back
            // to zero, both inside KillPlayer.
            runner.KillPlayer();
            Assert.Equal(held, PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run));
            Assert.Equal(0, Scoring.Instance.CurrentHeldRings);
            Assert.Empty(EngineHost.Exceptions);
        }


        [Fact]
        public void PowerUpsGiveTheirModesAndARedStarRing()
        {
            TemplateSegment first = Segment("PowerUps-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            // Three power-ups lie one after another in the middle lane. The runner never changes
            // lane, so it picks up all of them.
            AddPowerUp(first, PowerUp.Type.Magnet, TrackPiece.Lane.Middle, 2f);
            AddPowerUp(first, PowerUp.Type.Shield, TrackPiece.Lane.Middle, 5f);
            AddPowerUp(first, PowerUp.Type.ScoreDoubler, TrackPiece.Lane.Middle, 8f);
            TemplateSegment second = Segment("PowerUps-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            AddPowerUp(second, PowerUp.Type.RedStarRing, TrackPiece.Lane.Middle, 5f);
            // The power-up section comes first, followed by plain track for the rest of the run.
            Character runner = StartedRun(new[] { Section("PowerUps", 1f, 1f, first, second), PlainSection("Plain", 2f, 10f) }, new[] { 6f, 1000f });
            // The player's red star ring balance is read so that the gain can be checked relative
            // to it.
            int redStarRings = PlayerState.Instance.RedStarRings;

            EngineHost.Run(2f);
            Assert.True(runner.IsInMagnetMode());
            Assert.True(runner.IsInShieldMode());
            Assert.True(runner.IsInScoreDoublerMode());
            Assert.Equal(redStarRings + 1, PlayerState.Instance.RedStarRings);
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.RSRCollected_Run));
            // The count is 3, not 4: the red star ring shows only in RSRCollected_Run and the
            // player's balance, not among the collected power-ups.
            Assert.Equal(3, PlayerStats.Instance.GetStat(PlayerStats.Stat.CollectedPowerup_Run));

            // Past the power-up sections the modes run out after their time.
            EngineHost.Run(16f);
            Assert.False(runner.IsInMagnetMode());
            Assert.False(runner.IsInShieldMode());
            Assert.False(runner.IsInScoreDoublerMode());
            Assert.Empty(EngineHost.Exceptions);
        }


        [Fact]
        public void DashpadsSpeedUpAndASpringLaunchesOntoTheRails()
        {
            TemplateSegment dashpad = Segment("Launch-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            // The dashpad comes first; the next segment's spring is set through private fields to
            // arc onto the rails track and spawn 3 segments there.
            AddObject<Dashpad>(dashpad, "Dashpad", TrackPiece.Lane.Middle, 5f);
            TemplateSegment spring = Segment("Launch-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            Spring springObject = AddObject<Spring>(spring, "Spring", TrackPiece.Lane.Middle, 5f);
            RunTestScene.Set(springObject, "m_type", Spring.Type.Arcing);
            RunTestScene.Set(springObject, "m_targetLevel", Track.Type.Rails);
            RunTestScene.Set(springObject, "m_numSegmentsToSpawn", 3);
            // A plain third segment follows the spring.
            Character runner = StartedRun(new[] { Section("Launch", 1f, 10f, dashpad, spring, Segment("Launch-2", TrackSegment.Type.Normal, TrackPiece.Type.Straight)) });

            // Hitting the dashpad puts the runner in the DashPadding state with a speed multiplier
            // above 1.
            Assert.True(EngineHost.RunUntil(() => runner.StateText == "DashPadding", 5f));
            Assert.True(runner.MainTrackMovementController.SpeedMultiplier > 1f);
            Assert.True(EngineHost.RunUntil(() => runner.StateText == "JumpingToRails", 5f));
            // The runner first enters JumpingToRails and only then counts as on the rails, with
            // the rails as its current track.
            Assert.True(EngineHost.RunUntil(() => runner.isOnRails(), 5f));
            Assert.Equal(Track.Type.Rails, runner.CurrentTrack.TrackType);
            // After the rails the runner has to be back on the main track and on the ground within
            // 10 seconds.
            Assert.True(EngineHost.RunUntil(() => runner.CurrentTrack.TrackType == Track.Type.Main && !runner.isInAir(), 10f));
            Assert.Empty(EngineHost.Exceptions);
        }


        [Fact]
        public void ADirectionalSpringCarriesTheRunnerOverToItsTarget()
        {
            TemplateSegment bounce = Segment("Bounce-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            // A Reference object in the right lane, further along the same segment, is the
            // spring's directional target.
            Spring spring = AddObject<Spring>(bounce, "Spring", TrackPiece.Lane.Middle, 3f);
            Reference target = AddObject<Reference>(bounce, "Target", TrackPiece.Lane.Right, 9f);
            RunTestScene.Set(spring, "m_type", Spring.Type.Directional);
            RunTestScene.Set(spring, "m_targetLevel", Track.Type.Main);
            RunTestScene.Set(spring, "m_directionalTarget", target.gameObject);
            // A linear curve from 30 to 30 keeps the travel value at 30 over the whole of 0 to 1.
            RunTestScene.Set(spring, "m_travelPattern", AnimationCurve.Linear(0f, 30f, 1f, 30f));
            Character runner = StartedRun(new[] { Section("Bounce", 1f, 10f, bounce, Segment("Bounce-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight)) });

            // UsedSpring_Run reaching 1 marks the bounce.
            Assert.True(EngineHost.RunUntil(() => PlayerStats.Instance.GetStat(PlayerStats.Stat.UsedSpring_Run) == 1, 5f));
            // While the spring carries the runner, the main track movement controller is off.
            Assert.False(runner.MainTrackMovementController.Enabled);
            // The spring moves the runner; at the target the track takes it back in the target's lane.
            Assert.True(EngineHost.RunUntil(() => runner.MainTrackMovementController.Enabled, 2f));
            EngineHost.Run(0.5f);
            Assert.Equal(TrackPiece.Lane.Right, runner.CurrentLane);
            // Once the track takes the runner back, it stands at x = TrackPiece.Width, the right
            // lane, to one decimal place.
            Assert.Equal(TrackPiece.Width, runner.transform.position.x, 1);
            Assert.True(runner.IsAlive);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheEnerbeamCarriesTheRunnerHighAboveTheTrackAndDropsItBack()
        {
            TemplateSegment beam = Segment("Beam-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            // The enerbeam power-up lies in the middle lane, followed by two plain segments.
            AddPowerUp(beam, PowerUp.Type.Enerbeam, TrackPiece.Lane.Middle, 5f);
            Character runner = StartedRun(new[] { Section("BeamUp", 1f, 10f, beam, Segment("Beam-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight), Segment("Beam-2", TrackSegment.Type.Normal, TrackPiece.Type.Straight)) });

            // Picking it up switches the runner onto the Enerbeam track.
            Assert.True(EngineHost.RunUntil(() => runner.isOnEnerbeam(), 5f));
            Assert.Equal(Track.Type.Enerbeam, runner.CurrentTrack.TrackType);
            // While on the beam the runner rises above y = 20.
            Assert.True(EngineHost.RunUntil(() => runner.transform.position.y > 20f, 5f));
            // The beam has to end with the runner off it and in the plain Running state. The main
            // track is current again and the beam is counted once.
            Assert.True(EngineHost.RunUntil(() => !runner.isOnEnerbeam() && runner.StateText == "Running", 10f));
            Assert.Equal(Track.Type.Main, runner.CurrentTrack.TrackType);
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.UsedEnerbeam_Run));
            Assert.Empty(EngineHost.Exceptions);
        }


        [Fact]
        public void OrbsFillTheDashMeterADoubleTapDashesAndTheDashEndsOffTheGaps()
        {
            // Six blue orbs in the middle lane fill the dash meter before the gaps section starts.
            TemplateSegment orbs = Segment("Orbs-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            AddRingStreak(orbs, TrackPiece.Lane.Middle, 1f, Ring.Type.Blue, Ring.Type.Blue, Ring.Type.Blue, Ring.Type.Blue, Ring.Type.Blue, Ring.Type.Blue);
            TemplateSection gaps = Section("Gaps", 2f, 10f,
                Segment("Gaps-0", TrackSegment.Type.Normal, TrackPiece.Type.Gap),
                Segment("Gaps-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight));
            Character runner = StartedRun(new[] { Section("Orbs", 1f, 1f, orbs), gaps }, new[] { 4f, 1000f });

            // A full meter alone does not dash: one frame later the runner is still not dashing.
            Assert.True(EngineHost.RunUntil(() => Dashing.Instance.GetChargeProgress() >= 1f, 5f));
            EngineHost.Step();
            Assert.False(Dashing.Instance.IsDashing);
            // The double tap is what starts the dash.
            RunTestScene.DoubleTap();
            Assert.True(EngineHost.RunUntil(() => Dashing.Instance.IsDashing, 1f));
            // The camera is checked one frame after the dash starts; it enters its Dashing state.
            EngineHost.Step();
            Assert.True(CameraStateMachine.Instance.IsInState(CameraStates.Dashing));
            // While dashing, the movement speed multiplier equals the runner's
            // DashingSpeedMultiplier, to two decimals.
            Assert.Equal(runner.DashingSpeedMultiplier, runner.MainTrackMovementController.SpeedMultiplier, 2);

            // The dash must end within 10 seconds, and not over a gap piece.
            Assert.True(EngineHost.RunUntil(() => !Dashing.Instance.IsDashing, 10f));
            Assert.NotEqual(TrackPiece.Type.Gap, runner.CurrentPiece.PieceType);
            // Afterwards the camera is following again and the dash is counted once.
            Assert.True(CameraStateMachine.Instance.IsInState(CameraStates.Following));
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.UsedDash_Run));
            Assert.Empty(EngineHost.Exceptions);
        }


        [Fact]
        public void SoftHitsDropRingsOrBreakTheShieldAndAHardHitKillsToTheReviveChoice()
        {
            // Four segments in the middle lane: three gold rings, a mine, a ring, a shield and a
            // mine, then a block.
            TemplateSegment rings = Segment("Hits-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            AddRingStreak(rings, TrackPiece.Lane.Middle, 1f, Ring.Type.Gold, Ring.Type.Gold, Ring.Type.Gold);
            TemplateSegment mine = Segment("Hits-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            AddObstacle(mine, TrackObstacle.Type.Mine, TrackPiece.Lane.Middle, 5f);
            TemplateSegment shield = Segment("Hits-2", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            AddRingStreak(shield, TrackPiece.Lane.Middle, 1f, Ring.Type.Gold);
            AddPowerUp(shield, PowerUp.Type.Shield, TrackPiece.Lane.Middle, 3f);
            AddObstacle(shield, TrackObstacle.Type.Mine, TrackPiece.Lane.Middle, 8f);
            TemplateSegment wall = Segment("Hits-3", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            AddObstacle(wall, TrackObstacle.Type.Block, TrackPiece.Lane.Middle, 5f);
            Character runner = StartedRun(new[] { Section("Hits", 1f, 10f, rings, mine, shield, wall) });

            // The mine costs the held rings and the runner stumbles on, briefly untouchable.
            Assert.True(EngineHost.RunUntil(() => Scoring.Instance.CurrentHeldRings == 3, 3f));
            Assert.True(EngineHost.RunUntil(() => Scoring.Instance.CurrentHeldRings == 0, 2f));
            Assert.True(runner.Invincibility.Invincible);
            Assert.True(runner.IsAlive);
            // DroppedRings_Run counts all three lost rings.
            Assert.Equal(3, PlayerStats.Instance.GetStat(PlayerStats.Stat.DroppedRings_Run));

            // With a shield the mine breaks the shield and the ring is kept.
            Assert.True(EngineHost.RunUntil(() => runner.IsInShieldMode(), 2f));
            // The shield ends at the second mine, and the single ring held since the shield was
            // taken is still there.
            Assert.True(EngineHost.RunUntil(() => !runner.IsInShieldMode(), 1f));
            Assert.Equal(1, Scoring.Instance.CurrentHeldRings);

            // The wall kills; the revive dialog is offered and a paid revive runs on.
            Assert.True(EngineHost.RunUntil(() => runner.MainTrackMovementController.IsDeadState, 2f));
            // The run stays in progress while the revive dialog is up.
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.CurrentPageID == (int)DialogPageIdentifier.revive, 5f));
            Assert.True(GameFlow.Instance.RunInProgress);
            // The paid revive is called on Team directly, at a cost of one red star ring, instead
            // of pressing the dialog.
            Team.Instance.Revive(false, VendorProduct.ProductCost.Type.RedStarRings, 1);
            Assert.True(EngineHost.RunUntil(() => runner.StateText == "Running", 5f));
            // After the revive the runner runs again and is marked as just respawned.
            Assert.True(runner.Invincibility.JustRespawned);
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.PaidRevive_Run));

            // With no revive left the next death ends the run.
            Assert.True(EngineHost.RunUntil(() => runner.MainTrackMovementController.IsDeadState, 5f));
            Assert.True(EngineHost.RunUntil(() => !GameFlow.Instance.RunInProgress, 5f));
            Assert.False(runner.IsAlive);
            Assert.Empty(EngineHost.Exceptions);
        }


        [Fact]
        public void PausingStopsTheRunResumingCountsDownAndQuittingEndsIt()
        {
            // The pause page is registered so that MenuSystem can show it when the game pauses.
            UITestScene.RegisterPage<MenuPage>(MenuPageIdentifier.pause.ToString());
            Character runner = StartedRun();
            EngineHost.Run(0.5f);

            PauseSystem.Instance.RequestPause(true);
            // The runner's z is taken after the pause request and checked after a second; it must
            // be exactly the same.
            float z = runner.transform.position.z;
            EngineHost.Run(1f);
            Assert.True(PauseSystem.Instance.IsPaused);
            // Input is off while paused.
            Assert.False(runner.EnableInput);
            Assert.Equal(z, runner.transform.position.z);
            Assert.True(EngineHost.RunUntil(() => MenuSystem.Instance.CurrentPageID == (int)MenuPageIdentifier.pause, 1f));

            // Resuming waits out the countdown before time runs again.
            PauseSystem.Instance.RequestUnpause();
            // Right after the unpause request the countdown is running, and IsPaused only clears
            // up to 2 seconds later.
            Assert.True(PauseSystem.Instance.IsUnpausing);
            Assert.True(EngineHost.RunUntil(() => !PauseSystem.Instance.IsPaused, 2f));
            EngineHost.Run(0.5f);
            // Once resumed, half a second carries the runner more than 5 units on.
            Assert.True(runner.transform.position.z > z + 5f);

            // A pause during the countdown stops it, so the run can still be quit.
            PauseSystem.Instance.RequestPause(true);
            // Each request gets a frame to act before the next one. The second pause lands during
            // the unpause countdown, and only then is quitting asked for.
            EngineHost.Step();
            PauseSystem.Instance.RequestUnpause();
            EngineHost.Step();
            PauseSystem.Instance.RequestPause(true);
            EngineHost.Step();
            PauseSystem.Instance.RequestQuit();
            // The quit is seen at once: the run is over, the quit flag is set and the pause has
            // cleared.
            Assert.False(GameFlow.Instance.RunInProgress);
            Assert.True(GameFlow.Instance.HasQuitFromRun);
            Assert.False(PauseSystem.Instance.IsPaused);
            // Time scale is back at 1 within 2 seconds.
            Assert.True(EngineHost.RunUntil(() => Time.timeScale == 1f, 2f));
            Assert.Empty(EngineHost.Exceptions);
        }


        [Fact]
        public void TheGameplayTutorialsCheckpointsStopTimeUntilTheAskedSwipeAndForceTheMove()
        {
            // The scene is built and booted by hand here, so the tutorial phase can be activated
            // before StartRun.
            EngineHost.Build(() => RunTestScene.Build());
            RunTestScene.Boot();
            // The writer is disposed at the end of the using block, before the run starts.
            using (PlayerStateWriter writer = new PlayerStateWriter("test: tutorial"))
            {
                SonicDash.FTUE.FTUEManager.Instance.ActivatePhase(writer, SonicDash.FTUE.FTUEManager.Phase.Tutorial_Gameplay);
            }
            RunTestScene.StartRun();
            Character runner = RunTestScene.Runner;

            // The first checkpoint waits for a swipe left: time stops and the runner with it.
            Assert.True(EngineHost.RunUntil(() => TimeScaler.Game <= 0f, 5f));
            float z = runner.transform.position.z;
            EngineHost.Run(1f);
            Assert.Equal(z, runner.transform.position.z);
            RunTestScene.Swipe(Vector2.left);
            // The asked-for swipe brings the game time scale straight back to 1 inside the Swipe
            // call.
            Assert.Equal(1f, TimeScaler.Game);
            // After the checkpoint the runner reaches the left lane within a second.
            Assert.True(EngineHost.RunUntil(() => runner.CurrentLane == TrackPiece.Lane.Left, 1f));

            // Past the swipe right, the swipe up is carried out as a jump on the next frame.
            Assert.True(EngineHost.RunUntil(() => TimeScaler.Game <= 0f, 5f));
            RunTestScene.Swipe(Vector2.right);
            Assert.True(EngineHost.RunUntil(() => TimeScaler.Game <= 0f, 5f));
            RunTestScene.Swipe(Vector2.up);
            // The jump has to start within half a second of the swipe up.
            Assert.True(EngineHost.RunUntil(() => runner.MainTrackMovementController.IsJumping, 0.5f));
            // Compared with the first checkpoint's z, this shows the runner has moved on since
            // then.
            Assert.True(runner.transform.position.z > z);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>Whether a fork lies on the track laid ahead; a fall on the way is revived with red star rings.</summary>
        static bool ForkAhead()
        {
            // A revive dialog that is up and showing is answered with a paid revive through a
            // typed command, so a fall does not stop the wait.
            if (HostTests.DialogShows(DialogPageIdentifier.revive) && DialogSystem.Instance.CurrentPage.IsShowing)
            {
                HostTests.Type("press revive Revive false");
            }
            // The main track's live segments are checked for any fork.
            return TracksManager.Instance.GetTrack(Track.Type.Main).m_segments.Exists(s => s.IsFork());
        }

        /// <summary>Steers into the left lane, which leads into the tunnel, until the picker shows; a fall is revived.</summary>
        static bool IntoTheTunnel()
        {
            // The swipe left is only typed when a fork is ahead, the runner is not already in the
            // left lane, and it is not in the middle of a lane change. Repeated calls from WaitFor
            // then do not pile up swipes.
            if (ForkAhead() && RunTestScene.Runner.CurrentLane != TrackPiece.Lane.Left && !RunTestScene.Runner.TrackRunner.ChangingLanes)
            {
                HostTests.Type("swipe left");
            }
            // The wait ends once the in-game switch overlay is open.
            return OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_switch);
        }

        [Fact]
        public void AtAJunctionThePickedRunnerTakesTheMiddleInTheNextZoneWithInputBack()
        {
            HostTests.StartNewPlayer(HostTests.NewSaveFolder());
            // Tails, Sonic and Knuckles make up the team; the runner at the start is Sonic, the
            // middle one.
            RunTestScene.SetTeam(CharacterDefines.Type.Tails, CharacterDefines.Type.Sonic, CharacterDefines.Type.Knuckles);
            HostTests.GoToLanding();
            // Past the gameplay and junction tutorials.
            SonicDash.FTUE.FTUEManager.Instance.CompletePhase(SonicDash.FTUE.FTUEManager.Phase.Tutorial_Gameplay);
            // Both tutorial phases are completed first, so the run goes straight to normal play.
            SonicDash.FTUE.FTUEManager.Instance.CompletePhase(SonicDash.FTUE.FTUEManager.Phase.Tutorial_Junction);
            // No fall on the way (the debug menu's invincibility).
            new GameObject("Debug").AddComponent<SonicDash.DebugMenu.ToggleInvincibilityHandler>().Toggle();
            HostTests.Type("press landing StartGame");
            Assert.True(HostTests.WaitFor(() => GameFlow.Instance.RunInProgress));
            Character sonic = RunTestScene.Runner;
            // The zone at the start is kept so that the change after the tunnel can be checked.
            string zone = TrackResourcesManager.Instance.CurrentZoneID;
            // Heard listens for FinishTeamSwap before the tunnel is reached.
            Heard heard = new Heard("FinishTeamSwap");

            // A side lane of the fork leads into the tunnel, where the team spreads out and the picker shows.
            Assert.True(HostTests.WaitFor(ForkAhead, 1800));
            Assert.True(HostTests.WaitFor(IntoTheTunnel, 900));
            // While the picker is open, Sonic's input is off.
            Assert.False(sonic.EnableInput);
            // Argument 2 picks Knuckles, the third in the SetTeam order.
            HostTests.Type("press ingame_switch SwitchCharacter 2");

            // The picker's animation starts loading the next zone and closes it; out of the tunnel
            // the runners' animation ends the swap.
            Assert.True(HostTests.WaitFor(() => heard.Names.Contains("FinishTeamSwap"), 600));
            // After the swap, RunTestScene.Runner is the new character, Knuckles.
            Character knuckles = RunTestScene.Runner;
            Assert.Equal(CharacterDefines.Type.Knuckles, knuckles.GetCharacterType());
            Assert.False(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_switch));
            // The zone has changed, Knuckles stands in the middle lane, and Sonic is hibernating.
            Assert.NotEqual(zone, TrackResourcesManager.Instance.CurrentZoneID);
            Assert.Equal(TrackPiece.Lane.Middle, knuckles.CurrentLane);
            Assert.True(sonic.Hibernate);
            HostTests.Type("swipe right");
            // A swipe right has to move Knuckles into the right lane, which shows his input is
            // back.
            Assert.True(HostTests.WaitFor(() => knuckles.CurrentLane == TrackPiece.Lane.Right, 30));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheBossEventEnteredFromTheEventsPagesFiresAMineThatTheRunnerRollsBackIntoEggman()
        {
            // The event run is started by its name, and the loaded boss is Eggman.
            HostTests.StartEventRun("Boss Chase");
            Assert.Equal("Eggman", SonicDash.Boss.BossLoader.Instance.CurrentBoss.name);

            // Once a mine spot is in reach his animator plays its fire state, whose end lets the mine go.
            SonicDash.Boss.BossMineController mine = null;
            // The lambda assigns mine as a side effect, so the later waits can use the first mine
            // found under the projectiles holder.
            Assert.True(HostTests.WaitFor(() => (mine = SonicDash.Boss.BossLoader.Instance.ProjectilesHolder.GetComponentInChildren<SonicDash.Boss.BossMineController>()) != null, 300));
            // The mine's collider turns on only once it has landed, and it lands in the middle
            // lane.
            Assert.True(HostTests.WaitFor(() => mine.GetComponent<Collider>().enabled, 150));
            Assert.Equal(TrackPiece.Lane.Middle, mine.Lane);

            // Rolling into the landed mine sends it back into the boss.
            HostTests.Type("swipe down");
            // The roll has to count one boss hit and one Eggman hit, and add to the BossMine
            // score, without the runner dying.
            Assert.True(HostTests.WaitFor(() => PlayerStats.Instance.GetStat(PlayerStats.Stat.BossHit_Run) == 1, 150));
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.EggmanHit_Run));
            Assert.True(Scoring.Instance.GetTotalScoreFromCriteria(Scoring.ScoreCriteria.BossMine) > 0);
            Assert.True(RunTestScene.Runner.IsAlive);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// The run is built like StartedRun, but SetTeam runs between Boot and StartRun. The chosen
        /// character is the only member, flanked by None, and it must be the one running.
        /// </summary>
        static Character StartedRunWithAbilities(CharacterDefines.Type character, TemplateSection[] sections, float[] levelSeconds)
        {
            EngineHost.Build(() => RunTestScene.Build(sections, levelSeconds));
            RunTestScene.Boot();
            RunTestScene.SetTeam(CharacterDefines.Type.None, character, CharacterDefines.Type.None);
            RunTestScene.StartRun();
            Assert.Equal(character, RunTestScene.Runner.GetCharacterType());
            return RunTestScene.Runner;
        }

        [Fact]
        public void TheDashAttackDestroysFoesInReachAndTheMagnetizerPullsInRings()
        {
            TemplateSegment orbs = Segment("Orbs-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            // Six orbs fill the dash meter in the first section. The next section puts a Bee in
            // the left lane and three gold rings in the right lane.
            AddRingStreak(orbs, TrackPiece.Lane.Middle, 1f, Ring.Type.Blue, Ring.Type.Blue, Ring.Type.Blue, Ring.Type.Blue, Ring.Type.Blue, Ring.Type.Blue);
            TemplateSegment foes = Segment("Foes-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            AddObject<SonicDash.Objects.Enemy>(foes, "Bee", TrackPiece.Lane.Left, 5f);
            AddRingStreak(foes, TrackPiece.Lane.Right, 2f, Ring.Type.Gold, Ring.Type.Gold, Ring.Type.Gold);
            TemplateSection foesSection = Section("Foes", 2f, 10f, foes, Segment("Foes-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight));
            Character runner = StartedRunWithAbilities(CharacterDefines.Type.Sonic, new[] { Section("Orbs", 1f, 1f, orbs), foesSection }, new[] { 4f, 1000f });

            Assert.True(EngineHost.RunUntil(() => Dashing.Instance.GetChargeProgress() >= 1f, 5f));
            // One frame passes after the meter fills, as in the plain dash test, before the double
            // tap.
            EngineHost.Step();
            RunTestScene.DoubleTap();
            Assert.True(EngineHost.RunUntil(() => Dashing.Instance.IsDashing, 1f));
            // The foe and the rings are in the side lanes; the runner stays in the middle.
            Assert.True(EngineHost.RunUntil(() => PlayerStats.Instance.GetStat(PlayerStats.Stat.BeeDestroyed_Run) >= 1 && PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_Run) >= 3, 10f));
            Assert.Equal(TrackPiece.Lane.Middle, runner.CurrentLane);
            // The destroyed foe adds to the EnemiesDestroyed score.
            Assert.True(Scoring.Instance.GetTotalScoreFromCriteria(Scoring.ScoreCriteria.EnemiesDestroyed) > 0);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void KnucklesSlamSmashesFoesAroundAndHisComboSurvivesAHit()
        {
            TemplateSegment foes = Segment("Smash-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            // The Bee is in the right lane. The next segment has two orbs, a gold ring and then a
            // mine, all in the middle lane.
            AddObject<SonicDash.Objects.Enemy>(foes, "Bee", TrackPiece.Lane.Right, 8f);
            TemplateSegment mine = Segment("Smash-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            AddRingStreak(mine, TrackPiece.Lane.Middle, 1f, Ring.Type.Blue, Ring.Type.Blue, Ring.Type.Gold);
            AddObstacle(mine, TrackObstacle.Type.Mine, TrackPiece.Lane.Middle, 8f);
            TemplateSection smash = Section("Smash", 2f, 10f, foes, mine, Segment("Smash-2", TrackSegment.Type.Normal, TrackPiece.Type.Straight));
            Character runner = StartedRunWithAbilities(CharacterDefines.Type.Knuckles, new[] { PlainSection("Plain", 1f, 1f), smash }, new[] { 2f, 1000f });

            // A slam near the foe, which is in another lane, smashes it as the wave reaches it.
            Assert.True(EngineHost.RunUntil(() => System.Array.Exists(Object.FindObjectsOfType<SonicDash.Objects.Enemy>(), e => e.transform.position.z - runner.transform.position.z < 10f), 10f));
            // The jump gets three frames to leave the ground, so that the swipe down is a slam in
            // the air.
            RunTestScene.Swipe(Vector2.up);
            EngineHost.Step(3);
            RunTestScene.Swipe(Vector2.down);
            Assert.True(EngineHost.RunUntil(() => PlayerStats.Instance.GetStat(PlayerStats.Stat.BeeDestroyed_Run) == 1, 2f));

            // The mine costs the held ring but not the orbs' combo.
            Assert.True(EngineHost.RunUntil(() => Scoring.Instance.CurrentHeldRings == 1, 3f));
            int combo = Combo.Instance.ComboCount;
            Assert.True(combo >= 2);
            Assert.True(EngineHost.RunUntil(() => PlayerStats.Instance.GetStat(PlayerStats.Stat.DroppedRings_Run) == 1, 2f));
            // The combo count is the same after the mine has cost the ring.
            Assert.Equal(combo, Combo.Instance.ComboCount);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ShadowsRollSendsASweepThatBlastsTheMinesAhead()
        {
            TemplateSegment mines = Segment("Mines-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            // Two mines lie in the middle lane, four units apart in the template.
            AddObstacle(mines, TrackObstacle.Type.Mine, TrackPiece.Lane.Middle, 4f);
            AddObstacle(mines, TrackObstacle.Type.Mine, TrackPiece.Lane.Middle, 8f);
            TemplateSection minesSection = Section("Mines", 2f, 10f, mines, Segment("Mines-1", TrackSegment.Type.Normal, TrackPiece.Type.Straight));
            Character runner = StartedRunWithAbilities(CharacterDefines.Type.Shadow, new[] { PlainSection("Plain", 1f, 1f), minesSection }, new[] { 2f, 1000f });

            // Rolling a few units before the mines sends the sweep ahead along the lane.
            Assert.True(EngineHost.RunUntil(() => System.Array.Exists(Object.FindObjectsOfType<TrackObstacle>(), m => m.transform.position.z - runner.transform.position.z < 10f), 10f));
            RunTestScene.Swipe(Vector2.down);
            // Both mines have to be destroyed within 2 seconds.
            Assert.True(EngineHost.RunUntil(() => PlayerStats.Instance.GetStat(PlayerStats.Stat.MinesDestroyed_Run) == 2, 2f));
            EngineHost.Run(1f);
            // A second later no ring has been dropped, and the runner is alive without
            // invincibility, so it never hit a mine.
            Assert.Equal(0, PlayerStats.Instance.GetStat(PlayerStats.Stat.DroppedRings_Run));
            Assert.True(runner.IsAlive);
            Assert.False(runner.Invincibility.Invincible);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void SticksFirstDeathIsRevivedFreeWithItsOverlayAndTheNextOffersTheReviveDialog()
        {
            TemplateSegment wall = Segment("Wall-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            // A block in the middle lane kills the runner once the plain section is over.
            AddObstacle(wall, TrackObstacle.Type.Block, TrackPiece.Lane.Middle, 5f);
            Character runner = StartedRunWithAbilities(CharacterDefines.Type.Sticks, new[] { PlainSection("Plain", 1f, 1f), Section("Wall", 2f, 10f, wall) }, new[] { 2f, 1000f });

            // The first death opens the free-revive overlay, counts one ability revive, and opens
            // no dialog.
            Assert.True(EngineHost.RunUntil(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_freerevive), 5f));
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeCharacterAbilityRevive_Run));
            Assert.False(DialogSystem.Instance.IsOpen);
            Assert.True(EngineHost.RunUntil(() => runner.StateText == "Running", 5f));
            // Once running again, the same block section leads to a second death, and that one
            // brings up the revive dialog.
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.CurrentPageID == (int)DialogPageIdentifier.revive, 5f));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheDebugButtonsSmashModeLetsTheRunnerSmashFoesForItsTime()
        {
            TemplateSegment foe = Segment("Foe-0", TrackSegment.Type.Normal, TrackPiece.Type.Straight);
            AddObject<SonicDash.Objects.Enemy>(foe, "Bee", TrackPiece.Lane.Middle, 5f);
            Character runner = StartedRun(new[] { PlainSection("Plain", 1f, 1f), Section("Foe", 2f, 10f, foe) }, new[] { 2f, 1000f });

            // Smash mode is started through the debug component on a fresh GameObject and is on at
            // once.
            new GameObject("Debug").AddComponent<SonicDash.DebugMenu.DebugSmashMode>().TriggerSmashMode();
            Assert.True(runner.IsInSmashMode());
            // The Bee is destroyed without the runner going invincible or leaving the Running
            // state.
            Assert.True(EngineHost.RunUntil(() => PlayerStats.Instance.GetStat(PlayerStats.Stat.BeeDestroyed_Run) >= 1, 8f));
            Assert.False(runner.Invincibility.Invincible);
            Assert.Equal("Running", runner.StateText);
            // Smash mode has to end by itself within 10 seconds.
            Assert.True(EngineHost.RunUntil(() => !runner.IsInSmashMode(), 10f));
            Assert.Empty(EngineHost.Exceptions);
        }
        /// <summary>
        /// Stat shortens PlayerStats lookups for the checks in the mission test.
        /// </summary>
        static long Stat(PlayerStats.Stat stat)
        {
            return PlayerStats.Instance.GetStat(stat);
        }

        [Fact]
        public void TheMissionRunsDeathsAreRevivedByAdvertThenWithRedStarRingsThenDeclinedToTheResults()
        {
            HostTests.StartNewPlayer(HostTests.NewSaveFolder());
            HostTests.GoToLanding();
            // Past the gameplay tutorial, which a new player's first run is.
            SonicDash.FTUE.FTUEManager.Instance.CompletePhase(SonicDash.FTUE.FTUEManager.Phase.Tutorial_Gameplay);
            HostTests.Type("press landing StartMission");
            Assert.True(HostTests.WaitFor(() => GameFlow.Instance.RunInProgress));
            // The run starts with the current mission's object active.
            Assert.True(SonicDash.Missions.MissionManager.Instance.GetCurrentMission(true).gameObject.activeSelf);

            // The dialog's show sets up its buttons: the advert and the red star rings revive, no VIP one.
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.revive)));
            // The current dialog page is cast to ReviveDialog to check which of its named buttons
            // are active.
            ReviveDialog dialog = (ReviveDialog)DialogSystem.Instance.CurrentPage;
            Assert.True(dialog.GetNamedReference("Button_freerevive").activeSelf);
            Assert.True(dialog.GetNamedReference("Button_ringrevive").activeSelf);
            Assert.False(dialog.GetNamedReference("VIPRevive").activeSelf);
            // Pressing Revive with true takes the advert revive, counted as FreeVideoRevive_Run.
            HostTests.Type("press revive Revive true");
            Assert.True(HostTests.WaitFor(() => !HostTests.DialogShows(DialogPageIdentifier.revive) && RunTestScene.Runner.IsAlive));
            Assert.Equal(1, Stat(PlayerStats.Stat.FreeVideoRevive_Run));
            // The countdown after the revive closes as it ends.
            Assert.True(HostTests.WaitFor(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_countdown)));
            // The countdown overlay opens after the revive and closes when it ends.
            Assert.True(HostTests.WaitFor(() => !OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_countdown), 60));

            // After the advert's revive the next one is bought, the first for one red star ring.
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.revive), 1800));
            // The red star ring balance is read before the paid revive, so that a cost of exactly
            // one can be checked.
            int redStarRings = PlayerState.Instance.RedStarRings;
            HostTests.Type("press revive Revive false");
            Assert.True(HostTests.WaitFor(() => Stat(PlayerStats.Stat.PaidRevive_Run) == 1));
            Assert.Equal(redStarRings - 1, PlayerState.Instance.RedStarRings);

            // The third revive dialog is answered twice: first with the advert revive, then with
            // the decline.
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.revive), 1800));
            // A press on the advert's revive, used up by now, is refused and leaves declining open.
            ((ReviveDialog)DialogSystem.Instance.CurrentPage).Revive(true);
            HostTests.Type("press revive DontRevive");
            Assert.True(HostTests.WaitFor(() => MenuSystem.Instance.CurrentPage is SonicDash.UI.Content.ResultsPage));
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
