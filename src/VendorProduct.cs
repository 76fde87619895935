using System;
using Lorsalio.Localisation;
using UnityEngine;

/// <summary>
/// Groups an in-game purchase or an in-app purchase together.
/// </summary>
[RequireComponent(typeof(ABTesting))]
public class VendorProduct : MonoBehaviour
{
	public enum ProductType
	{
		InGame,
		InAppPurchase
	}

	public enum ProductCategory
	{
		XP,
		GoldRing,
		RedRing,
		Sprite,
		PrizeBox,
		VIP,
		Character,
		InGameProduct
	}

	/// <summary>
	/// Groups a specific inventory item name and the number of items to be added to the inventory
	/// </summary>
	[Serializable]
	public class ProductItem
	{
		[SerializeField]
		private string m_inventoryId;

		[SerializeField]
		private int m_quantity;

		public string InventoryId
		{
			get { return m_inventoryId; }
		}

		public int Quantity
		{
			get { return m_quantity; }
		}
	}

	/// <summary>
	/// An internal struct to group the cost for the 'in game' purchase options together
	/// </summary>
	[Serializable]
	public class ProductCost
	{
		public enum Type
		{
			GoldRings,
			RedStarRings,
		}

		[SerializeField]
		public Type m_type;

		[SerializeField]
		public int m_cost;
	}
	[SerializeField]
	private VendorProduct.ProductType m_productType;

	[SerializeField]
	private VendorProduct.ProductItem[] m_items;

	[SerializeField]
	private VendorProduct.ProductCost[] m_cost;

	[SerializeField]
	private bool m_considerWhenShortOfFunds;

	[SerializeField]
	private Sprite m_storeImage;

	[SerializeField]
	private LanguageStringIdentifier m_storeDescription;

	[SerializeField]
	private string m_id = string.Empty;

	[SerializeField]
	private VendorProduct.ProductCategory m_productCategory = VendorProduct.ProductCategory.GoldRing;

	/// One of the standard ids from Itunes
	[SerializeField]
	private string m_appStoreId = string.Empty;

	/// <summary>
	/// The identifier for the specific vendor product
	/// </summary>
	public string ProductID
	{
		get
		{
			return m_id;
		}
	}
	
	/// <summary>
	/// Returns the id of the product as it is registered on an app store, and as it appears in App Store reports.
	/// </summary>
	public string AppStoreID
	{
		get
		{
			return m_appStoreId;
		}
	}
	
	/// <summary>
	/// Identifies how the product is purchased from within the game (In Game shop, or through an App Store)
	/// </summary>
	public VendorProduct.ProductType PurchaseType
	{
		get
		{
			return m_productType;
		}
	}
	
	public VendorProduct.ProductCategory Category
	{
		get
		{
			return m_productCategory;
		}
	}

	/// <summary>
	/// If the product is an inventory product, it returns the named productID
	/// </summary>
	public VendorProduct.ProductItem[] InventoryItems
	{
		get
		{
			return m_items;
		}
	}
		
	public bool ConsiderWhenShortOfFunds
	{
		get
		{
			return m_considerWhenShortOfFunds;
		}
	}
	
	/// <summary>
	/// A sprite containing an image to represent this product in the store; the image is 
	/// a subset of an atlas to be shared by multiple products
	/// </summary>
	public Sprite StoreImage
	{
		get
		{
			return m_storeImage;
		}
	}
	
	/// A simple description for the product as it is presented in the shop
	public LanguageStringIdentifier StoreDescription
	{
		get
		{
			return m_storeDescription;
		}
	}
						
	/// <summary>
	/// Calculates 'how much' this product costs, and what type of currency is used to purchase it.
	/// This function takes into account the context parameters of the parent vendor as well.
	/// </summary>
	/// <param name="productindex">The sku index to 
	/// calculate the cost for. This is always 0 for in game products, but for
	/// AppStoreProducts it can be a reference to which SKU is being used. 
	/// 
	/// This can also vary depending on the products parent vendor.</param>
	public void CalculateCost(Vendor.PurchaseContext context, out int cost, out VendorProduct.ProductCost.Type type)
	{
		// The per-SKU cost is looked up first, then scaled; a multiplier of exactly 1 leaves it
		// untouched.
		CalculateCost (context.PurchaseIndex, out cost, out type);
		if (context.PriceMultiplier != 1.0f)
		{
			// Rounds up, so a discount never undercharges by a fraction: 15 at 0.5 gives 8, not 7.
			cost = Mathf.CeilToInt(cost * context.PriceMultiplier);
		}
	}
	
	/// <summary>
	/// Calculates 'how much' this product costs, and what type of currency is used to purchase it.
	/// This function takes into account static overrides on the vendor object.
	/// </summary>
	/// <param name="productindex">The sku index to 
	/// calculate the cost for. This is always 0 for in game products, but for
	/// AppStoreProducts it can be a reference to which SKU is being used. 
	/// 
	/// This can also vary depending on the products parent vendor.</param>
	public void CalculateCost(int productindex, out int cost, out VendorProduct.ProductCost.Type type)
	{
		// A product with no cost entries is free and reported as costing gold rings.
		if (m_cost.Length == 0)
		{
			cost = 0;
			type = VendorProduct.ProductCost.Type.GoldRings;
			return;
		}
		
		// An index outside the cost table falls back to the first SKU rather than throwing.
		if (productindex < 0 || productindex >= m_cost.Length)
		{
			productindex = 0;
		}
				
		VendorProduct.ProductCost costdata = m_cost[productindex];
		
		cost = costdata.m_cost;
		type = costdata.m_type;
	}
	
	/// <summary>
	/// True for the first item with this id whose quantity is at least the one asked for; later
	/// duplicates of the id are not checked.
	/// </summary>
	public bool ContainsItems(string inventoryID, int quantity)
	{
		for (int i=0; i < InventoryItems.Length; i++)
		{		
			VendorProduct.ProductItem product = InventoryItems[i];
			if ((product.InventoryId == inventoryID) && (product.Quantity >= quantity))
			{
				return true;
			}
		}
					
		return false;
	}
	
	/// <summary>
	/// Returns the quantity of the first matching entry only, and 0 when the id is absent.
	/// </summary>
	public int GetQuantityOfItem(string inventoryID)
	{
		for (int i=0; i < InventoryItems.Length; i++)
		{		
			VendorProduct.ProductItem product = InventoryItems[i];
			if (product.InventoryId == inventoryID)
			{
				return product.Quantity;
			}
		}
			
		return 0;
	}
	
	/// <summary>
	/// Only the upper bound is checked, so a negative index also reports as supported.
	/// </summary>
	public bool GetSupportsProductCostIndex(int index)
	{
		return index < m_cost.Length;
	}
		
	public int GetCostIndexCount()
	{
		return m_cost.Length;
	}
	
	/// <summary>
	/// A product is of type VendorProduct.ProductType.InAppPurchase
	/// </summary>
	public bool IsAppStoreProduct()
	{
		return m_productType == VendorProduct.ProductType.InAppPurchase;
	}
		
	/// <summary>
	/// Returns the cost information of a particular SKU identified by an index, from the internal vendor product list.
	/// </summary>
	/// <param name="index">The index of the product SKU to retreive the cost information from.</param>
	/// <returns>The cost information of a particular SKU, formatted for display in the UI</returns>
	public string GetFormattedCost(int index=0)
	{
		// App store prices come from the store by app store id, so the index is ignored for these
		// products.
		if (IsAppStoreProduct())
		{
			return Lorsalio.Store.GetProductCost( AppStoreID );
		}
		else if (index >= 0 && index < m_cost.Length)
		{
			return m_cost[index].m_cost.ToString();
		}
		// An in-game index outside the cost table yields an empty string, not a fallback to the
		// first SKU.
		return string.Empty;	
	}
	
	/// <summary>
	/// Returns the cost information of a particular SKU identified by an index, from the internal vendor product list.
	/// </summary>
	/// <param name="index">The index of the product SKU to retreive the cost information from</param>
	/// <returns>The cost information of a particular SKU, without any UI formatting</returns>
	public string GetCleanCost(int index=0)
	{
		if (IsAppStoreProduct())
		{
			return Lorsalio.Store.GetProductCostClean( AppStoreID );
		}
		else if (index >= 0 && index < m_cost.Length)
		{
			return m_cost[index].m_cost.ToString();
		}
		return string.Empty;
	}	
	
	/// <summary>
	/// In-game products have no currency code and always return an empty string.
	/// </summary>
	public string GetCurrencyCode()
	{
		if (IsAppStoreProduct())
		{
			return Lorsalio.Store.GetProductCurrencyCode( AppStoreID );
		}

		return string.Empty;
	}
	
	/// <summary>
	/// Category, store image and description are not copied and keep this product's own values.
	/// </summary>
	public void CopyFromProduct(VendorProduct prod)
	{
		m_id = prod.ProductID;
		m_productType = prod.PurchaseType;
		m_appStoreId = prod.AppStoreID;
		m_considerWhenShortOfFunds = prod.ConsiderWhenShortOfFunds;
		
		// The arrays are new, but their elements are the same ProductCost and ProductItem objects,
		// so later edits to an element show in both products.
		m_cost = new VendorProduct.ProductCost[prod.m_cost.Length];
		Array.Copy(prod.m_cost, m_cost, m_cost.Length);
		
		m_items = new VendorProduct.ProductItem[prod.m_items.Length];
		Array.Copy(prod.m_items, m_items, m_items.Length);
	}
}
