/*
 * A scene singleton that switches the UI backdrop between a default GameObject and a dark one,
 * turning one on and the other off. Either reference may be unset; then only the other object is
 * toggled.
 */
using UnityEngine;

namespace SonicDash.UI
{
    public class GuiBackgroundManager : MonoSingleton<GuiBackgroundManager>
    {
        [SerializeField]
        private GameObject m_defaultBackground;
        [SerializeField]
        private GameObject m_darkbackground;

        public void SetUIBackgroundToDefault()
        {
            if (m_darkbackground != null)
            {
                m_darkbackground.SetActive(false);
            }

            if (m_defaultBackground != null)
            {
                m_defaultBackground.SetActive(true);
            }
        }

        public void SetUIBackgroundToDark()
        {
            if (m_darkbackground != null)
            {
                m_darkbackground.SetActive(true);
            }

            if (m_defaultBackground != null)
            {
                m_defaultBackground.SetActive(false);
            }
        }
    }
}
