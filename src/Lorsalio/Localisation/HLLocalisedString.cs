using UnityEngine;
using UnityEngine.UI;

namespace Lorsalio.Localisation
{
    /// <summary>
    /// Writes the localised string of StringID into the Text beside it, formatted with the
    /// arguments last given (string.Format), at Start and whenever the identifier or the arguments
    /// change after it.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class HLLocalisedString : MonoBehaviour
    {
        [SerializeField]
        private LanguageStringIdentifier m_stringID;

        private object[] m_formatArgs;
        private bool m_started;

        public LanguageStringIdentifier StringID
        {
            get { return m_stringID; }
            set
            {
                m_stringID = value;
                if (m_started)
                {
                    UpdateText();
                }
            }
        }

        /// <summary>
        /// Formats the string with these arguments and writes it now.
        /// </summary>
        public void FormatString(params object[] args)
        {
            m_formatArgs = args;
            UpdateText();
        }

        /// <summary>
        /// Keeps the arguments for Start, so a label that has not started yet is not overwritten
        /// by its plain string then; once started it is written now.
        /// </summary>
        public void FormatStringOnStart(params object[] args)
        {
            m_formatArgs = args;
            if (m_started)
            {
                UpdateText();
            }
        }

        private void Start()
        {
            m_started = true;
            UpdateText();
        }

        private void UpdateText()
        {
            Text text = GetComponent<Text>();
            if (text == null || HLLanguage.Strings == null)
            {
                return;
            }
            string value = HLLanguage.Strings.GetString(m_stringID);
            text.text = (m_formatArgs != null && m_formatArgs.Length > 0) ? string.Format(value, m_formatArgs) : value;
        }
    }

} // namespace Lorsalio.Localisation
