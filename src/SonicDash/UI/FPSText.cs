/*
 * Shows an average frames-per-second value in a Text, refreshed every updateInterval seconds and
 * coloured red below 10, yellow below 30 and white otherwise. Without a Text it disables itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
    public class FPSText : MonoBehaviour
    {
        public float updateInterval = 0.5F;

        private float m_accum = 0f; // FPS accumulated over the interval
        private int m_frames = 0; // Frames drawn over the interval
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
            m_timeleft -= Time.deltaTime;
            // Sums the per-frame rates scaled by timeScale, so the result is the mean of
            // instantaneous rates; e.g. frames of 0.02 and 0.04 seconds average (50+25)/2 = 37.5.
            m_accum += Time.timeScale / Time.deltaTime;
            ++m_frames;

            if (m_timeleft <= 0.0)
            {
                float fps = m_accum / m_frames;
                string format = System.String.Format("{0:F2} FPS", fps);
                m_text.text = format;

                if (fps < 10)
                    m_text.color = UnityEngine.Color.red;
                else
                {
                    if (fps < 30)
                        m_text.color = UnityEngine.Color.yellow;
                    else
                        m_text.color = UnityEngine.Color.white;
                }
                // All three counters restart so each reading covers only the latest interval.
                m_timeleft = updateInterval;
                m_accum = 0f;
                m_frames = 0;
            }
        }
    }
}
