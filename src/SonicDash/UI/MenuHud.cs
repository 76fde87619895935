using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// The menu HUD overlay: one corner holds the inbox button or, on the event pages, the tickets;
    /// the back button (OpenPreviousMenuPage) below it takes the pages pushed here as its fallback.
    /// </summary>
    public class MenuHud : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_inbox;
        [SerializeField]
        private GameObject m_tickets;

        private bool m_inboxEnabled = true;
        private bool m_showTickets;

        /// <summary>
        /// Puts the inbox back in place of the tickets.
        /// </summary>
        public void ShowInbox()
        {
            m_showTickets = false;
            Refresh();
        }

        public void ShowTickets()
        {
            m_showTickets = true;
            Refresh();
        }

        public void EnableInbox()
        {
            m_inboxEnabled = true;
            Refresh();
        }

        public void DisableInbox()
        {
            m_inboxEnabled = false;
            Refresh();
        }

        public void PushPreviousMenuPage(MenuPageIdentifier page)
        {
            OpenPreviousMenuPage back = GetComponentInChildren<OpenPreviousMenuPage>(true);
            if (back != null)
            {
                back.PushPage(page);
            }
        }

        public void PopPreviousMenuPage()
        {
            OpenPreviousMenuPage back = GetComponentInChildren<OpenPreviousMenuPage>(true);
            if (back != null)
            {
                back.PopPage();
            }
        }

        private void Refresh()
        {
            if (m_inbox != null)
            {
                m_inbox.SetActive(m_inboxEnabled && !m_showTickets);
            }
            if (m_tickets != null)
            {
                m_tickets.SetActive(m_showTickets);
            }
        }
    }
}
