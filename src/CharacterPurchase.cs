/*
 * Holds localized strings for a character purchase dialog, built from the character and cost
 * currently on offer in the CharacterUnLocks singleton, and passes the dialog's cancel and buy
 * actions back to that singleton. RefreshTextFields has to run after the offer is set, for example
 * by UnpurchasedCharacter, or the strings still show the previous offer.
 */
using UnityEngine;
using Lorsalio;
using Lorsalio.UI;
using Lorsalio.Localisation;

public class CharacterPurchase :  MonoBehaviour
{
    [HideInInspector]
    [DefaultPropertyValue("Buy [character_name] for")]
    public string m_characterTitle = string.Empty;

    [HideInInspector]
    [DefaultPropertyValue("1234")]
    public string m_characterCostQuestionMark = string.Empty;

    [HideInInspector]
    [DefaultPropertyValue("1234")]
    public string m_characterCost = string.Empty;

    [HideInInspector]
    [DefaultPropertyValue("[character_name] has joined your team")]
    public string m_characterJoinedTeam = string.Empty;

	
	public void RefreshTextFields()
	{
	    m_characterTitle = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_PURCHASE_CHARACTER_1), SonicDash.Inventory.CharacterUnLocks.Instance.CurrentPurchaseCharacter );
	    m_characterCostQuestionMark = string.Format( HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_PURCHASE_CHARACTER_2), SonicDash.Inventory.CharacterUnLocks.Instance.CurrentCharacterCost );
        // Plain number with no localized wording, so a cost of 500 becomes "500"; it reads "-1"
        // when no vendor product was found for the character.
        m_characterCost = SonicDash.Inventory.CharacterUnLocks.Instance.CurrentCharacterCost.ToString();
        m_characterJoinedTeam = string.Format( HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_PURCHASE_JOINED_TEAM), SonicDash.Inventory.CharacterUnLocks.Instance.CurrentPurchaseCharacter );
	}

    public void CancelPurchaseCharacter()
    {
		// Only clears the offered character; the stored cost keeps its last value.
		SonicDash.Inventory.CharacterUnLocks.Instance.CancelPurchaseCharacter();
    }
	
	public void PurchaseCharacter()
	{
		SonicDash.Inventory.CharacterUnLocks.Instance.PurchaseCharacter( SonicDash.Inventory.CharacterUnLocks.Instance.CurrentPurchaseCharacter,true );
	}
}
