using System.Collections.Generic;
using Lorsalio.Localisation;
using UnityEngine;

namespace SonicDash.Inventory
{
	/// <summary>
	/// Awards prizes (vendor products given as rewards) and logs what was given since the log
	/// was last reset: a prize box comes first, then what was in it. The log's contexts carry the
	/// Vendor's metadata back (the character or sprite given).
	/// </summary>
	public class PrizeManager : MonoSingleton<PrizeManager>
	{
		public class PrizeLogEntry
		{
			public string ProductId { get; private set; }
			public int Quantity { get; private set; }
			public Vendor.VendorContext Context { get; private set; }

			public PrizeLogEntry(string productId, int quantity, Vendor.VendorContext context)
			{
				ProductId = productId;
				Quantity = quantity;
				Context = context;
			}
		}

		private List<PrizeLogEntry> m_prizeLog = new List<PrizeLogEntry>();

		public List<PrizeLogEntry> PrizeLog
		{
			get { return m_prizeLog; }
		}

		public void ResetPrizeLog()
		{
			m_prizeLog.Clear();
		}

		/// <summary>
		/// Gives the product through Vendor.RewardContent; a prize box added as unopened is handed
		/// to the PrizeBoxManager to open later instead.
		/// </summary>
		public void AwardPrize(string productId, int quantity, bool addToUnopened, PlayerStateWriter writer)
		{
			VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(productId);
			if (addToUnopened && product != null && product.Category == VendorProduct.ProductCategory.PrizeBox)
			{
				MonoSingleton<PrizeBoxManager>.Instance.AwardPrizeBox(productId, writer, quantity, true);
				return;
			}

			Vendor.RewardContext context = new Vendor.RewardContext(productId);
			context.Quantity = quantity;
			m_prizeLog.Add(new PrizeLogEntry(productId, quantity, context));
			MonoSingleton<Vendor>.Instance.RewardContent(context, writer, null, "Prize");
		}

		/// <summary>The product's store image; null for an unknown product.</summary>
		public Sprite ProductIdToPrizeImage(string productId)
		{
			VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(productId);
			return product != null ? product.StoreImage : null;
		}

		/// <summary>
		/// The product's store description; a currency's or XP's name where it has none; empty for
		/// an unknown product.
		/// </summary>
		public string ProductIdToPrizeText(string productId)
		{
			VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(productId);
			if (product == null)
			{
				return string.Empty;
			}
			if (product.StoreDescription == LanguageStringIdentifier.None)
			{
				switch (product.Category)
				{
					case VendorProduct.ProductCategory.GoldRing:
						return HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_GOLD_RINGS);
					case VendorProduct.ProductCategory.RedRing:
						return HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_RSR);
					case VendorProduct.ProductCategory.XP:
						return HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_XP);
				}
			}
			return HLLanguage.Strings.GetString(product.StoreDescription);
		}
	}
}
