using SonicDash.Audio;

namespace SonicDash.UI
{
    using UnityEngine;

    /// <summary>
    /// Generic style for any fullscreen menu.
    /// </summary>
    public class MenuPage : GuiPage
    {
        [Tooltip("Whether this page should trigger a fade-to-white effect on hide")]
        [SerializeField]
        protected bool m_fadeTransition = true;

        /// <summary>
        /// Close the menu page.
        /// </summary>
        public override void Close()
        {
            // With one page on the stack there is nothing to go back to, so closing ends the whole
            // menu system.
            if (MenuSystem.Instance.CanMoveBack)
            {
                MenuSystem.Instance.MoveToPreviousPage();
            }
            else
            {
                MenuSystem.Instance.CloseAllPages();
            }
        }

        /// <summary>
        /// Show the menu page. This will also set the main camera to the menu's main camera.
        /// </summary>
        public override void Show(object parameters)
        {
            base.Show(parameters);
            // Even a page meant to be interactable at once starts locked while a dialog is already
            // up.
            if (m_immediatelyInteractable
                && DialogSystem.Instance.Empty == false)
            {
                SetInteractable(false);
            }
        }

        /// <summary>
        /// Hides the menu page. This will also change the main camera to whatever it was before the menu was opened.
        /// </summary>
        [HideInInspector]
        public override void Hide()
        {
            base.Hide();

            // Hidden pages stop reacting to dialogs. ShowComplete subscribes again, so handlers
            // don't pile up across show and hide cycles.
            DialogSystem.Instance.OnSystemOpened -= DialogSystemOpenedHandler;
            DialogSystem.Instance.OnSystemClosed -= DialogSystemClosedHandler;
            
            if (m_fadeTransition)
            {
                // The fade-to-white starts after the page's own transition delay.
                MenuBloomTransition.Instance.StartTransition(m_pageTransitionDelay, false);
            }
        }

        [HideInInspector]
        protected override void ShowComplete()
        {
            base.ShowComplete();
            // A page that is not immediately interactable unlocks only once shown, and only if no
            // dialog is open.
            if (m_immediatelyInteractable == false)
            {
                SetInteractable(DialogSystem.Instance.Empty);
            }

            DialogSystem.Instance.OnSystemOpened += DialogSystemOpenedHandler;
            DialogSystem.Instance.OnSystemClosed += DialogSystemClosedHandler;
        }

        protected override string CameraTagForCanvas()
        {
            // Full-screen menus always target the menu camera.
            return "Menu Camera";
        }

        protected override GuiPageTransition GetTransition()
        {
            return FadeTransition.Instance;
        }

        private void DialogSystemOpenedHandler()
        {
            SetInteractable(false);
        }

        private void DialogSystemClosedHandler()
        {
            SetInteractable(true);
        }
    }
}
