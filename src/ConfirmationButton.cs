/*
 * Takes over the Button's click handling so the originally configured listeners run only after
 * optional confirmation. Start stores the Button's existing onClick event and installs a fresh one
 * whose only listener is ConfirmClick. A click either calls the stored listeners straight away or
 * opens a general information dialog, built from the serialized label ids, whose confirm callback
 * calls them. Start must run before any click, or there are no stored listeners to call.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorsalio.Localisation;

[RequireComponent(typeof(Button))]
public class ConfirmationButton : MonoBehaviour
{
    public bool m_confirmRequired = true;
    public LanguageStringIdentifier m_confirmationTitle = LanguageStringIdentifier.LABEL_ARE_YOU_SURE;
    public LanguageStringIdentifier m_confirmationInfo;
    public LanguageStringIdentifier m_confirmationNegative = LanguageStringIdentifier.ACTION_NO;
    public LanguageStringIdentifier m_confirmationPositive = LanguageStringIdentifier.ACTION_YES;

    Button.ButtonClickedEvent m_btnOnClick;
    
    void Start()
    {
        Button button = GetComponentInChildren<Button>();
        m_btnOnClick = button.onClick;
        // A new event object is assigned instead of clearing listeners, because clearing would
        // empty the stored instance too; keeping the old event would make the original handlers
        // fire alongside ConfirmClick.
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(ConfirmClick);
    }
    
    void ConfirmClick()
    {
        if (!m_confirmRequired)
        {
            DoButtonClick();
        }
        else
        {
            DialogGeneralInformation.DisplayProperties properties = new DialogGeneralInformation.DisplayProperties();
            // The dialog's positive action is the deferred original click, so declining simply
            // never calls the stored listeners.
            properties.m_confirmationCallback = new DialogGeneralInformation.DialogOperation(DoButtonClick);
            properties.m_titleID = m_confirmationTitle;
            properties.m_informationLabelID = m_confirmationInfo;
            properties.m_negativeButtonLabelID = m_confirmationNegative;
            properties.m_positiveButtonLabelID = m_confirmationPositive;
            properties.m_negativeButtonEnabled = true;
            properties.m_closeButtonEnabled = false;

            SonicDash.UI.DialogGeneralInformationHelper.OpenDialogGeneralInformation(properties, false);
        }
    }
    
    void DoButtonClick() { m_btnOnClick.Invoke(); }
}
