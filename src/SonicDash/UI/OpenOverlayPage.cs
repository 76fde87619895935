/*
 * Shows the configured overlay page through the OverlaySystem singleton when OpenPage is called;
 * while the identifier is left at NONE, the call does nothing.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Navigation/Open Overlay Page")]
    public class OpenOverlayPage : MonoBehaviour 
    {
        [SerializeField]
        protected OverlayPageIdentifier m_pageToOpen = OverlayPageIdentifier.NONE;

        public void OpenPage()
        {
            if (m_pageToOpen != OverlayPageIdentifier.NONE)
            {
                OverlaySystem.Instance.ShowPage(m_pageToOpen);
            }
        }
    }
}
