/*
 * Tests the menu, dialog and overlay page systems on an engine world that EngineTest resets before
 * each test. Each test registers placeholder pages through UITestScene, builds the page base,
 * acts, then steps frames with RunUntil under a two-second limit until the expected page is
 * current. MenuShows and DialogShows accept a page only while its system is open and its current
 * ID equals the enum value cast to int. PageEventLog collects the page events it hears and is
 * unregistered from HLEventDispatch at the end of each test that makes one. ShowRecorder keeps the
 * data each dialog receives on show, in order.
 */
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
        /// <summary>
        /// Added to each dialog page; the list is static, so it records, across all pages, the data
        /// passed to each OnShow call, and the dialog test clears it before use.
        /// </summary>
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

        /// <summary>
        /// Landing then settings, then back and close all. Leaving landing unloads it, so the
        /// registry returns null for it while settings shows.
        /// </summary>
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
            // Each page is closed before the next opens, and the system-level opened and closed
            // events frame the whole sequence.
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

            // Trace of the dialog stack: rate_us shows A. tickets (B) goes to the back of the
            // queue, revive (C) goes right after the current page, and vip_main shows D at once on
            // top, giving 4 pages.
            DialogSystem.Instance.ShowPage(DialogPageIdentifier.rate_us, "A");
            Assert.True(EngineHost.RunUntil(() => DialogShows(DialogPageIdentifier.rate_us), 2));
            DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.tickets, "B");
            DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.revive, "C");
            DialogSystem.Instance.ShowPage(DialogPageIdentifier.vip_main, "D");
            Assert.True(EngineHost.RunUntil(() => DialogShows(DialogPageIdentifier.vip_main), 2));
            Assert.Equal(4, DialogSystem.Instance.PageCount);

            // Closing vip_main shows rate_us again (a second A), then revive, then tickets. This
            // yields A, D, A, C, B in ShowRecorder, so a page shown again receives its data again.
            foreach (DialogPageIdentifier next in new[] { DialogPageIdentifier.rate_us, DialogPageIdentifier.revive, DialogPageIdentifier.tickets })
            {
                DialogSystem.Instance.CloseCurrentPage();
                Assert.True(EngineHost.RunUntil(() => DialogShows(next), 2));
            }
            DialogSystem.Instance.CloseCurrentPage();
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.Empty && DialogSystem.Instance.CurrentState == PageStackSystem<DialogPage>.State.Empty, 2));

            Assert.Equal(new object[] { "A", "D", "A", "C", "B" }, ShowRecorder.Shown);
            // Dialog traffic alone never raises the menu system's closed event.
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

            // HidePage clears the open state at once, while the page object is destroyed later;
            // Unity's == reports a destroyed object as null, which RunUntil waits for.
            OverlaySystem.Instance.HidePage(OverlayPageIdentifier.info);
            Assert.False(OverlaySystem.Instance.AnyOpen());
            Assert.True(EngineHost.RunUntil(() => info == null, 2));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void GeneralInformationDialogPutsAButtonBehindItsConfirmation()
        {
            Host.Scenes.Register();
            int clicks = 0;
            Button button = null;
            EngineHost.Build(() =>
            {
                UITestScene.BuildPageBase();
                button = new GameObject("Buy").AddComponent<Button>();
                button.onClick.AddListener(() => clicks++);
                // ConfirmationButton puts a confirmation dialog in front of the button's own
                // onClick listener.
                button.gameObject.AddComponent<ConfirmationButton>().m_confirmationInfo = LanguageStringIdentifier.ACTION_BUY;
            });
            EngineHost.Step();

            // Invoking onClick opens the general information dialog but leaves clicks at 0; only
            // Confirm runs the listener. The labels compare as identifier names, as this test's
            // language setup resolves them.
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
            // A dialog given only a title and a decline callback has an empty negative label.
            // Decline runs that callback and leaves the confirmation count untouched.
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
            // The host's quit dialog and menu overlay, over plain menu pages.
            Host.Scenes.Register();
            UITestScene.RegisterPage<MenuPage>("splash");
            UITestScene.RegisterPage<MenuPage>("settings");
            UITestScene.RegisterPage<MenuPage>("events");
            UITestScene.RegisterPage<MenuPage>("landing");
            EngineHost.Build(UITestScene.BuildPageBase);
            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.hud);
            Assert.True(EngineHost.RunUntil(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.hud), 2));
            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.splash);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.splash), 2));

            // On splash, with no page to go back to, Escape opens the leave-application dialog,
            // and a second Escape closes only that dialog.
            EngineHost.PressKey(KeyCode.Escape);
            Assert.True(EngineHost.RunUntil(() => DialogShows(DialogPageIdentifier.general_information), 2));
            Assert.Equal("LEAVE_APPLICATION_TITLE", DialogSystem.Instance.CurrentPage.GetComponent<DialogGeneralInformation>().Title);

            EngineHost.PressKey(KeyCode.Escape);
            Assert.True(EngineHost.RunUntil(() => DialogSystem.Instance.Empty, 2));
            Assert.True(MenuShows(MenuPageIdentifier.splash));

            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.settings);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.settings), 2));
            // One frame is stepped after settings shows before Escape is pressed; Escape then
            // returns to splash without opening a dialog.
            EngineHost.Step();
            EngineHost.PressKey(KeyCode.Escape);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.splash), 2));
            Assert.True(DialogSystem.Instance.Empty);

            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.events, true);
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.events), 2));
            // A page pushed on the HUD overlay's own back list decides where Escape goes: landing,
            // with nothing left to move back to afterwards.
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

            // LoadInGameOverlays loads the HUD. The countdown stays loaded half a second after it
            // is hidden, while gesture_left and event_pop_up, though registered, are not loaded.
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
                // The private default page and always-loaded overlay fields are set on the
                // initializer before it runs.
                UITestScene.Set(initializer, "m_defaultMenuPageIdentifier", MenuPageIdentifier.landing);
                UITestScene.Set(initializer, "m_alwaysLoadedOverlays", new[] { OverlayPageIdentifier.menu_background });
            });
            UITestScene.StartProfile(false);
            System.Collections.Hashtable link = new System.Collections.Hashtable { { "pageName", "settings" } };

            // A go-to-page link naming settings is handled before OpenPages, yet landing opens,
            // with the tutorial phases not yet marked complete.
            DeepLinkingUtilities.HandleReceivedNotifications(true, DeepLinkingUtilities.GoToPageNotificationAction, link);
            GuiInitializer.OpenPages();
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.landing), 2));
            Assert.NotNull(GuiPageRegistry.Instance.GetGuiPageIfLoaded((int)OverlayPageIdentifier.menu_background));

            using (PlayerStateWriter writer = new PlayerStateWriter("test: tutorial done"))
            {
                // Setting the completed tutorial phases to -1 through a writer marks the tutorial
                // done for this test. The same link then takes ResetToInitialMenuPage to settings.
                writer.PlayerState.SetCompletedFTUEPhases(-1);
            }
            DeepLinkingUtilities.HandleReceivedNotifications(true, DeepLinkingUtilities.GoToPageNotificationAction, link);
            GuiInitializer.Instance.ResetToInitialMenuPage();
            Assert.True(EngineHost.RunUntil(() => MenuShows(MenuPageIdentifier.settings), 2));
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}
