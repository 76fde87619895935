using System;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The missions, the ladder and the tutorial as the host's start holds them (Host.Scenes): a
    /// new player's first start, and the ways a test plays a run and reads a page.
    /// </summary>
    public static class MissionsTestScene
    {
        /// <summary>A new player's first start, on the landing page.</summary>
        public static string StartOnLanding()
        {
            string folder = HostTests.NewSaveFolder();
            HostTests.StartNewPlayer(folder);
            HostTests.GoToLanding();
            return folder;
        }

        public static void Type(string line)
        {
            HostTests.Type(line);
        }

        /// <summary>Starts a run from the landing page.</summary>
        public static void StartRun()
        {
            Type("press landing StartGame");
            Assert.True(HostTests.WaitFor(() => GameFlow.Instance.RunInProgress));
        }

        /// <summary>
        /// Quits the run from the pause page and waits for the results page (declining the day's
        /// offer, which a player past the tutorials meets first).
        /// </summary>
        public static void QuitRun()
        {
            Type("back");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.pause)));
            Type("press pause ConfirmClick");
            Assert.True(HostTests.WaitFor(() => MenuSystem.Instance.CurrentPage is ResultsPage || HostTests.DialogShows(DialogPageIdentifier.targetted_offer)));
            Type("press targetted_offer OnCancelButtonPressed");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.results)));
        }

        /// <summary>A text under the current menu page or dialog.</summary>
        public static string Text(GuiPage page, string path)
        {
            return page.transform.Find(path).GetComponent<Text>().text;
        }

        public static bool PhaseActive(FTUEManager.Phase phase)
        {
            return FTUEManager.Instance.IsPhaseActive(phase);
        }
    }
}
