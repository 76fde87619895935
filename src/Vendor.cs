using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages what we can sell in the game
/// </summary>
public class Vendor : MonoSingleton<Vendor>
{
    public const string ProductResourcesPath = "Assets/Dash Assets/Products/";

    #region Types
    /// <summary>
    /// String product IDs
    /// </summary>
    public class ProductNames
    {
        /// <summary>
        /// Gold Ring product id
        /// </summary>
        public const string GoldRingProductName = "GoldRing";

        /// <summary>
        /// Red Star Ring product id
        /// </summary>
        public const string RedStarRingProductName = "RedStarRing";

        /// <summary>
        /// Sprite product id
        /// </summary>
        public const string SpriteProductName = "Sprite";

        /// <summary>
        /// Specific Sprite product id
        /// </summary>
        public const string SpecificSpriteProductName = "SpecificSprite";

        /// <summary>
        /// Sprite Drop product id
        /// </summary>
        public const string SpriteDropProductName = "SpriteDrop";

        /// <summary>
        /// VIP product id
        /// </summary>
        public const string VIPModePaidProductName = "VIPModePaid";

        /// <summary>
        /// Reduced VIP product id
        /// </summary>
        public const string VIPModePaidFirstTimeProductName = "VIPModePaidFirstTime";

        /// <summary>
        /// Sprite upgrade Product ID
        /// </summary>
        public const string SpriteUpgradeProductName = "SpriteUpgrade";

        /// <summary>
        /// Sprite Inventory slot product id - adds 1 to sprite roster capcity
        /// </summary>
        public const string SpriteInventorySlotProductName = "SpriteRosterSlot";

        /// <summary>
        /// Sprite Inventory row product id - adds 4 to sprite roster capacity
        /// </summary>
        public const string SpriteInventoryRowProductName = "SpriteInventoryRow";

        /// <summary>
        /// Tickets product id
        /// </summary>
        public const string TicketProductName = "Ticket";

        /// <summary>
        /// XP product ID
        /// </summary>
        public const string XPProductName = "XP";

        /// <summary>
        /// Durable Sprite product id
        /// </summary>
        public const string DurableSpriteProductName = "DurableSprite";

        /// <summary>
        /// Consumeable Sprite product id
        /// </summary>
        public const string ConsumeableProductName = "ConsumeableSprite";

        /// <summary>
        /// Character upgrade product id
        /// </summary>
        public const string CharacterUpgradeName = "CharacterUpgrade";

        /// <summary>
        /// Revive - uses player resources
        /// </summary>
        public const string ReviveProductName = "Revive";

        /// <summary>
        /// Revive - doesn't use player resources
        /// </summary>
        public const string ReviveUsedFreeReviveProductName = "Revive_UsedFreeRevive";

        /// <summary>
        /// Single mission skip - uses player resources
        /// </summary>
        public const string SkipMission = "SkipMission1";
    }

    /// <summary>
    /// String item IDs
    /// </summary>
    public class ProductItems
    {
        /// <summary>
        /// Gold ring item id
        /// </summary>
        public const string GoldRingsItemName = "GoldRings";

        /// <summary>
        /// Red Star ring item id
        /// </summary>
        public const string RedStarRingsItemName = "RedStarRings";

        /// <summary>
        /// Sprite item id
        /// </summary>
        public const string SpriteItemName = "Sprite";

        /// <summary>
        /// Specific Sprite item id
        /// </summary>
        public const string SpecificSpriteItemName = "SpecificSprite";

        /// <summary>
        /// VIP item id
        /// </summary>
        public const string VIPModeItemName = "VIPMode";

        /// <summary>
        /// Tickets item id
        /// </summary>
        public const string TicketsItemName = "Tickets";

        /// <summary>
        /// PrizeBox product ID
        /// </summary>
        public const string PrizeBoxItemName = "PrizeBox";

        /// <summary>
        /// XP item id
        /// </summary>
        public const string XPItemName = "XP";
    }

    /// <summary>
    /// Base class for all vendor activity context
    /// </summary>
    public abstract class VendorContext
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="productID"></param>
        public VendorContext(string productID)
        {
            // Quantity defaults to 1. For some sprite products it is read as an ID or a level
            // instead of a count.
            ProductID = productID;
            Quantity = 1;
        }
        /// <summary>
        /// What type of product is being purchased
        /// </summary>
        public string ProductID { get; private set; }

        /// <summary>
        /// How many is the user getting?
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Meta data that can be passed in and passed back out
        /// </summary>
        public object Metadata { get; set; }

        /// <summary>
        /// Is this a purchase or a reward
        /// </summary>
        public abstract Lorsalio.ProvideContentSource Source { get; }
    }

    /// <summary>
    /// Extra data for the purchase process
    /// </summary>
    public class PurchaseContext : VendorContext
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="productID"></param>
        public PurchaseContext(string productID)
            : base(productID)
        {
            Quantity = 1;
            PromptWhenShortOfFunds = true;
            PurchaseIndex = 0;
            // PriceMultiplier is passed into CalculateCost through the context; 1.0 leaves the
            // price unchanged.
            PriceMultiplier = 1.0f;
            IsAutoSuggestedPurchase = false;
            Metadata = null;
            // False sends the purchase down the currency or store path; true uses a rewarded ad
            // instead.
            PayWithIncentivisedAd = false;
        }
        /// <summary>
        /// Do we prompt the player if they don't have enough funds?
        /// </summary>
        public bool PromptWhenShortOfFunds { get; set; }

        /// <summary>
        /// Index of the price to use
        /// </summary>
        public int PurchaseIndex { get; set; }

        /// <summary>
        /// All benefits are derived from this product - and may be modified - default is 1.0
        /// </summary>
        public float PriceMultiplier { get; set; }

        /// <summary>
        /// Is this auto suggested from a promotion
        /// </summary>
        public bool IsAutoSuggestedPurchase { get; set; }

        /// <summary>
        /// What is the source of the purchase - payment or ad
        /// </summary>
        public bool PayWithIncentivisedAd { get; set; }

        public override Lorsalio.ProvideContentSource Source
        {
            get
            {
                return Lorsalio.ProvideContentSource.Purchase;
            }
        }
    }

    /// <summary>
    /// Extra data for the reward process
    /// </summary>
    public class RewardContext : VendorContext
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="productID"></param>
        public RewardContext(string productID)
            : base(productID)
        {
        }

        public override Lorsalio.ProvideContentSource Source
        {
            get
            {
                return Lorsalio.ProvideContentSource.Reward;
            }
        }
    }

    /// <summary>
    /// Callback signatures
    /// </summary>
    /// <param name="success">Was the action successful</param>
    /// <param name="writer">The writer (if any) that was passed in</param>
    /// <param name="context">The context of the purchase/reward</param>
    /// <returns>True to execute player state transaction</returns>
    public delegate bool OnPurchaseComplete(bool success, SonicDash.PlayerStateWriter writer, VendorContext context);
    #endregion

    private bool m_loaded;  
    private Dictionary<string, VendorProduct> m_products = new Dictionary<string, VendorProduct>();

    /// <summary>
    /// Seconds to keep the purchase blocker up while waiting for the store before reporting
    /// failure.
    /// </summary>
    [SerializeField] private float m_maxTimeToHonourChainPurchasesAndBlock = 10.0f;

    /// <summary>
    /// At most one store payment is tracked. A new request replaces the record, so only the latest
    /// identifier can be matched.
    /// </summary>
    private IAPRecord m_currentIAPPurchase = null;
    private class IAPRecord
    {
        public PurchaseContext Context { get; set; }
        public OnPurchaseComplete Callback { get; set; }
        public string Identifier { get; set; }
        public float Timer { get; set; }
    }

    #region Launch
    private void Start()
    {
        HLEventDispatch.RegisterInterest("ProvideContent", this);
        HLEventDispatch.RegisterInterest("PaymentFailed", this);
        Load();
    }
    #endregion

    #region Load
    private void Load()
    {
        //set our boolean to false to indicate that we have not finished loading
        m_loaded = false;

        //get all products in the vendor's children gameobjects - these are all our objects
        VendorProduct[] products = base.gameObject.GetComponentsInChildren<VendorProduct>();
        for (int i = 0; i < products.Length; i++)
        {
            //if we are going to use an appstore product, refresh it - do it now, as it may take some time
            if (products[i].IsAppStoreProduct())
            {
                // Requested at load because fetching the store's product state may take some time.
                Lorsalio.Store.GetProductState(products[i].AppStoreID);
            }

            //add to our lookup
            m_products.Add(products[i].ProductID, products[i]);
        }

        //we are now loaded and running
        m_loaded = true;
    }
    #endregion

    #region VendorProducts
    /// <summary>
    /// Gets the product for this ID
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public VendorProduct GetProduct(string id)
    {
        VendorProduct outProduct;
        // TryGetValue throws on a null key, so id must not be null.
        if (m_products.TryGetValue(id, out outProduct))
        {
            return outProduct;
        }

        return null;
    }

    /// <summary>
    /// Gets the product based on the given appstore ID
    /// </summary>
    /// <param name="appStoreID"></param>
    /// <returns></returns>
    public VendorProduct GetProductFromAppStoreID(string appStoreID)
    {
        // This is a linear scan that returns the first product in dictionary order whose
        // AppStoreID matches.
        foreach(var product in m_products)
        {
            if(product.Value.AppStoreID == appStoreID)
            {
                return product.Value;
            }
        }

        return null;
    }
    #endregion

    #region AttemptPurchase
    /// <summary>
    /// Is this product purchasable with an Incentivised ad
    /// </summary>
    public bool CanPurchaseWithIncentivisedAd()
    {
        // Ad readiness is checked only on builds where the Ads feature is supported.
        if (SonicDash.SupportedFeatures.IsFeatureSupported(SonicDash.SupportedFeatures.FeatureType.Ads))
        {
            return Lorsalio.Ads.IsRewardedReady();
        }

        return false;
    }

    /// <summary>
    /// Update global components per frame
    /// </summary>
    private void Update()
    {
        // Tick down our iap purchase request
        if(m_currentIAPPurchase != null)
        {
            // Time.deltaTime is scaled by Time.timeScale, so the timer stops while timeScale is 0.
            m_currentIAPPurchase.Timer -= Time.deltaTime;
            if( m_currentIAPPurchase.Timer <= 0.0f )
            {
                if(m_currentIAPPurchase.Callback != null)
                {
                    // Timeout is reported as a failure with no writer. Because the record is
                    // cleared next, a later store event for this purchase takes the unmatched
                    // path.
                    m_currentIAPPurchase.Callback.Invoke(false, null, m_currentIAPPurchase.Context);
                }

                ClearCurrentIAPPurchase();
            }
        }
    }


    private void ClearCurrentIAPPurchase()
    {
        // The blocker is hidden only if it is open, so this is safe to call after failure, timeout
        // or success.
        if (SonicDash.UI.OverlaySystem.Instance.IsOpen(SonicDash.UI.OverlayPageIdentifier.purchase_blocker))
        {
            SonicDash.UI.OverlaySystem.Instance.HidePage(SonicDash.UI.OverlayPageIdentifier.purchase_blocker);
        }

        m_currentIAPPurchase = null;
    }


    /// <summary>
    /// Attempt to purchase a product - show prompts if the player is short of funds
    /// </summary>
    /// <param name="productId"></param>
    /// <param name="priceIndex"></param>
    /// <param name="showFundsPrompt"></param>
    /// <param name="callback"></param>
    public void AttemptPurchase(string productId, int priceIndex, bool showFundsPrompt, OnPurchaseComplete callback)
    {
        var context = new PurchaseContext(productId);
        context.PromptWhenShortOfFunds = showFundsPrompt;
        context.PurchaseIndex = priceIndex;

        AttemptPurchase(context, callback);
    }

    /// <summary>
    /// Attempts to purchase a product, given the productId, optionally prompting the player to
    /// give more funds should they not have enough for the product
    /// </summary>
    public void AttemptPurchase(PurchaseContext context, OnPurchaseComplete callback)
    {
        //the entire transaction of purchasing a thing must be an original thing
        StartCoroutine(AttemptPurchaseCoroutine(context, callback));
    }
    #endregion

    #region CompletePurchase
    /// <summary>
    /// Attempt to purchase a product
    /// </summary>
    /// <param name="context"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    private System.Collections.IEnumerator AttemptPurchaseCoroutine(PurchaseContext context, OnPurchaseComplete callback)
    {
        //if we are not loaded, wait until we are...
        while (!m_loaded)
            yield return null;

        if (context.PayWithIncentivisedAd)
        {
            // The ad path is not awaited; its result arrives only through the callback once the ad
            // finishes.
            AttemptPurchaseWithAd(context, callback);
        }
        else
        {
            //now we need to wait for the purchase with currency coroutine to comlete
            yield return StartCoroutine(AttemptPurchaseWithCurrencyCoroutine(context, callback));
        }
    }

    /// <summary>
    /// Attempts to purchase something with an advert
    /// </summary>
    /// <param name="context"></param>
    /// <param name="callback"></param>
    private void AttemptPurchaseWithAd(PurchaseContext context, OnPurchaseComplete callback)
    {
        //get our product
        VendorProduct product = GetProduct(context.ProductID);
        if (product != null)
        {
            if(CanPurchaseWithIncentivisedAd())
            {
                Lorsalio.Ads.ShowRewarded(
                    delegate (bool success, string provider) {
                        if (success)
                        {
                            // The grant is deferred to a coroutine because it must wait for any
                            // active player state transaction.
                            StartCoroutine(CompleteIncentiviseAdPurchase(product, context.Quantity, context, callback, provider));
                        }
                        else
                        {
                            if(callback != null)
                            {
                                callback(false, null, context);
                            }
                        }
                    });
            }
            else if(callback != null)
            {
                callback(false, null, context);
            }
        }
    }

    /// <summary>
    /// Attempt to purchase a product using hard / soft currency
    /// </summary>
    /// <param name="context"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    private System.Collections.IEnumerator AttemptPurchaseWithCurrencyCoroutine(PurchaseContext context, OnPurchaseComplete callback)
    {
        //get our product
        VendorProduct product = GetProduct(context.ProductID);
        if (product != null)
        {
            //check the type
            if (product.PurchaseType == VendorProduct.ProductType.InGame)
            {
                //calculate the cost
                int cost;
                VendorProduct.ProductCost.Type type;
                product.CalculateCost(context, out cost, out type);
                // The unit cost is scaled by quantity before any balance check. For example, a
                // unit cost of 50 with quantity 3 gives 150.
                cost = cost * context.Quantity;

                //depending on the type
                if (type == VendorProduct.ProductCost.Type.RedStarRings)
                {              
                    //prompt the player to purchase more funds if they want them?
                    if (context.PromptWhenShortOfFunds && SonicDash.PlayerState.Instance.RedStarRings < cost)
                    {                 
                        // Shortfall = total cost - current balance. For example, a cost of 150
                        // with 100 red star rings gives 50, which is what a top-up product has to
                        // cover.
                        PromptForExtraFunds(
                            VendorProduct.ProductCost.Type.RedStarRings,
                            cost - SonicDash.PlayerState.Instance.RedStarRings,
                            context,
                            callback
                            );
                    }
                    else if (SonicDash.PlayerState.Instance.RedStarRings >= cost)
                    {
                        yield return StartCoroutine(CompleteRSRPurchase(product, cost, context, callback));
                    }
                }
                else if (type == VendorProduct.ProductCost.Type.GoldRings)
                {
                    //prompt the player to purchase more funds if they want them?
                    if (context.PromptWhenShortOfFunds && SonicDash.PlayerState.Instance.Rings < cost)
                    {
                        PromptForExtraFunds(
                            VendorProduct.ProductCost.Type.GoldRings,
                            cost - SonicDash.PlayerState.Instance.Rings,
                            context,
                            callback
                            );
                    }
                    else if (SonicDash.PlayerState.Instance.Rings >= cost)
                    {
                        yield return StartCoroutine(CompleteRingPurchase(product, cost, context, callback));
                    }             
                }
            }
            else
            {
                // check if the player has an internet connection
                if (ConnectionAvailableForIAP())
                {
                    SonicDash.UI.OverlaySystem.Instance.ShowPage(SonicDash.UI.OverlayPageIdentifier.purchase_blocker, 
                        (SonicDash.UI.OverlayPage OverlayPage) =>
                        {
                            // The record is created only once the blocker page has opened. The
                            // timer therefore starts while the screen is already blocked, and the
                            // store request goes out after that.
                            m_currentIAPPurchase = new IAPRecord();
                            m_currentIAPPurchase.Context = context;
                            m_currentIAPPurchase.Callback = callback;
                            // Random.Range with int arguments excludes int.MaxValue. The store
                            // echoes this value back with the content, and Event_ProvideContent
                            // compares it so that only this request's callback is used.
                            m_currentIAPPurchase.Identifier = UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString(); // unique identifier to ensure correct transaction is what we are waiting for
                            // Update counts this down and reports failure through the callback
                            // when it reaches zero.
                            m_currentIAPPurchase.Timer = m_maxTimeToHonourChainPurchasesAndBlock; // the time we will hold the purchase blocker for

                            SonicDash.Analytics.Telemetry.RequestNotChangeSessionOnPause = true; // we want to tell analytics we dont want to change session on pause - for this session, the iap panel covering screen will cause pause/immediately unpause event

                            Lorsalio.Store.RequestPayment(product.AppStoreID, context.Quantity, m_currentIAPPurchase.Identifier); // kick off the process
                        });
                }
                else
                {
                    // show error dialog
                    DialogGeneralInformation.DisplayProperties props = new DialogGeneralInformation.DisplayProperties();
                    props.m_titleID = Lorsalio.Localisation.LanguageStringIdentifier.IAP_ERROR_NO_INTERNET_TITLE;
                    props.m_informationLabelID = Lorsalio.Localisation.LanguageStringIdentifier.IAP_ERROR_NO_INTERNET_INFO;
                    props.m_negativeButtonEnabled = false;
                    props.m_closeButtonEnabled = false;
                    props.m_positiveButtonLabelID = Lorsalio.Localisation.LanguageStringIdentifier.ACTION_OK;
                    props.m_confirmationLabelID = Lorsalio.Localisation.LanguageStringIdentifier.None;
                    props.m_confirmationCallback =
                        delegate ()
                        {
                            if (callback != null)
                            {
                                callback(false, null, context);
                            }
                        };

                    // OK on the no-connection dialog reports failure to the caller. Nothing is
                    // sent to the store in this case.
                    SonicDash.UI.DialogGeneralInformationHelper.OpenDialogGeneralInformation(props, true);
                }
            }
        }      
    }

    
    /// <summary>
    /// Given a product, a cost, and a callback, complete it
    /// </summary>
    /// <param name="product"></param>
    /// <param name="cost"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    public System.Collections.IEnumerator CompleteRingPurchase(VendorProduct product, int cost, PurchaseContext context, OnPurchaseComplete callback)
    {
        //wait until there isn't a transaction ongoing
        while (SonicDash.PlayerStateWriter.TransationActive)
            yield return null;

        //begin the write of the players state
        using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("GoldRingVendorPurchase: " + product.ProductID))
        {
            //complete the content purchase, and if successful
            if (ProvideContent(product, context.Quantity, context, writer, Lorsalio.ProvideContentSource.Purchase, callback, "ShopPurchase"))
            {
                // Award total of rings - this means if an item overrides its inventory items, we deduct the right rings
                writer.PlayerState.AddRings(-cost);
                // Benefit-used telemetry is sent only when the spend actually happened.
                SonicDash.Analytics.Telemetry.A3_BenefitUsed(product, context.Quantity, context, "ShopPurchase");
            }
        }
    }

    /// <summary>
    /// Completes a red star ring purchase
    /// </summary>
    /// <param name="product"></param>
    /// <param name="cost"></param>
    /// <param name="context"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    public System.Collections.IEnumerator CompleteRSRPurchase(VendorProduct product, int cost, PurchaseContext context, OnPurchaseComplete callback)
    {
        //wait until there isn't a transaction ongoing
        while (SonicDash.PlayerStateWriter.TransationActive)
            yield return null;

        //begin the write of the players state
        using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("RSRVendorPurchase: " + product.ProductID))
        {
            //complete the content purchase, and if successful
            if (ProvideContent(product, context.Quantity, context, writer, Lorsalio.ProvideContentSource.Purchase, callback, "ShopPurchase"))
            {
                // Spend total rsr - this means if an item overrides its inventory items, we spend the right rsr
                writer.PlayerState.SpendRedStarRings(cost);
                SonicDash.Analytics.Telemetry.A3_BenefitUsed(product, context.Quantity, context, "ShopPurchase");
            }
        }
    }


    /// <summary>
    /// Complete a inapp purchase - add the benefits to the player state and call the callback
    /// </summary>
    /// <param name="product"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    private System.Collections.IEnumerator CompleteInAppPurchase(VendorProduct product, int quantity, PurchaseContext context, OnPurchaseComplete callback, CTNetTypes.IAPTransactionInfo iapData)
    {
        //wait until there isn't a transaction ongoing
        while (SonicDash.PlayerStateWriter.TransationActive)
            yield return null;

        //begin the write of the players state
        using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("IAPPurchase: " + product.ProductID))
        {
            // add the iap data to the writer
            writer.AttachIAPData(iapData);

            // The return value is ignored here. Content for a completed store payment is provided
            // whatever the callback returns.
            ProvideContent(product, quantity, context, writer, Lorsalio.ProvideContentSource.Purchase, callback, "IAP");

            // Increase the real money purchase stat
            SonicDash.PlayerStats.Instance.IncreaseStatBy(SonicDash.PlayerStats.GenericStat.RealMoneyPurchases, 1);

            // Context is null when the payment did not match the pending IAP record, for example
            // when it arrived after the timer had expired.
            bool auto = false;
            if(context != null)
            {
                auto = context.IsAutoSuggestedPurchase;
            }

            // The confirmation page is shown for every completed store payment, including ones
            // with no matching record.
            SonicDash.UI.DialogSystem.Instance.ShowPage(SonicDash.UI.DialogPageIdentifier.purchase_confirmed, null, null);
            SonicDash.Analytics.Telemetry.A5_InAppPurchaseCompleted(iapData, auto);
        }
    }

    /// <summary>
    /// Complete an incentivised ad purchase - add the benefits to the player state and call the callback
    /// </summary>
    /// <param name="product"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    private System.Collections.IEnumerator CompleteIncentiviseAdPurchase(VendorProduct product, int quantity, PurchaseContext context, OnPurchaseComplete callback, string provider)
    {
        //wait until there isn't a transaction ongoing
        while (SonicDash.PlayerStateWriter.TransationActive)
            yield return null;

        //begin the write of the players state
        using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("IncentiviseAdPurchase: " + product.ProductID))
        {
            SonicDash.Analytics.Telemetry.A12_IncentivisedAdRewarded(product, quantity, provider);
            // Ad purchases use the Reward source, so any red star rings they grant are counted as
            // free rather than purchased.
            ProvideContent(product, quantity, context, writer, Lorsalio.ProvideContentSource.Reward, callback, "IncentivisedAd");
        }
    }
    #endregion

    #region ProvideContent
    /// <summary>
    /// Provides the content for a product
    /// </summary>
    /// <param name="product"></param>
    /// <param name="quantity"></param>
    /// <param name="writer"></param>
    /// <returns></returns>
    private bool ProvideContent(VendorProduct product, int quantity, VendorContext context, SonicDash.PlayerStateWriter writer, Lorsalio.ProvideContentSource source, OnPurchaseComplete callback, string benefitSource)
    {
        for (int i = 0; i < product.InventoryItems.Length; i++)
        {
            VendorProduct.ProductItem item = product.InventoryItems[i];

            //character purchase?
            if (product.Category == VendorProduct.ProductCategory.Character)
            {
                //set the metadata to indicate the type of character been awarded
                SonicDash.Constants.CharacterDefines.Type characterType = SonicDash.Constants.CharacterDefines.GetCharacterTypeFromString(item.InventoryId);
                if (context != null)
                {
                    context.Metadata = characterType;
                }

                //unlock it
                SonicDash.Inventory.CharacterUnLocks.Instance.UnLock(characterType, writer);
            }
            else if (item.InventoryId == ProductItems.RedStarRingsItemName)
            {
                if (source == Lorsalio.ProvideContentSource.Purchase)
                {
                    writer.PlayerState.AddPurchasedRedStarRings(item.Quantity * quantity);
                }
                else
                {
                    writer.PlayerState.AddFreeRedStarRings(item.Quantity * quantity);
                }
               
            }
            else if (item.InventoryId == ProductItems.GoldRingsItemName)
            {
                writer.PlayerState.AddRings(item.Quantity * quantity);
            }
            else if (item.InventoryId == ProductItems.SpriteItemName || item.InventoryId == ProductItems.SpecificSpriteItemName)
            {                       
                SonicDash.Sprites.SpriteInstance instance = null;

                if (item.InventoryId == ProductItems.SpecificSpriteItemName)
                {
                    // For SpecificSprite items the quantity argument carries the sprite's unique
                    // ID, not a count. If no sprite matches that ID, instance stays null and
                    // nothing is granted for this item.
                    SonicDash.Sprites.Sprite sprite = SonicDash.Sprites.SpriteDatabase.Instance.GetSpriteByUniqueId(quantity); //quantity == uniqueId if specific!!!
                    if (sprite != null)
                    {
                        instance = SonicDash.Inventory.SpriteInventory.Instance.CreateSpriteInstance(sprite.Definition);
                    }
                }
                else if (context != null && context.Metadata != null)
                {
                    // A sprite based box results in a sprite instance created from within for guarenteed consistency
                    // rather than having an IAB report the same sprite as another
                    instance = (SonicDash.Sprites.SpriteInstance)context.Metadata;
                }
                else if (product.ProductID == ProductNames.DurableSpriteProductName)
                {
                    SonicDash.Sprites.DurableSprite.Level gemLevel;
                    // Here quantity selects the gem level, not a count. -1 picks a random level;
                    // Random.Range with int arguments excludes the upper bound, so the result is 0
                    // to 13. Any other value is cast straight to DurableSprite.Level without a
                    // range check.
                    if (quantity == -1 )
                    {
                        // -1 means random level of gem
                        gemLevel = (SonicDash.Sprites.DurableSprite.Level)UnityEngine.Random.Range(0, 14);
                    }
                    else
                    {
                        gemLevel = (SonicDash.Sprites.DurableSprite.Level)quantity; //they can choose the level
                    }

                    instance = SonicDash.Inventory.SpriteInventory.Instance.CreateRandomDurableSpriteInstance(gemLevel);
                }
                else if (product.ProductID == ProductNames.ConsumeableProductName)
                {
                    int consumeableLevel = quantity;
                    // Quantity doubles as the consumable level; -1 asks the inventory for a
                    // consumable of any level.
                    if (consumeableLevel == -1)
                    {
                        instance = SonicDash.Inventory.SpriteInventory.Instance.CreateRandomConsumableSpriteInstance();
                    }
                    else
                    {
                        instance = SonicDash.Inventory.SpriteInventory.Instance.CreateRandomConsumableSpriteInstance(consumeableLevel);
                    }
                }
                else
                {
                    instance = SonicDash.Inventory.SpriteInventory.Instance.CreateRandomSpriteInstance();
                }

                if (instance != null)
                {
                    SonicDash.Analytics.Telemetry.A19_SpriteGranted(instance, benefitSource);

                    if (context != null)
                    {
                        // Metadata is overwritten with the granted instance so the callback can
                        // read which sprite was given. With several sprite items, only the last
                        // one remains.
                        context.Metadata = instance; // pass the sprite instance back up to the callback
                    }

                    SonicDash.Inventory.SpriteInventory.Instance.Add(instance, writer);
                }
            }
            // VIP Mode purchase
            else if (item.InventoryId == ProductItems.VIPModeItemName)
            {
                // turns on VIP mode based on the quantity of days applied
                SonicDash.Vip.VipManager.Instance.PurchaseVipMode(item.Quantity * quantity, writer);
            }
            // Tickets purchase
            else if(item.InventoryId == ProductItems.TicketsItemName)
            {
                writer.PlayerState.AddTickets(item.Quantity * quantity);
            }
            // prize box
            else if (item.InventoryId == ProductItems.PrizeBoxItemName)
            {
                // Prize boxes take the raw quantity rather than item.Quantity * quantity, unlike
                // the other item types.
                SonicDash.Inventory.PrizeBoxManager.Instance.AwardPrizeBox(product.ProductID, writer, quantity, false /*dont add to unopened */);
            }
            //XP purchase
            else if (item.InventoryId == ProductItems.XPItemName)
            {
                writer.PlayerState.AddXP(item.Quantity * quantity);
            }
            ///what other type of product purchase could be supported?
            ///just add it to the stack of what the player has...
            else
            {
                // Unrecognised item IDs fall through to the generic inventory under their own ID,
                // so a misspelt ID still succeeds and lands here.
                writer.PlayerState.AddToInventory(item.InventoryId, (item.Quantity * quantity));
            }
        }

        //dont analytic this event for a PrizeBox - we send a different event for that when the user opens it
        if (product.Category != VendorProduct.ProductCategory.PrizeBox)
        {
            SonicDash.Analytics.Telemetry.A2_BenefitGranted(product, quantity, context, source, benefitSource);
        }

        //do we have a callback?
        if (callback != null)
        {
            //return user code... to know if it should do the commit or not
            return callback(true, writer, context);
        }

        //we succeeded - lets commit writer changes
        return true;
    }


    /// <summary>
    /// Will the vendor try to load the specified context - if so, provide a callback
    /// </summary>
    /// <param name="product"></param>
    /// <param name="quantity"></param>
    /// <param name="writer"></param>
    /// <param name="callback"></param>
    /// <param name="source"></param>
    /// <returns></returns>
    public bool RewardContent(RewardContext context, SonicDash.PlayerStateWriter writer, OnPurchaseComplete callback, string benefitsource)
    {
        VendorProduct product = GetProduct(context.ProductID);
        // An unknown product returns false without invoking the callback.
        if (product == null)
        {
            return false;
        }

        // The reward quantity carries the same special meanings as for purchases, such as a sprite
        // ID or a level.
        return ProvideContent(product, context.Quantity, context, writer, Lorsalio.ProvideContentSource.Reward, callback, benefitsource);
    }
    #endregion

    #region Prompt For Funds
    private VendorProduct FindProductForShortfall(string inventoryID, int shortfall)
    {
        //potential different products that provide the "inventoryID" based on the shortfall supplied
        List<VendorProduct> potentials = new List<VendorProduct>();

        //for each of our available products
        foreach(var monKVP in m_products)
        {
            VendorProduct product = monKVP.Value;

            //not suitable if i dont want to consider it when short of funds
            if(!product.ConsiderWhenShortOfFunds)
            {
                continue;
            }

            //is it a suitable product
            if(!product.ContainsItems(inventoryID, shortfall))
            {
                continue;
            }

            //consider it
            potentials.Add(product);
        }

        // Now sort the list so that the smallest datum that exceeds the shortfall is at the top
        potentials.Sort((VendorProduct p1, VendorProduct p2) => {
            int q1 = p1.GetQuantityOfItem(inventoryID);
            int q2 = p2.GetQuantityOfItem(inventoryID);

            // What we are after is in ascending order:
            //p1 > p2: positive: 230 - 120 = 110
            //p1 < p2: negative: 120 - 230 = -110
            int result = q1 - q2;
            return result;
        });

        // If we have loads, return the one at top of list
        if (potentials.Count > 0)
        {
            return potentials[0];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Prompt the player to provide more funds
    /// </summary>
    /// <param name="type">The type of funds we are short of</param>
    /// <param name="shortfall">The amount of funds we are short of</param>
    /// <param name="context">The current purchase context</param>
    /// <param name="callback">The current purchase callback</param>
    /// <returns></returns>
    private void PromptForExtraFunds(VendorProduct.ProductCost.Type type, int shortfall, PurchaseContext context, OnPurchaseComplete callback)
    {
        // Only GoldRings maps to the gold ring item; every other cost type looks for red star ring
        // products.
        VendorProduct ourProduct = FindProductForShortfall((type == VendorProduct.ProductCost.Type.GoldRings) ? ProductItems.GoldRingsItemName : ProductItems.RedStarRingsItemName, shortfall);
        if(ourProduct != null)
        {
            //prompt the user
            SonicDash.UI.DialogSystem.Instance.EnqueuePageAfterCurrent(
                SonicDash.UI.DialogPageIdentifier.currency_shortfall, 
                null, 
                delegate(SonicDash.UI.DialogPage page)
                {
                    var dialog = (SonicDash.UI.CurrencyShortfallDialog)page;

                    //set the purchase, and when done, retry the given purchase
                    dialog.SetPurchase(
                        ourProduct, 
                        delegate(bool success)
                        {
                            if(success)
                            {
                                // A successful top-up restarts the whole purchase. It waits for
                                // load again and recalculates cost against the new balance, so it
                                // may prompt again if the balance is still short.
                                AttemptPurchase(context, callback);
                            }
                            else
                            {
                                if(callback != null)
                                {
                                    callback(false, null, context);
                                }
                            }
                        }
                    );
                }
                );
        }
        else
        {
            // With no suitable top-up product the purchase fails at once, without a dialog.
            if (callback != null)
            {
                callback(false, null, context);
            }
        }
    }
    #endregion

    #region Event Handling
    /// <summary>
    /// Called from Store, upon success of a transaction
    /// </summary>
    /// <param name="appstoreId"></param>
    /// <param name="quantity"></param>
    /// <param name="source"></param>
    /// <param name="identifier"></param>
    /// <param name="transactionId"></param>
    /// <param name="receiptData"></param>
    /// <param name="price"></param>
    /// <param name="currency"></param>
    /// <param name="timeStamp"></param>
    /// <param name="signature"></param>
    private void Event_ProvideContent(string appstoreId, int quantity, Lorsalio.ProvideContentSource source, string identifier, string transactionId, string receiptData, string price, string currency, long timeStamp, string signature)
    {
        // Get product and check it exists
        VendorProduct product = GetProductFromAppStoreID(appstoreId);
        // Store events for IDs with no matching product are dropped.
        if (product == null)
        {
            return;
        }

        // If its a purchase, it will be with real money - build a context data structure and track the iap purchase
        if (source == Lorsalio.ProvideContentSource.Purchase)
        {
            CTNetTypes.IAPTransactionInfo iapData = new CTNetTypes.IAPTransactionInfo();
            iapData.DeviceId = AlleLor.Utils.GetDeviceId();
            iapData.IapPrice = price;
            iapData.IapCurrency = currency;
            iapData.Device = SystemInfo.deviceModel;
            iapData.PurchaseTimestamp = timeStamp;
            iapData.Platform = ServerDispatch.GetPlatform(); //this is easier to get
            iapData.TransactionId = transactionId;
            iapData.ProductId = appstoreId;
            iapData.Receipt = receiptData;
            iapData.Signature = signature;
            iapData.UserData = string.Empty; // currently nothing to send here

            // this data will be sent with every packet to the sever
            iapData.ClientVersion = "1.4.0";
            iapData.OsVersion = AlleLor.Utils.GetDeviceOS();
            iapData.Locale = AlleLor.Utils.GetDeviceLocale();

            // do we have a matching IAP record
            if(m_currentIAPPurchase != null && identifier == m_currentIAPPurchase.Identifier)
            {
                // Context and callback are passed as arguments before the record is cleared, so
                // the coroutine keeps them after the field is set to null.
                StartCoroutine(CompleteInAppPurchase(product, quantity, m_currentIAPPurchase.Context, m_currentIAPPurchase.Callback, iapData));
                // Clearing also hides the purchase blocker, and it stops the timer from reporting
                // a failure for a purchase that succeeded.
                ClearCurrentIAPPurchase();
            }
            else
            {
                StartCoroutine(CompleteInAppPurchase(product, quantity, null, null, iapData));
            }
        }
    }

    /// <summary>
    /// Called from Store, upon failure of a transaction
    /// </summary>
    /// <param name="appstoreId"></param>
    /// <param name="errorCode"></param>
    private void Event_PaymentFailed(string appstoreId, Lorsalio.PaymentErrorCode errorCode)
    {
        // find our matching IAP
        if (m_currentIAPPurchase != null)
        {
            // A failure is acted on only if its store ID belongs to the pending purchase.
            // Otherwise the pending record and its timer carry on.
            VendorProduct product = GetProduct(m_currentIAPPurchase.Context.ProductID);
            if (product != null && product.AppStoreID == appstoreId)
            {
                // Hide the purchase blocker
                if (SonicDash.UI.OverlaySystem.Instance.IsOpen(SonicDash.UI.OverlayPageIdentifier.purchase_blocker))
                {
                    SonicDash.UI.OverlaySystem.Instance.HidePage(SonicDash.UI.OverlayPageIdentifier.purchase_blocker);
                }

                // show error dialog
                DialogGeneralInformation.DisplayProperties props = new DialogGeneralInformation.DisplayProperties();
                // ClearCurrentIAPPurchase nulls the field, so the dialog callback has to use this
                // local copy.
                IAPRecord currentRecord = m_currentIAPPurchase; // cache for closure
                ClearCurrentIAPPurchase(); // we can clear out now to ensure another message does nothing but also keep our current record
                props.m_negativeButtonEnabled = false;
                props.m_closeButtonEnabled = false;
                props.m_positiveButtonLabelID = Lorsalio.Localisation.LanguageStringIdentifier.ACTION_OK;
                props.m_confirmationLabelID = Lorsalio.Localisation.LanguageStringIdentifier.None;
                props.m_confirmationCallback =
                    delegate ()
                    {
                        if (currentRecord.Callback != null)
                        {
                            currentRecord.Callback(false, null, currentRecord.Context);
                        }
                    };

                ConfigureErrorMessage(errorCode, ref props);
                SonicDash.UI.DialogGeneralInformationHelper.OpenDialogGeneralInformation(props, true);
            }
        }
    }

    private void ConfigureErrorMessage(Lorsalio.PaymentErrorCode errorCode, ref DialogGeneralInformation.DisplayProperties props)
    {
        // Error codes not listed here leave the title and information IDs as the DisplayProperties
        // defaults.
        switch (errorCode)
        {
            case Lorsalio.PaymentErrorCode.ClientInvalid:
            case Lorsalio.PaymentErrorCode.PaymentCancelled:
            case Lorsalio.PaymentErrorCode.PaymentInvalid:
            case Lorsalio.PaymentErrorCode.PaymentNotAllowed:
            case Lorsalio.PaymentErrorCode.InvalidReceipt:
            case Lorsalio.PaymentErrorCode.UnverifiedReceipt:
                props.m_titleID = Lorsalio.Localisation.LanguageStringIdentifier.IAP_ERROR_PAYMENT_TITLE;
                props.m_informationLabelID = Lorsalio.Localisation.LanguageStringIdentifier.IAP_ERROR_PAYMENT_INFO;
                break;

            case Lorsalio.PaymentErrorCode.HaveReachedSpendingLimit:
                props.m_titleID = Lorsalio.Localisation.LanguageStringIdentifier.IAP_ERROR_REACHED_SPENDING_LIMIT_TITLE;
                props.m_informationLabelID = Lorsalio.Localisation.LanguageStringIdentifier.IAP_ERROR_REACHED_SPENDING_LIMIT_INFO;
                break;

            case Lorsalio.PaymentErrorCode.Unknown:
                props.m_titleID = Lorsalio.Localisation.LanguageStringIdentifier.IAP_ERROR_UNKNOWN_TITLE;
                props.m_informationLabelID = Lorsalio.Localisation.LanguageStringIdentifier.IAP_ERROR_UNKNOWN_INFO;
                break;
        }
    }

    private bool ConnectionAvailableForIAP()
    {
        // This only checks that a network route exists; it does not tell whether the store itself
        // will respond.
        return (Application.internetReachability != NetworkReachability.NotReachable);
    }
    #endregion
}
