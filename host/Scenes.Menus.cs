/*
 * Registers the pages around the menus and the run. Each page goes through Page with its name,
 * type, page component and a builder that adds children, buttons and toggles wired to methods by
 * name. These persistent listeners are what the host's Press and Describe read back, so the method
 * names wired here are the names typed after "press" for each page. SettingsPage wires the
 * toggles, buttons and texts of the settings page for the settings component it is given.
 */
using SonicDash.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The pages around the menus and the run: the overlays every menu shows, the pause page, the in-game overlays and the age gate.</summary>
        static void RegisterMenuPages()
        {
            Page("menu_background", PageType.Overlay, "OverlayPage", page =>
            {
                Component background = page.AddComponent(TypeOf("GuiBackgroundManager"));
                // Each background is a child object stored in the background manager's field.
                Set(background, "m_defaultBackground", Child(page, "Default background"));
                Set(background, "m_darkbackground", Child(page, "Dark background"));
            });

            Page("hud", PageType.Overlay, "OverlayPage", page =>
            {
                // The hud overlay's target is the menus.
                Set(Get(page, "OverlayPage"), "m_overlayTarget", OverlayPage.OverlayTarget.Menu);
                Component hud = page.AddComponent(TypeOf("MenuHud"));
                Set(hud, "m_inbox", Child(page, "Inbox"));
                Set(hud, "m_tickets", Child(page, "Tickets"));
                // The Back button calls OpenPage on an OpenPreviousMenuPage component placed on
                // the "Previous page" child.
                Button(page, "Back", Child(page, "Previous page").AddComponent<OpenPreviousMenuPage>(), "OpenPage");
            });

            Page("pause", PageType.Menu, "MenuPage", page =>
            {
                Component content = page.AddComponent(TypeOf("PauseScreenContent"));
                ((GuiPage)Get(page, "MenuPage")).m_onShow.AddPersistentListener(content, "Enable");
                // Resume and Quit call the pause system singleton directly, so
                // PauseSystem.Instance must exist when this builder runs.
                Button(page, "Resume", PauseSystem.Instance, "RequestUnpause");
                Button quit = Button(page, "Quit", PauseSystem.Instance, "RequestQuit");
                // Quit carries a second listener that closes all menu pages; it was added after
                // the quit request, so it runs after it.
                quit.onClick.AddPersistentListener(page.AddComponent<CloseAllMenuPages>(), "CloseAllPages");
                Set(content, "m_quitButton", quit.gameObject);
                // A ConfirmationButton on the quit button's own object is stored as the quit
                // confirmation.
                Set(content, "m_quitConfirmation", quit.gameObject.AddComponent<ConfirmationButton>());
                Set(content, "m_mission", Child(page, "Missions panel"));
                Set(content, "m_settings", Child(page, "Settings panel"));
                Set(content, "m_settingsButton", Button(page, "Settings", content, "SettingsPressed").gameObject);
                Set(content, "m_missionsButton", Button(page, "Missions", content, "MissionsPressed").gameObject);
                Set(content, "m_event", Child(page, "Event panel"));
                Set(content, "m_eventsButton", Button(page, "Event", content, "EventsPressed").gameObject);
                // Found by name, so it relies on the "Settings panel" child that Child created a
                // few lines above.
                GameObject settings = page.transform.Find("Settings panel").gameObject;
                Set(content, "m_musicToggleOn", Toggle(settings, "Music", content, "ToggleMusicVolume"));
                Set(content, "m_sfxToggleOn", Toggle(settings, "Effects", content, "ToggleSfxVolume"));
            });

            // The countdown after a pause or a revive: the page closes itself as the pause system's countdown ends.
            Page("ingame_countdown", PageType.Overlay, "OverlayPage", page =>
            {
                DelayedUnityEvent close = page.AddComponent<DelayedUnityEvent>();
                // The close delay takes the pause system's unpause duration when the page is
                // built.
                Set(close, "m_delayTime", PauseSystem.Instance.UnpauseDuration);
                ((UnityEngine.Events.UnityEvent)Field(close, "m_event")).AddPersistentListener(Get(page, "OverlayPage"), "Close");
                ((GuiPage)Get(page, "OverlayPage")).m_onShow.AddPersistentListener(close, "Trigger");
            });
            // The gameplay HUD needs only its component; none of its fields are set here.
            Page("ingameHUD", PageType.Overlay, "OverlayPage", page => page.AddComponent(TypeOf("GameplayHud")));
            foreach (OverlayPageIdentifier overlay in new[] { OverlayPageIdentifier.combo, OverlayPageIdentifier.ingame_ringsbanked, OverlayPageIdentifier.ingame_combo_protected, OverlayPageIdentifier.ingame_dashchargedprompt, OverlayPageIdentifier.ingame_floating_score })
            {
                // These five overlays are registered with only their OverlayPage component and no
                // builder.
                Page(overlay.ToString(), PageType.Overlay, "OverlayPage", null);
            }

            Page("age_gate", PageType.Dialog, "AgeGateDialog", page =>
            {
                Component gate = Get(page, "AgeGateDialog");
                // Each digit button passes its digit as a string argument, so "press age_gate
                // OnNumericalButtonPressed 7" presses the 7 button.
                for (int digit = 0; digit < 10; digit++)
                {
                    Button(page, "Digit " + digit, gate, "OnNumericalButtonPressed", digit.ToString());
                }
                Button(page, "Clear", gate, "OnClearButtonPressed");
                Button(page, "Confirm", gate, "OnConfirmPressed");
            });
        }

        /// <summary>The rest of the settings page: the notification toggles, the tutorial, achievements and support buttons, and the texts it fills.</summary>
        static void SettingsPage(GameObject page, Component settings)
        {
            // Each toggle object is stored in the field the settings component reads, and each
            // toggle calls its own Toggle method by name.
            Set(settings, "m_SpriteNotification", Toggle(page, "Sprite reminders", settings, "ToggleSpriteNotification"));
            Set(settings, "m_TicketNotification", Toggle(page, "Ticket reminders", settings, "ToggleTicketNotification"));
            Set(settings, "m_EventNearlyOverNotification", Toggle(page, "Event ending reminders", settings, "ToggleventNearlyOverNotification"));
            Set(settings, "m_EventOverNotification", Toggle(page, "Event over reminders", settings, "ToggleEventOverNotification"));
            Set(settings, "m_PushNotification", Toggle(page, "Push notifications", settings, "TogglePushNotification"));
            Set(settings, "m_NotificationAlert", Child(page, "Notifications off alert"));
            Set(settings, "m_resetTutorialButton", Button(page, "Replay tutorial", settings, "ReplayTutorial"));
            // The Achievements button opens the achievements menu page, while the game services
            // button below calls the settings component.
            OpenPage(page, "Achievements", MenuPageIdentifier.achievements);
            Button(page, "Game services achievements", settings, "DisplayAchievements");
            Button(page, "Support", settings, "SendSupportEmail");
            Button(page, "App settings", settings, "OpenAppSettings");
            // The version, build and account texts are Text children stored in the settings
            // component's fields.
            Set(settings, "m_VersionText", Text(page, "Version"));
            Set(settings, "m_buildNumber", Text(page, "Build"));
            Set(settings, "m_AccountNumText", Text(page, "Account"));
        }
    }
}
