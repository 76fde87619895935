/*
 * Once per updateInterval of unscaled time, shows the current HLTime as month/day/year and 24-hour
 * time in a Text. The text is green when the time is reported as trusted and red otherwise;
 * without a Text the component disables itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
    public class HLTimeText : MonoBehaviour
    {
        public float updateInterval = 1.0F;

        private float m_timeleft; // Left time for current interval
        private Text m_text;

        protected void Start()
        {
            m_text = GetComponent<Text>();
            if (!m_text)
            {
                enabled = false;
                return;
            }
            m_timeleft = updateInterval;
        }

        protected void Update()
        {
            // Unscaled time keeps the refresh running even when timeScale is zero.
            m_timeleft -= Time.unscaledDeltaTime;

            if (m_timeleft <= 0.0)
            {
                HLTime.HLDateTime time = HLTime.GetCurrentTime();
                string format = System.String.Format("HLTime: {0:MM/dd/yy H:mm:ss}", time.CurrentTime);
                m_text.text = format;

                if (time.IsTrustedTime)
                    m_text.color = UnityEngine.Color.green;
                else
                    m_text.color = UnityEngine.Color.red;

                m_timeleft = updateInterval;
            }
        }
    }
}
