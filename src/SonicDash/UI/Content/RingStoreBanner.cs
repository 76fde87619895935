/*
 * Holds the display data for one store banner. Setup fills it from the vendor's product for the
 * given id: image, formatted cost, localised name, optional discount and highlight text, and a
 * description chosen from the product's contents. It also exposes VIP state and remaining VIP days
 * for bindings. Buy passes the product id to the vendor's purchase call.
 */
using System;
using UnityEngine;
using Lorsalio;
using Lorsalio.Localisation;
using Lorsalio.UI;
using SonicDash.Vip;

namespace SonicDash.UI.Content
{
    public class RingStoreBanner : MonoBehaviour
    {
        [SerializeField]
        public Lorsalio.UI.Gradient m_bannerToColour;

        #region Private properties
        public string ProductId { get; private set; }
        [DefaultPropertyValue("Product Name")]  public string ProductName { get; private set; }
        [DefaultPropertyValue("Product Description")] public string ProductDescription { get; private set; }
        public bool IsRedRingPurchase { get; private set; }
        [DefaultPropertyValue("$XX.XX")]  public string PurchaseCostString { get; private set; }

        public Sprite BannerImage { get; private set; }

        public bool HasBonus { get; private set; }
        [DefaultPropertyValue("10% Discount")]  public string BonusText { get; private set; }

        public bool HasHighlight { get; private set; }
        public string HighlightText { get; private set; }

        public bool IsVipBanner
        {
            get
            {
                // True only for one of the two VIP product ids, and only while the player is
                // currently VIP.
                return IsVipProduct ? MonoSingleton<VipManager>.Instance.IsVip : false;
            }
            private set{}
        }

        public bool IsVipProduct
        {
            get
            {
                return (ProductId == "VIPModePaid" || ProductId == "VIPModePaidFirstTime");
            }
            private set{}
        }

        public string VipTimeRemaining
        {
            get { 
                if (MonoSingleton<VipManager>.Instance != null && MonoSingleton<VipManager>.Instance.IsVip){
                    // Expiry is the subscription date plus the duration in hours. TimeSpan.Days
                    // drops the partial day, so 60 hours left shows "2" and anything under 24
                    // hours shows "0".
                    DateTime expirationDate = PlayerState.Instance.VipSubscriptionDate.AddHours(PlayerState.Instance.VipDurationHours);
                    TimeSpan timeRemaining = expirationDate - DateTime.Now;

                    return timeRemaining.Days.ToString();
                }else{
                    return "0";
                }
            }
            private set{}
        }
        #endregion

        public void Setup(
            string productId,
            int discount,
            LanguageStringIdentifier highlightText)
        {
            ProductId = productId;

            VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(ProductId);

            BannerImage = product.StoreImage;
            PurchaseCostString = product.GetFormattedCost();
            // Any product the vendor does not treat as an app store product counts as a red ring
            // purchase.
            IsRedRingPurchase = !product.IsAppStoreProduct();

            ProductName = HLLanguage.Strings.GetString(product.StoreDescription);

            HasBonus = (discount != 0);

            // With a zero discount, BonusText is not reassigned and keeps its previous value.
            if(HasBonus){
                BonusText = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_BONUS_DISCOUNT), discount);
            }

            // LanguageStringIdentifier.None means no highlight, and HighlightText is then left
            // unchanged.
            HasHighlight = (highlightText != LanguageStringIdentifier.None);

            if(HasHighlight){
                HighlightText = HLLanguage.Strings.GetString(highlightText);
            }

            int goldItems = product.GetQuantityOfItem("GoldRings");
            int redStarRings = product.GetQuantityOfItem("RedStarRings");

            // The VIP category is checked first, whatever the product contains. Otherwise the
            // description depends on which of gold rings and red star rings the product holds,
            // with the generic text used when it holds neither.
            if(product.Category == VendorProduct.ProductCategory.VIP){
                // Range with integer bounds excludes the upper bound, so random is 0, 1 or 2, and
                // 2 takes the default branch.
                int random = UnityEngine.Random.Range(0, 3);
                
                switch(random)
                {
				case 0:
					ProductDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_VIP_BENEFIT_03_ALT);
					break;
				case 1: 
					ProductDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_VIP_BENEFIT_02);
					break;
				default:
					ProductDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_VIP_BENEFIT_01);
					break;
				}
            }else if(goldItems > 0 && redStarRings == 0){
                ProductDescription = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_GOLD), goldItems);
            }else if(goldItems == 0 && redStarRings > 0){
                ProductDescription = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_RSR), redStarRings);
            }else if(goldItems > 0 && redStarRings > 0){
                // The mixed text gets the red star ring count as its first argument and the gold
                // count as its second.
                ProductDescription = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_MIXED), redStarRings, goldItems);
            }else{
                ProductDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_GENERIC);
            }
        }

        public void Buy()
        {
            MonoSingleton<Vendor>.Instance.AttemptPurchase(ProductId, 0, true, null);
        }
    }
}
