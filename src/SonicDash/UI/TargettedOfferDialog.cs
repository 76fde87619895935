/*
 * Dialog that presents the current targeted offer. Show takes the product id and discount from
 * TargettedOfferManager.CurrentOffer, then fills the title, banner, price, name, bonus and
 * description from the vendor product. Buying logs telemetry, closes the dialog and attempts the
 * purchase, recording it in the purchase history on success. Cancelling logs telemetry and closes.
 */
using UnityEngine;
using SonicDash.Analytics;

using Lorsalio.Localisation;

namespace SonicDash.UI
{
	public class TargettedOfferDialog : DialogPage
	{
		[DefaultPropertyValue("SPECIAL OFFER!")] public string Title { get; private set; }
		public string ProductId { get; private set; }
		[DefaultPropertyValue("Product Name")] public string ProductName { get; private set; }
		[DefaultPropertyValue("Product Description")] public string ProductDescription { get; private set; }
		public bool IsRedRingPurchase { get; private set; }
		[DefaultPropertyValue("$99.99")] public string PurchaseCostString { get; private set; }
		public Sprite BannerImage { get; private set; }

		public bool HasBonus { get; private set; }
		[DefaultPropertyValue("99%")] public string BonusText { get; private set; }

		
		protected override void Awake()
		{
			base.Awake();
		}

		public override void Show(object parameters)
        {
            base.Show( parameters );

			int discount = 0;
			TargettedOfferManager.Offer offer = TargettedOfferManager.Instance.CurrentOffer;
			// Without an offer, ProductId keeps its previous value and the discount stays 0, so no
			// bonus is shown.
			if (offer != null) 
			{
				ProductId = offer.ProductId;
				discount = offer.Discount;
			}

			Title = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_TIMED_OFFERS_TITLE);

			VendorProduct product = Vendor.Instance.GetProduct(ProductId);
			BannerImage = product.StoreImage;
			// Cost index 0, the same index OnBuyButtonPressed purchases with.
			PurchaseCostString = product.GetFormattedCost(0);
			// Any product that is not an app store product is treated as a red ring purchase.
			IsRedRingPurchase = !product.IsAppStoreProduct();
			ProductName = HLLanguage.Strings.GetString(product.StoreDescription);

			HasBonus = discount != 0;
			// With no bonus, BonusText keeps its previous or default value.
			if (HasBonus)
			{
				BonusText = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.BONUS_DISCOUNT_AMOUNT), discount);
			}

			int numGold = product.GetQuantityOfItem("GoldRings");
			int numRSR = product.GetQuantityOfItem("RedStarRings");

			// The description depends on the bundle's contents. Example: 5000 gold and 0 red star
			// rings uses the gold-only text. The mixed format receives red star rings before gold,
			// and bundles with neither use the generic text.
			if (numGold > 0 && numRSR == 0) 
			{
				ProductDescription = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_GOLD), numGold);
			} 
			else if (numGold == 0 && numRSR > 0)
			{
				ProductDescription = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_RSR), numRSR);
			} 
			else if (numGold > 0 && numRSR > 0)
			{
				ProductDescription = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_MIXED), numRSR, numGold);
			}
			else
			{
				ProductDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.STORE_BUNDLE_DESCRIPTION_GENERIC);
			}
        }

		public override void Hide()
		{			
			base.Hide();
		}

		protected override void HideComplete()
		{
			base.HideComplete();
		}

		public void OnCancelButtonPressed()	
		{	
			var offer = TargettedOfferManager.Instance.CurrentOffer;
			Telemetry.A28_TargettedOfferAction("Offer Dismissed", offer.ProductId, offer.isBlank);
			Close();
		}

		public void OnBuyButtonPressed()
		{
			var offer = TargettedOfferManager.Instance.CurrentOffer;
			Telemetry.A28_TargettedOfferAction("Offer Accepted", offer.ProductId, offer.isBlank);
			// The dialog closes before the purchase is attempted.
			Close();
			Vendor.Instance.AttemptPurchase( offer.ProductId, 0, true, PurchaseCallback );
		}

		private bool PurchaseCallback( bool success, PlayerStateWriter writer, Vendor.VendorContext context )
		{
			if (success) 
			{
				// CurrentOffer is read again when the callback runs, not captured at the time of
				// the click.
				writer.PlayerState.IncreaseTargettedOfferPurchaseHistory(TargettedOfferManager.Instance.CurrentOffer.ProductId);
			} 
			return true;
		}
	}
}
