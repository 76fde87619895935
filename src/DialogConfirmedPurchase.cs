using UnityEngine;
using SonicDash;
using SonicDash.Constants;
using Lorsalio.Localisation;

/// <summary>
/// Popup after buying a character or an upgrade. A negative m_upgradeNumber means a new character
/// joined; zero or above means an upgrade.
/// </summary>
public class DialogConfirmedPurchase : MonoBehaviour
{
    /// <summary>
    /// character this dialog is about
    /// </summary>
    CharacterDefines.Type m_character;

    /// <summary>
    /// The title gameObject.
    /// Can be set in hinspector to hide it
    /// </summary>
    public GameObject m_title;

    /// <summary>
    /// The subtitle gameObject
    /// Can be set in inspecor to hide it.
    /// </summary>
    public GameObject m_subTitle;

    /// <summary>
    /// The Ability name 1 gameObject
    /// Can be hidden via inspector
    /// </summary>
    public GameObject m_AbilityName1;

    /// <summary>
    /// Ability description 1 gameObject
    /// Can be hidden via inspector
    /// </summary>
    public GameObject m_AbilityDesc1;

    /// <summary>
    /// Ability name 2 gameObject.
    /// Can be hidden via inspector
    /// </summary>
    public GameObject m_AbilityName2;

    /// <summary>
    /// Ability description 2 game object.
    /// Can be hidden via inspector
    /// </summary>
    public GameObject m_AbilityDesc2;

    /// <summary>
    /// This is the same sub title
    /// </summary>
    [DefaultPropertyValue("Sub Title!")]
    [HideInInspector]
    public string m_subTitleText = string.Empty;

    /// <summary>
    /// First ability title text
    /// </summary>
    [DefaultPropertyValue("Ability 1 name!")]
    [HideInInspector]
    public string m_AbilityTitle1 = string.Empty;

    /// <summary>
    /// First ability description
    /// </summary>
    [DefaultPropertyValue("Ability 1 description!")]
    [HideInInspector]
    public string m_AbilityDescription1 = string.Empty;

    /// <summary>
    /// The second ability title
    /// </summary>
    [HideInInspector]
    [DefaultPropertyValue("Ability 2 name!")]
    public string m_AbilityTitle2 = string.Empty;

    /// <summary>
    /// The first ability description
    /// </summary>
    [HideInInspector]
    [DefaultPropertyValue("Ability 2 description!")]
    public string m_AbilityDescription2 = string.Empty;

    //-- Properties --//
    /// <summary>
    /// Sets some properties in the show method.
    /// </summary>
    public DisplayProperties Properties
    {
        set
        {

            // Every part is re-enabled first, because the upgrade branch hides some of them and
            // this component is reused between shows.
            if (m_title != null)
                m_title.SetActive(true);
            if (m_subTitle != null)
                m_subTitle.SetActive(true);
            if (m_AbilityName1 != null)
                m_AbilityName1.SetActive(true);
            if (m_AbilityDesc1 != null)
                m_AbilityDesc1.SetActive(true);
            if (m_AbilityName2 != null)
                m_AbilityName2.SetActive(true);
            if (m_AbilityDesc2 != null)
                m_AbilityDesc2.SetActive(true);

            string charName = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_characterSpriteLabelID);


            // The default of -1 selects the "joined team" layout, which uses both abilities' names
            // and descriptions.
            if (value.m_upgradeNumber < 0f)
            {
                m_subTitleText = Lorsalio.Localisation.HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_CHARACTER_JOINED_TEAM);
                m_subTitleText = string.Format(m_subTitleText, charName);
                m_AbilityTitle1 = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability1NameID);
                m_AbilityDescription1 = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability1DescID);
                m_AbilityTitle2 = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability2NameID);
                m_AbilityDescription2 = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability2DescID);
            }
            else
            {

                // Upgrades hide the title and both ability names, keeping only the subtitle and
                // the descriptions.
                if (m_title != null)
                    m_title.SetActive(false);
                if (m_AbilityName1 != null)
                    m_AbilityName1.SetActive(false);
                if (m_AbilityName2 != null)
                    m_AbilityName2.SetActive(false);

                float upgradeNum = value.m_upgradeNumber;
                // Turns a multiplier into a percentage increase. For example 1.25 gives (0.25 *
                // 100) = 25, and 1.005 rounds to 1 (Mathf.Round goes to even at .5).
                upgradeNum = (Mathf.Round((upgradeNum - 1f) * 100f));
                if (!value.m_evolve)
                {
                    m_subTitleText = Lorsalio.Localisation.HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_ABILITY_UPGRADED);
                    string abilityName = HLLanguage.Strings.GetString(value.m_Ability1NameID);
                    m_subTitleText = string.Format(m_subTitleText, abilityName);
                }
                else
                {
                    // Evolving uses the caller's subtitle ID instead of the formatted "ability
                    // upgraded" text.
                    m_subTitleText = HLLanguage.Strings.GetString(value.m_subTitleID);
                }
                m_AbilityDescription1 = Lorsalio.Localisation.HLLanguage.Strings.GetString(value.m_Ability1DescID);
                // The description string must take {0} as the character name and {1} as the
                // percentage.
                m_AbilityDescription1 = string.Format(m_AbilityDescription1, charName, upgradeNum);
                m_AbilityDescription2 = Lorsalio.Localisation.HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_CHARACTER_UPGRADE_TIP);
            }

            // Set last, so the image refresh below uses the new character, which matters when
            // evolving changes it.
            m_character = value.m_character;

            ShowCharacterImage();
        }
    }

    /// <summary>
    /// This is the show method and sets properties based on what we passed into it
    /// </summary>
    /// <param name="settings"></param>
    void OnShow(object settings)
    {
        // Throws InvalidCastException if settings is not this class's DisplayProperties.
        DisplayProperties displayProperties = (DisplayProperties)settings;
        Properties = displayProperties;
    }

    /// <summary>
    /// Shows character image. Important for evolving to show the new character.
    /// </summary>
    public void ShowCharacterImage()
    {
        var contentController = GetComponent<SonicDash.UI.Content.CharacterSpecificContent>();

        if (contentController != null)
        {
            contentController.SetCharacter(m_character);
            contentController.RefreshContent();
        }

        var characterContent = GetComponentsInChildren<SonicDash.Player.Components.TeamSwapCharacterInformation>();
        for (int i = 0; i < characterContent.Length; ++i)
        {
            characterContent[i].UpdateCharacter(m_character);
        }

        // This is pretty nasty, wouldn't be needed outside the UI but is here for now
        BroadcastMessage("OnCharacterChange", m_character, SendMessageOptions.DontRequireReceiver);
    }

    #region Building classes

    // Goal of this is to clarify intent and make code more readable and
    // accessible.

    /// <summary>
    /// Container class for properties.
    /// </summary>
    public class DisplayProperties
    {
        /// <summary>
        /// Evolved given character value bool.
        /// </summary>
        public bool m_evolve = false;

        /// <summary>
        /// stores the character of the dialog
        /// </summary>
        public CharacterDefines.Type m_character;

        /// <summary>
        /// Sprite label ID
        /// </summary>
        public LanguageStringIdentifier m_characterSpriteLabelID = LanguageStringIdentifier.NAME_SONIC;

        /// <summary>
        /// sub title ID
        /// </summary>
        public LanguageStringIdentifier m_subTitleID = LanguageStringIdentifier.LABEL_UPGRADE_INFO;

        /// <summary>
        /// ability 1 name ID
        /// </summary>
        public LanguageStringIdentifier m_Ability1NameID = LanguageStringIdentifier.LABEL_UPGRADE_INFO;

        /// <summary>
        /// ability 1 desc ID String
        /// </summary>
        public LanguageStringIdentifier m_Ability1DescID = LanguageStringIdentifier.LABEL_UPGRADE_INFO;

        /// <summary>
        /// ability 2 name ID
        /// </summary>
        public LanguageStringIdentifier m_Ability2NameID = LanguageStringIdentifier.LABEL_UPGRADE_INFO;

        /// <summary>
        /// ability 2 desc ID string
        /// </summary>
        public LanguageStringIdentifier m_Ability2DescID = LanguageStringIdentifier.LABEL_UPGRADE_INFO;

        /// <summary>
        /// Upgrade number
        /// </summary>
        public float m_upgradeNumber = -1f;
    }
    #endregion
}
