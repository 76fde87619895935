using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.UI;
using UnityEngine.UI;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Scene pieces the page and localisation tests share.</summary>
    public static class UITestScene
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Sets a serialized (or static) field as the inspector, or a fresh run, would.</summary>
        public static void Set(object target, string field, object value)
        {
            Type type = target as Type ?? target.GetType();
            FieldInfo info = null;
            for (; info == null && type != null; type = type.BaseType)
            {
                info = type.GetField(field, Fields);
            }
            info.SetValue(target is Type ? null : target, value);
        }

        /// <summary>
        /// Points StreamingAssets at a fresh folder holding these string table lines (none: the
        /// shipped table) and builds the language object of the boot scene.
        /// </summary>
        public static GameObject BuildLanguage(params string[] lines)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ui-tests-" + Guid.NewGuid().ToString("N"));
            string strings = Path.Combine(folder, HLLanguageStrings.StringsFolder);
            Directory.CreateDirectory(strings);
            string shipped = Path.Combine(AppContext.BaseDirectory, "../../../../../src/StreamingAssets/Localisation/English_UK.txt");
            File.WriteAllLines(Path.Combine(strings, "English_UK.txt"), lines.Length > 0 ? lines : File.ReadAllLines(shipped));
            Application.streamingAssetsPath = folder;
            GameObject language = new GameObject("Language");
            language.AddComponent<HLLanguageState>();
            language.AddComponent<HLLanguageStrings>();
            language.AddComponent<HLLanguageUtilities>();
            return language;
        }

        /// <summary>
        /// The page systems live for the whole app: each test starts them afresh, then builds the
        /// boot objects pages rely on (back key manager, fade, bloom, language).
        /// </summary>
        public static void BuildPageBase()
        {
            EngineTest.Renew(MenuSystem.Instance);
            EngineTest.Renew(DialogSystem.Instance);
            EngineTest.Renew(OverlaySystem.Instance);
            EngineTest.Renew(GuiPageRegistry.Instance);
            Set(typeof(GuiPageLoader), "s_permanentPages", new HashSet<int>());
            Set(typeof(GuiPageLoader), "s_sceneNames", null);
            Set(typeof(GuiInitializer), "canOpen", false);
            Set(typeof(GuiInitializer), "open", false);
            Set(typeof(GuiInitializer), "s_initialMenuPage", MenuPageIdentifier.NONE);
            Set(typeof(GuiInitializer), "s_initialDialogPage", DialogPageIdentifier.NONE);
            Set(typeof(GuiInitializer), "s_initialOverlayPage", OverlayPageIdentifier.NONE);
            GameObject gui = new GameObject("Gui");
            gui.AddComponent<AndroidBackButtonManager>();
            gui.AddComponent<FadeTransition>();
            gui.AddComponent<MenuBloomTransition>();
            gui.AddComponent<SonicDash.Analytics.Telemetry>();
            BuildLanguage();
        }

        /// <summary>
        /// The profile managers the settings, age gate and pause screens write through; call
        /// StartProfile once they have started.
        /// </summary>
        public static GameObject BuildProfile()
        {
            GameObject profile = new GameObject("Profile");
            profile.AddComponent<PlayerStateManager>();
            profile.AddComponent<PlayerStats>();
            profile.AddComponent<SonicDash.FTUE.FTUEManager>();
            profile.AddComponent<SonicDash.AgeLimit.AgeLimitManager>();
            profile.AddComponent<GlobalSettings>();
            profile.AddComponent<NotificationManager>();
            profile.AddComponent<TimeScaler>();
            Set(profile.AddComponent<SonicDash.Audio.MusicManager>(), "m_audioPlayer", profile.AddComponent<AudioSource>());
            return profile;
        }

        /// <summary>A new player's profile, with the first-time tutorial done or not.</summary>
        public static void StartProfile(bool tutorialDone)
        {
            EngineHost.Step();
            PlayerState.Submit(new PlayerStateDictionary());
            if (tutorialDone)
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("test: tutorial done"))
                {
                    writer.PlayerState.SetCompletedFTUEPhases(-1);
                }
            }
        }

        /// <summary>Registers the page's scene (s_&lt;type&gt;_&lt;identifier&gt;) holding one page.</summary>
        public static void RegisterPage<T>(string identifier, Action<T> setup = null) where T : GuiPage
        {
            PageType type = typeof(MenuPage).IsAssignableFrom(typeof(T)) ? PageType.Menu : typeof(DialogPage).IsAssignableFrom(typeof(T)) ? PageType.Dialog : PageType.Overlay;
            EngineHost.RegisterScene(GuiList.IdentifierToSceneName(identifier, type), () =>
            {
                T page = new GameObject(identifier).AddComponent<T>();
                page.Identifier = identifier;
                if (setup != null)
                {
                    setup(page);
                }
            });
        }
    }

    /// <summary>Records the page events raised through HLEventDispatch.</summary>
    public class PageEventLog
    {
        public readonly List<string> Heard = new List<string>();

        public PageEventLog()
        {
            foreach (string name in new[] { "MenuSystemOpened", "MenuSystemClosed", "MenuSystemPageOpened", "MenuSystemPageClosed", "PlayersAgeSet", "OnGamePause", "OnGameUnpause", "EndRunning" })
            {
                HLEventDispatch.RegisterInterest(name, this);
            }
        }

        void Event_MenuSystemOpened() { Heard.Add("MenuSystemOpened"); }
        void Event_MenuSystemClosed() { Heard.Add("MenuSystemClosed"); }
        void Event_MenuSystemPageOpened(MenuPage page) { Heard.Add("opened:" + page.Identifier); }
        void Event_MenuSystemPageClosed(MenuPage page) { Heard.Add("closed:" + page.Identifier); }
        void Event_PlayersAgeSet(PlayerStateWriter writer) { Heard.Add("PlayersAgeSet"); }
        void Event_OnGamePause() { Heard.Add("OnGamePause"); }
        void Event_OnGameUnpause() { Heard.Add("OnGameUnpause"); }
        void Event_EndRunning(PlayerStateWriter writer, string reason) { Heard.Add("EndRunning:" + reason); }
    }
}
