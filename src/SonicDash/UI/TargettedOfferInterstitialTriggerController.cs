/*
 * Interstitial trigger for targeted offers. TryToDisplay_Derived has the manager determine the
 * current offer and logs "Offer Shown" for any offer found. Display is allowed only for an offer
 * that isn't blank.
 */
using UnityEngine;
using SonicDash.Analytics;

namespace SonicDash.UI
{

	public class TargettedOfferInterstitialTriggerController : InterstitialTriggerController
	{
		protected override bool TryToDisplay_Derived()
		{
			var offer = TargettedOfferManager.Instance.DetermineCurrentOffer();
			if (offer == null)
			{
				return false;
			}

			// Blank offers are logged as shown even though the method then returns false.
			Telemetry.A28_TargettedOfferAction("Offer Shown", offer.ProductId, offer.isBlank);

			return !offer.isBlank;
		}
		protected override void Event_MenuSystemPageClosing(MenuPage thePage) 
		{
			base.Event_MenuSystemPageClosing(thePage);
		}

		protected override void Event_MenuSystemPageOpened(MenuPage thePage)
		{
			base.Event_MenuSystemPageOpened(thePage);
		}
	}
}
