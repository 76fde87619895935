using UnityEngine;
using Lorsalio.Localisation;

/// <summary>
/// A dialog page implementation. Can be flexed to show many different dialogs.
/// </summary>
public class DialogGeneralInformation : MonoBehaviour
{
    /// <summary>
    /// The callback to the player accepting or confirming a dialog.
    /// </summary>
    private DialogOperation m_confirmCallback;

    /// <summary>
    /// The callback for player declining or rejecting a dialog.
    /// </summary>
    private DialogOperation m_declineCallback;

    /// <summary>
    /// Dialog's title string
    /// </summary>
    [DefaultPropertyValue("Dialog Title")]
    [HideInInspector]
    public string m_title = string.Empty;

    /// <summary>
    /// Dialog's negative button label.
    /// </summary>
    [HideInInspector]
    [DefaultPropertyValue("NEGATIVE")]
    public string m_negativeButtonLabel = string.Empty;

    /// <summary>The positIive button label.</summary>
    [HideInInspector]
    [DefaultPropertyValue("POSITIVE")]
    public string m_posItiveButtonLabel = string.Empty;

    /// <summary>
    /// Dialog's info label.
    /// </summary>
    [DefaultPropertyValue("Send the text that you want to display to this game object.")]
    [HideInInspector]
    public string m_informationLabel = string.Empty;

    /// <summary>
    /// Dialog's confirmation label.
    /// </summary>
    [HideInInspector]
    [DefaultPropertyValue("Do you want the thing we're offering?")]
    public string m_confirmationLabel = string.Empty;

    /// <summary>
    /// Should we show the buttons?
    /// </summary>
    [HideInInspector]
    [DefaultPropertyValue(true)]
    public bool m_buttonsEnabled = true;

    /// <summary>
    /// Shoudl we show / enable the Negative Button?
    /// </summary>
    [DefaultPropertyValue(true)]
    [HideInInspector]
    public bool m_negativeButtonEnabled = true;

    /// <summary>
    /// Is the close button enabled?
    /// </summary>
    [HideInInspector]
    [DefaultPropertyValue(true)]
    public bool m_closeButtonEnabled = true;

    /// <summary>
    /// Confirmation content. Usually a panel.
    /// </summary>
    [SerializeField]
    private GameObject m_confirmationContent;


    /// <summary>
    /// Applies every field of the properties. Labels with an ID of None are looked up like any
    /// other.
    /// </summary>
    protected DisplayProperties Properties
    {
        set
        {
            m_confirmCallback = value.m_confirmationCallback;
            m_declineCallback = value.m_declineCallback;
            m_title = HLLanguage.Strings.GetString(value.m_titleID);
            m_informationLabel = HLLanguage.Strings.GetString(value.m_informationLabelID);
            m_confirmationLabel = HLLanguage.Strings.GetString(value.m_confirmationLabelID);
            m_negativeButtonLabel = HLLanguage.Strings.GetString(value.m_negativeButtonLabelID);
            m_posItiveButtonLabel = HLLanguage.Strings.GetString(value.m_positiveButtonLabelID);
            m_negativeButtonEnabled = value.m_negativeButtonEnabled;
            m_closeButtonEnabled = value.m_closeButtonEnabled;
            m_buttonsEnabled = value.m_buttonsEnabled;
        }
    }

    /// <summary>
    /// Puts the dialog in the genral information state.
    /// </summary>
    /// <param name="settings"></param>
    void OnShow(object settings)
    {
        DisplayProperties displayProperties = (DisplayProperties)settings;

        Properties = displayProperties;

        PrepareToShow();
    }

    /// <summary>
    /// Prepares the general info dialog to be shown (sets the confirmation
    /// content to be inactive if it has no label).
    /// </summary>
    public void PrepareToShow()
    {
        if (m_confirmationContent != null)
        {
            // The confirmation panel is hidden when its label is empty, which is how callers leave
            // it out.
            m_confirmationContent.SetActive(m_confirmationLabel != string.Empty);
        }
    }

    /// <summary>
    /// Sets the confirmation callback.
    /// </summary>
    public DialogOperation ConfirmCallback
    {
        set
        {
            m_confirmCallback = value;
        }
    }

    /// <summary>Manipulates the dialog's title string.</summary>
    public string Title
    {
        get
        {
            return m_title;
        }
        set
        {
            m_title = value;
        }
    }

    /// <summary>Manipulates the dialog's negative button label.</summary>
    public string NegativeButtonLabel
    {
        get
        {
            return m_negativeButtonLabel;
        }
        set
        {
            m_negativeButtonLabel = value;
        }
    }

    /// <summary>Manipulates the dialog's Positive button label.</summary>
    public string PositiveButtonLabel
    {
        get
        {
            return m_posItiveButtonLabel;
        }
        set
        {
            m_posItiveButtonLabel = value;
        }
    }

    //-- Button Callbacks --//

    /// <summary>Dialog button callback for confirming the dialog.</summary>
    public void Confirm()
    {
        if (m_confirmCallback != null)
        {
            // A null callback means the button does nothing.
            m_confirmCallback();
        }
    }

    /// <summary>Dialog button callback for decline?ing? the dialog.</summary>
    public void Decline()
    {
        if (m_declineCallback != null)
        {
            m_declineCallback();
        }
    }

    //-- Button Display Properties --//

    /// <summary>
    /// Are the buttons on the dialog enabled?
    /// </summary>
    public bool ButtonsEnabled
    {
        get
        {
            return m_buttonsEnabled;
        }
        set
        {
            m_buttonsEnabled = value;
        }
    }

    /// <summary>
    /// Is the negative button enabled?
    /// </summary>
    public bool NegativeButtonEnabled
    {
        get
        {
            return m_negativeButtonEnabled;
        }
        set
        {
            m_negativeButtonEnabled = value;
        }
    }

    /// <summary>
    /// Is the close button enabled?
    /// </summary>
    public bool CloseButtonEnabled
    {
        get
        {
            return m_closeButtonEnabled;
        }
        set
        {
            m_closeButtonEnabled = value;
        }
    }
    #region Nested Declarations

    /// <summary>
    /// Delegate for confirming and declining operations.
    /// </summary>
    public delegate void DialogOperation();

    #endregion

    #region Building classes

    // Goal of this is to clarify intent and make code more readable and
    // accessible.

    /// <summary>
    /// Container class for properties.
    /// </summary>
    public class DisplayProperties
    {
        /// <summary>
        /// Various <see cref="DialogOperation"/>s.
        /// </summary>
        public DialogOperation m_confirmationCallback,
            m_declineCallback;

        /// <summary>
        /// the title for dialog info
        /// </summary>
        public LanguageStringIdentifier m_titleID;

        /// <summary>
        /// Info for dialog Negative button label
        /// </summary>
        public LanguageStringIdentifier m_negativeButtonLabelID;

        /// <summary>
        /// Info for dialog Positive button label
        /// </summary>
        public LanguageStringIdentifier m_positiveButtonLabelID;


        /// <summary>
        /// dialog info label
        /// </summary>
        public LanguageStringIdentifier m_informationLabelID;

        /// <summary>
        /// dialog confirmation label
        /// </summary>
        public LanguageStringIdentifier m_confirmationLabelID;

        /// <summary>
        /// Are the buttons on the dialog enabled?
        /// </summary>
        public bool m_buttonsEnabled = true;

        /// <summary>
        /// Is the negative button enabled and visible?
        /// </summary>
        public bool m_negativeButtonEnabled = true;

        /// <summary>
        /// Is the close button enabled and visible?
        /// </summary>
        public bool m_closeButtonEnabled = true;

    }
    #endregion
}
