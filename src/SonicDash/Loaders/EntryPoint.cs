/*
 * Boots the game by additively loading a set of scenes chosen by the entry mode, publishing the
 * average load progress and a completion flag as static properties, and then starting the rest of
 * the game. Start keeps the object alive across scene loads and runs the LoadGameScenes coroutine.
 * That coroutine waits for the language strings, the scene loads, the editor loader in Editor
 * mode, and the sprite database, in that order. It then calls NotifyGame, which loads the property
 * store, initialises ads and opens the GUI pages between two events.
 */
namespace SonicDash.Loaders
{
    using System.Collections;
    using System.Collections.Generic;

    using Lorsalio.Localisation;

    using SonicDash.Track;
    using SonicDash.UI;
    using SonicDash.Utils;

    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;

    public class EntryPoint : MonoBehaviour
    {
        [SerializeField]
        public Mode m_entryMode;

        [SerializeField]
        public Shader m_replacementUIShader;

        [SerializeField]
        public Shader m_replacementFontShader;

        /// <summary>
        /// Each mode is checked only by inequality below. Common, UI and Boot each skip their own
        /// scene, Game skips s_game, Editor skips s_tracks and s_game, and the other modes load
        /// every scene.
        /// </summary>
        public enum Mode
        {
            Common,
            Game,
            UI,

            Dev_Character,
            Dev_Zone,

            GuiPage,

            Boot,
            Editor
        }

        /// <summary>
        /// This is the mean of the pending scene operations' progress, and it is forced to 1 once
        /// loading finishes.
        /// </summary>
        public static float LoadingProgress { get; private set; }

        public static bool LoadingComplete { get; private set; }

        private static EntryPoint Instance { get; set; }

        /// <summary>
        /// The first instance is kept in the static Instance, and any later instance removes
        /// itself.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // Passing this destroys only this component, not its GameObject.
                Destroy(this);
            }
        }

        private void Start()
        {
            // Ensure instance is preserved for now and always spawns the Gui entry point..
            DontDestroyOnLoad(this);

            // Initialise the loading of all our scenes
            StartCoroutine(LoadGameScenes(m_entryMode));

            if (m_replacementUIShader != null)
            {
                // Only the first Image found on this object or its children gets the replacement
                // shader.
                var image = GetComponentInChildren<Image>();
                if (image != null)
                {
                    image.material.shader = m_replacementUIShader;
                }
            }

            if (m_replacementFontShader != null)
            {
                var text = GetComponentInChildren<Text>();
                if (text != null)
                {
                    text.material.shader = m_replacementFontShader;
                }
            }
        }

        private IEnumerator LoadGameScenes(Mode entryMode)
        {
            List<AsyncOperation> sceneLoadOperations = new List<AsyncOperation>();

            // Load the boot sprites and sound atlases (VERY IMPORTANT TO BE FIRST)
            if (entryMode != Mode.Boot)
            {
                // s_boot is queued first, and the wait below depends on it, because the remaining
                // scenes are only requested once the language strings report loaded.
                sceneLoadOperations.Add(SceneManager.LoadSceneAsync("s_boot", LoadSceneMode.Additive));
            }

            // Wait for the boot atlas to be loaded before anything else..
            while (!HLLanguageStrings.IsLoaded)
            {
                // This polls once per frame and has no timeout.
                yield return null;
            }

            // Load the common stuff we need for tweaking, always done in both editor and game..
            if (entryMode != Mode.Common)
            {
                sceneLoadOperations.Add(SceneManager.LoadSceneAsync("s_common", LoadSceneMode.Additive));
            }

            // The flag stays true only in Editor mode, which never loads s_tracks.
            TracksManager.GeneratingFromEditor = true;
            if (entryMode != Mode.Editor) 
            {
                sceneLoadOperations.Add(SceneManager.LoadSceneAsync("s_tracks", LoadSceneMode.Additive));
                TracksManager.GeneratingFromEditor = false;
            }

            // Load the default atlases
            sceneLoadOperations.Add(SceneManager.LoadSceneAsync("s_sprites", LoadSceneMode.Additive)); 
            sceneLoadOperations.Add(SceneManager.LoadSceneAsync("s_vendor", LoadSceneMode.Additive));

            // Load UI related stuff
            if (entryMode != Mode.UI)
            {
                sceneLoadOperations.Add(SceneManager.LoadSceneAsync("s_gui", LoadSceneMode.Additive));
            }

            // Most of the time we don't need to load the real zone data..
            if (entryMode != Mode.Game && entryMode != Mode.Editor)
            {
                // In Game and Editor modes s_game is skipped.
                sceneLoadOperations.Add(SceneManager.LoadSceneAsync("s_game", LoadSceneMode.Additive));
            }

            sceneLoadOperations.Add(SceneManager.LoadSceneAsync("s_missions", LoadSceneMode.Additive));
            sceneLoadOperations.Add(SceneManager.LoadSceneAsync("s_daily_login_bonuses", LoadSceneMode.Additive));
            sceneLoadOperations.Add(SceneManager.LoadSceneAsync("s_prizes", LoadSceneMode.Additive));

            // For example, three operations at 0.9, 0.9 and 0.3 give a LoadingProgress of 2.1 / 3
            // = 0.7. Unity reports at most 0.9 until a scene activates, so the value reaches 1
            // only at the explicit assignment after the loop.
            while (sceneLoadOperations.Exists(op => !op.isDone))
            {
                
                float progress = 0.0f;
                for (int i = 0; i < sceneLoadOperations.Count; i++)
                {
                    progress += sceneLoadOperations[i].progress;
                }

                // The count is never zero, because s_sprites, s_vendor and the last three scenes
                // are always queued.
                progress /= sceneLoadOperations.Count;
                LoadingProgress = progress;

                yield return null;
            }

            if (entryMode == Mode.Editor)
            {
                EditorLoader eLoader = FindObjectOfType<EditorLoader>();

                // This expects an EditorLoader to exist in a loaded scene, and it finishes its
                // LoadScene coroutine before loading is flagged complete.
                yield return StartCoroutine(eLoader.LoadScene());
            }

            LoadingProgress = 1f;
            LoadingComplete = true;

            // GUI startup is deferred until the sprite database singleton exists and reports
            // loaded, which can be after LoadingComplete is already true.
            while (MonoSingleton<Sprites.SpriteDatabase>.Instance == null 
                || !MonoSingleton<Sprites.SpriteDatabase>.Instance.IsLoaded)
            {
                yield return null;
            }

            NotifyGame(entryMode);
        }

        private void NotifyGame(Mode entryMode)
        {
            if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Development)
            {
                HLPropertyStore.ClientVersion = 1;
            }

            // The key is set before Load so that the load uses it.
            HLPropertyStore.Key = "PROPERTY_STORE_KEY";
            HLPropertyStore.Load();
            Lorsalio.Ads.Initialise();

            // Listeners of the PreGui event run before any GUI page opens, and listeners of the
            // second event run after the pages open.
            HLEventDispatch.GenerateEvent("InitialGameLoadCompletePreGui");
            GuiInitializer.OpenPages();
            HLEventDispatch.GenerateEvent("InitialGameLoadComplete");
        }
    }
}
