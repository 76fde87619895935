/*
 * Shows one prize icon and a label for an inbox prize. Callers set PrizeType and PrizeText, plus
 * CustomSprite for character or sprite prizes, and then call Refresh. Refresh hides every icon and
 * activates only the one that matches the category. A category not handled in the switch leaves
 * every icon hidden and the label unchanged.
 */
using Lorsalio;
using Lorsalio.Localisation;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
	public class InboxPrizeIcon : MonoBehaviour
	{
		[SerializeField] private GameObject m_goldRingIcon;
		[SerializeField] private GameObject m_redRingIcon;
		
		[SerializeField] private GameObject m_customIcon;
		[SerializeField] private Image m_customImage;
		
		[SerializeField] private GameObject m_xpIcon;
		[SerializeField] private GameObject m_vipIcon;
		
		[SerializeField] private Text m_prizeLabel;
		
		// The sprite that should generally be used if there is a change requested
		public Sprite CustomSprite
		{
			get;
			set;
		}

		// The prize that is going to be configured
		public VendorProduct.ProductCategory PrizeType
		{
			get;

			set;
		}

		public string PrizeText
		{
			get;
			set;
		}
		
		/// <summary>
		/// PrizeType is read when the object becomes enabled, so it has to be set before activation
		/// for the "OnPauseXP" event to be raised.
		/// </summary>
		private void OnEnable()
		{
			if (PrizeType == VendorProduct.ProductCategory.XP)
			{
				HLEventDispatch.GenerateEvent("OnPauseXP", false);
			}
		}
		
		public void Refresh()
		{
			// Set all icons to be disabled, just to minimize cases where we reuse icons etc
			m_goldRingIcon.SetActive(false);
			// Hiding everything first means a reused instance never shows the previous prize's
			// icon alongside the new one.
			m_redRingIcon.SetActive(false);
			m_customIcon.SetActive(false);
			m_xpIcon.SetActive(false);
			m_vipIcon.SetActive(false);
			
			switch (PrizeType)
			{
			case VendorProduct.ProductCategory.GoldRing:
			{
				ActivateAndSetLabel(m_goldRingIcon, PrizeText);
				break;
			}
			case VendorProduct.ProductCategory.RedRing:
			{
				ActivateAndSetLabel(m_redRingIcon, PrizeText);
				break;
			}
			// Character and sprite prizes share the custom icon and differ only in the sprite the
			// caller supplies.
			case VendorProduct.ProductCategory.Character:
			{
				m_customImage.sprite = CustomSprite;
				ActivateAndSetLabel(m_customIcon, PrizeText);
				break;
			}
			case VendorProduct.ProductCategory.Sprite:
			{
				m_customImage.sprite = CustomSprite;
				ActivateAndSetLabel(m_customIcon, PrizeText);
				break;
			}
			case VendorProduct.ProductCategory.XP:
			{
				ActivateAndSetLabel(m_xpIcon, PrizeText);
				break;
			}
			case VendorProduct.ProductCategory.VIP:
			{
				ActivateAndSetLabel(m_vipIcon, PrizeText);
                break;
			}
			}

            
		}

		/// <summary>
		/// The label is optional; when it is missing, only the icon is activated.
		/// </summary>
		private void ActivateAndSetLabel(GameObject icon, string text)
		{
			icon.SetActive(true);
			if (m_prizeLabel != null)
			{
				m_prizeLabel.text = text;
			}
		}
		
	}
}
