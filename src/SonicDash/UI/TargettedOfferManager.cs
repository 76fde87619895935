using System;
using UnityEngine;

namespace SonicDash.UI
{
	/// <summary>
	/// Picks the offer the targeted offer dialog shows: the first of the set offers the player
	/// has not bought and has not yet been shown too often. A blank offer (a control group) is
	/// picked and counted like the others but never shown. A new campaign id starts the
	/// impression and purchase histories kept in the player state over.
	/// </summary>
	public class TargettedOfferManager : MonoSingleton<TargettedOfferManager>
	{
		[Serializable]
		public class Offer
		{
			public string ProductId = string.Empty;
			public int Discount;
			public bool isBlank;
		}

		[SerializeField] private int m_campaignId = 1;
		[SerializeField] private int m_maxImpressions = 3;
		[SerializeField] private Offer[] m_offers = new Offer[0];

		/// <summary>The offer last picked (kept in the player state), or null.</summary>
		public Offer CurrentOffer
		{
			get
			{
				string productId = PlayerState.Instance != null ? PlayerState.Instance.CurrentTargettedOffer : null;
				return productId == null ? null : Array.Find(m_offers, offer => offer.ProductId == productId);
			}
		}

		public Offer DetermineCurrentOffer()
		{
			PlayerState state = PlayerState.Instance;
			using (NonCriticalPlayerStateWriter writer = new NonCriticalPlayerStateWriter())
			{
				if (state.TargettedOfferImpressionID != m_campaignId || state.TargettedOfferPurchaseID != m_campaignId)
				{
					writer.PlayerState.ResetTargettedOfferImpressionHistory();
					writer.PlayerState.ResetTargettedOfferPurchaseHistory();
					writer.PlayerState.SetTargettedOfferImpressionID(m_campaignId);
					writer.PlayerState.SetTargettedOfferPurchaseID(m_campaignId);
				}

				writer.PlayerState.SetCurrentTargettedOffer(null);
				foreach (Offer offer in m_offers)
				{
					int impressions;
					state.TargettedOfferImpressionHistory.TryGetValue(offer.ProductId, out impressions);
					if (!state.TargettedOfferPurchaseHistory.ContainsKey(offer.ProductId) && impressions < m_maxImpressions)
					{
						writer.PlayerState.IncreaseTargettedOfferImpressionHistory(offer.ProductId);
						writer.PlayerState.SetCurrentTargettedOffer(offer.ProductId);
						return offer;
					}
				}
			}
			return null;
		}
	}
}
