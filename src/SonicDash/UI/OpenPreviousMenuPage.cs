using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// The back button of the HUD overlays: goes back a menu page, or, with nothing to go back to,
    /// moves to the default page (the last one MenuHud pushed, else the one set here).
    /// </summary>
    public class OpenPreviousMenuPage : MonoBehaviour
    {
        /// <summary>
        /// Pages the back button can fall back to; each value is the menu page's identifier.
        /// </summary>
        public enum DefaultPage
        {
            None = (int)MenuPageIdentifier.None,
            Landing = (int)MenuPageIdentifier.landing,
            Events = (int)MenuPageIdentifier.events
        }

        [SerializeField]
        private DefaultPage m_defaultPage = DefaultPage.None;

        private List<MenuPageIdentifier> m_pushedPages = new List<MenuPageIdentifier>();

        public DefaultPage GetDefaultPage()
        {
            return m_pushedPages.Count > 0 ? (DefaultPage)m_pushedPages[m_pushedPages.Count - 1] : m_defaultPage;
        }

        public void PushPage(MenuPageIdentifier page)
        {
            m_pushedPages.Add(page);
        }

        public void PopPage()
        {
            if (m_pushedPages.Count > 0)
            {
                m_pushedPages.RemoveAt(m_pushedPages.Count - 1);
            }
        }

        public void OpenPage()
        {
            if (MenuSystem.Instance.CanMoveBack)
            {
                MenuSystem.Instance.MoveToPreviousPage();
            }
            else if (GetDefaultPage() != DefaultPage.None)
            {
                MenuSystem.Instance.MoveToPage((MenuPageIdentifier)GetDefaultPage(), true);
            }
        }
    }
}
