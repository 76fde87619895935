/*
 * Shows the player's ticket count, the current event's cost and the refill cost, and sells tickets
 * in two ways. RefillTickets buys the number of missing tickets, and WatchAdvert buys the advert
 * reward paid for by an incentivised advert. Both purchases end in OnTicketsBought, which closes
 * the dialog on success. The advert path first records the watch through the purchase's writer.
 * The event comes from static state, so SetCurrentEvent should be called before Show.
 */
using UnityEngine;
using UnityEngine.UI;
using Event = SonicDash.Events.Event;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Offered when the player has too few tickets for an event: shows what the event costs and
	/// what they hold, and sells the missing tickets (a refill for red star rings, or one advert's
	/// worth of tickets).
	/// </summary>
	public class TicketsDialog : DialogPage
	{
		[SerializeField] private Text m_ticketsText;
		[SerializeField] private Text m_costText;
		[SerializeField] private Text m_refillCostText;
		[SerializeField] private GameObject m_refillButton;
		[SerializeField] private GameObject m_watchAdvertButton;

		/// <summary>
		/// Static, so every instance shares it; a null event leaves the cost text empty.
		/// </summary>
		private static Event s_currentEvent = null;

		public static Event CurrentEvent { get { return s_currentEvent; } }

		public static void SetCurrentEvent(Event theEvent)
		{
			s_currentEvent = theEvent;
		}

		public override void Show(object parameters)
		{
			base.Show(parameters);
			// The texts and buttons are read only here, so they keep their Show-time values until
			// the dialog is shown again.
			Refresh();
		}

		private void Refresh()
		{
			if (m_ticketsText != null)
			{
				m_ticketsText.text = PlayerState.Instance.Tickets.ToString();
			}
			if (m_costText != null)
			{
				m_costText.text = (s_currentEvent != null) ? s_currentEvent.Cost.ToString() : string.Empty;
			}
			if (m_refillCostText != null)
			{
				m_refillCostText.text = TicketManager.Instance.CalcRefillCost().ToString();
			}
			if (m_refillButton != null)
			{
				// With tickets full there is nothing to refill, so the button hides.
				m_refillButton.SetActive(!TicketManager.Instance.TicketsFull());
			}
			if (m_watchAdvertButton != null)
			{
				m_watchAdvertButton.SetActive(TicketManager.Instance.IsAllowedToWatchAdvert() && Vendor.Instance.CanPurchaseWithIncentivisedAd());
			}
		}

		/// <summary>
		/// Buys every missing ticket at the ticket's price.
		/// </summary>
		public void RefillTickets()
		{
			Vendor.PurchaseContext context = new Vendor.PurchaseContext(Vendor.ProductNames.TicketProductName);
			context.Quantity = TicketManager.Instance.CalcRefillTicketsNumber();
			// A quantity of zero or less attempts no purchase and leaves the dialog open.
			if (context.Quantity > 0)
			{
				Vendor.Instance.AttemptPurchase(context, OnTicketsBought);
			}
		}

		public void WatchAdvert()
		{
			Vendor.PurchaseContext context = new Vendor.PurchaseContext(Vendor.ProductNames.TicketProductName);
			context.Quantity = TicketManager.Instance.AdvertTicketReward;
			context.PayWithIncentivisedAd = true;
			Vendor.Instance.AttemptPurchase(context, OnAdvertWatched);
		}

		private bool OnAdvertWatched(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
		{
			if (success && writer != null)
			{
				// Records the watch only when the purchase succeeded and a writer was given.
				TicketManager.Instance.WatchedAdvert(writer);
			}
			return OnTicketsBought(success, writer, context);
		}

		private bool OnTicketsBought(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
		{
			if (success)
			{
				Close();
			}
			// A failed purchase leaves the dialog open.
			return success;
		}
	}
}
