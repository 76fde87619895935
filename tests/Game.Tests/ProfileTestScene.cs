using System;
using System.IO;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Progress;
using SonicDash.Vip;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The profile's managers and the vendor's products as a boot scene holds them, over a save
    /// folder of its own.
    /// </summary>
    public static class ProfileTestScene
    {
        /// <summary>Points the save file at a fresh folder.</summary>
        public static void NewSaveFolder()
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "profile-tests-" + Guid.NewGuid().ToString("N"));
            HLPropertyStore.Key = "PROPERTY_STORE_KEY";
        }

        public static string SaveFile
        {
            get { return Path.Combine(Application.persistentDataPath, HLPropertyStore.Key); }
        }

        /// <summary>
        /// Builds the managers, lets them start, and loads the save file as EntryPoint does at boot.
        /// </summary>
        public static GameObject Boot(Action<GameObject> addProducts = null)
        {
            GameObject vendor = null;
            EngineHost.Build(() =>
            {
                GameObject managers = new GameObject("Managers");
                managers.AddComponent<PlayerStateManager>();
                managers.AddComponent<SonicDash.Player.CharacterInformationController>();
                managers.AddComponent<AndroidBackButtonManager>();
                managers.AddComponent<PlayerStats>();
                managers.AddComponent<FTUEManager>();
                managers.AddComponent<GlobalSettings>();
                managers.AddComponent<CharacterUnLocks>();
                managers.AddComponent<TicketManager>();
                managers.AddComponent<VipManager>();
                managers.AddComponent<InboxManager>();
                managers.AddComponent<PrizeManager>();
                ProgressLadderManager ladder = new GameObject("Ladder").AddComponent<ProgressLadderManager>();
                UITestScene.Set(ladder, "m_progressLadderItemList", new System.Collections.Generic.List<ProgressLadderItem>
                {
                    new ProgressLadderItem { m_xpThreshold = 0, m_levelMultiplier = 1 },
                    new ProgressLadderItem { m_xpThreshold = 1000, m_levelMultiplier = 1 },
                    new ProgressLadderItem { m_xpThreshold = 4000, m_levelMultiplier = 1 },
                });
                new GameObject("PrizeBoxes").AddComponent<PrizeBoxManager>();
                vendor = new GameObject("Vendor");
                vendor.AddComponent<Vendor>();
                Product(vendor, "GoldRing", VendorProduct.ProductCategory.GoldRing, "GoldRings", 1, VendorProduct.ProductCost.Type.GoldRings, 0);
                Product(vendor, "RedStarRing", VendorProduct.ProductCategory.RedRing, "RedStarRings", 1, VendorProduct.ProductCost.Type.RedStarRings, 0);
                if (addProducts != null)
                {
                    addProducts(vendor);
                }
            });
            EngineHost.Step();
            HLPropertyStore.Load();
            return vendor;
        }

        /// <summary>An in-game product giving one inventory item for one price (none when negative).</summary>
        public static VendorProduct Product(GameObject vendor, string id, VendorProduct.ProductCategory category, string item, int quantity,
            VendorProduct.ProductCost.Type costType, int cost, bool considerWhenShort = false, string appStoreId = null)
        {
            GameObject productObject = new GameObject(id);
            productObject.transform.parent = vendor.transform;
            VendorProduct product = productObject.AddComponent<VendorProduct>();
            VendorProduct.ProductItem productItem = new VendorProduct.ProductItem();
            UITestScene.Set(productItem, "m_inventoryId", item);
            UITestScene.Set(productItem, "m_quantity", quantity);
            VendorProduct.ProductCost productCost = new VendorProduct.ProductCost { m_type = costType, m_cost = cost };
            UITestScene.Set(product, "m_id", id);
            UITestScene.Set(product, "m_productCategory", category);
            UITestScene.Set(product, "m_items", new[] { productItem });
            UITestScene.Set(product, "m_cost", cost < 0 ? new VendorProduct.ProductCost[0] : new[] { productCost });
            UITestScene.Set(product, "m_considerWhenShortOfFunds", considerWhenShort);
            if (appStoreId != null)
            {
                UITestScene.Set(product, "m_productType", VendorProduct.ProductType.InAppPurchase);
                UITestScene.Set(product, "m_appStoreId", appStoreId);
            }
            return product;
        }

        public static Reward Reward(GameObject holder, string productId, int quantity)
        {
            Reward reward = holder.AddComponent<Reward>();
            UITestScene.Set(reward, "m_productID", productId);
            UITestScene.Set(reward, "m_rewardInteger", quantity);
            return reward;
        }

        /// <summary>Two days of login bonus: gold rings, then red star rings.</summary>
        public static void DailyBonuses(GameObject vendor)
        {
            new GameObject("DailyBonus").AddComponent<SonicDash.Player.DailyLoginBonusManager>();
            Reward(new GameObject("Day_1"), "GoldRing", 100).gameObject.AddComponent<DailyLoginBonus>();
            Reward(new GameObject("Day_2"), "RedStarRing", 2).gameObject.AddComponent<DailyLoginBonus>();
        }

        /// <summary>Empties the dialog stack, which outlives the scene.</summary>
        public static void ResetDialogs()
        {
            SonicDash.UI.DialogSystem dialogs = SonicDash.UI.DialogSystem.Instance;
            foreach (string field in new[] { "m_pageQueue", "m_pending" })
            {
                System.Reflection.FieldInfo info = dialogs.GetType().BaseType.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                info.FieldType.GetMethod("Clear").Invoke(info.GetValue(dialogs), null);
            }
            UITestScene.Set(dialogs, "m_state", SonicDash.UI.DialogSystem.State.Empty);
        }

        /// <summary>A red star ring pack sold for real money, with the purchase blocker and error dialog.</summary>
        public static void RealMoneyStore(GameObject vendor)
        {
            Product(vendor, "RSRPack", VendorProduct.ProductCategory.RedRing, "RedStarRings", 50, VendorProduct.ProductCost.Type.GoldRings, 0, false, "rsr.pack");
            Page<SonicDash.UI.OverlayPage>("purchase_blocker");
            Page<SonicDash.UI.DialogPage>("general_information").gameObject.AddComponent<DialogGeneralInformation>();
        }

        /// <summary>A page of the game's page system, as its scene would hold it.</summary>
        public static T Page<T>(string identifier) where T : SonicDash.UI.GuiPage
        {
            T page = new GameObject(identifier).AddComponent<T>();
            UITestScene.Set(page, "m_identifier", identifier);
            return page;
        }

        public static object Get(object target, string field)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                System.Reflection.FieldInfo info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (info != null)
                {
                    return info.GetValue(target);
                }
            }
            return null;
        }

        /// <summary>Changes the profile in one transaction, as the game's writers do.</summary>
        public static void Write(Action<PlayerState.EditablePlayerState> change)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                change(writer.PlayerState);
            }
        }
    }
}
