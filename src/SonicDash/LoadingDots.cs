/*
 * Animates a Text label as the localised loading string followed by zero to four dots, moving one
 * step every half second and then wrapping. The string is fetched once, the first time the
 * language strings are loaded; until then the label is left untouched.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorsalio.Localisation;

namespace SonicDash
{
    public class LoadingDots : MonoBehaviour
    {
        private const float m_timeStep = 0.5f;
        private const int m_numSteps = 4;

        private float m_timeAccum = 0.0f;
        private Text m_label = null;
        private bool m_loaded;
        private int m_currStep = 0;
        private string m_loadingString = string.Empty;

        void Start()
        {
            m_label = GetComponent<Text>();
            UpdateLoadingText();
        }

        void Update()
        {
            m_timeAccum += Time.deltaTime;
            if (m_timeAccum > m_timeStep)
            {
                // Resetting to zero instead of subtracting the step drops the leftover time, so
                // each step lasts a little over 0.5 seconds.
                m_timeAccum = 0.0f;
                // Steps run 0,1,2,3,4,0: the reset only happens once the count is already 4, so
                // four dots are shown for one step before wrapping.
                if (m_currStep >= m_numSteps)
                {
                    m_currStep = 0;
                }
                else
                {
                    m_currStep++;
                }
                UpdateLoadingText();
            }
        }

        private void UpdateLoadingText()
        {
            // After the first successful fetch m_loaded stays true, so the cached string is reused
            // and never fetched again.
            if (!m_loaded && HLLanguage.Strings != null && HLLanguageStrings.IsLoaded)
            {
                m_loadingString = HLLanguage.Strings.GetString(LanguageStringIdentifier.LOADING);
                m_loaded = true;
            }
            
            if (!m_loaded)
            {
                return;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            builder.Append(m_loadingString);

            for (int i = 0; i < m_currStep; i++)
            {
                builder.Append(".");
            }

            // m_label comes from GetComponent in Start, so a Text must be on this object once the
            // strings are available.
            m_label.text = builder.ToString();
        }
    }
}
