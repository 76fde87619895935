/*
 * Shows the Facebook-login reward and grants it. On enable, the first reward of the prize box
 * named "FacebookBox" sets the icon (by its product's category) and the amount text.
 * AwardFacebookLogin then puts that box in the inbox, marks the reward as received in player state
 * and raises "FacebookRewardClaimed".
 */
using SonicDash;
using SonicDash.Inventory;
using SonicDash.Player;
using UnityEngine;
using UnityEngine.UI;

public class DialogFacebookLoginConfirm : MonoBehaviour
{
    [SerializeField]
    private Text m_prizeText;

    [SerializeField]
    private PrizeIconController m_prizeIcon;

    public void AwardFacebookLogin()
    {
        MonoSingleton<InboxManager>.Instance.AddItem(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_FACEBOOK_PRIZE, Lorsalio.Localisation.LanguageStringIdentifier.LABEL_FACEBOOK_INFO, "FacebookBox", 1);

        // The player-state change is made inside the writer's using block, and the claim event is
        // raised only after that block has ended.
        using (var writer = new PlayerStateWriter("Facebook Login Reward"))
        {
            writer.PlayerState.MarkFacebookLoginRewardAsReceived();
        }

        HLEventDispatch.GenerateEvent("FacebookRewardClaimed");
    }

    private void OnEnable()
    {
        PopulateFacebookReward();
    }

    private void PopulateFacebookReward()
    {
        // The box is looked up by the same name that AwardFacebookLogin adds to the inbox, so the
        // amount shown is the amount that gets granted.
        var facebookPrizeBox = MonoSingleton<PrizeBoxManager>.Instance.GetPrizeBoxByName("FacebookBox");
        VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(facebookPrizeBox.GetRewardByIndex(0).ProductID);
        m_prizeIcon.RefreshImageWithType(product.Category);
        m_prizeText.text = facebookPrizeBox.GetRewardByIndex(0).RewardInteger.ToString();
    }

}
