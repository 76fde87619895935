using SonicDash.Events;

namespace SonicDash.UI
{
	/// <summary>
	/// Offered when the player lacks the tickets an event costs: refills the tickets up to the
	/// cap at the ticket product's price, or gives the advert's tickets for watching an ad.
	/// </summary>
	public class TicketsDialog : DialogPage
	{
		private static Event s_currentEvent;

		/// <summary>The event whose cost the player could not meet.</summary>
		public static void SetCurrentEvent(Event theEvent)
		{
			s_currentEvent = theEvent;
		}

		[DefaultPropertyValue("1")] public int EventCost { get; private set; }
		[DefaultPropertyValue("8")] public int RefillTickets { get; private set; }
		[DefaultPropertyValue("40")] public int RefillCost { get; private set; }
		public bool CanWatchAdvert { get; private set; }

		public override void Show(object parameters)
		{
			base.Show(parameters);
			EventCost = s_currentEvent != null ? s_currentEvent.Cost : 0;
			RefillTickets = TicketManager.Instance.CalcRefillTicketsNumber();
			RefillCost = TicketManager.Instance.CalcRefillCost();
			CanWatchAdvert = TicketManager.Instance.IsAllowedToWatchAdvert() && Vendor.Instance.CanPurchaseWithIncentivisedAd();
		}

		public void OnRefillButtonPressed()
		{
			Vendor.PurchaseContext context = new Vendor.PurchaseContext(Vendor.ProductNames.TicketProductName);
			context.Quantity = TicketManager.Instance.CalcRefillTicketsNumber();
			Close();
			if (context.Quantity > 0)
			{
				Vendor.Instance.AttemptPurchase(context, null);
			}
		}

		public void OnWatchAdvertButtonPressed()
		{
			Vendor.PurchaseContext context = new Vendor.PurchaseContext(Vendor.ProductNames.TicketProductName);
			context.Quantity = TicketManager.Instance.AdvertTicketReward;
			context.PayWithIncentivisedAd = true;
			Close();
			Vendor.Instance.AttemptPurchase(context, delegate(bool success, PlayerStateWriter writer, Vendor.VendorContext purchaseContext)
			{
				if (success)
				{
					TicketManager.Instance.WatchedAdvert(writer);
				}
				return true;
			});
		}
	}
}
