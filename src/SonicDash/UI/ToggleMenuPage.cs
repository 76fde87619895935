using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// Opens a page, or leaves it if pressed again while that page is showing.
    /// </summary>
    [AddComponentMenu("Boom UI/Navigation/Toggle Menu Page")]
    public class ToggleMenuPage : MonoBehaviour
    {
        #region Private variables
        [SerializeField] protected MenuPageIdentifier m_pageToOpen;
        [SerializeField] protected bool m_replaceCurrent = false;
        /// <summary>
        /// Used only when there is no page to go back to. It replaces the current page, while the
        /// settings fallback does not.
        /// </summary>
        [SerializeField] protected MenuPageIdentifier m_defaultPreviousPage;
        #endregion

        #region Public methods
        public void OpenPage()
        {
            // Read before opening, since the toggle decision depends on which page is showing now.
            MenuPage o_current = MenuSystem.Instance.CurrentPage;

            // If a page is supplied, attempt to open it...
            if (m_pageToOpen != MenuPageIdentifier.none)
            {
                // If the target page is not already open, load it...
                MenuPage o_opened = GuiPageRegistry.Instance.GetGuiPageIfLoaded<MenuPage>((int)m_pageToOpen);
                // A page that is not loaded yet gives null here, which never matches a non-null
                // current page.
                if (o_current == null || o_current != o_opened)
                {
                    // Load the appropriate page, dependent upon whether or
                    // not the current page should be replaced with the new
                    // page.
                    MenuSystem.Instance.MoveToPage(m_pageToOpen, m_replaceCurrent);
                }
                else
                {
                    // Check that we can go back to another page...
                    if (MenuSystem.Instance.CanMoveBack)
                    {
                        // Check that the current page will let us move away...
                        if (MenuSystem.Instance.CanLeaveCurrentPage())
                        {
                            // All is happy, move back to the previous page...
                            MenuSystem.Instance.MoveToPreviousPage();
                        }
                    }
                    else
                    {
                        // If we specify a default previous page, use it...
                        if (m_defaultPreviousPage != MenuPageIdentifier.none)
                        {
                            // Move to the default previous page...
                            MenuSystem.Instance.MoveToPage(m_defaultPreviousPage, true);
                        }
                        else
                        {
                            // Move to the settings menu...
                            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.settings, false);
                        }
                    }
                }
            }
            else
            {
                // No page was supplied...
            }
        }
        #endregion
    }
}
