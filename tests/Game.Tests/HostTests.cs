using System;
using System.IO;
using SonicDash;
using UnityEngine;
using SonicDash.UI;
using SonicDash.UI.Content;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start: the host's scene content booted through EntryPoint and played from typed input.</summary>
    public class HostTests : EngineTest
    {
        /// <summary>A new device: a fresh save folder and a server that has never seen it.</summary>
        static string NewSaveFolder()
        {
            ServerTestScene.Reset();
            return Path.Combine(Path.GetTempPath(), "host-tests-" + Guid.NewGuid().ToString("N"));
        }

        static void Type(string line)
        {
            Host.Program.Command(line.Split(' '));
        }

        static bool WaitFor(Func<bool> condition, int frames = 900)
        {
            for (int i = 0; i < frames && !condition(); i++)
            {
                Host.Program.Step(1);
            }
            return condition();
        }

        [Fact]
        public void BootReachesTheLandingPageLoggedIn()
        {
            Host.Program.Boot(NewSaveFolder());

            Assert.True(SonicDash.Loaders.EntryPoint.LoadingComplete);
            Assert.Equal(MenuPageIdentifier.splash.ToString(), MenuSystem.Instance.CurrentPage.Identifier);
            Assert.True(ServerTestScene.WaitFor(() => ServerDispatch.IsOnline));
            Type("press splash OpenPage");
            Assert.True(WaitFor(() => MenuSystem.Instance.IsOpen && MenuSystem.Instance.CurrentPage.Identifier == MenuPageIdentifier.landing.ToString()));
        }

        [Fact]
        public void AShortRunEndsOnTheResultsPageAndIsSaved()
        {
            string folder = NewSaveFolder();
            Host.Program.Boot(folder);
            Type("press splash OpenPage");
            Assert.True(WaitFor(() => MenuSystem.Instance.IsOpen && MenuSystem.Instance.CurrentPage.Identifier == MenuPageIdentifier.landing.ToString()));

            Type("press landing StartGame");
            Assert.True(WaitFor(() => GameFlow.Instance.RunInProgress));
            Type("swipe up");
            Assert.True(WaitFor(() => DialogSystem.Instance.IsOpen && DialogSystem.Instance.CurrentPage.Identifier == DialogPageIdentifier.revive.ToString()));
            Type("press revive DontRevive");
            Assert.True(WaitFor(() => MenuSystem.Instance.CurrentPage is ResultsPage));

            ResultsPage results = (ResultsPage)MenuSystem.Instance.CurrentPage;
            Assert.True(results.ScoreValue > 0);
            Assert.True(results.ScoreValueFromDistance > 0);
            Assert.Equal((int)PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_Run), results.RingsValue);
            int score = results.ScoreValue;
            Assert.Equal(score, PlayerState.Instance.BestScore);

            // A second start over the same save folder finds the first one's profile.
            EngineHost.Reset();
            ResetGameStatics();
            Host.Program.Boot(folder);
            Assert.Equal(score, PlayerState.Instance.BestScore);
        }
    }
}
