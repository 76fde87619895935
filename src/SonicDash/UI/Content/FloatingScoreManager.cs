using UnityEngine;
using UnityEngine.UI;
using SonicDash.Gameplay;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// On the floating score overlay: each score gained floats up on the next free label of a small
    /// pool for a moment. Distance is scored every frame and doesn't float.
    /// </summary>
    public class FloatingScoreManager : MonoSingleton<FloatingScoreManager>
    {
        [SerializeField]
        private Text[] m_labels = new Text[0];
        [SerializeField]
        private float m_displayTime = 1.0f;

        private float[] m_timeLeft;
        private int m_nextLabel;

        public void ShowScore(int delta, Scoring.ScoreCriteria criteria)
        {
            if (delta <= 0 || criteria == Scoring.ScoreCriteria.DistanceCovered || m_labels.Length == 0)
            {
                return;
            }
            if (m_timeLeft == null)
            {
                m_timeLeft = new float[m_labels.Length];
            }
            Text label = m_labels[m_nextLabel];
            label.text = "+" + delta;
            label.gameObject.SetActive(true);
            m_timeLeft[m_nextLabel] = m_displayTime;
            m_nextLabel = (m_nextLabel + 1) % m_labels.Length;
        }

        private void Update()
        {
            for (int i = 0; m_timeLeft != null && i < m_timeLeft.Length; ++i)
            {
                if (m_timeLeft[i] > 0.0f)
                {
                    m_timeLeft[i] -= Time.deltaTime;
                    if (m_timeLeft[i] <= 0.0f)
                    {
                        m_labels[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
