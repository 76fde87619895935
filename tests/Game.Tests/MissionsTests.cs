using System.Collections.Generic;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.Missions;
using SonicDash.Progress;
using Lorsalio.Localisation;
using SonicDash.UI;
using SonicDash.Events;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MissionsTests : EngineTest
    {
        public override void Dispose()
        {
            base.Dispose();
            MissionsTestScene.ForgetDestroyedSingletons();
        }

        static void RunDistance(long metres)
        {
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DistanceRun, metres);
            EngineHost.Step();
        }

        static void EndRun()
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("end run"))
            {
                MissionManager.Instance.EndMissions(writer);
            }
        }

        [Fact]
        public void RunProgressCompletesShowsAwardsAndTheChainMovesOnAcrossSaveAndLoad()
        {
            string folder = MissionsTestScene.NewSaveFolder();
            MissionBox overlayBox = null;
            MissionsTestScene.Build(folder, managers =>
            {
                GameObject overlay = new GameObject("ingame_mission");
                overlay.AddComponent<OverlayPage>();
                GameObject box = new GameObject("box");
                box.transform.SetParent(overlay.transform);
                overlayBox = box.AddComponent<MissionBox>();
                MissionsTestScene.Set(overlayBox, "m_completeMarker", new GameObject("done"));
            });
            MissionManager missions = MissionManager.Instance;

            missions.StartMissions();
            RunDistance(150);

            Mission runMission = missions.GetCurrentMission(true);
            Assert.True(runMission.IsComplete());
            Assert.False(missions.GetCurrentMission(false).IsComplete());
            Assert.True(EngineHost.RunUntil(() => OverlaySystem.Instance.IsOpen(overlayBox.GetComponentInParent<OverlayPage>()), 6f));

            EndRun();
            Assert.Equal(1, PlayerState.Instance.ChainAMission);
            Assert.Equal(150, PlayerState.Instance.ChainBMissionProgress);
            Assert.Equal(MissionsTestScene.XPPrize, PlayerState.Instance.LocalInboxItems[0].ProductId);
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionsCompleted_TotalProfile));

            Assert.True(missions.PrepareForResults());
            missions.ProcessEndRun(1 | 2);
            Assert.Equal(1, missions.GetCurrentMission(true).m_ID);

            HLPropertyStore.Save();
            EngineHost.Reset();
            MissionsTestScene.Build(folder);

            Assert.Equal(1, MissionManager.Instance.GetCurrentMission(true).m_ID);
            Assert.Equal(150, MissionManager.Instance.GetCurrentMission(false).CurrentProgress);
            MissionManager.Instance.StartMissions();
            RunDistance(900);
            Assert.True(MissionManager.Instance.GetCurrentMission(false).IsComplete());
        }
    

        [Fact]
        public void SkippingIsPaidForThenCountsAsCompleteAtTheEndOfTheRun()
        {
            MissionsTestScene.Build(MissionsTestScene.NewSaveFolder());
            MissionManager missions = MissionManager.Instance;
            missions.StartMissions();
            Mission run = missions.GetCurrentMission(true);

            // A new profile holds 5 red star rings: too few for the skip, which costs 10.
            run.Skip();
            EngineHost.Step(3);
            Assert.False(run.IsComplete());

            using (PlayerStateWriter writer = new PlayerStateWriter("rings"))
            {
                writer.PlayerState.AddFreeRedStarRings(10);
            }
            run.Skip();
            EngineHost.Step(3);
            Assert.True(run.IsSkipped());
            Assert.Equal(5, PlayerState.Instance.RedStarRings);

            EndRun();
            Assert.Equal(1, PlayerState.Instance.ChainAMission);
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.MissionSkipped_TotalProfile));
            Assert.Single(PlayerState.Instance.LocalInboxItems);
        }
    

        [Fact]
        public void ResultsOpenThePrizePageWhichShowsTheCompletedMissionThenTheNextOne()
        {
            Text prizeProgress = null;
            GameObject prizeDone = null;
            MissionBox prizeBox = null;
            EngineHost.RegisterScene("s_menu_mission_prize", () =>
            {
                GameObject page = new GameObject("mission_prize");
                page.AddComponent<CanvasGroup>();
                MenuPage menuPage = page.AddComponent<MenuPage>();
                MissionsTestScene.Set(menuPage, "m_identifier", "mission_prize");
                prizeBox = new GameObject("box").AddComponent<MissionBox>();
                prizeBox.transform.SetParent(page.transform);
                prizeProgress = new GameObject("progress").AddComponent<Text>();
                prizeDone = new GameObject("done");
                MissionsTestScene.Set(prizeBox, "m_progressText", prizeProgress);
                MissionsTestScene.Set(prizeBox, "m_completeMarker", prizeDone);
                menuPage.m_onShow.AddListener(() => prizeBox.Refresh(false));
            });
            ResultsPage results = null;
            MissionsTestScene.Build(MissionsTestScene.NewSaveFolder(), managers =>
            {
                new GameObject("Events").AddComponent<EventsController>();
                GameObject page = new GameObject("results");
                page.AddComponent<CanvasGroup>();
                results = page.AddComponent<ResultsPage>();
            });
            MissionManager.Instance.StartMissions();
            RunDistance(150);
            EndRun();

            results.GotoNextScreen();
            Assert.True(EngineHost.RunUntil(() => prizeBox != null && prizeBox.gameObject.activeInHierarchy, 3f));
            Assert.True(prizeDone.activeSelf);
            Assert.Equal("100/100", prizeProgress.text);
            Assert.Equal(MissionsTestScene.XPPrize, PlayerState.Instance.LocalInboxItems[0].ProductId);

            prizeBox.ShowNextMission();
            Assert.False(prizeDone.activeSelf);
            Assert.Equal("0/300", prizeProgress.text);
            Assert.False(MissionManager.Instance.IsActive());
        }
    

        /// <summary>
        /// The dialog stack outlives the engine world, so a test that opens dialogs closes them.
        /// </summary>
        static void CloseDialogs()
        {
            Assert.True(EngineHost.RunUntil(() =>
            {
                if (DialogSystem.Instance.CurrentState == PageStackSystem<DialogPage>.State.Open)
                {
                    DialogSystem.Instance.CloseCurrentPage();
                }
                return DialogSystem.Instance.Empty;
            }, 10f));
        }

        /// <summary>
        /// The level-up dialog's page as its scene holds it: the combo template with its
        /// multiplier text, and the OK button's label.
        /// </summary>
        static void RegisterLevelUpDialog(Text[] texts)
        {
            EngineHost.RegisterScene("s_dialog_level_up_interstitial", () =>
            {
                GameObject page = new GameObject("level_up_interstitial");
                page.AddComponent<CanvasGroup>();
                MissionsTestScene.Set(page.AddComponent<DialogPage>(), "m_identifier", "level_up_interstitial");
                LevelUpInterstitialDialog dialog = page.AddComponent<LevelUpInterstitialDialog>();
                Button ok = new GameObject("ok").AddComponent<Button>();
                Text label = new GameObject("label").AddComponent<Text>();
                label.gameObject.AddComponent<HLLocalisedString>();
                label.transform.SetParent(ok.transform);
                texts[0] = new GameObject("level").AddComponent<Text>();
                texts[1] = new GameObject("multiplier").AddComponent<Text>();
                MissionsTestScene.Set(dialog, "okButton", ok);
                MissionsTestScene.Set(dialog, "levelText", texts[0]);
                MissionsTestScene.Set(dialog, "multiplierComboText", texts[1]);
            });
        }

        [Fact]
        public void XPMovesTheLadderAndALevelGrantsItsRewardsAndQueuesTheLevelUpDialog()
        {
            Text[] dialogTexts = new Text[2];
            RegisterLevelUpDialog(dialogTexts);
            MissionsTestScene.Build(MissionsTestScene.NewSaveFolder(), managers => MissionsTestScene.AddLadder());
            using (PlayerStateWriter writer = new PlayerStateWriter("XP prize"))
            {
                writer.PlayerState.AddXP(150);
            }

            ProgressLadder ladder = MissionsTestScene.BuildLadderPage();
            EngineHost.Step();
            ladder.PageEnter();

            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.CurrentState == PageStackSystem<DialogPage>.State.Open
                && DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.level_up_interstitial), 10f));
            Assert.Equal("2", dialogTexts[0].text);
            Assert.Equal("+50%", dialogTexts[1].text);
            Assert.Equal(1.5f, PlayerState.Instance.GlobalMultiplier);
            Assert.Equal(MissionsTestScene.PrizeBox, PlayerState.Instance.LocalInboxItems[0].ProductId);
            Assert.Equal(LevelUpInterstitialDialog.InterstitialRewardType.Character, ProgressLadderManager.Instance.DeQueueInterstitialInfo().type);
            CloseDialogs();
        }
    

        [Fact]
        public void ReachingAFeaturesLevelActivatesItAndItsLabelNamesTheLevel()
        {
            UnlockableFeature events = new UnlockableFeature();
            events.m_name = "Events";
            events.m_unlockLevel = 2;
            events.m_FTUEPhaseToTrigger = FTUEManager.Phase.FTUE_Events;
            events.m_localisationId = LanguageStringIdentifier.FEATURE_UNLOCK_EVENTS;
            events.m_showMeTargetPage = MenuPageIdentifier.events;
            RegisterLevelUpDialog(new Text[2]);
            MissionsTestScene.Build(MissionsTestScene.NewSaveFolder(), managers => MissionsTestScene.AddLadder(events));
            HLLanguage.Strings.AddStrings(new Dictionary<string, string> { { "LABEL_LEVEL", "Unlocks at level {0}" } });
            Text label = null;
            EngineHost.Build(() =>
            {
                label = new GameObject("label").AddComponent<Text>();
                FormatFeatureUnlockString format = label.gameObject.AddComponent<FormatFeatureUnlockString>();
                MissionsTestScene.Set(format, "m_targetString", label);
                MissionsTestScene.Set(format, "m_sourceStringID", LanguageStringIdentifier.LABEL_LEVEL);
                MissionsTestScene.Set(format, "m_featureName", "Events");
            });
            Assert.Equal("Unlocks at level 3", label.text);
            Assert.False(FeatureUnlockManager.Instance.CheckFeatureUnlockStatus(2));

            ProgressLadderManager.Instance.ProgressLevelAchieved(300, 1, 2);

            Assert.True(FTUEManager.Instance.IsPhaseActive(FTUEManager.Phase.FTUE_Events));
            Assert.True(FeatureUnlockManager.Instance.CheckFeatureUnlockStatus(2));
            LevelUpInterstitialDialog.IntersititialRewardDisplayInfo info = ProgressLadderManager.Instance.DeQueueInterstitialInfo();
            Assert.Equal(LevelUpInterstitialDialog.InterstitialRewardType.Feature, info.type);
            Assert.Equal(MenuPageIdentifier.events, info.showMeTargetPage);
            CloseDialogs();
        }
    

        /// <summary>
        /// A new profile starts on the gameplay tutorial; finishing it starts the first-prize phase.
        /// </summary>
        static void SetUpTutorial(GameObject managers)
        {
            FTUEManager ftue = managers.GetComponent<FTUEManager>();
            MissionsTestScene.Set(ftue, "m_intialActiveFTUEPhases", (int)FTUEManager.Phase.Tutorial_Gameplay);
            System.Type stepType = typeof(FTUEManager).GetNestedType("PhaseSequenceStep", System.Reflection.BindingFlags.NonPublic);
            System.Array steps = System.Array.CreateInstance(stepType, 1);
            object step = System.Activator.CreateInstance(stepType);
            MissionsTestScene.Set(step, "m_completedPhase", FTUEManager.Phase.Tutorial_Gameplay);
            MissionsTestScene.Set(step, "m_phasesToActivate", (int)FTUEManager.Phase.FTUE_Inbox_First_Prize);
            steps.SetValue(step, 0);
            MissionsTestScene.Set(ftue, "m_phaseSequences", steps);
            new GameObject("GameFlow").AddComponent<GameFlow>();
            managers.AddComponent<TimeScaler>();
            MissionsTestScene.AddMission(0, true, true, 100).m_IsFTUEMission = true;
        }

        [Fact]
        public void ANewProfileRunsTheTutorialWhoseCompletionPersistsStartsTheNextPhaseAndCanBeReplayedOrSkipped()
        {
            string folder = MissionsTestScene.NewSaveFolder();
            int prizeSequenceStarts = 0;
            FTUESequence prizeSequence = null;
            MissionsTestScene.Build(folder, SetUpTutorial);
            EngineHost.Build(() =>
            {
                prizeSequence = new GameObject("prize tutorial").AddComponent<FTUESequence>();
                MissionsTestScene.Set(prizeSequence, "m_activePhase", FTUEManager.Phase.FTUE_Inbox_First_Prize);
                MissionsTestScene.Set(prizeSequence, "m_steps", new FTUESequenceStep[0]);
            });
            FTUEManager ftue = FTUEManager.Instance;
            prizeSequence.gameObject.SetActive(false);
            prizeSequence.gameObject.SetActive(true);
            ((FTUESequence.FTUESequenceEvent)typeof(FTUESequence).GetField("m_onSequenceStart", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(prizeSequence)).AddListener(data => prizeSequenceStarts++);
            Assert.True(ftue.GameplayTutorialInProgress);

            // The run's end checkpoint completes the tutorial; the run's end makes it stick.
            HLEventDispatch.UnregisterInterest("EndRunning", GameFlow.Instance);
            typeof(GameFlow).GetProperty("RunInProgress").SetValue(GameFlow.Instance, true);
            ftue.TutorialCompletedThisRun();
            Assert.Equal(0, PlayerState.Instance.CompletedFTUEPhases);
            typeof(GameFlow).GetProperty("RunInProgress").SetValue(GameFlow.Instance, false);
            using (PlayerStateWriter writer = new PlayerStateWriter("end run"))
            {
                HLEventDispatch.GenerateEvent("EndRunning", writer, "death");
            }
            Assert.False(ftue.GameplayTutorialInProgress);
            Assert.True(ftue.IsPhaseActive(FTUEManager.Phase.FTUE_Inbox_First_Prize));
            Assert.Equal(1, prizeSequenceStarts);
            EngineHost.Step();
            Assert.Equal(MissionsTestScene.XPPrize, PlayerState.Instance.LocalInboxItems[0].ProductId);

            HLPropertyStore.Save();
            EngineHost.Reset();
            MissionsTestScene.Build(folder, SetUpTutorial);
            ftue = FTUEManager.Instance;
            Assert.True(ftue.IsPhaseComplete(FTUEManager.Phase.Tutorial_Gameplay));
            Assert.True(ftue.IsPhaseActive(FTUEManager.Phase.FTUE_Inbox_First_Prize));

            new GameObject("settings").AddComponent<SettingsPage>().ReplayTutorial();
            Assert.True(ftue.GameplayTutorialInProgress);

            new GameObject("skip").AddComponent<FTUEHelper>().SkipFTUE();
            Assert.True(ftue.IsPhaseComplete(FTUEManager.Phase.FTUE_Inbox_First_Prize));
            Assert.False(ftue.IsPhaseActive(FTUEManager.Phase.FTUE_Inbox_First_Prize));
            Assert.False(MissionManager.Instance.IsFTUEActive());
        }
    }
}
