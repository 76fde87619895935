/*
 * Writes the character unlock requirement text, with the required level in the template's first
 * placeholder, into the Text on the same object, which Awake caches.
 */
using Lorsalio.Localisation;
using SonicDash.Events;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
    [RequireComponent(typeof(Text))]
    public class EventLevelLockedInfo : MonoBehaviour
    {
        private Text m_Text;

        void Awake()
        {
            m_Text = GetComponent<Text>();
        }

        void UpdateRequiredLevel(int requiredLevel)
        {
            string returnValue = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.CHARACTER_UNLOCK_REQUIREMENTS), requiredLevel);
            m_Text.text = returnValue;
        }
    }
}
