using UnityEngine;
using UnityEngine.UI;
using Lorsalio.Localisation;

namespace SonicDash.UI
{
	/// <summary>
	/// Interstitial dialog for real-money(IAP) purchases, with two buttons: Proceed or Cancel 
	/// </summary>
	public class CurrencyShortfallDialog : DialogPage
	{
		/// <summary>
		/// Receives true only when the vendor reports success for this dialog's own product; Cancel
		/// always passes false.
		/// </summary>
		public delegate void OnCurrencyShortfallComplete(bool success);

		private VendorProduct m_product = null;
		private OnCurrencyShortfallComplete m_callback = null;
		private LanguageStringIdentifier m_descriptionId = LanguageStringIdentifier.UNKNOWN;
		private bool m_bBuyingRedRings = false;

		[SerializeField] private GameObject m_buyWithRedRings;
		[SerializeField] private GameObject m_buyWithMoney;
		[SerializeField] private Text m_titleText;
		[SerializeField] private Text m_infoText;
		[SerializeField] private Image m_productIcon;

		/// <summary>
		/// Sets which Product is being displayed, and what to call back with the result once the user clicks a button
		/// </summary>
		public void SetPurchase(VendorProduct product, OnCurrencyShortfallComplete callback)
		{
			// Product must be non-null from here on: the lines below dereference it without
			// checks, and Contents does too.
			m_product = product;
			m_callback = callback;

			if (m_buyWithRedRings != null)
			{
				bool bHasRedRings = false;
				if (m_product.PurchaseType == VendorProduct.ProductType.InGame)
				{
					int iPriceInRedRings;
					VendorProduct.ProductCost.Type currencyType;

					// Only the currency type is used here; the red ring price itself is discarded.
					m_product.CalculateCost(0, out iPriceInRedRings, out currencyType);
					if (currencyType == VendorProduct.ProductCost.Type.RedStarRings)
					{
						bHasRedRings = true; 
					}

				}

				// The red ring button shows only for in-game purchases priced in red star rings;
				// any other product hides it.
				m_buyWithRedRings.SetActive(bHasRedRings);

			}

			if (m_buyWithMoney != null)
			{
				// The money button and the red ring button are set independently, so a product of
				// neither type hides both.
				m_buyWithMoney.SetActive(m_product.PurchaseType == VendorProduct.ProductType.InAppPurchase);
			}


			m_descriptionId = product.StoreDescription;
			// Unlike the text fields, the icon has no null check, so it must be assigned in the
			// prefab.
			m_productIcon.sprite = product.StoreImage;

			m_bBuyingRedRings = false;
			// The title and info text depend on whether the pack contains at least one red star
			// ring, not on how it is paid for.
			if (m_product.ContainsItems("RedStarRings", 1))
			{
				m_bBuyingRedRings = true;
			}

			if (m_titleText != null)
			{
				if (m_bBuyingRedRings)
				{
					m_titleText.text = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_NOT_ENOUGH_RED_STAR_RINGS);
				}
				else
				{
					m_titleText.text = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_NOT_ENOUGH_RINGS);
				}
			}

			if (m_infoText != null)
			{
				if (m_bBuyingRedRings)
				{
					m_infoText.text = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_BUY_RED_STAR_RING_PACK);
				}
				else
				{
					m_infoText.text = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_BUY_RING_PACK);
				}
			}
		}

		public int RedRings
		{
			get
			{
				if (m_product != null) { return m_product.GetQuantityOfItem("RedStarRings"); }
				return 0;
			}
			set { } // only needed as Property_Reference.Set is expecting to have a valid set property
		}

		public int Rings
		{
			get
			{
				if (m_product != null) { return m_product.GetQuantityOfItem("GoldRings"); }
				return 0;
			}
			set { } // only needed as Property_Reference.Set is expecting to have a valid set property
		}

		public string Price
		{
			get
			{
				if (m_product != null) { return m_product.GetFormattedCost(0); }
				// Shown only when no product has been set.
				return "Boom"; //fallback solution in case of no items
			}
			set { } // only needed as Property_Reference.Set is expecting to have a valid set property
		}

		public string Description
		{
			get
			{
				if (m_descriptionId != LanguageStringIdentifier.UNKNOWN && HLLanguage.Strings != null)
				{
					return HLLanguage.Strings.GetString(m_descriptionId);
				}
				return string.Empty;
			}
			set { } // only needed as Property_Reference.Set is expecting to have a valid set property
		}

		public string Contents
		{
			get
			{
				if (HLLanguage.Strings != null)
				{
					string display_string = HLLanguage.Strings.GetString(m_bBuyingRedRings ? LanguageStringIdentifier.LABEL_RED_RINGS_X : LanguageStringIdentifier.LABEL_RINGS_X);

					// Uses the same red-versus-gold choice as the title, so a pack with 5 red
					// rings shows a count of 5 in the red ring label.
					int itemCount = m_product.GetQuantityOfItem(m_bBuyingRedRings ? "RedStarRings" : "GoldRings");
					return string.Format(display_string, itemCount);
				}
				// Shown only when the localisation strings are unavailable.
				return "11 Red Rings"; // Fallback solution in case of no items

			}
			set { } // only needed as Property_Reference.Set is expecting to have a valid set property
		}

		public void ConfirmPurchase()
		{
			// The dialog closes before the purchase starts, so the result reaches the caller only
			// through the callback.
			Close();

			if (m_product != null)
			{
				Vendor.PurchaseContext context = new Vendor.PurchaseContext(m_product.ProductID);
				context.IsAutoSuggestedPurchase = true; //we know we don't have enough, so the suggestion is correct
				context.PromptWhenShortOfFunds = true; //in case it's not an IAP, we do want the dialog again if we don't have enough money
				// Returning true from this handler suppresses the vendor's default completion
				// handling, whether or not the callback ran.
				MonoSingleton<Vendor>.Instance.AttemptPurchase(context, delegate(bool success, PlayerStateWriter writer, Vendor.VendorContext purchaseContext)
				{
					//Need to make sure we haven't left to go to the store to buy red rings (it's possible that the user bought red rings
					//via this dialog then pressed back to switch back to gold rings. If so, we want to ignore the callback from the success of buying red rings
					if (purchaseContext.ProductID == m_product.ProductID)
					{
						if (m_callback != null)
						{
							m_callback.Invoke(success);
						}
					}
					return true; // Return true to mute the default purchase complete behaviour. Just in case.
				});
			}
		}

		public void CancelPurchase()
		{
			// Closing first matches ConfirmPurchase, so the callback always runs after the dialog
			// is closed.
			Close();
			if (m_callback != null)
			{
				m_callback.Invoke(false);
			}
		}
	}
}
