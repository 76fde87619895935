using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Writes a vendor product's price (at one of its cost indexes) into a text.
	/// </summary>
	public class ProductPriceHelper : MonoBehaviour
	{
		[SerializeField] private string m_productId = string.Empty;
		[SerializeField] private int m_costIndex = 0;
		[SerializeField] private Text m_priceText;

		public void RefreshFields()
		{
			VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(m_productId);
			if (product != null && m_priceText != null)
			{
				m_priceText.text = product.GetFormattedCost(m_costIndex);
			}
		}
	}
}
