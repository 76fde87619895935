using System;
using System.IO;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Sprites;
using SonicDash.SpriteBehaviour;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The managers a profile needs, a vendor, a sprite database of one durable sprite (dash bar
    /// fill x1.5, x2, x3 by level) and one consumable (two free revives), and a new profile.
    /// </summary>
    public static class SpriteTestScene
    {
        public const string Durable = "DashSprite";
        public const string Consumable = "ReviveSprite";

        public static GameObject Managers { get; private set; }
        public static GameObject Vendor { get; private set; }

        public static void Build(Action extra = null, bool loadProfile = true)
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "sprite-tests-" + Guid.NewGuid().ToString("N"));
            EngineHost.Build(() =>
            {
                Managers = new GameObject("Managers");
                Managers.AddComponent<PlayerStateManager>();
                Managers.AddComponent<PlayerStats>();
                Managers.AddComponent<FTUEManager>();
                Managers.AddComponent<SpriteInventory>();
                Managers.AddComponent<PrizeManager>();
                Managers.AddComponent<InboxManager>();
                Managers.AddComponent<SonicDash.Analytics.Telemetry>();
                Managers.AddComponent<CharacterAbilityLevels>();
                Managers.AddComponent<ServerDispatchEvents>();
                Managers.AddComponent<SonicDash.UI.MenuBloomTransition>();
                Managers.AddComponent<AndroidBackButtonManager>();
                UITestScene.BuildLanguage();
                Vendor = new GameObject("Vendor");
                Vendor.AddComponent<Vendor>();
                BuildDatabase();
                if (extra != null)
                {
                    extra();
                }
            });
            EngineHost.Step();
            if (loadProfile)
            {
                HLPropertyStore.Load();
            }
        }

        public static GameObject BuildDatabase()
        {
            GameObject database = new GameObject("SpriteDatabase");
            database.AddComponent<SpriteDatabase>();
            AddSprite<DurableSprite, DashBarFillBehaviour>(database, Durable, 1, 1.5f, 2f, 3f);
            AddSprite<ConsumableSprite, FreeReviveBehaviour>(database, Consumable, 2, 2f);
            return database;
        }

        public static T AddSprite<T, B>(GameObject database, string name, int uniqueId, params float[] values) where T : SonicDash.Sprites.Sprite where B : BaseSpriteBehaviour
        {
            GameObject spriteObject = new GameObject(name);
            spriteObject.transform.SetParent(database.transform);
            T sprite = spriteObject.AddComponent<T>();
            UITestScene.Set(sprite, "m_uniqueId", uniqueId);
            UITestScene.Set(spriteObject.AddComponent<B>(), "m_valuePerLevel", values);
            return sprite;
        }

        /// <summary>A free product of the vendor, giving these (inventory id, quantity) items.</summary>
        public static VendorProduct AddProduct(string id, VendorProduct.ProductCategory category, params object[] items)
        {
            GameObject productObject = new GameObject(id);
            productObject.transform.SetParent(Vendor.transform);
            VendorProduct product = productObject.AddComponent<VendorProduct>();
            UITestScene.Set(product, "m_id", id);
            UITestScene.Set(product, "m_productCategory", category);
            VendorProduct.ProductItem[] productItems = new VendorProduct.ProductItem[items.Length / 2];
            for (int i = 0; i < productItems.Length; i++)
            {
                productItems[i] = new VendorProduct.ProductItem();
                UITestScene.Set(productItems[i], "m_inventoryId", items[2 * i]);
                UITestScene.Set(productItems[i], "m_quantity", items[2 * i + 1]);
            }
            UITestScene.Set(product, "m_items", productItems);
            return product;
        }

        /// <summary>A page object as a page scene holds it, registered under this identifier once started.</summary>
        public static T Page<T>(string identifier) where T : SonicDash.UI.GuiPage
        {
            GameObject pageObject = new GameObject(identifier);
            pageObject.AddComponent<CanvasGroup>();
            T page = pageObject.AddComponent<T>();
            page.Identifier = identifier;
            return page;
        }

        /// <summary>A text for a page field to show in.</summary>
        public static SonicDash.UI.PropertyReference Text(GameObject page, out UnityEngine.UI.Text text)
        {
            text = new GameObject("Text").AddComponent<UnityEngine.UI.Text>();
            text.transform.SetParent(page.transform);
            return new SonicDash.UI.PropertyReference(text, "text");
        }

        /// <summary>Closes the dialogs left open, as the dialog system outlives a test's scene.</summary>
        public static void CloseDialogs()
        {
            SonicDash.UI.DialogSystem.Instance.CloseAllPages();
            EngineHost.RunUntil(() => SonicDash.UI.DialogSystem.Instance.Empty && !SonicDash.UI.DialogSystem.Instance.IsTransitioning, 5f);
        }

        public static SpriteDefinition Definition(string name)
        {
            return SpriteDatabase.Instance.GetSprite(new SpriteDefinition(name == Durable ? SonicDash.Constants.SpriteDefines.SpriteType.Durable : SonicDash.Constants.SpriteDefines.SpriteType.Consumable, name)).Definition;
        }

        /// <summary>Adds a sprite of this name to the inventory and equips it in an unlocked slot.</summary>
        public static SpriteInstance Equip(string name, int slot)
        {
            SpriteInstance sprite = SpriteInventory.Instance.CreateSpriteInstance(Definition(name));
            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                SpriteInventory.Instance.Add(sprite, writer);
                writer.PlayerState.SetSpriteSlotUnlocked(slot, true);
                int[] slots = (int[])PlayerState.Instance.SpriteSlots.Clone();
                slots[slot] = SpriteInventory.Instance.GetNumSprites() - 1;
                SpriteInventory.Instance.SetSpriteSlots(slots, writer);
            }
            return sprite;
        }
    }
}
