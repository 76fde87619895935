using System.Collections.Generic;
using SonicDash.Events;
using SonicDash.Utils;

namespace SonicDash.UI
{
    /// <summary>
    /// Singleton lookup from page identifier to loaded page. It also tracks loads in flight and
    /// holds callbacks until their page registers.
    /// </summary>
    public sealed class GuiPageRegistry
    {
        /// <summary>
        /// Singleton instance of this class.
        /// </summary>
        public static readonly GuiPageRegistry Instance = new GuiPageRegistry();

        private List<int> s_loadingScenes = new List<int>();
        private Dictionary<int, GuiPage> s_menuPages = new Dictionary<int, GuiPage>();
        private List<Pair<int, OnComplete>> m_pendingDelegates = new List<Pair<int, OnComplete>>();

        /// <summary>
        /// All access to this class goes through GuiPageRegistry.Instance.
        /// </summary>
        private GuiPageRegistry()
        {
          
        }

        /// <summary>
        /// Primes the given page for loading without initiating a load.
        /// </summary>
        /// <param name="identifier">Identifier of the page in the Identifiers table.</param>
        public void PrimePage(int identifier)
        {
            // Zero means "no page" (NextPageID returns 0 when there is none), so nothing is
            // requested for it.
            if (identifier != 0)
            {
                // Each page is requested at most once. Priming a page that is loaded or already
                // loading does nothing.
                if (IsLoaded(identifier) || IsLoading(identifier))
                {
                    return;
                }

                s_loadingScenes.Add(identifier);
                GuiPageLoader.LoadSceneFromValueAsync(identifier);
            }
        }

        /// <summary>
        /// Load a page in by GuiPageIdentifier.
        /// <param name="OnComplete">Callback for when the page is actually ready.
        /// Needed because loading is async. Can be clientData, or something else determined by called.</param>
        /// <param name="identifier">Identifier of the page in the Identifiers table.</param>
        /// </summary>
        public void LoadGuiPage<T>(int identifier, OnComplete onComplete) where T : GuiPage
        {
            GuiPage guiPage = null;
            // After UnregisterGuiPage a key can map to null, so both checks are needed before the
            // page counts as ready.
            if (s_menuPages.TryGetValue(identifier, out guiPage) 
                && guiPage != null)
            {
                if (onComplete != null)
                {
                    onComplete(guiPage);
                }
                return;
            }

            // Every caller's callback is queued, including callers who arrive while a load is
            // already running. RegisterGuiPage delivers them all.
            if (onComplete != null)
            {
                m_pendingDelegates.Add(new Pair<int, OnComplete>(identifier, onComplete));
            }

            // Only the first request starts a load. Later callers just wait on their queued
            // callback.
            if (!IsLoading(identifier))
            {
                s_loadingScenes.Add(identifier);
                GuiPageLoader.LoadSceneFromValue(identifier);
            }
        }

        /// <summary>
        /// Remove a GUI page that was previously loaded in.
        /// </summary>
        /// <param name="identifier">Identifier of the page in the Identifiers table.</param>
        public void UnloadGuiPage(int identifier)
        {
            GuiPageLoader.UnloadSceneFromValue(identifier);
        }

        /// <summary>
        /// Get a page if it is loaded in, or null if it is not loaded.
        /// </summary>
        /// <param name="identifier">Identifier of the page in the Identifiers table.</param>
        /// <returns>Returns the GUI page if it is loaded in, or null if it is not loaded in.</returns>
        public GuiPage GetGuiPageIfLoaded(int identifier)
        {
            GuiPage guiPage;
            s_menuPages.TryGetValue(identifier, out guiPage);
            return guiPage;
        }

        /// <summary>
        /// Determines if a page is loaded in.
        /// </summary>
        /// <param name="identifier">Identifier of the page in the Identifiers table.</param>
        /// <returns>Returns true if the the page is loaded in. This returns false if the page is not loaded in.</returns>
        public bool IsLoaded(int identifier)
        {
            // Still true after UnregisterGuiPage, which keeps the key with a null value.
            return s_menuPages.ContainsKey(identifier);
        }

        /// <summary>
        /// Determines if a page is in the loading process.
        /// </summary>
        /// <param name="identifier">Identifier of the page in the Identifiers table.</param>
        /// <returns>Returns true if the page is still loading. This returns false if the page has already been loaded in, or is not loading.</returns>
        public bool IsLoading(int identifier)
        {
            return s_loadingScenes.Contains(identifier);
        }

        /// <summary>
        /// Get a page if it is loaded in, or null if it is not loaded.
        /// </summary>
        /// <returns>Returns the GUI page if it is loaded in, or null if it is not loaded in.</returns>
        public T GetGuiPageIfLoaded<T>(int identifier) where T : GuiPage
        {
            GuiPage guiPage;
            s_menuPages.TryGetValue(identifier, out guiPage);
            // Null both when the page is not loaded and when it is not a T.
            return guiPage as T;
        }

        /// <summary>
        /// Gets the first page of the specified type that is currently loaded.
        /// </summary>
        /// <returns>The loaded page, or null if it does not exist.</returns>
        /// <typeparam name="T">Type of GuiPage to find.</typeparam>
        public T GetGuiPageIfLoaded<T>() where T : GuiPage
        {
            // Dictionary order is not defined, so when several loaded pages are T, which one comes
            // back is not fixed. Null entries fail the cast and are skipped.
            foreach (var guiPage in s_menuPages.Values)
            {
                var result = guiPage as T;
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all currently loaded pages of the specified type.
        /// </summary>
        /// <typeparam name="T">Type of GuiPage to find.</typeparam>
        public List<T> GetGuiPages<T>() where T : GuiPage
        {
            var result = new List<T>();
            foreach (var guiPage in s_menuPages.Values)
            {
                var typedPage = guiPage as T;
                if (typedPage != null)
                {
                    result.Add(typedPage);
                }
            }

            return result;
        }

        /// <summary>
        /// Called when a page has loaded. It is keyed by the CRC of its identifier, which must
        /// equal the int passed to LoadGuiPage or the queued callbacks never fire.
        /// </summary>
        public void RegisterGuiPage(GuiPage page)
        {
            var identifierCRC = GuiList.IdentifierToCRC(page.Identifier);
            s_menuPages[identifierCRC] = page;
            s_loadingScenes.Remove(identifierCRC);

            // The index advances only when nothing is removed, so no entry is skipped. Callbacks
            // run in the order they were queued.
            for (var i = 0; i < m_pendingDelegates.Count;) {
                if (m_pendingDelegates[i].First == identifierCRC) {
                    m_pendingDelegates[i].Second(page);
                    m_pendingDelegates.RemoveAt(i);
                } else {
                    ++i;
                }
            }
        }

        /// <summary>
        /// Stores null rather than removing the key: IsLoaded stays true while GetGuiPageIfLoaded
        /// returns null.
        /// </summary>
        public void UnregisterGuiPage(GuiPage page) {
            s_menuPages[GuiList.IdentifierToCRC(page.Identifier)] = null;
        }

        public delegate void OnComplete(GuiPage page);
    }
}
