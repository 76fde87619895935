using UnityEngine;
using UnityEngine.Events;
using SonicDash.Constants;
using UnityEngine.UI;
using Lorsalio.Localisation;
using SonicDash.Inventory;
using SonicDash.Player;

namespace SonicDash.UI
{
    /// <summary>
    /// Dialog showing character info
    /// </summary>
    public class CharacterInfoDialog : DialogPage
    {
        /// <summary>
        /// Current character we are dealing with
        /// </summary>
        CharacterDefines.Type m_character;

        /// <summary>
        /// Event to show a SONIC dialog that is playaer generated
        /// </summary>
        [SerializeField] UnityEvent m_onSonicDialog;
        
        /// <summary>
        /// Event to show a TAILS dialog that is playaer generated
        /// </summary>
        [SerializeField] UnityEvent m_onTailsDialog;
        
        /// <summary>
        /// Event to show a KNUCKLES dialog that is playaer generated
        /// </summary>
        [SerializeField] UnityEvent m_onKnucklesDialog;

        /// <summary>
        /// Event to show a AMY dialog that is playaer generated
        /// </summary>
        [SerializeField] UnityEvent m_onAmyDialog;
        
        /// <summary>
        /// Event to show a STICKS dialog that is playaer generated
        /// </summary>
        [SerializeField] UnityEvent m_onSticksDialog;

        /// <summary>
        /// sets up the dialog based on the character
        /// </summary>
        /// <param name="character">The relevant character</param>
        public void SetUpDialog(CharacterDefines.Type character)
        {
            m_character = character;
            switch (m_character)
            {
                case CharacterDefines.Type.Sonic:
                    m_onSonicDialog.Invoke();
                    break;
                case CharacterDefines.Type.Tails:
                    m_onTailsDialog.Invoke();
                    break;
                case CharacterDefines.Type.Knuckles:
                    m_onKnucklesDialog.Invoke();
                    break;
                case CharacterDefines.Type.Amy:
                    m_onAmyDialog.Invoke();
                    break;
                case CharacterDefines.Type.Sticks:
                    m_onSticksDialog.Invoke();
                    break;
            }
        }
    }
}
