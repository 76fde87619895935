/*
 * Plays the mission chain, the XP ladder and the first-run tutorials through the started host. It
 * drives the host with typed lines such as "press page Method", "back", "swipe left" or
 * "doubletap", then polls with HostTests.WaitFor until the menu, dialog, overlay or manager state
 * catches up. Each fact starts from MissionsTestScene.StartOnLanding, which gives a new save
 * folder and a new player on the landing page, and then either skips the tutorials or walks
 * through them. Profile changes made outside the UI go through ProfileTestScene.Write, so each
 * lands in one profile transaction. Two private helpers are shared: LockedOnTheSelectPage visits
 * the character select page and comes back to the landing page, and Checkpoint proves that a
 * tutorial overlay holds time until the right gesture.
 */
using System.Collections.Generic;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Constants;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Missions;
using SonicDash.Progress;
using SonicDash.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The missions, the XP ladder and the tutorial, played from the host's start.</summary>
    public class MissionsTests : EngineTest
    {
        /// <summary>
        /// Forwards to the scene helper so that test bodies read as a script of typed lines.
        /// </summary>
        static void Type(string line)
        {
            MissionsTestScene.Type(line);
        }

        [Fact]
        public void AMissionDoneInARunLeadsFromTheResultsToItsPrizeAndTheNextMissionStaysCurrentAfterARestart()
        {
            // The folder is kept so that the restart at the end reloads this same save.
            string folder = MissionsTestScene.StartOnLanding();
            // With the tutorials skipped, the first run is an ordinary run on the mission chain,
            // and the day's offer comes onto the path that QuitRun dismisses.
            FTUEManager.Instance.SkipFTUETutorials();
            MissionsTestScene.StartRun();
            // Raising the distance stat by 100 directly, instead of running that far, finishes the
            // current mission, whose target the prize page later shows as 100/100. The in-game
            // mission overlay opening shows that the run noticed.
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DistanceRun, 100);
            Assert.True(HostTests.WaitFor(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_mission)));
            Assert.True(MissionManager.Instance.GetCurrentMission(true).IsComplete());
            MissionsTestScene.QuitRun();

            // Because a mission finished, GotoNextScreen on the results page leads to the mission
            // prize page and not back to the landing page.
            Type("press results GotoNextScreen");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.mission_prize)));
            GuiPage prize = MenuSystem.Instance.CurrentPage;
            Assert.Equal("100/100", MissionsTestScene.Text(prize, "MissionA/Progress"));
            Assert.True(prize.transform.Find("MissionA/Complete").gameObject.activeSelf);
            // The finished mission's reward is already waiting in the inbox as XP before the next
            // mission is shown.
            Assert.Equal("XP", PlayerState.Instance.LocalInboxItems[0].ProductId);
            // ShowNextMission reuses the same MissionA panel on the same page object, so reading
            // its progress again now gives the next mission's fresh target, 0/20.
            Type("press MissionA ShowNextMission");
            Assert.Equal("0/20", MissionsTestScene.Text(prize, "MissionA/Progress"));
            // Outside a run the mission manager reports itself inactive.
            Assert.False(MissionManager.Instance.IsActive());
            Type("press mission_prize OpenPage");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.landing)));

            // After the restart the current mission is the one with ID 1. Its progress counter
            // already holds the 100 or more distance from the earlier run, yet that carried-over
            // progress does not mark it complete.
            HostTests.Restart(folder);
            Assert.Equal(1, MissionManager.Instance.GetCurrentMission(true).m_ID);
            Assert.True(MissionManager.Instance.GetCurrentMission(false).CurrentProgress >= 100);
            Assert.False(MissionManager.Instance.GetCurrentMission(false).IsComplete());
        }

        [Fact]
        public void SkippingIsPaidForThenCountsAsCompleteAtTheEndOfTheRun()
        {
            MissionsTestScene.StartOnLanding();
            FTUEManager.Instance.SkipFTUETutorials();
            MissionManager missions = MissionManager.Instance;
            // StartMissions is called directly, without a run, so that Skip can be tried from the
            // landing page.
            missions.StartMissions();
            Mission run = missions.GetCurrentMission(true);

            // A new profile holds 5 red star rings: too few for the skip, which costs 10.
            run.Skip();
            // Skip goes through a purchase, so a shortfall brings up the currency dialog.
            // Cancelling it leaves the mission neither skipped nor complete.
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.currency_shortfall)));
            Type("press currency_shortfall CancelPurchase");
            Assert.True(HostTests.WaitFor(() => DialogSystem.Instance.Empty));
            Assert.False(run.IsComplete());

            // Worked numbers: 5 + 10 = 15 red star rings; the skip costs 10, leaving the 5 checked
            // below.
            ProfileTestScene.Write(state => state.AddFreeRedStarRings(10));
            run.Skip();
            // The skip finishes only after its purchase is handled, so its result is polled for.
            Assert.True(HostTests.WaitFor(() => run.IsSkipped()));
            Assert.Equal(5, PlayerState.Instance.RedStarRings);

            // EndMissions writes through the given writer, so the chain's step, the skipped stat
            // and the reward land in the transaction that ends with the using block.
            using (PlayerStateWriter writer = new PlayerStateWriter("end run"))
            {
                missions.EndMissions(writer);
            }
            // The skipped mission counts as completed at the run's end: the chain moves from 0 to
            // 1, the skip is counted, and its XP reward is paid as a finished mission's would be.
            Assert.Equal(1, PlayerState.Instance.ChainAMission);
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionSkipped_TotalProfile));
            Assert.Equal("XP", PlayerState.Instance.LocalInboxItems[0].ProductId);
        }

        [Fact]
        public void XPFillsTheLadderWhoseLevelPaysItsBoxUnlocksTheSpritesAndLeadsToThem()
        {
            MissionsTestScene.StartOnLanding();
            // The 100 XP is enough to reach level 2, which the interstitial reads back below.
            ProfileTestScene.Write(state => state.AddXP(100));

            // Opening the ladder page with unseen XP brings up the level-up interstitial rather
            // than the ladder alone.
            Type("press Ladder OpenPage");
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.level_up_interstitial)));
            Assert.Equal("2", MissionsTestScene.Text(DialogSystem.Instance.CurrentPage, "Content/levelText"));
            // Level 2's reward, the sprite box, is put in the inbox; the ladder records the 100 XP
            // as animated, and the first sprite drop tutorial phase starts.
            Assert.Equal(Host.Scenes.SpriteBox, PlayerState.Instance.LocalInboxItems[0].ProductId);
            Assert.Equal(100, PlayerState.Instance.ProgressLadderAnimatedXPAmount);
            Assert.True(MissionsTestScene.PhaseActive(FTUEManager.Phase.FTUE_Sprite_Get_First_Drop));

            // Closing the first interstitial lets the dialog system empty, then a second
            // interstitial opens. Its OnFeatureShowMe button leads to the sprite select page.
            Type("press level_up_interstitial ClosePage");
            Assert.True(HostTests.WaitFor(() => !DialogSystem.Instance.IsOpen));
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.level_up_interstitial)));
            Type("press level_up_interstitial OnFeatureShowMe");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.sprite_select)));
            // The whole flow must log no engine exceptions.
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ALaterFeaturesLabelNamesItsLevelAndReachingThatLevelStartsItsPhaseAsACharactersLevelUnlocksIt()
        {
            MissionsTestScene.StartOnLanding();
            // The fourth level is Knuckles': the select page shows him locked until the player's
            // level reaches it, and reaching it queues his reward after the level's multiplier.
            Assert.True(LockedOnTheSelectPage(CharacterDefines.Type.Knuckles));
            // 600 XP reaches Knuckles' level, so the same select page now shows him unlocked.
            ProfileTestScene.Write(state => state.AddXP(600));
            Assert.False(LockedOnTheSelectPage(CharacterDefines.Type.Knuckles));
            // Called directly with an XP amount and the two level values the test passes,
            // ProgressLevelAchieved queues that level's interstitials in order. Each
            // DeQueueInterstitialInfo call removes the next one: the multiplier upgrade first,
            // then the character.
            ProgressLadderManager.Instance.ProgressLevelAchieved(600, 2, 3);
            Assert.Equal(LevelUpInterstitialDialog.InterstitialRewardType.MultiplierUpgrade, ProgressLadderManager.Instance.DeQueueInterstitialInfo().type);
            Assert.Equal(CharacterDefines.Type.Knuckles, ProgressLadderManager.Instance.DeQueueInterstitialInfo().characterType);
            // The sixth level's multiplier, 1.3, reads as its whole percentage.
            Assert.Equal("+30%", ProgressLadderManager.Instance.ProgressLadderItemList[5].m_levelRewardList[0].m_text);

            // The format string is added to the language table so that the label's text is
            // predictable; FormatFeatureUnlockString fills {0} with the level at which the feature
            // named "Events" unlocks.
            HLLanguage.Strings.AddStrings(new Dictionary<string, string> { { "LABEL_LEVEL", "Unlocks at level {0}" } });
            Text label = null;
            // The component's fields are set inside Build, before it starts, and it writes the
            // label as it starts.
            EngineHost.Build(() =>
            {
                label = new GameObject("label").AddComponent<Text>();
                FormatFeatureUnlockString format = label.gameObject.AddComponent<FormatFeatureUnlockString>();
                // These are non-public fields, so they are set by reflection through
                // UITestScene.Set.
                UITestScene.Set(format, "m_targetString", label);
                UITestScene.Set(format, "m_sourceStringID", LanguageStringIdentifier.LABEL_LEVEL);
                UITestScene.Set(format, "m_featureName", "Events");
            });
            Assert.Equal("Unlocks at level 3", label.text);
            // The feature checked by number 2 stays locked until its level is reached.
            Assert.False(FeatureUnlockManager.Instance.CheckFeatureUnlockStatus(2));

            // Reaching the level named on the label starts the Events tutorial phase, unlocks the
            // feature, puts a BronzeBox in the inbox and queues two interstitials. The earlier
            // Knuckles entries were already dequeued, so the prize box comes first and the feature
            // with its Show Me target page second.
            ProgressLadderManager.Instance.ProgressLevelAchieved(300, 1, 2);

            Assert.True(MissionsTestScene.PhaseActive(FTUEManager.Phase.FTUE_Events));
            Assert.True(FeatureUnlockManager.Instance.CheckFeatureUnlockStatus(2));
            Assert.Equal("BronzeBox", PlayerState.Instance.LocalInboxItems[0].ProductId);
            Assert.Equal(LevelUpInterstitialDialog.InterstitialRewardType.PrizeBox, ProgressLadderManager.Instance.DeQueueInterstitialInfo().type);
            LevelUpInterstitialDialog.IntersititialRewardDisplayInfo feature = ProgressLadderManager.Instance.DeQueueInterstitialInfo();
            Assert.Equal(LevelUpInterstitialDialog.InterstitialRewardType.Feature, feature.type);
            Assert.Equal(MenuPageIdentifier.events, feature.showMeTargetPage);
        }

        /// <summary>
        /// Returns whether the select page's price binding shows the character locked, and always
        /// leaves the landing page showing again.
        /// </summary>
        static bool LockedOnTheSelectPage(CharacterDefines.Type character)
        {
            Type("press landing OnCharacterLeftClicked");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.characterselect)));
            // The binding is found by path, Carousel/<character>/Price, so the carousel child must
            // be named after the enum value.
            bool locked = MenuSystem.Instance.CurrentPage.transform.Find("Carousel/" + character + "/Price").GetComponent<CharacterUnlockCostsBinding>().IsLocked;
            if (locked)
            {
                // Picked while locked, it is not offered for sale.
                Type("press " + character + " OnClick");
                // The dialog system stays empty: no purchase dialog opened.
                Assert.True(DialogSystem.Instance.Empty);
            }
            // OpenPage on the select page leads back to the landing page.
            Type("press characterselect OpenPage");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.landing)));
            return locked;
        }

        /// <summary>A checkpoint of the tutorial run stops time, showing its overlay, until the asked move.</summary>
        static void Checkpoint(OverlayPageIdentifier overlay, string move)
        {
            // A game time scale at or below zero means the run is frozen on the checkpoint.
            Assert.True(HostTests.WaitFor(() => OverlaySystem.Instance.IsOpen(overlay) && TimeScaler.Game <= 0f));
            // A wrong gesture first (right when left is asked, otherwise left) must leave the
            // overlay open. Only the asked move closes it, and time must return to exactly 1.
            Type(move == "swipe left" ? "swipe right" : "swipe left");
            Assert.True(OverlaySystem.Instance.IsOpen(overlay));
            Type(move);
            Assert.True(HostTests.WaitFor(() => !OverlaySystem.Instance.IsOpen(overlay) && TimeScaler.Game == 1f));
        }

        [Fact]
        public void ANewPlayersFirstRunIsTheTutorialWhoseEndPaysTheFirstPrizeAndWhichTheSettingsReplay()
        {
            MissionsTestScene.StartOnLanding();
            // A new player starts with the gameplay tutorial in progress, so the first run is the
            // tutorial.
            Assert.True(FTUEManager.Instance.GameplayTutorialInProgress);
            MissionsTestScene.StartRun();
            // The host names the checkpoint's overlay as it opens.
            System.IO.TextWriter console = System.Console.Out;
            System.IO.StringWriter output = new System.IO.StringWriter();
            System.Console.SetOut(output);
            try
            {
                Checkpoint(OverlayPageIdentifier.gesture_left, "swipe left");
            }
            finally
            {
                System.Console.SetOut(console);
            }
            // The host's log line is prefixed with [overlays] and names the opened overlay.
            Assert.Matches(@"\[overlays\] .*gesture_left", output.ToString());
            Checkpoint(OverlayPageIdentifier.gesture_right, "swipe right");
            Checkpoint(OverlayPageIdentifier.gesture_up, "swipe up");
            Checkpoint(OverlayPageIdentifier.gesture_down, "swipe down");
            // The next holds the runner, however long, until a double tap dashes; the last, met
            // dashing, completes the tutorial, as of the run's end.
            Assert.True(HostTests.WaitFor(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ftue_text_box) && TimeScaler.Game <= 0f));
            // Waiting 2 first shows that the text box checkpoint keeps holding; only the double
            // tap releases it, and the runner is dashing at once.
            Type("wait 2");
            Type("doubletap");
            Assert.True(Dashing.Instance.IsDashing);
            Assert.True(HostTests.WaitFor(() => !OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ftue_text_box)));
            Assert.True(HostTests.WaitFor(() => FTUEManager.Instance.IsPhaseComplete(FTUEManager.Phase.Tutorial_Gameplay)));
            // The manager reports the phase complete while the saved bitmask still lacks its bit:
            // the AND of CompletedFTUEPhases with the phase flag is 0.
            Assert.Equal(0, PlayerState.Instance.CompletedFTUEPhases & (int)FTUEManager.Phase.Tutorial_Gameplay);

            // The run must end by itself, so this wait uses a larger limit of 1800.
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.revive), 1800));
            Type("press revive DontRevive");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.results)));
            // At the results page the tutorial is over, the first inbox prize phase is active, and
            // a red star ring product waits in the inbox.
            Assert.False(FTUEManager.Instance.GameplayTutorialInProgress);
            Assert.True(MissionsTestScene.PhaseActive(FTUEManager.Phase.FTUE_Inbox_First_Prize));
            Assert.Equal(Vendor.ProductNames.RedStarRingProductName, PlayerState.Instance.LocalInboxItems[0].ProductId);
            Type("press results GotoNextScreen");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.mission_prize)));
            // The tutorial run's mission shows as finished at 50/50 on the prize page.
            Assert.Equal("50/50", MissionsTestScene.Text(MenuSystem.Instance.CurrentPage, "MissionA/Progress"));
            Type("press mission_prize OpenPage");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.landing)));
            // Leaving the prize page moved the finished mission's chain on.
            Assert.False(MissionManager.Instance.GetCurrentMission(true).IsComplete());

            // Once the junction's tutorial is also done (started by a bought character, done by a
            // team swap in a run), the settings page replays the gameplay tutorial.
            using (PlayerStateWriter writer = new PlayerStateWriter("junction tutorial"))
            {
                // The junction phase is activated through a writer and then completed outside it,
                // as a bought character and a team swap would; the replay option needs both.
                FTUEManager.Instance.ActivatePhases((int)FTUEManager.Phase.Tutorial_Junction, writer);
            }
            FTUEManager.Instance.CompletePhase(FTUEManager.Phase.Tutorial_Junction);
            Type("press Settings OpenPage");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.settings)));
            // ReplayTutorial at once sets the gameplay tutorial in progress again, so the next run
            // meets the first checkpoint again.
            Type("press settings ReplayTutorial");
            Assert.True(FTUEManager.Instance.GameplayTutorialInProgress);
            Type("back");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.landing)));
            MissionsTestScene.StartRun();
            Checkpoint(OverlayPageIdentifier.gesture_left, "swipe left");
        }

        [Fact]
        public void AfterTheGameplayTutorialTheInboxButtonTakesTheFirstPrizeThenABoughtCharacterIsTakenOnARun()
        {
            MissionsTestScene.StartOnLanding();
            Assert.True(FTUEManager.Instance.GameplayTutorialInProgress);
            // For a new player the mission manager is in its tutorial mode as well.
            Assert.True(MissionManager.Instance.IsFTUEActive());

            // As the tutorial's end checkpoint and its run's end do.
            FTUEManager.Instance.TutorialCompletedThisRun();
            // Ending the tutorial starts the inbox first-prize phase and puts one red star ring
            // product in the inbox.
            Assert.True(MissionsTestScene.PhaseActive(FTUEManager.Phase.FTUE_Inbox_First_Prize));
            Assert.True(HostTests.WaitFor(() => PlayerState.Instance.LocalInboxItems.Count == 1));
            Assert.Equal(Vendor.ProductNames.RedStarRingProductName, PlayerState.Instance.LocalInboxItems[0].ProductId);

            // Logged in first: the inbox tells a player who isn't that there is no connection.
            Assert.True(ServerTestScene.WaitFor(ServerDispatch.IsServerOnline));
            // Opening the inbox completes the first-prize phase and starts the character purchase
            // phase before the page has even finished showing.
            Type("press Inbox OpenPage");
            Assert.True(FTUEManager.Instance.IsPhaseComplete(FTUEManager.Phase.FTUE_Inbox_First_Prize));
            Assert.True(MissionsTestScene.PhaseActive(FTUEManager.Phase.FTUE_Character_Purchase));
            Assert.Equal(30, PlayerState.Instance.RedStarRings);
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.inbox)));
            // A currency's message is a prize, not a purchase: its icon shows the quantity.
            Type("press inbox ClaimPrize");
            // Claiming the prize adds its 10 red star rings: 30 becomes 40.
            Assert.Equal(40, PlayerState.Instance.RedStarRings);
            // The banner's first prize label shows the quantity, 10.
            Assert.Equal("10", MenuSystem.Instance.CurrentPage.GetComponentInChildren<SonicDash.UI.Content.InboxBanner>().transform.Find("Prize 0/Label").GetComponent<UnityEngine.UI.Text>().text);
            Type("back");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.landing)));

            Type("press landing OnCharacterLeftClicked");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.characterselect)));
            // Tails is locked, so picking him opens the unpurchased dialog; buying him unlocks him
            // and starts both the second-character run phase and the junction tutorial.
            Type("press Tails OnClick");
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.character_unpurchased)));
            Type("press character_unpurchased PurchaseCharacter");
            Assert.True(HostTests.WaitFor(() => CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails)));
            Assert.True(MissionsTestScene.PhaseActive(FTUEManager.Phase.FTUE_Run_With_Second_Character));
            Assert.True(MissionsTestScene.PhaseActive(FTUEManager.Phase.Tutorial_Junction));
            Assert.True(HostTests.WaitFor(() => DialogSystem.Instance.Empty && HostTests.MenuShows(MenuPageIdentifier.characterselect)));
            Type("press characterselect OpenPage");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.landing)));
            // Starting a run with Tails in slot 0 completes the second-character run phase as the
            // run starts.
            MissionsTestScene.StartRun();
            Assert.True(FTUEManager.Instance.IsPhaseComplete(FTUEManager.Phase.FTUE_Run_With_Second_Character));
            Assert.Equal(CharacterDefines.Type.Tails, PlayerState.Instance.GetCharacterSlot(0));
        }
    }
}
