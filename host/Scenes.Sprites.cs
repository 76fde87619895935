using Lorsalio.Localisation;
using SonicDash.FTUE;
using SonicDash.SpriteBehaviour;
using SonicDash.Sprites;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The sprites: the database's sprites with their effects, the sprite products, the sprite
    /// pages and dialogs, and the landing page's ways into them.
    /// </summary>
    public static partial class Scenes
    {
        public const string DashSprite = "DashSprite";
        public const string RingSprite = "RingSprite";
        public const string ScoreSprite = "ScoreSprite";
        public const string ReviveSprite = "ReviveSprite";
        public const string SpriteBox = "SpriteBox";

        /// <summary>
        /// The sprites scene's sprites: three durable ones (dash fill, rings, score multiplier;
        /// each evolves at its third level) and a consumable one (a free revive). Drops hand out
        /// the dash and revive sprites; the rings and score sprites come only as given prizes.
        /// </summary>
        public static void SpriteDatabaseContent(GameObject database)
        {
            AddSprite<DurableSprite, DashBarFillBehaviour>(database, DashSprite, 1, LanguageStringIdentifier.SPRITE_NAME_DASH_FILL, LanguageStringIdentifier.SPRITE_ABILITY_DASH_FILL, 1.5f, 2f, 2.5f, 3f);
            Set(AddSprite<DurableSprite, RingMultiplierBehaviour>(database, RingSprite, 2, LanguageStringIdentifier.SPRITE_NAME_DOUBLE_RINGS, LanguageStringIdentifier.SPRITE_ABILITY_DOUBLE_RINGS, 2f, 3f, 4f), "m_enabledInGame", false);
            Set(AddSprite<DurableSprite, GlobalMultiplierBehaviour>(database, ScoreSprite, 3, LanguageStringIdentifier.SPRITE_NAME_INCREASE_GLOBAL_MULTIPLIER_1, LanguageStringIdentifier.SPRITE_ABILITY_INCREASE_GLOBAL_MULTIPLIER_1, 0.5f, 1f, 1.5f), "m_enabledInGame", false);
            AddSprite<ConsumableSprite, FreeReviveBehaviour>(database, ReviveSprite, 4, LanguageStringIdentifier.SPRITE_NAME_EXTRA_REVIVE, LanguageStringIdentifier.SPRITE_ABILITY_EXTRA_REVIVE, 1f);
        }

        /// <summary>A sprite under the database with its effect (values by level) and its UI data.</summary>
        public static T AddSprite<T, B>(GameObject database, string name, int uniqueId, LanguageStringIdentifier nameId, LanguageStringIdentifier abilityId, params float[] values) where T : SonicDash.Sprites.Sprite where B : BaseSpriteBehaviour
        {
            GameObject go = Child(database, name);
            T sprite = go.AddComponent<T>();
            Set(sprite, "m_uniqueId", uniqueId);
            Set(sprite, "m_nameStringIdentifier", nameId);
            Set(sprite, "m_abilityStringIdentifier", abilityId);
            if (sprite is DurableSprite)
            {
                Set(sprite, "m_evolveToTeenLevel", DurableSprite.Level.Level2);
            }
            Set(go.AddComponent<B>(), "m_valuePerLevel", values);
            go.AddComponent<SpriteUIData>();
            return sprite;
        }

        /// <summary>
        /// The sprite products: a sprite drop (a sprite at random), a given sprite (the quantity is
        /// its id), the upgrade priced in gold rings by the sprite's level, the two slots to buy
        /// with red star rings and a prize box holding a sprite drop.
        /// </summary>
        public static void SpriteProducts(GameObject vendor)
        {
            Product(vendor, Vendor.ProductNames.SpriteDropProductName, VendorProduct.ProductCategory.Sprite, Vendor.ProductItems.SpriteItemName, 1, VendorProduct.ProductCost.Type.GoldRings);
            Product(vendor, Vendor.ProductNames.SpecificSpriteProductName, VendorProduct.ProductCategory.Sprite, Vendor.ProductItems.SpecificSpriteItemName, 1, VendorProduct.ProductCost.Type.GoldRings);
            Product(vendor, "SpriteUpgrade", VendorProduct.ProductCategory.InGameProduct, null, 0, VendorProduct.ProductCost.Type.GoldRings, 5, 10, 20, 40, 60, 80, 100, 150, 200, 250, 300, 400, 500);
            Product(vendor, "SpriteRosterSlot", VendorProduct.ProductCategory.InGameProduct, null, 0, VendorProduct.ProductCost.Type.RedStarRings, 5, 10);
            Product(vendor, SpriteBox, VendorProduct.ProductCategory.PrizeBox, Vendor.ProductItems.PrizeBoxItemName, 1, VendorProduct.ProductCost.Type.GoldRings);
        }

        /// <summary>The prize box a level of the ladder pays: a sprite drop.</summary>
        public static void SpritePrizeBoxes(GameObject prizes)
        {
            AddPrizeBox(prizes, SpriteBox, Vendor.ProductNames.SpriteDropProductName, 1);
        }

        /// <summary>
        /// The landing page's sprite slots open the sprite page and its XP bar the ladder; its play
        /// button moves the run tutorials on, its inbox button the first prize's.
        /// </summary>
        static void SpritesLanding(GameObject page)
        {
            OpenPage(page, "Ladder", MenuPageIdentifier.progressLadder);
            for (int slot = 0; slot < 3; slot++)
            {
                OpenPage(page.transform.Find("Sprite slot " + slot).gameObject, "SpriteSlot" + slot, MenuPageIdentifier.sprite_select);
            }
            Button play = page.transform.Find("Play").GetComponent<Button>();
            foreach (FTUEManager.Phase phase in new[] { FTUEManager.Phase.FTUE_Start, FTUEManager.Phase.FTUE_Run_With_Second_Character, FTUEManager.Phase.FTUE_Run_With_Sprite })
            {
                play.onClick.AddPersistentListener(Sequence(page, phase), "Complete");
            }
            // The first prize waits in the inbox.
            page.transform.Find("Inbox").GetComponent<Button>().onClick.AddPersistentListener(Sequence(page, FTUEManager.Phase.FTUE_Inbox_First_Prize), "Complete");
        }

        /// <summary>
        /// A tutorial sequence for the phase, which completes the phase when the scene calls its
        /// Complete (its steps are the art's).
        /// </summary>
        static FTUESequence Sequence(GameObject parent, FTUEManager.Phase phase)
        {
            GameObject go = Child(parent, "Tutorial " + phase);
            go.SetActive(false);
            FTUESequence sequence = go.AddComponent<FTUESequence>();
            Set(sequence, "m_activePhase", phase);
            Set(sequence, "m_autoCompletePhase", true);
            go.SetActive(true);
            return sequence;
        }

        static void SpritePages()
        {
            Page("sprite_select", PageType.Menu, "SpriteSelectPage", page =>
            {
                SpriteSelectPage select = (SpriteSelectPage)Get(page, "SpriteSelectPage");
                FTUESequence equip = Sequence(page, FTUEManager.Phase.FTUE_Sprite_Equip_First_sprite);
                GameObject[] lockedSlots = new GameObject[3];
                for (int slot = 0; slot < 3; slot++)
                {
                    GameObject slotObject = Child(page, "Slot" + slot);
                    SpriteSlotImageSelector selector = slotObject.AddComponent<SpriteSlotImageSelector>();
                    Set(selector, "m_slot", slot);
                    Set(selector, "m_spriteImage", Child(slotObject, "Image").AddComponent<Image>());
                    lockedSlots[slot] = Child(slotObject, "Locked");
                    Set(selector, "m_lockedContent", lockedSlots[slot]);
                    Button button = slotObject.AddComponent<Button>();
                    button.onClick.AddPersistentListener(select, "SelectSlot", slot);
                    button.onClick.AddPersistentListener(selector, "OnSlotClicked");
                    button.onClick.AddPersistentListener(equip, "Complete");
                }
                Set(page.AddComponent<SpriteSlotLock>(), "m_slotButtons", lockedSlots);
                Button(page, "Upgrade", select, "UpgradeSelectedSprite");
                OpenPage(page, "Roster", MenuPageIdentifier.spriteRoster);
                Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
            });

            Page("spriteRoster", PageType.Menu, "MenuPage", page =>
            {
                Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
            });

            Page("sprite_slot", PageType.Dialog, "SpriteSlot", page =>
            {
                SpriteSlot dialog = (SpriteSlot)Get(page, "SpriteSlot");
                foreach (string text in new[] { "m_slot2Title", "m_slot2Desc", "m_slot3Title", "m_slot3Desc" })
                {
                    Set(dialog, text, Child(page, text.Substring(2)));
                }
                SonicDash.UI.ProductPriceHelper price = page.AddComponent<SonicDash.UI.ProductPriceHelper>();
                Set(price, "m_productID", new PropertyReference(dialog, "ProductID"));
                Set(price, "m_costIndex", new PropertyReference(dialog, "CostIndex"));
                Set(price, "m_price", new PropertyReference(Text(page, "Price"), "text"));
                Set(dialog, "m_priceHelper", price);
                CloseDialogPage close = page.AddComponent<CloseDialogPage>();
                Button buy = Button(page, "Buy", dialog, "PurchaseButtonClicked");
                buy.onClick.AddPersistentListener(close, "ClosePage");
                Button(page, "Cancel", close, "ClosePage");
            });

            Page("sprite_evolve_results", PageType.Dialog, "DialogPage", page =>
            {
                SpriteEvolveDialog evolve = page.AddComponent<SpriteEvolveDialog>();
                evolve.m_title = new PropertyReference(Text(page, "Title"), "text");
                evolve.m_ability = new PropertyReference(Text(page, "Ability"), "text");
                evolve.m_level = new PropertyReference(Text(page, "Level"), "text");
                evolve.m_xpReward = new PropertyReference(Text(page, "XP"), "text");
                evolve.m_image = new PropertyReference(Child(page, "Image").AddComponent<Image>(), "sprite");
                Button(page, "OK", page.AddComponent<CloseDialogPage>(), "ClosePage");
            });

            Page("sprite_drop_dialog", PageType.Dialog, "SpriteDropDialog", page =>
            {
                Component drop = Get(page, "SpriteDropDialog");
                Set(drop, "m_title", new PropertyReference(Text(page, "Title"), "text"));
                Set(drop, "m_level", new PropertyReference(Text(page, "Level"), "text"));
                Set(drop, "m_ability", new PropertyReference(Text(page, "Ability"), "text"));
                Set(drop, "m_image", new PropertyReference(Child(page, "Image").AddComponent<Image>(), "sprite"));
                Button done = Button(page, "Done", drop, "OnDoneButton");
                foreach (FTUEManager.Phase phase in new[] { FTUEManager.Phase.FTUE_Sprite_Get_First_Drop, FTUEManager.Phase.FTUE_Sprite_Get_Second_Drop })
                {
                    done.onClick.AddPersistentListener(Sequence(page, phase), "Complete");
                }
            });
        }
    }
}
