/*
 * Moves MenuSystem to the configured page and passes m_replaceCurrent through unchanged. OpenPage
 * does nothing while the identifier is NONE.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Navigation/Open Menu Page")]
    public class OpenMenuPage : MonoBehaviour 
    {
        [SerializeField]
        protected MenuPageIdentifier m_pageToOpen = MenuPageIdentifier.NONE;
        [SerializeField]
        protected bool m_replaceCurrent = false;

        public void OpenPage()
        {
            if (m_pageToOpen != MenuPageIdentifier.NONE)
            {
                MenuSystem.Instance.MoveToPage(m_pageToOpen, m_replaceCurrent, null);
            }
        }
    }
}
