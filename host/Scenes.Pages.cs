/*
 * Registers one scene per page and fills each page with its controls when the scene is built. Page
 * registers a builder under the scene name that GuiList derives from the identifier and page type.
 * That builder makes the page object with its named component, sets the component's Identifier,
 * and then runs the page's own lambda, which adds buttons, toggles and persistent listeners.
 * RegisterPages makes these registrations in turn and hands the menu, run, sprite and mission
 * pages to their own registration methods. OpenPage and Toggle are the small builders the lambdas
 * share.
 */
using System;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Each page's scene (s_&lt;type&gt;_&lt;identifier&gt;): the page and the widgets its code looks up.</summary>
        static void RegisterPages()
        {
            // The splash page's Play button opens the landing page. When the page has finished
            // showing, its m_onShowComplete calls EnteredSplashScreen on a LoadingCompleteHandler
            // added to the same page object.
            Page("splash", PageType.Menu, "MenuPage", page =>
            {
                OpenPage(page, "Play", MenuPageIdentifier.landing);
                ((GuiPage)Get(page, "MenuPage")).m_onShowComplete.AddPersistentListener(page.AddComponent(TypeOf("LoadingCompleteHandler")), "EnteredSplashScreen");
            });

            // The dialog's Confirm and Decline buttons each get a ClosePage listener on a
            // CloseDialogPage, added after Button has wired them to the dialog component.
            Page("general_information", PageType.Dialog, "DialogPage", page =>
            {
                Component information = page.AddComponent(TypeOf("DialogGeneralInformation"));
                Component close = page.AddComponent<CloseDialogPage>();
                // The notice's flags show its buttons, and the negative one.
                GameObject buttons = Child(page, "Buttons");
                Button(buttons, "Confirm", information, "Confirm").onClick.AddPersistentListener(close, "ClosePage");
                Button cancel = Button(buttons, "Cancel", information, "Decline");
                cancel.onClick.AddPersistentListener(close, "ClosePage");
                // Two flags feed two targets: ButtonsEnabled shows or hides the whole Buttons
                // group, while NegativeButtonEnabled shows or hides only the cancel button. This
                // lets Cancel be hidden while Confirm stays.
                Bind(page, information, "ButtonsEnabled", buttons.transform, "SetActive");
                Bind(page, information, "NegativeButtonEnabled", cancel, "SetActive");
            });

            RegisterMenuPages();

            Page("landing", PageType.Menu, "LandingPage", page =>
            {
                Component landing = Get(page, "LandingPage");
                Button(page, "Play", landing, "StartGame");
                Button(page, "Mission", landing, "StartMission");
                OpenPage(page, "Settings", MenuPageIdentifier.settings);
                // There are three character slots, indices 0 to 2. Each gets a
                // CharacterSlotSpecificContent on "Character n" and a SpriteSlotImageSelector on
                // "Sprite slot n", and both receive the same m_slot. The content components go to
                // the landing page as m_characterSlots, in slot order.
                CharacterSlotSpecificContent[] slots = new CharacterSlotSpecificContent[3];
                for (int slot = 0; slot < 3; slot++)
                {
                    slots[slot] = Child(page, "Character " + slot).AddComponent<CharacterSlotSpecificContent>();
                    Set(slots[slot], "m_slot", slot);
                    SpriteSlotImageSelector sprite = Child(page, "Sprite slot " + slot).AddComponent<SpriteSlotImageSelector>();
                    Set(sprite, "m_slot", slot);
                }
                Set(landing, "m_characterSlots", slots);
                // The online, store and sprite parts of the landing page are added after the slots
                // and buttons.
                OnlineLanding(page);
                StoreLanding(page);
                SpritesLanding(page);
            });

            Page("settings", PageType.Menu, "SettingsPage", page =>
            {
                Component settings = Get(page, "SettingsPage");
                // Each toggle is stored on the settings component and also calls that component's
                // toggle method when its value changes.
                Set(settings, "m_MusicToggle", Toggle(page, "Music", settings, "ToggleMusicVolume"));
                Set(settings, "m_SFXToggle", Toggle(page, "Effects", settings, "ToggleSfxVolume"));
                SettingsPage(page, settings);
                Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
                // Adds the social panel and the development-only debug button.
                PlatformSettings(page);
            });

            // The run's HUD closes as its results show.
            Page("results", PageType.Menu, "ResultsPage", page =>
            {
                Button(page, "Next", Get(page, "ResultsPage"), "GotoNextScreen");
                // The CloseOverlayPage targets ingameHUD. Its ClosePage hangs on m_onShow rather
                // than m_onShowComplete, so the HUD closes as soon as the results page starts to
                // show.
                CloseOverlayPage closeHud = page.AddComponent<CloseOverlayPage>();
                Set(closeHud, "m_pageToClose", OverlayPageIdentifier.ingameHUD);
                ((GuiPage)Get(page, "ResultsPage")).m_onShow.AddPersistentListener(closeHud, "ClosePage");
            });

            // The swipe into a run; the run's HUD opens as it goes.
            Page("game_swipe", PageType.Overlay, "OverlayPage", page =>
            {
                // The overlay's completions drive the start of a run. After it has shown,
                // GameSwipe.TriggerLoading is called. After it has hidden, TriggerStartRunning and
                // then OpensHud's OpenPage are called, in the order the listeners were added.
                Component swipe = page.AddComponent(TypeOf("GameSwipe"));
                OverlayPage overlay = (OverlayPage)Get(page, "OverlayPage");
                overlay.m_onShowComplete.AddPersistentListener(swipe, "TriggerLoading");
                overlay.m_onHideComplete.AddPersistentListener(swipe, "TriggerStartRunning");
                overlay.m_onHideComplete.AddPersistentListener(OpensHud(page), "OpenPage");
            });

            RunPages();
            SpritePages();
            MissionPages();
        }

        /// <summary>
        /// The lambda passed to EngineHost.RegisterScene is what builds the page. The component
        /// argument must name a GuiPage type, or the cast to GuiPage throws InvalidCastException. A
        /// null build leaves a bare page that carries only its component and identifier.
        /// </summary>
        static void Page(string identifier, PageType type, string component, Action<GameObject> build)
        {
            EngineHost.RegisterScene(GuiList.IdentifierToSceneName(identifier, type), () =>
            {
                GameObject page = Object(identifier, component);
                ((GuiPage)Get(page, component)).Identifier = identifier;
                if (build != null)
                {
                    build(page);
                }
            });
        }

        /// <summary>A button that moves to another menu page, as OpenMenuPage does.</summary>
        static void OpenPage(GameObject page, string name, MenuPageIdentifier target)
        {
            GameObject button = Child(page, name);
            // The OpenMenuPage type is found by name through TypeOf. Its m_pageToOpen is set
            // before the Button is added, and the click's persistent listener calls its OpenPage.
            Component open = button.AddComponent(TypeOf("OpenMenuPage"));
            Set(open, "m_pageToOpen", target);
            button.AddComponent<Button>().onClick.AddPersistentListener(open, "OpenPage");
        }

        /// <summary>A toggle whose value change calls the method on the target.</summary>
        static Toggle Toggle(GameObject parent, string name, UnityEngine.Object target, string method)
        {
            // The toggle is returned so that callers can store it on the page component as well as
            // wire it.
            Toggle toggle = Child(parent, name).AddComponent<Toggle>();
            toggle.onValueChanged.AddPersistentListener(target, method);
            return toggle;
        }
    }
}
