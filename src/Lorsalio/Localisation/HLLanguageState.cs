using UnityEngine;

namespace Lorsalio.Localisation
{
    /// <summary>
    /// Which language the game shows, on the language object loaded at boot.
    /// </summary>
    public class HLLanguageState : MonoBehaviour
    {
        public enum Language
        {
            English_UK
        }

        [SerializeField]
        private Language m_currentLanguage = Language.English_UK;

        public Language CurrentLanguage
        {
            get { return m_currentLanguage; }
            set { m_currentLanguage = value; }
        }
    }

} // namespace Lorsalio.Localisation
