/*
 * Hides the configured overlay page through OverlaySystem; while the identifier is left at NONE,
 * ClosePage does nothing.
 */
using UnityEngine;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Navigation/Close Overlay Page")]
    public class CloseOverlayPage : MonoBehaviour 
    {
        [SerializeField]
        protected OverlayPageIdentifier m_pageToClose;

        public void ClosePage()
        {
            if (m_pageToClose != OverlayPageIdentifier.NONE)
            {
                OverlaySystem.Instance.HidePage(m_pageToClose);
            }
        }
    }
}
