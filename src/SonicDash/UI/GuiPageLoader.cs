using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace SonicDash.UI
{
    /// <summary>
    /// Loads and unloads page scenes additively by page id. The id of a page is the CRC of its
    /// identifier, and its scene is named by GuiList (s_&lt;type&gt;_&lt;identifier&gt;). Pages
    /// loaded permanently are never unloaded.
    /// </summary>
    public static class GuiPageLoader
    {
        private static Dictionary<int, string> s_sceneNames;
        private static HashSet<int> s_permanentPages = new HashSet<int>();

        /// <summary>
        /// Builds the id to scene name table from the page identifier enums.
        /// </summary>
        public static void InitialiseGUIPageLoader()
        {
            s_sceneNames = new Dictionary<int, string>();
            AddPages(typeof(MenuPageIdentifier), PageType.Menu);
            AddPages(typeof(DialogPageIdentifier), PageType.Dialog);
            AddPages(typeof(OverlayPageIdentifier), PageType.Overlay);
        }

        /// <summary>
        /// Loads the page (unless it is loaded or loading) and keeps it loaded from then on.
        /// </summary>
        public static void LoadPermanently(int identifier)
        {
            s_permanentPages.Add(identifier);
            GuiPageRegistry.Instance.PrimePage(identifier);
        }

        public static void LoadSceneFromValue(int identifier)
        {
            string sceneName = GetSceneName(identifier);
            if (sceneName != null)
            {
                SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            }
        }

        public static void LoadSceneFromValueAsync(int identifier)
        {
            string sceneName = GetSceneName(identifier);
            if (sceneName != null)
            {
                SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            }
        }

        /// <summary>
        /// The page leaves the registry at once, so asking for it again before the unload is done
        /// loads a fresh copy rather than the one on its way out.
        /// </summary>
        public static void UnloadSceneFromValue(int identifier)
        {
            string sceneName = GetSceneName(identifier);
            if (sceneName != null && !s_permanentPages.Contains(identifier))
            {
                GuiPage page = GuiPageRegistry.Instance.GetGuiPageIfLoaded(identifier);
                if (page != null)
                {
                    GuiPageRegistry.Instance.UnregisterGuiPage(page);
                }
                SceneManager.UnloadSceneAsync(sceneName);
            }
        }

        private static void AddPages(Type identifiers, PageType pageType)
        {
            foreach (string name in Enum.GetNames(identifiers))
            {
                int identifier = GuiList.IdentifierToCRC(name);
                if ((int)Enum.Parse(identifiers, name) == identifier)
                {
                    s_sceneNames[identifier] = GuiList.IdentifierToSceneName(name, pageType);
                }
            }
        }

        private static string GetSceneName(int identifier)
        {
            if (s_sceneNames == null)
            {
                InitialiseGUIPageLoader();
            }
            string sceneName;
            s_sceneNames.TryGetValue(identifier, out sceneName);
            return sceneName;
        }
    }
}
