/*
 * Opens the configured dialog page through the DialogSystem singleton. It either shows the page at
 * once or queues it, depending on m_openingBehaviour, and does nothing while the identifier is
 * NONE.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Navigation/Open Dialog Page")]
    public class OpenDialogPage : MonoBehaviour 
    {
        /// <summary>
        /// Chooses which DialogSystem method OpenPage calls: ShowPage, EnqueuePage or
        /// EnqueuePageAfterCurrent.
        /// </summary>
        public enum OpeningBehaviour 
        {
            Immediate,
            Enqueue,
            EnqueueAfterCurrent,
        }

        [SerializeField]
        protected DialogPageIdentifier m_pageToOpen = DialogPageIdentifier.NONE;
        [SerializeField]
        protected OpeningBehaviour m_openingBehaviour = OpeningBehaviour.Immediate;

        public void OpenPage()
        {
            if (m_pageToOpen != DialogPageIdentifier.NONE)
            {
                // Each branch passes the same two null arguments; only the method called differs.
                switch (m_openingBehaviour)
                {
                    case OpeningBehaviour.Immediate:
                        DialogSystem.Instance.ShowPage(m_pageToOpen, null, null);
                        break;

                    case OpeningBehaviour.Enqueue:
                        DialogSystem.Instance.EnqueuePage(m_pageToOpen, null, null);
                        break;

                    case OpeningBehaviour.EnqueueAfterCurrent:
                        DialogSystem.Instance.EnqueuePageAfterCurrent(m_pageToOpen, null, null);
                        break;
                }
            }
        }
    }
}
