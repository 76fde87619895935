using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// The fade-to-white between pages (and on revive): StartTransition brightens over the given
    /// time, FinishTransition (the next page showing) fades back. Without hold, the fade comes back
    /// on its own once full. Intensity drives the optional CanvasGroup's alpha.
    /// </summary>
    public class MenuBloomTransition : MonoSingleton<MenuBloomTransition>
    {
        [SerializeField]
        private CanvasGroup m_bloomGroup;
        [SerializeField]
        private float m_finishDuration = 0.2f;

        private float m_intensity;
        private float m_speed;
        private bool m_hold;

        public float Intensity
        {
            get { return m_intensity; }
        }

        public void StartTransition(float duration, bool hold)
        {
            m_hold = hold;
            m_speed = duration > 0.0f ? 1.0f / duration : float.MaxValue;
        }

        public void FinishTransition()
        {
            m_speed = m_finishDuration > 0.0f ? -1.0f / m_finishDuration : float.MinValue;
        }

        private void Update()
        {
            if (m_speed == 0.0f)
            {
                return;
            }
            m_intensity = Mathf.Clamp01(m_intensity + m_speed * Time.unscaledDeltaTime);
            if (m_intensity >= 1.0f && !m_hold)
            {
                FinishTransition();
            }
            else if (m_intensity <= 0.0f)
            {
                m_speed = 0.0f;
            }
            if (m_bloomGroup != null)
            {
                m_bloomGroup.alpha = m_intensity;
            }
        }
    }
}
