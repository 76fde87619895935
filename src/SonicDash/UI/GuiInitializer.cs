/*
 * Opens the GUI's starting pages once an outside OpenPages call allows it. The static open flag is
 * never cleared here, so this happens at most once. OpenPages sets canOpen and calls Start on any
 * existing instance. Start, whether Unity calls it or OpenPages does, launches OpenGuiPages only
 * if opening is allowed and has not yet happened, so whichever call comes second does the work.
 * OpenGuiPages loads the always-loaded pages permanently, picks each system's starting page from a
 * static override or the inspector default, shows it, and a frame later hides the boot canvas.
 */
using UnityEngine;
using System.Collections;

namespace SonicDash.UI
{
    public class GuiInitializer : MonoSingleton<GuiInitializer>
    {
        [SerializeField]
        private MenuPageIdentifier m_defaultMenuPageIdentifier;
        [SerializeField]
        private DialogPageIdentifier m_defaultDialogPageIdentifier;
        [SerializeField]
        private OverlayPageIdentifier m_defaultOverlayPageIdentifier;

        [SerializeField]
        private MenuPageIdentifier[] m_alwaysLoadedMenuPages;
        [SerializeField]
        private DialogPageIdentifier[] m_alwaysLoadedDialogs;
        [SerializeField]
        private OverlayPageIdentifier[] m_alwaysLoadedOverlays;

        /// <summary>
        /// Static, so OverrideDefaultPage can be called before the initializer exists; NONE means
        /// the inspector default is used.
        /// </summary>
        private static MenuPageIdentifier s_initialMenuPage = MenuPageIdentifier.NONE;
        private static DialogPageIdentifier s_initialDialogPage = DialogPageIdentifier.NONE;
        private static OverlayPageIdentifier s_initialOverlayPage = OverlayPageIdentifier.NONE;

        private static bool canOpen = false;
        private static bool open = false;

        public static void OverrideDefaultPage(MenuPageIdentifier page)
        {
            // NONE is ignored, so this method cannot clear an override back to the default.
            if (page != MenuPageIdentifier.NONE)
            {
                s_initialMenuPage = page;
            }
        }

        public static void OverrideDefaultPage(OverlayPageIdentifier page)
        {
            if (page != OverlayPageIdentifier.NONE)
            {
                s_initialOverlayPage = page;
            }
        }

        public static void OverrideDefaultPage(DialogPageIdentifier page)
        {
            if (page != DialogPageIdentifier.NONE)
            {
                s_initialDialogPage = page;
            }
        }

        public static void OpenPages()
        {
            canOpen = true;

            // If no instance exists yet, its own Unity Start call sees canOpen when it runs.
            if (MonoSingleton<GuiInitializer>.Instance != null)
            {
                MonoSingleton<GuiInitializer>.Instance.Start();
            }
        }

        protected void Start()
        {
            // Example: OpenPages before the scene's Start means Unity's Start opens the pages;
            // OpenPages after it means the manual call opens them. In both cases the open flag
            // stops a second run.
            if (canOpen && open == false)
            {
                StartCoroutine(OpenGuiPages());
            }
        }

        private IEnumerator OpenGuiPages()
        {
            // Set when the coroutine begins, not when it ends, so another Start during this run
            // does not launch a second one.
            open = true;
            GuiPageLoader.InitialiseGUIPageLoader();

            if (m_alwaysLoadedMenuPages != null)
            {
                for (int i = 0; i < m_alwaysLoadedMenuPages.Length; ++i)
                {
                    GuiPageLoader.LoadPermanently((int)m_alwaysLoadedMenuPages[i]);
                }
            }

            if (m_alwaysLoadedDialogs != null)
            {
                for (int i = 0; i < m_alwaysLoadedDialogs.Length; ++i)
                {
                    GuiPageLoader.LoadPermanently((int)m_alwaysLoadedDialogs[i]);
                }
            }

            if (m_alwaysLoadedOverlays != null)
            {
                for (int i = 0; i < m_alwaysLoadedOverlays.Length; ++i)
                {
                    GuiPageLoader.LoadPermanently((int)m_alwaysLoadedOverlays[i]);
                }
            }

            if (GuiPageRegistry.Instance != null)
            {
                // Defaults fill in only when the registry exists; otherwise only explicit
                // overrides are opened. The result is written back to the static field, so
                // ResetToInitialMenuPage reuses it later.
                s_initialMenuPage = s_initialMenuPage == MenuPageIdentifier.NONE ? (m_defaultMenuPageIdentifier) : s_initialMenuPage;
                s_initialDialogPage = s_initialDialogPage == DialogPageIdentifier.NONE ? (m_defaultDialogPageIdentifier) : s_initialDialogPage;
                s_initialOverlayPage = s_initialOverlayPage == OverlayPageIdentifier.NONE ? (m_defaultOverlayPageIdentifier) : s_initialOverlayPage;
            }

            if (s_initialMenuPage != MenuPageIdentifier.NONE)
            {
                MenuSystem.Instance.MoveToPage(s_initialMenuPage);
            }

            if (s_initialDialogPage != DialogPageIdentifier.NONE)
            {
                DialogSystem.Instance.ShowPage(s_initialDialogPage);
            }

            if (s_initialOverlayPage != OverlayPageIdentifier.NONE)
            {
                OverlaySystem.Instance.ShowPage(s_initialOverlayPage);
            }

            // Waits one frame after the pages are requested before hiding the boot canvas.
            yield return null;

            SonicDash.Flow.BootFlow.HideCanvas();
        }

        public void ResetToInitialMenuPage()
        {
            // Uses the page chosen in OpenGuiPages. Before that runs, only an override applies,
            // and with neither nothing happens.
            if (s_initialMenuPage != MenuPageIdentifier.NONE)
            {
                MenuSystem.Instance.MoveToPage(s_initialMenuPage);
            }
        }
    }
}
