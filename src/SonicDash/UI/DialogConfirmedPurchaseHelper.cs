/*
 * Helpers for the purchase-confirmation dialog. One enqueues the upgrade_confirm page with a
 * DialogConfirmedPurchase.DisplayProperties as its parameter. The other fills in the ability
 * string IDs for a character.
 */
using UnityEngine;
using SonicDash.Constants;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Analytics;

namespace SonicDash.UI
{
    public class DialogConfirmedPurchaseHelper : MonoBehaviour
    {
        public static void OpenDialogConfirmedPurchase(DialogConfirmedPurchase.DisplayProperties displayProperties)
        {
            DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.upgrade_confirm, displayProperties);
        }

        public static void GetCharacterAbilityStrings(CharacterDefines.Type character, ref DialogConfirmedPurchase.DisplayProperties props)
        {
            // Ability 1 is the signature ability and ability 2 is the score bonus; the final bool
            // picks the name (false) or the description (true).
            props.m_Ability1NameID = CharacterDefines.GetLocalisedSignatureAbility(character, false, false);
            props.m_Ability1DescID = CharacterDefines.GetLocalisedSignatureAbility(character, false, true);
            props.m_Ability2NameID = CharacterDefines.GetLocalisedScoreBonusDescription(character, false, false);
            props.m_Ability2DescID = CharacterDefines.GetLocalisedScoreBonusDescription(character, false, true);
        }
    }
}
