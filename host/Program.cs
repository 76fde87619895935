/*
 * Drives the game from the console with no screen. Main starts the server through Scenes and calls
 * Boot, which sets the engine's folders, registers the scenes, loads the boot scene and steps
 * frames until a menu page is open and loading has finished. After that, each input line becomes a
 * command that feeds touches, key presses, widget presses or notification data into EngineHost and
 * then steps frames. Every frame runs through Step, which calls ReportPages. ReportPages compares
 * the current menu, dialog and overlays with the s_last fields, prints only what changed and
 * describes each newly opened page. A Reporter created in Boot prints gameplay events as
 * HLEventDispatch raises them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SonicDash.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The start: plays the engine's part and no more. It points the save folder at a folder,
    /// starts the game-server stand-in, registers each scene's content, loads the first scene
    /// (whose EntryPoint loads the rest) and runs the player loop, reading one input line at a time
    /// as a touch screen and the device would give it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Upper bound on boot time. At 30 frames per second, 60 seconds allows at most 1800
        /// stepped frames before Boot stops waiting.
        /// </summary>
        const float BootSeconds = 60.0f;
        /// <summary>
        /// Starts as the exact text ReportPages builds when neither system has a page, because
        /// Name(null) gives "-". No [pages] line prints until a page appears.
        /// </summary>
        static string s_lastPages = "menu -, dialog -";
        /// <summary>
        /// The menu and dialog pages last described; a page is described again only once the
        /// current page differs from these.
        /// </summary>
        static GuiPage s_lastMenu;
        static GuiPage s_lastDialog;
        /// <summary>
        /// The overlays that were open at the last report, compared with the current set to detect
        /// overlays opening and closing.
        /// </summary>
        static List<OverlayPage> s_lastOverlays = new List<OverlayPage>();

        public static int Main(string[] args)
        {
            // The first argument, when given, is the save folder; otherwise a data folder next to
            // the executable is used.
            string dataFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data");

            // The second argument, or null, goes to Scenes.StartServer. The using block disposes
            // the server only after the loop ends and the quit has been passed to the engine.
            using (GameServer.Server server = Scenes.StartServer(args.Length > 1 ? args[1] : null, dataFolder))
            {
                Scenes.PlatformServer(server);
                Boot(dataFolder);
                // Boot returns when its frame budget runs out even if loading is unfinished, so
                // this line tells the two outcomes apart.
                Console.WriteLine(SonicDash.Loaders.EntryPoint.LoadingComplete ? "[host] booted" : "[host] boot did not finish");

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    // Blank lines and lines starting with # are skipped without an echo, so a
                    // command script can carry its own comments.
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    // Each command is echoed so the log interleaves commands with the output they
                    // caused.
                    Console.WriteLine("> " + line);
                    if (line == "quit")
                    {
                        break;
                    }
                    // The line is trimmed and not empty, so splitting with empty entries removed
                    // always leaves at least one word for Command's words[0].
                    Command(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    // Checked after each command, because the frames a command steps can lead the
                    // game to request quitting.
                    if (Application.quitRequested)
                    {
                        Console.WriteLine("[host] the game quit");
                        break;
                    }
                }
                // Reached on "quit", at the end of input and when the game quits itself, so each
                // exit reports the application quit before the server is disposed.
                EngineHost.ApplicationQuit();
            }
            return 0;
        }

        /// <summary>Sets the folders, registers the scenes, loads the boot scene and runs until the first page is up.</summary>
        public static void Boot(string dataFolder)
        {
            // CreateDirectory does nothing when the folder already exists, so a save folder from
            // an earlier run is reused.
            Directory.CreateDirectory(dataFolder);
            // Set before the boot scene loads, so components that read these paths while loading
            // see the host's folders.
            Application.persistentDataPath = dataFolder;
            Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            // Fixed 30 frames per second; BootSeconds and the wait command convert seconds to
            // frames through this value.
            EngineHost.FrameTime = 1.0f / 30.0f;
            Scenes.Register();
            // The device's plugins the game reaches through its Java bridge (the adverts plugin comes with the ad network's SDK).
            DevicePlugins.Analytics.Start();
            DevicePlugins.Social.Start("Social");
            DevicePlugins.Notifications.Start();
            // Called for scene names with no registered content. Only names with the menu, dialog
            // or overlay page prefixes are printed; other missing scenes pass silently.
            EngineHost.SceneMissing = name =>
            {
                if (name.StartsWith("s_menu_") || name.StartsWith("s_dialog_") || name.StartsWith("s_overlay_"))
                {
                    Console.WriteLine("[host] no scene registered for the page " + name);
                }
            };
            // Created before the boot scene loads, so its registrations are already in place when
            // loading raises InitialGameLoadComplete or the login completes.
            s_reporter = new Reporter();
            SceneManager.LoadScene("s_boot");
            int frames = 0;
            // Steps until the menu system is open and loading is complete, or until 1800 frames
            // have run. The post-increment compares the count from before each step, giving
            // exactly 1800 steps at most.
            while (!(MenuSystem.Instance.IsOpen && SonicDash.Loaders.EntryPoint.LoadingComplete) && frames++ < BootSeconds / EngineHost.FrameTime)
            {
                Step(1);
            }
        }

        /// <summary>Runs one typed command: swipe, doubletap, back, press, wait.</summary>
        public static void Command(string[] words)
        {
            // Any unknown first word falls to the default case, which prints the list of commands.
            switch (words[0])
            {
                case "swipe":
                    // A missing direction passes an empty string, which Swipe rejects with its own
                    // usage line.
                    Swipe(words.Length > 1 ? words[1] : "");
                    break;
                case "doubletap":
                    // A double tap is two taps at the same point, the second carrying a tap count
                    // of 2.
                    Tap(1);
                    Tap(2);
                    break;
                case "back":
                    // The back key arrives as Escape, the key code Android's back button gives in
                    // Unity. One frame follows so the game can react.
                    EngineHost.PressKey(KeyCode.Escape);
                    Step(1);
                    break;
                case "press":
                    // Needs a page or object name and a method. Any further words are joined with
                    // single spaces into one argument, so "press shop Buy Gold rings" passes "Gold
                    // rings".
                    if (words.Length < 3 || !Press(words[1], words[2], words.Length > 3 ? string.Join(" ", words, 3, words.Length - 3) : null))
                    {
                        Console.WriteLine("[host] nothing to press: " + string.Join(" ", words));
                    }
                    // The frame runs after any listener was invoked, so pages it opened are
                    // reported straight away.
                    Step(1);
                    break;
                case "wait":
                    float seconds;
                    // Parsed with the invariant culture, so "0.5" works in any locale. A missing
                    // or unparsable value steps nothing.
                    if (words.Length > 1 && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                    {
                        // Rounded to whole frames, with at least one: "wait 2" is 2 / (1/30) = 60
                        // frames, and "wait 0.01" still steps 1 frame.
                        Step(Mathf.Max(1, Mathf.RoundToInt(seconds / EngineHost.FrameTime)));
                    }
                    break;
                case "notify":
                    // The player opens a notification with these keys and values: the game goes to the background and comes back.
                    List<KeyValuePair<string, string>> data = new List<KeyValuePair<string, string>>();
                    for (int i = 1; i < words.Length; i++)
                    {
                        // A word without '=' becomes a key with an empty value. Only the first '='
                        // splits, so "a=b=c" gives key "a" and value "b=c".
                        int equals = words[i].IndexOf('=');
                        data.Add(new KeyValuePair<string, string>(equals < 0 ? words[i] : words[i].Substring(0, equals), equals < 0 ? "" : words[i].Substring(equals + 1)));
                    }
                    EngineHost.ApplicationPause(true);
                    DevicePlugins.Notifications.Open(data);
                    EngineHost.ApplicationPause(false);
                    Step(1);
                    break;
                default:
                    Console.WriteLine("[host] commands: swipe left|right|up|down, doubletap, back, press <page or object> <method> [argument], notify <key>=<value>..., wait <seconds>, quit");
                    break;
            }
        }

        /// <summary>
        /// Held in a static field so the Reporter that registered for events stays referenced for
        /// the whole run.
        /// </summary>
        static Reporter s_reporter;

        /// <summary>Prints the run's moments as the game raises them.</summary>
        class Reporter
        {
            /// <summary>
            /// Each of the six names registered here has a matching Event_ method below.
            /// </summary>
            public Reporter()
            {
                foreach (string name in new[] { "StartRunning", "OnPlayerDeath", "EndRunning", "InitialGameLoadComplete", "OnMagnetActivated", "CTNETLoginComplete" })
                {
                    HLEventDispatch.RegisterInterest(name, this);
                }
            }

            void Event_InitialGameLoadComplete()
            {
                Console.WriteLine("[game] loaded");
            }

            void Event_CTNETLoginComplete()
            {
                Console.WriteLine("[game] logged in to the server as player " + ServerDispatch.LocalPlayerID);
            }

            void Event_StartRunning()
            {
                Console.WriteLine("[game] run started");
            }

            void Event_OnMagnetActivated()
            {
                Console.WriteLine("[game] magnet");
            }

            void Event_OnPlayerDeath()
            {
                Console.WriteLine("[game] runner down: " + RunFigures());
            }

            /// <summary>
            /// Takes the event's two arguments but prints only the reason, next to the run's
            /// figures.
            /// </summary>
            void Event_EndRunning(SonicDash.PlayerStateWriter writer, string reason)
            {
                Console.WriteLine("[game] run ended (" + reason + "): " + RunFigures());
            }
        }

        /// <summary>
        /// Reads the score, the run's rings and the distance from the singletons when the event
        /// fires, so at a death they show the run so far.
        /// </summary>
        static string RunFigures()
        {
            SonicDash.Gameplay.Scoring scoring = SonicDash.Gameplay.Scoring.Instance;
            SonicDash.PlayerStats stats = SonicDash.PlayerStats.Instance;
            return "score " + scoring.GetTotalScore() + ", rings " + stats.GetStat(SonicDash.PlayerStats.Stat.RingsCollected_Run) + ", distance " + stats.GetStat(SonicDash.PlayerStats.Stat.DistanceRun_Run);
        }

        /// <summary>
        /// The touch point for every swipe and tap, the middle of a 1080 by 1920 screen; swipe
        /// offsets use the same screen units, with y growing upward.
        /// </summary>
        static readonly Vector2 s_centre = new Vector2(540.0f, 960.0f);

        /// <summary>
        /// Touches finger 0 three times, one frame each: Began at the centre, Moved halfway, then
        /// Ended 300 units away. For "left" the touch ends at (240, 960).
        /// </summary>
        static void Swipe(string direction)
        {
            Vector2 travel;
            switch (direction)
            {
                case "left": travel = new Vector2(-300.0f, 0.0f); break;
                case "right": travel = new Vector2(300.0f, 0.0f); break;
                case "up": travel = new Vector2(0.0f, 300.0f); break;
                case "down": travel = new Vector2(0.0f, -300.0f); break;
                default:
                    Console.WriteLine("[host] swipe left|right|up|down");
                    return;
            }
            EngineHost.Touch(0, TouchPhase.Began, s_centre);
            Step(1);
            EngineHost.Touch(0, TouchPhase.Moved, s_centre + travel * 0.5f);
            Step(1);
            EngineHost.Touch(0, TouchPhase.Ended, s_centre + travel);
            Step(1);
        }

        /// <summary>
        /// Began and Ended at the same point with no movement, with a frame after each so the game
        /// sees them in separate frames.
        /// </summary>
        static void Tap(int tapCount)
        {
            EngineHost.Touch(0, TouchPhase.Began, s_centre, tapCount);
            Step(1);
            EngineHost.Touch(0, TouchPhase.Ended, s_centre, tapCount);
            Step(1);
        }

        /// <summary>
        /// Presses the active button under the named page or object whose onClick calls the method
        /// (with that fixed argument, or showing that text, when one is given), whether the scene or the
        /// code added the listener, or types the argument into the text field whose end of editing calls it.
        /// </summary>
        public static bool Press(string objectName, string method, string argument = null)
        {
            // Goes through every active object with that name. Within each one it checks buttons
            // first, then toggles, then text fields, and the first match acts and ends the search.
            foreach (GameObject root in FindActive(objectName))
            {
                foreach (Button button in root.GetComponentsInChildren<Button>())
                {
                    // && binds before ||. A button matches when a listener calls the method with
                    // the given argument, or calls the method at all while a Text under the button
                    // reads the argument. Either way, the button must be interactable. With no
                    // argument, the first test matches on the method alone.
                    if ((Calls(button.onClick, method, argument) || Calls(button.onClick, method, null) && Shows(button, argument)) && button.IsInteractable())
                    {
                        button.onClick.Invoke();
                        return true;
                    }
                }
                foreach (Toggle toggle in root.GetComponentsInChildren<Toggle>())
                {
                    if (Calls(toggle.onValueChanged, method, argument) && toggle.IsInteractable())
                    {
                        // Setting isOn to a new value makes the toggle raise onValueChanged, so
                        // the matched listener runs through the toggle itself.
                        toggle.isOn = !toggle.isOn;
                        Console.WriteLine("[host] " + toggle.name + " " + (toggle.isOn ? "on" : "off"));
                        return true;
                    }
                }
                // A text field whose end of editing calls the method takes the argument as typed text.
                foreach (InputField field in root.GetComponentsInChildren<InputField>())
                {
                    // Text fields need an argument and are matched by method alone, because the
                    // argument is the text to type, not a fixed listener value.
                    if (argument != null && Calls(field.onEndEdit, method, null) && field.IsInteractable())
                    {
                        field.text = argument;
                        // Setting text does not end editing, so onEndEdit is invoked by hand with
                        // the typed text.
                        field.onEndEdit.Invoke(field.text);
                        return true;
                    }
                }
            }
            return false;
        }

        static bool Calls(UnityEngine.Events.UnityEventBase onClick, string method, string argument)
        {
            // Each listener's key is compared with the method name and its value with the
            // argument. The value is turned into invariant text and compared ignoring case, so an
            // int 3 matches "3" and a bool true matches "true".
            foreach (KeyValuePair<string, object> listener in EngineHost.Listeners(onClick))
            {
                if (listener.Key == method && (argument == null || string.Equals(Convert.ToString(listener.Value, System.Globalization.CultureInfo.InvariantCulture), argument, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Whether a text under the button reads the argument (a row or banner chosen by what it shows).</summary>
        static bool Shows(Button button, string argument)
        {
            foreach (Text text in button.GetComponentsInChildren<Text>())
            {
                // A null argument never matches, so a button is chosen by its text only when an
                // argument was typed.
                if (argument != null && string.Equals(text.text, argument, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        static List<GameObject> FindActive(string name)
        {
            List<GameObject> found = new List<GameObject>();
            // Matches names exactly, so every active object sharing the name is returned and
            // searched in turn.
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                if (t.name == name && t.gameObject.activeInHierarchy)
                {
                    found.Add(t.gameObject);
                }
            }
            return found;
        }

        /// <summary>Steps frames, reporting the pages that open.</summary>
        public static void Step(int frames)
        {
            // Each frame is reported right after it is stepped, so a change is printed in the
            // frame it appears.
            for (int i = 0; i < frames; i++)
            {
                EngineHost.Step();
                ReportPages();
                // The server's answers come in real time: each frame leaves them a moment.
                Thread.Sleep(1);
            }
        }

        static void ReportPages()
        {
            // The line changes when a page changes, and also when a page's canvas is switched on
            // or off, since Name then adds or drops "(hidden)".
            string pages = "menu " + Name(MenuSystem.Instance.CurrentPage) + ", dialog " + Name(DialogSystem.Instance.CurrentPage);
            if (pages != s_lastPages)
            {
                s_lastPages = pages;
                Console.WriteLine("[pages] " + pages);
            }
            // A page is described once it is open, its content filled.
            if (MenuSystem.Instance.CurrentPage != s_lastMenu && (MenuSystem.Instance.IsOpen || MenuSystem.Instance.CurrentPage == null))
            {
                // A changed page that is not yet open is left for a later frame. A change to no
                // page records null, which Describe ignores.
                s_lastMenu = MenuSystem.Instance.CurrentPage;
                Describe(s_lastMenu);
            }
            if (DialogSystem.Instance.CurrentPage != s_lastDialog && (DialogSystem.Instance.IsOpen || DialogSystem.Instance.CurrentPage == null))
            {
                // Same rule for the dialog system.
                s_lastDialog = DialogSystem.Instance.CurrentPage;
                Describe(s_lastDialog);
            }
            ReportOverlays();
        }

        /// <summary>Names the open overlays when one opens or closes, and describes the ones that opened.</summary>
        static void ReportOverlays()
        {
            List<OverlayPage> open = new List<OverlayPage>();
            // Asks the overlay system about the loaded page of every overlay identifier and keeps
            // the ones it reports open.
            foreach (OverlayPageIdentifier identifier in Enum.GetValues(typeof(OverlayPageIdentifier)))
            {
                OverlayPage overlay = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>((int)identifier);
                if (OverlaySystem.Instance.IsOpen(overlay))
                {
                    open.Add(overlay);
                }
            }
            // The same count, with every current overlay also in the last list, means the set is
            // unchanged whatever the order; nothing is printed then.
            if (open.Count == s_lastOverlays.Count && open.TrueForAll(s_lastOverlays.Contains))
            {
                return;
            }
            Console.WriteLine("[overlays] " + (open.Count == 0 ? "-" : string.Join(", ", open.ConvertAll(Name))));
            // Only overlays that were not open at the last report are described; overlays still
            // open are not repeated.
            foreach (OverlayPage overlay in open.FindAll(o => !s_lastOverlays.Contains(o)))
            {
                Describe(overlay);
            }
            // The new list replaces the old one, so an overlay that closes and later reopens is
            // described again.
            s_lastOverlays = open;
        }

        /// <summary>
        /// What a page shows: the public values of plain types of the game's components on it, the
        /// texts under it, and the methods its active buttons and toggles call.
        /// </summary>
        static void Describe(GuiPage page)
        {
            if (page == null)
            {
                return;
            }
            List<string> values = new List<string>();
            foreach (MonoBehaviour component in page.GetComponents<MonoBehaviour>())
            {
                // Only components from GuiPage's assembly are read, so engine components such as
                // Image add nothing.
                if (component.GetType().Assembly != typeof(GuiPage).Assembly)
                {
                    continue;
                }
                foreach (System.Reflection.PropertyInfo property in component.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    // Takes readable, non-indexed properties of primitive or string type declared
                    // on the component's own type. A getter that throws is skipped without a
                    // value.
                    if ((property.PropertyType.IsPrimitive || property.PropertyType == typeof(string)) && property.GetIndexParameters().Length == 0 && property.CanRead)
                    {
                        try
                        {
                            values.Add(property.Name + "=" + property.GetValue(component));
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Labels kept in public text fields that no property shows (a dialog's information line).
                foreach (System.Reflection.FieldInfo field in component.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    string label = field.FieldType == typeof(string) ? (string)field.GetValue(component) : null;
                    // Skips a field whose text already closes some value after '=': if a property
                    // printed title=Paused, a field holding Paused is left out.
                    if (!string.IsNullOrEmpty(label) && !values.Exists(value => value.EndsWith("=" + label)))
                    {
                        values.Add(field.Name + "=" + label);
                    }
                }
            }
            foreach (Text text in page.GetComponentsInChildren<Text>())
            {
                if (!string.IsNullOrEmpty(text.text))
                {
                    // Quoted so texts containing spaces read as one value.
                    values.Add(text.name + "=\"" + text.text + "\"");
                }
            }
            List<string> presses = new List<string>();
            foreach (Selectable widget in page.GetComponentsInChildren<Selectable>())
            {
                // Only buttons and toggles have a press event here; other selectables, such as
                // input fields or sliders, give null and are left out.
                UnityEngine.Events.UnityEventBase onPress = widget is Button ? (UnityEngine.Events.UnityEventBase)((Button)widget).onClick : widget is Toggle ? ((Toggle)widget).onValueChanged : null;
                if (onPress != null && widget.IsInteractable())
                {
                    foreach (KeyValuePair<string, object> listener in EngineHost.Listeners(onPress))
                    {
                        // Each distinct method and argument pair is listed once, in the form press
                        // takes after the page name, for example "OnNumericalButtonPressed 3".
                        string press = listener.Value == null ? listener.Key : listener.Key + " " + Convert.ToString(listener.Value, System.Globalization.CultureInfo.InvariantCulture);
                        if (!presses.Contains(press))
                        {
                            presses.Add(press);
                        }
                    }
                }
            }
            if (presses.Count > 0)
            {
                values.Add("press: " + string.Join(", ", presses));
            }
            // A page with nothing to show prints no line.
            if (values.Count > 0)
            {
                Console.WriteLine("[" + page.Identifier + "] " + string.Join(" ", values));
            }
        }

        /// <summary>The page's identifier; "(hidden)" follows it while its canvas is switched off (the debug menu's HUD toggle).</summary>
        static string Name(GuiPage page)
        {
            // A null page gives "-", the same text s_lastPages starts with.
            Canvas canvas = page == null ? null : page.GetComponentInParent<Canvas>();
            return page == null ? "-" : page.Identifier + (canvas != null && !canvas.enabled ? " (hidden)" : "");
        }
    }
}
