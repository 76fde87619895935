/*
 * Clicking shows an advert of the kind chosen in m_adType. Interstitial calls Lorsalio.Ads
 * directly; Rewarded offers an ad as the payment for a Vendor purchase.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
    [RequireComponent(typeof(Button))]
    public class DebugShowAdHandler : MonoBehaviour
    {
        public enum AdType
        {
            Interstitial,
            Rewarded
        }

        public AdType m_adType;

        public void Click()
        {
            switch (m_adType)
            {
                case AdType.Interstitial:
                    {
                        Lorsalio.Ads.ShowInterstitial();
                        break;
                    }

                case AdType.Rewarded:
                    {
                        // Requests 100 "RedStarRing" at purchase index 0, paid by watching an
                        // incentivised ad and prompting if funds fall short. The second argument
                        // to AttemptPurchase is null.
                        Vendor.PurchaseContext purchaseContext = new Vendor.PurchaseContext( "RedStarRing" );
                        purchaseContext.PromptWhenShortOfFunds = true;
                        purchaseContext.PurchaseIndex = 0;
                        purchaseContext.Quantity = 100;
                        purchaseContext.PayWithIncentivisedAd = true;
                        Vendor.Instance.AttemptPurchase( purchaseContext, null );
                        break;
                    }
            }
        }

        protected void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Click);
        }
    }
}
