/*
 * Drives the whole game through Host.Program: boot into a save folder, command lines typed as
 * space-separated words, and frames stepped one at a time while waiting for a condition. The
 * public static helpers are also used by EventsTests to walk a new player through the age gate and
 * splash to the landing page, wait for the server's events, open an event's details and start its
 * run; each step assumes the one before it has run. Restart resets the engine and the game's
 * statics and boots over the same folder, which is how the tests check what a save kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SonicDash;
using UnityEngine;
using UnityEngine.UI;
using SonicDash.UI;
using SonicDash.UI.Content;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start: the host's scene content booted through EntryPoint and played from typed input.</summary>
    public class HostTests : EngineTest
    {
        /// <summary>A new device: a fresh save folder and a server that has never seen it.</summary>
        public static string NewSaveFolder()
        {
            // The server is reset so it has no record of the new device; the folder is only named
            // here, with a 32-digit hex Guid so every test gets a separate path.
            ServerTestScene.Reset();
            return Path.Combine(Path.GetTempPath(), "host-tests-" + Guid.NewGuid().ToString("N"));
        }

        public static void Type(string line)
        {
            // Words are split on single spaces, so no argument can hold a space; titles with
            // spaces go through Host.Program.Press instead.
            Host.Program.Command(line.Split(' '));
        }

        public static bool WaitFor(Func<bool> condition, int frames = 900)
        {
            // The condition is tested before each frame and once more after the loop, so an
            // already true condition costs no frame and the result can be true only on the last
            // test.
            for (int i = 0; i < frames && !condition(); i++)
            {
                Host.Program.Step(1);
            }
            return condition();
        }

        public static bool MenuShows(MenuPageIdentifier page)
        {
            // A page counts only while its system is open and its id matches the enum value cast
            // to int.
            return MenuSystem.Instance.IsOpen && MenuSystem.Instance.CurrentPageID == (int)page;
        }

        public static bool DialogShows(DialogPageIdentifier page)
        {
            return DialogSystem.Instance.IsOpen && DialogSystem.Instance.CurrentPageID == (int)page;
        }

        /// <summary>A first start: boots, answers the age gate with 30 and waits for the splash page.</summary>
        public static void StartNewPlayer(string folder)
        {
            Host.Program.Boot(folder);
            Assert.True(WaitFor(() => DialogShows(DialogPageIdentifier.age_gate)));
            // The digits 3 then 0 enter the age 30 before it is confirmed.
            Type("press age_gate OnNumericalButtonPressed 3");
            Type("press age_gate OnNumericalButtonPressed 0");
            Type("press age_gate OnConfirmPressed");
            Assert.True(WaitFor(() => DialogSystem.Instance.Empty && MenuShows(MenuPageIdentifier.splash)));
        }

        /// <summary>A later start over the same save folder, as the app starts again.</summary>
        public static void Restart(string folder)
        {
            // The engine and the game's statics are cleared first, so the new boot has only the
            // save folder from the previous start.
            EngineHost.Reset();
            ResetGameStatics();
            Host.Program.Boot(folder);
        }

        /// <summary>From the splash page to the landing page.</summary>
        public static void GoToLanding()
        {
            Type("press splash OpenPage");
            Assert.True(WaitFor(() => MenuShows(MenuPageIdentifier.landing)));
        }

        /// <summary>The events page lists the events the server has sent by the time it shows: this waits for them.</summary>
        public static void WaitForEvents()
        {
            List<SonicDash.Events.Event> events = new List<SonicDash.Events.Event>();
            // The same list is refilled every frame, and the wait allows up to 3000 frames for the
            // server's events.
            Assert.True(WaitFor(() => { SonicDash.Events.EventsController.Instance.GetVisibleEvents(events); return events.Count > 0; }, 3000));
        }

        /// <summary>On the events page, presses the banner of the event of that title; its details show.</summary>
        public static void OpenEventInfo(string title)
        {
            bool pressed = false;
            // WaitFor calls the condition again after its loop, so the pressed flag keeps the
            // banner from being pressed a second time once Press has succeeded.
            Assert.True(WaitFor(() => pressed || (pressed = Host.Program.Press("events", "ShowEventInfo", title))));
            Assert.True(WaitFor(() => MenuShows(MenuPageIdentifier.Events_Info)));
        }

        /// <summary>A new player past the gameplay tutorial enters the event of that title from the landing page's events button; its run starts.</summary>
        public static void StartEventRun(string title)
        {
            StartNewPlayer(NewSaveFolder());
            GoToLanding();
            // Completing the gameplay tutorial phase keeps the run that follows from being the
            // tutorial.
            SonicDash.FTUE.FTUEManager.Instance.CompletePhase(SonicDash.FTUE.FTUEManager.Phase.Tutorial_Gameplay);
            WaitForEvents();
            Type("press Events OpenPage");
            Assert.True(WaitFor(() => MenuShows(MenuPageIdentifier.events)));
            OpenEventInfo(title);
            Type("press Events_Info StartEvent");
            Assert.True(WaitFor(() => GameFlow.Instance.RunInProgress));
        }

        [Fact]
        public void BootReachesTheLandingPageLoggedIn()
        {
            StartNewPlayer(NewSaveFolder());

            // Loading has completed by the time the splash page shows, while going online is
            // waited on separately.
            Assert.True(SonicDash.Loaders.EntryPoint.LoadingComplete);
            Assert.True(ServerTestScene.WaitFor(() => ServerDispatch.IsOnline));
            GoToLanding();
        }

        [Fact]
        public void AFirstStartAsksTheAgeRefusesAWrongEntryAndDoesNotAskAgain()
        {
            string folder = NewSaveFolder();
            Host.Program.Boot(folder);
            Assert.True(WaitFor(() => DialogShows(DialogPageIdentifier.age_gate)));
            AgeGateDialog gate = (AgeGateDialog)DialogSystem.Instance.CurrentPage;

            // Nothing typed, or a leading zero: confirming is refused and the question stays.
            Type("press age_gate OnNumericalButtonPressed 0");
            Type("press age_gate OnConfirmPressed");
            Assert.True(DialogShows(DialogPageIdentifier.age_gate));
            Assert.Equal(string.Empty, gate.AgeEntryDisplay);
            // Clear drops the 9, and the 5 after 1 and 7 is not taken, so the entry reads "17".
            foreach (string digit in new[] { "9", "clear", "1", "7", "5" })
            {
                Type(digit == "clear" ? "press age_gate OnClearButtonPressed" : "press age_gate OnNumericalButtonPressed " + digit);
            }
            Assert.Equal("17", gate.AgeEntryDisplay);
            Type("press age_gate OnConfirmPressed");

            Assert.True(WaitFor(() => DialogSystem.Instance.Empty));
            Assert.Equal(17, PlayerState.Instance.PlayersAge);
            // After restarting over the same folder, 30 frames pass with no dialog, so the age
            // gate is not asked again and 17 was saved.
            Restart(folder);
            Host.Program.Step(30);
            Assert.True(DialogSystem.Instance.Empty);
            Assert.Equal(17, PlayerState.Instance.PlayersAge);
        }

        [Fact]
        public void BackOnTheFirstPageAsksToLeaveAndDeclineStays()
        {
            StartNewPlayer(NewSaveFolder());

            // Back on the first page asks to leave; Decline closes the question, and back while it
            // shows closes it as well.
            Type("back");
            Assert.True(WaitFor(() => DialogShows(DialogPageIdentifier.general_information)));
            Assert.Equal("LEAVE_APPLICATION_TITLE", DialogSystem.Instance.CurrentPage.GetComponent<DialogGeneralInformation>().Title);
            Type("press general_information Decline");
            Assert.True(WaitFor(() => DialogSystem.Instance.Empty));
            Type("back");
            Assert.True(WaitFor(() => DialogShows(DialogPageIdentifier.general_information)));
            Type("back");
            Assert.True(WaitFor(() => DialogSystem.Instance.Empty));

            Assert.True(MenuShows(MenuPageIdentifier.splash));
            // Neither way of closing the question requests a quit, and the splash page stays.
            Assert.False(Application.quitRequested);
        }

        [Fact]
        public void ARunIsPausedResumedAfterItsCountdownPausedAgainAndQuitToTheResults()
        {
            StartNewPlayer(NewSaveFolder());
            GoToLanding();
            Type("press landing StartGame");
            Assert.True(WaitFor(() => GameFlow.Instance.RunInProgress));
            Host.Program.Step(30);

            Type("back");
            Assert.True(WaitFor(() => MenuShows(MenuPageIdentifier.pause)));
            // The pause page stops time: timeScale is 0 until the countdown after unpausing has
            // ended.
            Assert.Equal(0f, Time.timeScale);
            Type("press pause RequestUnpause");
            Assert.True(WaitFor(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_countdown)));
            // The countdown overlay opens while the game is still paused, and the pause ends
            // within 60 frames, with timeScale back at 1.
            Assert.True(PauseSystem.Instance.IsPaused);
            Assert.True(WaitFor(() => !PauseSystem.Instance.IsPaused, 60));
            Assert.Equal(1f, Time.timeScale);

            Type("back");
            Assert.True(WaitFor(() => MenuShows(MenuPageIdentifier.pause)));
            Transform pause = MenuSystem.Instance.CurrentPage.transform;
            // The settings panel starts hidden, and opening it hides the missions panel.
            Assert.False(pause.Find("Settings panel").gameObject.activeSelf);
            Type("press pause SettingsPressed");
            Assert.True(pause.Find("Settings panel").gameObject.activeSelf);
            Assert.False(pause.Find("Missions panel").gameObject.activeSelf);
            Type("press pause ToggleMusicVolume");
            Assert.Equal(0f, GlobalSettings.Instance.MusicVolume);
            Type("press pause ConfirmClick");
            // Confirming the quit ends the run on the results page, no longer paused.
            Assert.True(WaitFor(() => MenuSystem.Instance.CurrentPage is ResultsPage));
            Assert.False(PauseSystem.Instance.IsPaused);
            // The quit closed the pause page: back from the results doesn't lead into it.
            Assert.False(MenuSystem.Instance.CanMoveBack);
        }

        [Fact]
        public void SettingsTogglesChangeAndStayChangedAfterARestart()
        {
            string folder = NewSaveFolder();
            StartNewPlayer(folder);
            GoToLanding();
            Type("press landing OpenPage");
            Assert.True(WaitFor(() => MenuShows(MenuPageIdentifier.settings)));
            // The seven method names are the ones the settings toggles call; ToggleStates reads
            // their states by these names before and after pressing each toggle once.
            string[] toggles = { "ToggleMusicVolume", "ToggleSfxVolume", "ToggleSpriteNotification", "ToggleTicketNotification", "ToggleventNearlyOverNotification", "ToggleEventOverNotification", "TogglePushNotification" };
            bool[] before = ToggleStates(toggles);
            foreach (string toggle in toggles)
            {
                Type("press settings " + toggle);
            }
            Assert.Equal(0f, GlobalSettings.Instance.MusicVolume);
            Assert.Equal(0f, PlayerState.Instance.SFXVolume);
            // The third toggle's state is compared with the sprite-drop notification setting,
            // which pressing it must have flipped.
            Assert.NotEqual(before[2], PlayerState.Instance.IsNotificationEnabled(NotificationManager.NotificationType.FreeSpriteDrop));

            Restart(folder);
            GoToLanding();
            Type("press landing OpenPage");
            Assert.True(WaitFor(() => MenuShows(MenuPageIdentifier.settings)));
            bool[] after = ToggleStates(toggles);
            // After restarting over the same folder, every toggle must still differ from its state
            // before the presses.
            for (int i = 0; i < toggles.Length; i++)
            {
                Assert.NotEqual(before[i], after[i]);
            }
        }

        static bool[] ToggleStates(string[] methods)
        {
            // A toggle is matched by the method name of its first persistent onValueChanged
            // listener; toggles whose name is not in the list are skipped, and an unmatched name
            // keeps the default false.
            bool[] states = new bool[methods.Length];
            foreach (Toggle toggle in MenuSystem.Instance.CurrentPage.GetComponentsInChildren<Toggle>())
            {
                int index = Array.IndexOf(methods, toggle.onValueChanged.GetPersistentMethodName(0));
                if (index >= 0)
                {
                    states[index] = toggle.isOn;
                }
            }
            return states;
        }

        [Fact]
        public void AShortRunEndsOnTheResultsPageAndIsSaved()
        {
            string folder = NewSaveFolder();
            StartNewPlayer(folder);
            GoToLanding();
            // Past the gameplay tutorial, which a new player's first run is.
            SonicDash.FTUE.FTUEManager.Instance.CompletePhase(SonicDash.FTUE.FTUEManager.Phase.Tutorial_Gameplay);

            Type("press landing StartGame");
            Assert.True(WaitFor(() => GameFlow.Instance.RunInProgress));
            // A swipe up during the run leads to the revive dialog, and declining it ends the run.
            Type("swipe up");
            Assert.True(WaitFor(() => DialogShows(DialogPageIdentifier.revive)));
            Type("press revive DontRevive");
            Assert.True(WaitFor(() => MenuSystem.Instance.CurrentPage is ResultsPage));

            ResultsPage results = (ResultsPage)MenuSystem.Instance.CurrentPage;
            Assert.True(results.ScoreValue > 0);
            Assert.True(results.ScoreValueFromDistance > 0);
            // The results page's rings equal the run's RingsCollected_Run stat.
            Assert.Equal((int)PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_Run), results.RingsValue);
            int score = results.ScoreValue;
            // The first scored run sets the best score to its score, and the check after Restart
            // reads it back from the save.
            Assert.Equal(score, PlayerState.Instance.BestScore);

            // A second start over the same save folder finds the first one's profile.
            Restart(folder);
            Assert.Equal(score, PlayerState.Instance.BestScore);
        }
    }
}
