using UnityEngine;

namespace SonicDash.UI
{
	/// <summary>
	/// Shows a vendor product's price. The product id and the cost index are read through
	/// property references (a dialog's ProductID and CostIndex, say), so the price follows them.
	/// </summary>
	public class ProductPriceHelper : MonoBehaviour
	{
		[SerializeField]
		private PropertyReference m_productID;
		[SerializeField]
		private PropertyReference m_costIndex;
		[SerializeField]
		private PropertyReference m_price;

		public void RefreshFields()
		{
			VendorProduct product = Vendor.Instance.GetProduct( (string)m_productID.Get() );
			if ( product != null )
			{
				m_price.Set( product.GetFormattedCost( System.Convert.ToInt32( m_costIndex.Get() ) ) );
			}
		}
	}
}
