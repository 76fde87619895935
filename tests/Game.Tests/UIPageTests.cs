using System.Collections.Generic;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PageSystemTests : EngineTest
    {
        class ShowRecorder : MonoBehaviour
        {
            public static readonly List<object> Shown = new List<object>();

            void OnShow(object data)
            {
                Shown.Add(data);
            }
        }

        static bool MenuShows(MenuPageIdentifier page)
        {
            return MenuSystem.Instance.IsOpen && MenuSystem.Instance.CurrentPageID == (int)page;
        }

        static bool DialogShows(DialogPageIdentifier page)
        {
            return DialogSystem.Instance.IsOpen && DialogSystem.Instance.CurrentPageID == (int)page;
        }

        [Fact]
        public void MenuMovesToPagesAndBackWithItsEvents()
        {
            UITestScene.RegisterPage<MenuPage>("landing");
            UITestScene.RegisterPage<MenuPage>("settings");
            EngineHost.Build(UITestScene.BuildPageBase);
            PageEventLog log = new PageEventLog();

            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.landing);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.landing), 2));
            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.settings);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.settings), 2));
            Assert.True(MenuSystem.Instance.CanMoveBack);
            Assert.Null(GuiPageRegistry.Instance.GetGuiPageIfLoaded((int)MenuPageIdentifier.landing));

            MenuSystem.Instance.MoveToPreviousPage();
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.landing), 2));
            Assert.False(MenuSystem.Instance.CanMoveBack);
            MenuSystem.Instance.CloseAllPages();
            Assert.True(EngineHost.RunUntil(() => MenuSystem.Instance.CurrentState == PageStackSystem<MenuPage>.State.Empty, 2));

            Assert.Empty(EngineHost.Exceptions);
            Assert.Equal(new[] { "MenuSystemOpened", "opened:landing", "closed:landing", "opened:settings", "closed:settings", "opened:landing", "closed:landing", "MenuSystemClosed" }, log.Heard);
            Assert.Empty(EngineHost.Exceptions);
            HLEventDispatch.UnregisterAllInterests(log);
        }

        [Fact]
        public void DialogsShowQueueAndCloseInOrderWithTheirData()
        {
            ShowRecorder.Shown.Clear();
            foreach (string dialog in new[] { "rate_us", "tickets", "revive", "vip_main" })
            {
                UITestScene.RegisterPage<DialogPage>(dialog, page => page.gameObject.AddComponent<ShowRecorder>());
            }
            EngineHost.Build(UITestScene.BuildPageBase);
            PageEventLog log = new PageEventLog();

            DialogSystem.Instance.ShowPage(DialogPageIdentifier.rate_us, "A");
            Assert.True(EngineHost.RunUntil(() => DialogShows(DialogPageIdentifier.rate_us), 2));
            DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.tickets, "B");
            DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.revive, "C");
            DialogSystem.Instance.ShowPage(DialogPageIdentifier.vip_main, "D");
            Assert.True(EngineHost.RunUntil(() => DialogShows(DialogPageIdentifier.vip_main), 2));
            Assert.Equal(4, DialogSystem.Instance.PageCount);

            foreach (DialogPageIdentifier next in new[] { DialogPageIdentifier.rate_us, DialogPageIdentifier.revive, DialogPageIdentifier.tickets })
            {
                DialogSystem.Instance.CloseCurrentPage();
                Assert.True(EngineHost.RunUntil(() => DialogShows(next), 2));
            }
            DialogSystem.Instance.CloseCurrentPage();
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.Empty && DialogSystem.Instance.CurrentState == PageStackSystem<DialogPage>.State.Empty, 2));

            Assert.Equal(new object[] { "A", "D", "A", "C", "B" }, ShowRecorder.Shown);
            Assert.DoesNotContain("MenuSystemClosed", log.Heard);
            Assert.Empty(EngineHost.Exceptions);
            HLEventDispatch.UnregisterAllInterests(log);
        }

        [Fact]
        public void OverlaysShowHideAndUnload()
        {
            UITestScene.RegisterPage<OverlayPage>("info");
            EngineHost.Build(UITestScene.BuildPageBase);

            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.info);
            Assert.True(EngineHost.RunUntil(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.info), 2));
            OverlayPage info = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.info);
            Assert.True(EngineHost.RunUntil(() => info.IsShowing, 2));

            OverlaySystem.Instance.HidePage(OverlayPageIdentifier.info);
            Assert.False(OverlaySystem.Instance.AnyOpen());
            Assert.True(EngineHost.RunUntil(() => info == null, 2));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void GeneralInformationDialogPutsAButtonBehindItsConfirmation()
        {
            UITestScene.RegisterPage<DialogPage>("general_information", page => page.gameObject.AddComponent<DialogGeneralInformation>());
            int clicks = 0;
            Button button = null;
            EngineHost.Build(() =>
            {
                UITestScene.BuildPageBase();
                button = new GameObject("Buy").AddComponent<Button>();
                button.onClick.AddListener(() => clicks++);
                button.gameObject.AddComponent<ConfirmationButton>().m_confirmationInfo = LanguageStringIdentifier.ACTION_BUY;
            });
            EngineHost.Step();

            button.onClick.Invoke();
            Assert.True(EngineHost.RunUntil(() => DialogShows(DialogPageIdentifier.general_information), 2));
            DialogGeneralInformation dialog = DialogSystem.Instance.CurrentPage.GetComponent<DialogGeneralInformation>();
            Assert.Equal(0, clicks);
            Assert.Equal("LABEL_ARE_YOU_SURE", dialog.Title);
            Assert.Equal("ACTION_YES", dialog.PositiveButtonLabel);
            Assert.False(dialog.CloseButtonEnabled);
            dialog.Confirm();
            Assert.Equal(1, clicks);

            bool declined = false;
            DialogSystem.Instance.CloseCurrentPage();
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.Empty, 2));
            DialogGeneralInformation.DisplayProperties properties = new DialogGeneralInformation.DisplayProperties();
            properties.m_titleID = LanguageStringIdentifier.ACTION_QUIT;
            properties.m_declineCallback = () => declined = true;
            DialogGeneralInformationHelper.OpenDialogGeneralInformation(properties);
            Assert.True(EngineHost.RunUntil(() => DialogShows(DialogPageIdentifier.general_information), 2));
            dialog = DialogSystem.Instance.CurrentPage.GetComponent<DialogGeneralInformation>();
            Assert.Equal("ACTION_QUIT", dialog.Title);
            Assert.Equal(string.Empty, dialog.NegativeButtonLabel);
            dialog.Decline();
            Assert.True(declined);
            Assert.Equal(1, clicks);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void BackKeyClosesTheDialogGoesBackAndAsksToLeave()
        {
            UITestScene.RegisterPage<MenuPage>("splash");
            UITestScene.RegisterPage<MenuPage>("settings");
            UITestScene.RegisterPage<DialogPage>("general_information", page =>
            {
                page.gameObject.AddComponent<DialogGeneralInformation>();
                UITestScene.AddButton(page, "CloseButton", () => DialogSystem.Instance.CloseCurrentPage());
            });
            UITestScene.RegisterPage<MenuPage>("events");
            UITestScene.RegisterPage<MenuPage>("landing");
            UITestScene.RegisterPage<OverlayPage>("hud", page =>
            {
                UITestScene.Set(page, "m_overlayTarget", OverlayPage.OverlayTarget.Menu);
                page.gameObject.AddComponent<MenuHud>();
                GameObject back = new GameObject("Back");
                back.transform.SetParent(page.transform);
                back.AddComponent<OpenPreviousMenuPage>();
            });
            EngineHost.Build(UITestScene.BuildPageBase);
            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.hud);
            Assert.True(EngineHost.RunUntil(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.hud), 2));
            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.splash);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.splash), 2));

            EngineHost.PressKey(KeyCode.Escape);
            Assert.True(EngineHost.RunUntil(() => DialogShows(DialogPageIdentifier.general_information), 2));
            Assert.Equal("LEAVE_APPLICATION_TITLE", DialogSystem.Instance.CurrentPage.GetComponent<DialogGeneralInformation>().Title);

            EngineHost.PressKey(KeyCode.Escape);
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.Empty, 2));
            Assert.True(MenuShows(MenuPageIdentifier.splash));

            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.settings);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.settings), 2));
            EngineHost.Step();
            EngineHost.PressKey(KeyCode.Escape);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.splash), 2));
            Assert.True(DialogSystem.Instance.Empty);

            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.events, true);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.events), 2));
            GuiPageRegistry.Instance.GetGuiPageIfLoaded((int)OverlayPageIdentifier.hud).GetComponent<MenuHud>().PushPreviousMenuPage(MenuPageIdentifier.landing);
            EngineHost.PressKey(KeyCode.Escape);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.landing), 2));
            Assert.False(MenuSystem.Instance.CanMoveBack);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void InGameOverlaysLoadForTheRunAndStayLoaded()
        {
            foreach (string overlay in new[] { "ingame_countdown", "ingameHUD", "gesture_left", "event_pop_up" })
            {
                UITestScene.RegisterPage<OverlayPage>(overlay);
            }
            EngineHost.Build(() =>
            {
                UITestScene.BuildPageBase();
                UITestScene.BuildProfile();
            });
            UITestScene.StartProfile(true);

            OverlaySystem.Instance.LoadInGameOverlays(null);
            Assert.True(EngineHost.RunUntil(() => GuiPageRegistry.Instance.GetGuiPageIfLoaded((int)OverlayPageIdentifier.ingameHUD) != null, 2));
            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_countdown);
            Assert.True(EngineHost.RunUntil(() => GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)OverlayPageIdentifier.ingame_countdown).IsShowing, 2));
            OverlaySystem.Instance.HidePage(OverlayPageIdentifier.ingame_countdown);
            EngineHost.Run(0.5f);

            Assert.NotNull(GuiPageRegistry.Instance.GetGuiPageIfLoaded((int)OverlayPageIdentifier.ingame_countdown));
            Assert.False(GuiPageRegistry.Instance.IsLoaded((int)OverlayPageIdentifier.gesture_left));
            Assert.False(GuiPageRegistry.Instance.IsLoaded((int)OverlayPageIdentifier.event_pop_up));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void BootOpensTheDefaultPagesUnlessADeepLinkNamesAnother()
        {
            UITestScene.RegisterPage<MenuPage>("landing");
            UITestScene.RegisterPage<MenuPage>("settings");
            UITestScene.RegisterPage<OverlayPage>("menu_background");
            EngineHost.Build(() =>
            {
                UITestScene.BuildPageBase();
                UITestScene.BuildProfile();
                GuiInitializer initializer = new GameObject("GuiInitializer").AddComponent<GuiInitializer>();
                UITestScene.Set(initializer, "m_defaultMenuPageIdentifier", MenuPageIdentifier.landing);
                UITestScene.Set(initializer, "m_alwaysLoadedOverlays", new[] { OverlayPageIdentifier.menu_background });
            });
            UITestScene.StartProfile(false);
            System.Collections.Hashtable link = new System.Collections.Hashtable { { "pageName", "settings" } };

            DeepLinkingUtilities.HandleReceivedNotifications(true, DeepLinkingUtilities.GoToPageNotificationAction, link);
            GuiInitializer.OpenPages();
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.landing), 2));
            Assert.NotNull(GuiPageRegistry.Instance.GetGuiPageIfLoaded((int)OverlayPageIdentifier.menu_background));

            using (PlayerStateWriter writer = new PlayerStateWriter("test: tutorial done"))
            {
                writer.PlayerState.SetCompletedFTUEPhases(-1);
            }
            DeepLinkingUtilities.HandleReceivedNotifications(true, DeepLinkingUtilities.GoToPageNotificationAction, link);
            GuiInitializer.Instance.ResetToInitialMenuPage();
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.settings), 2));
            Assert.Empty(EngineHost.Exceptions);
        }
    }
    public class ScreenTests : EngineTest
    {
        static Toggle AddToggle(Component page, string name, UnityEngine.Events.UnityAction onChange)
        {
            GameObject toggle = new GameObject(name);
            toggle.transform.SetParent(page.transform);
            Toggle result = toggle.AddComponent<Toggle>();
            result.onValueChanged.AddListener(on => onChange());
            return result;
        }

        static bool MenuShows(MenuPageIdentifier page)
        {
            return MenuSystem.Instance.IsOpen && MenuSystem.Instance.CurrentPageID == (int)page;
        }

        [Fact]
        public void SettingsTogglesChangeVolumesAndNotifications()
        {
            Toggle music = null, sfx = null, sprites = null;
            UITestScene.RegisterPage<SonicDash.UI.Content.SettingsPage>("settings", page =>
            {
                UITestScene.Set(page, "m_MusicToggle", music = AddToggle(page, "Music", page.ToggleMusicVolume));
                UITestScene.Set(page, "m_SFXToggle", sfx = AddToggle(page, "Sfx", page.ToggleSfxVolume));
                UITestScene.Set(page, "m_SpriteNotification", sprites = AddToggle(page, "Sprites", page.ToggleSpriteNotification));
            });
            EngineHost.Build(() =>
            {
                UITestScene.BuildPageBase();
                UITestScene.BuildProfile();
            });
            UITestScene.StartProfile(true);
            GlobalSettings.Instance.ChangeMusicVolume(0.5f);
            using (PlayerStateWriter writer = new PlayerStateWriter("test: sprite reminders on"))
            {
                writer.PlayerState.SetNotificationEnabled(NotificationManager.NotificationType.FreeSpriteDrop, true);
            }

            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.settings);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.settings), 2));
            Assert.True(music.isOn && sfx.isOn && sprites.isOn);
            Assert.Equal(0.5f, GlobalSettings.Instance.MusicVolume);

            music.isOn = false;
            sfx.isOn = false;
            sprites.isOn = false;
            Assert.Equal(0f, GlobalSettings.Instance.MusicVolume);
            Assert.Equal(0f, PlayerState.Instance.SFXVolume);
            Assert.False(PlayerState.Instance.IsNotificationEnabled(NotificationManager.NotificationType.FreeSpriteDrop));
            music.isOn = true;
            Assert.Equal(1f, PlayerState.Instance.MusicVolume);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AgeGateTakesTwoDigitsAndStoresTheAge()
        {
            UITestScene.RegisterPage<AgeGateDialog>("age_gate");
            EngineHost.Build(() =>
            {
                UITestScene.BuildPageBase();
                UITestScene.BuildProfile();
                new GameObject("Splash").AddComponent<SonicDash.LoadingCompleteHandler>();
            });
            UITestScene.StartProfile(true);
            PageEventLog log = new PageEventLog();

            Object.FindObjectOfType<SonicDash.LoadingCompleteHandler>().EnteredSplashScreen();
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.IsOpen, 2));
            AgeGateDialog gate = (AgeGateDialog)DialogSystem.Instance.CurrentPage;
            Assert.False(gate.ConfirmButtonEnabled);
            gate.OnNumericalButtonPressed("0");
            gate.OnNumericalButtonPressed("9");
            gate.OnClearButtonPressed();
            Assert.Equal(string.Empty, gate.AgeEntryDisplay);
            foreach (string digit in new[] { "1", "7", "5" })
            {
                gate.OnNumericalButtonPressed(digit);
            }
            Assert.Equal("17", gate.AgeEntryDisplay);
            Assert.False(gate.NumericButtonsEnabled);
            gate.OnConfirmPressed();

            Assert.Equal(17, PlayerState.Instance.PlayersAge);
            Assert.False(SonicDash.AgeLimit.AgeLimitManager.Instance.AgeNotSet);
            Assert.Contains("PlayersAgeSet", log.Heard);
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.Empty, 2));
            Assert.Empty(EngineHost.Exceptions);
            HLEventDispatch.UnregisterAllInterests(log);
        }

        [Fact]
        public void PauseScreenPausesSwapsPanelsResumesAfterCountdownAndQuits()
        {
            PauseScreenContent content = null;
            GameObject missions = null, settings = null, quit = null;
            Toggle music = null;
            UITestScene.RegisterPage<MenuPage>("pause", page =>
            {
                content = page.gameObject.AddComponent<PauseScreenContent>();
                foreach (string panel in new[] { "m_mission", "m_settings", "m_missionsButton", "m_settingsButton", "m_quitButton" })
                {
                    GameObject child = new GameObject(panel);
                    child.transform.SetParent(page.transform);
                    UITestScene.Set(content, panel, child);
                }
                missions = ((GameObject)typeof(PauseScreenContent).GetField("m_mission", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(content));
                settings = ((GameObject)typeof(PauseScreenContent).GetField("m_settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(content));
                quit = ((GameObject)typeof(PauseScreenContent).GetField("m_quitButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(content));
                UITestScene.Set(content, "m_musicToggleOn", music = AddToggle(page, "Music", content.ToggleMusicVolume));
                page.m_onShow.AddListener(content.Enable);
            });
            UITestScene.RegisterPage<OverlayPage>("ingame_countdown");
            EngineHost.Build(() =>
            {
                UITestScene.BuildPageBase();
                UITestScene.BuildProfile();
                GameObject game = new GameObject("Game");
                game.AddComponent<PauseSystem>();
                game.AddComponent<SonicDash.Missions.MissionManager>();
            });
            UITestScene.StartProfile(true);
            PageEventLog log = new PageEventLog();

            PauseSystem.Instance.RequestPause(true);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.pause), 2));
            Assert.Equal(0f, Time.timeScale);
            Assert.True(missions.activeSelf && quit.activeSelf && music.isOn);
            Assert.False(settings.activeSelf);
            content.SettingsPressed();
            Assert.True(settings.activeSelf);
            Assert.False(missions.activeSelf);
            content.MissionsPressed();
            Assert.True(missions.activeSelf);
            music.isOn = false;
            Assert.Equal(0f, GlobalSettings.Instance.MusicVolume);

            PauseSystem.Instance.RequestUnpause();
            Assert.True(EngineHost.RunUntil(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_countdown), 1));
            Assert.True(PauseSystem.Instance.IsPaused);
            PauseSystem.Instance.RequestPause(false);
            EngineHost.Run(1.5f);
            Assert.True(PauseSystem.Instance.IsPaused);
            Assert.False(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingame_countdown));
            PauseSystem.Instance.RequestUnpause();
            Assert.True(EngineHost.RunUntil(() => !PauseSystem.Instance.IsPaused, 2));
            Assert.Equal(1f, Time.timeScale);
            Assert.True(MenuSystem.Instance.Empty);

            PauseSystem.Instance.RequestPause(true);
            PauseSystem.Instance.RequestQuit();
            Assert.False(PauseSystem.Instance.IsPaused);
            Assert.Equal(new[] { "OnGamePause", "OnGamePause", "OnGameUnpause", "OnGamePause", "EndRunning:Cancelled", "OnGameUnpause" }, log.Heard.FindAll(e => e.StartsWith("OnGame") || e.StartsWith("EndRunning")));
            Assert.Empty(EngineHost.Exceptions);
            HLEventDispatch.UnregisterAllInterests(log);
        }
    }
}
