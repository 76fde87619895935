/*
 * Builds the store's content by adding components to scene objects and filling their fields: the
 * vendor products, prize boxes and daily login bonuses, the managers under the common scene, the
 * store's pages and the landing page's store buttons. Each page is registered through Page with a
 * setup callback that adds its components and wires its buttons as persistent listeners, so the
 * wiring is stored with the objects and not held in code. Product ids are plain strings shared
 * across methods: the tab arrays, the box names, UpgradeProduct and the reward ids must match the
 * ids StoreProduct gives, or they point at no product. Some steps depend on earlier state:
 * StoreCommon finds existing managers by name, AddAchievement numbers achievements by how many
 * already exist, and several dialogs look up components an earlier call added.
 */
using System;
using System.Collections.Generic;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Vip;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The store and what hangs off it: the products on sale (ring packs for red star rings, red
    /// star ring and VIP packs for real money, characters, ability upgrades, tickets), the prize
    /// boxes, a week of daily login bonuses, the achievements, the targeted offers and their
    /// interstitial triggers, and the pages that sell, give and show them.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>The product and page names the store's content uses.</summary>
        public const string UpgradeProduct = "CharacterUpgrade";
        /// <summary>
        /// The ring tab's product ids, in display order; the third is the paid VIP pack, so it
        /// shows beside the gold packs. Each id must match one that StoreProducts creates.
        /// </summary>
        public static readonly string[] RingTab = { "GoldBundle1", "GoldBundle2", Vendor.ProductNames.VIPModePaidProductName };
        public static readonly string[] RedRingTab = { "RSRBundle1", "RSRBundle2" };

        // ---- vendor, prizes, bonuses

        /// <summary>
        /// What the store sells. Gold ring packs cost red star rings; red star ring packs and the
        /// VIP pack are bought for real money under app store ids (the billing stand-in answers
        /// them unpaid); the first VIP pack costs red star rings. Characters cost red star rings,
        /// dearer each; ability upgrades cost gold rings, one price per level.
        /// </summary>
        public static void StoreProducts(GameObject vendor)
        {
            // Short aliases for the two cost types used in the calls below.
            const VendorProduct.ProductCost.Type gold = VendorProduct.ProductCost.Type.GoldRings;
            const VendorProduct.ProductCost.Type red = VendorProduct.ProductCost.Type.RedStarRings;
            // 1000 gold rings for a single price tier of 5 red star rings; the true flag sets
            // m_considerWhenShortOfFunds on this product.
            StoreProduct(vendor, "GoldBundle1", VendorProduct.ProductCategory.GoldRing, Vendor.ProductItems.GoldRingsItemName, 1000, red, new[] { 5 }, null, true, LanguageStringIdentifier.STORE_GOLD_BUNDLE_1);
            StoreProduct(vendor, "GoldBundle2", VendorProduct.ProductCategory.GoldRing, Vendor.ProductItems.GoldRingsItemName, 5000, red, new[] { 20 }, null, true, LanguageStringIdentifier.STORE_GOLD_BUNDLE_2);
            // An empty cost array gives the product no cost tiers, so the red type passed here
            // fills nothing; the app store id switches the product to an in-app purchase.
            StoreProduct(vendor, "RSRBundle1", VendorProduct.ProductCategory.RedRing, Vendor.ProductItems.RedStarRingsItemName, 10, red, new int[0], "rsr.bundle1", true, LanguageStringIdentifier.STORE_RSR_BUNDLE_1);
            StoreProduct(vendor, "RSRBundle2", VendorProduct.ProductCategory.RedRing, Vendor.ProductItems.RedStarRingsItemName, 50, red, new int[0], "rsr.bundle2", true, LanguageStringIdentifier.STORE_RSR_BUNDLE_2);
            // The first-time VIP pack gives 1 VIP item for 5 red star rings and, with no app store
            // id, keeps its default product type.
            StoreProduct(vendor, Vendor.ProductNames.VIPModePaidFirstTimeProductName, VendorProduct.ProductCategory.VIP, Vendor.ProductItems.VIPModeItemName, 1, red, new[] { 5 }, null, false, LanguageStringIdentifier.STORE_VIP_PACK);
            // The repeat VIP pack gives 3 VIP items and is sold as an in-app purchase.
            StoreProduct(vendor, Vendor.ProductNames.VIPModePaidProductName, VendorProduct.ProductCategory.VIP, Vendor.ProductItems.VIPModeItemName, 3, red, new int[0], "vip.pack", false, LanguageStringIdentifier.STORE_VIP_PACK);
            // No cost and no app store id. GoldBox names this id as one of its rewards.
            StoreProduct(vendor, "VIPModeDay", VendorProduct.ProductCategory.VIP, Vendor.ProductItems.VIPModeItemName, 1, red, new int[0]);
            StoreProduct(vendor, Vendor.ProductNames.TicketProductName, VendorProduct.ProductCategory.InGameProduct, Vendor.ProductItems.TicketsItemName, 1, red, new[] { 1 });
            // Character prices rise by 15 for each character, in enum order: the first gets 10,
            // the second 25, the third 40.
            int cost = 10;
            // Enum.GetValues returns the values sorted by their numeric value, so that order fixes
            // which character gets which price.
            foreach (CharacterDefines.Type character in Enum.GetValues(typeof(CharacterDefines.Type)))
            {
                // Skips None and the one named character, so neither gets a product.
                if (character != CharacterDefines.Type.None && character != CharacterDefines.Type.Sonic)
                {
                    // The product id comes from CharacterDefines.GetProductName, and the inventory
                    // item is the enum name itself, given once.
                    StoreProduct(vendor, CharacterDefines.GetProductName(character), VendorProduct.ProductCategory.Character, character.ToString(), 1, red, new[] { cost });
                    cost += 15;
                }
            }
            // The null item leaves the upgrade with no items, only prices. Its five gold prices,
            // 250 to 4000, are one tier each, and index i is tier i. StoreAbilities links the
            // ability levels to this same id.
            StoreProduct(vendor, UpgradeProduct, VendorProduct.ProductCategory.InGameProduct, null, 0, gold, new[] { 250, 500, 1000, 2000, 4000 });
            // The box products carry no cost tiers. Their ids must match the boxes built in
            // StorePrizeBoxes and the box reward in the daily login bonuses.
            foreach (string box in new[] { "BronzeBox", "SilverBox", "GoldBox", "CharacterShadowBox" })
            {
                StoreProduct(vendor, box, VendorProduct.ProductCategory.PrizeBox, Vendor.ProductItems.PrizeBoxItemName, 1, red, new int[0]);
            }
        }

        /// <summary>
        /// A product giving one inventory item (none when item is null), with one price per tier;
        /// with an app store id it is sold for real money instead.
        /// </summary>
        public static VendorProduct StoreProduct(GameObject vendor, string id, VendorProduct.ProductCategory category, string item, int quantity,
            VendorProduct.ProductCost.Type costType, int[] costs, string appStoreId = null, bool considerWhenShort = false,
            LanguageStringIdentifier description = LanguageStringIdentifier.None)
        {
            // The product sits on a child of the vendor named by its id.
            VendorProduct product = Child(vendor, id).AddComponent<VendorProduct>();
            // With no item the array is empty, not null, so m_items is always set.
            VendorProduct.ProductItem[] items = new VendorProduct.ProductItem[item == null ? 0 : 1];
            if (item != null)
            {
                items[0] = new VendorProduct.ProductItem();
                Set(items[0], "m_inventoryId", item);
                Set(items[0], "m_quantity", quantity);
            }
            // One ProductCost per entry, so an empty array gives no tiers. A null array would
            // throw at costs.Length.
            VendorProduct.ProductCost[] costList = new VendorProduct.ProductCost[costs.Length];
            for (int i = 0; i < costs.Length; i++)
            {
                // Every tier shares the same cost type; only the amount differs.
                costList[i] = new VendorProduct.ProductCost { m_type = costType, m_cost = costs[i] };
            }
            Set(product, "m_id", id);
            Set(product, "m_productCategory", category);
            Set(product, "m_items", items);
            Set(product, "m_cost", costList);
            Set(product, "m_considerWhenShortOfFunds", considerWhenShort);
            Set(product, "m_storeDescription", description);
            // Only an app store id changes the product type; otherwise it stays at whatever
            // VendorProduct sets by default.
            if (appStoreId != null)
            {
                Set(product, "m_productType", VendorProduct.ProductType.InAppPurchase);
                Set(product, "m_appStoreId", appStoreId);
            }
            return product;
        }

        /// <summary>The prize boxes, each named by its product: small to one with a VIP day, and one holding a character.</summary>
        public static void StorePrizeBoxes(GameObject prizes)
        {
            // Rewards come in id and quantity pairs, so the bronze box gives 250 gold rings and 50
            // XP.
            AddPrizeBox(prizes, "BronzeBox", "GoldRing", 250, "XP", 50);
            AddPrizeBox(prizes, "SilverBox", "GoldRing", 500, "RedStarRing", 2);
            // One unit of the character product, by the same name the character's store product
            // uses.
            AddPrizeBox(prizes, "CharacterShadowBox", CharacterDefines.GetProductName(CharacterDefines.Type.Shadow), 1);
            // Three pairs, so three Reward components: 5 red star rings, 1000 gold rings and one
            // VIP day.
            AddPrizeBox(prizes, "GoldBox", "RedStarRing", 5, "GoldRing", 1000, "VIPModeDay", 1);
        }

        /// <summary>A prize box under the manager: pairs of product id and quantity.</summary>
        static void AddPrizeBox(GameObject prizes, string id, params object[] rewards)
        {
            // The box is a child named by its product id, which is how the SpriteBox and store box
            // products refer to it.
            GameObject box = Child(prizes, id);
            box.AddComponent<PrizeBox>();
            // Steps by two through id and quantity pairs. For ("GoldRing", 250, "XP", 50), i takes
            // 0 and 2 and adds two rewards. An odd count throws IndexOutOfRangeException on the
            // last id, and a non-string id or a non-int quantity throws InvalidCastException.
            for (int i = 0; i < rewards.Length; i += 2)
            {
                AddReward(box, (string)rewards[i], (int)rewards[i + 1]);
            }
        }

        /// <summary>
        /// Adds one Reward component per call, so a holder with several rewards carries several
        /// Reward components side by side.
        /// </summary>
        public static Reward AddReward(GameObject holder, string productId, int quantity)
        {
            Reward reward = holder.AddComponent<Reward>();
            Set(reward, "m_productID", productId);
            Set(reward, "m_rewardInteger", quantity);
            return reward;
        }

        /// <summary>A week of login bonuses (Day_1 to Day_7): rings, red star rings, then the prize boxes.</summary>
        public static void StoreDailyLoginBonuses()
        {
            // Fourteen entries, read as seven id and quantity pairs, one per day.
            object[] week = { "GoldRing", 250, "RedStarRing", 1, "GoldRing", 500, "BronzeBox", 1, "RedStarRing", 3, "GoldRing", 1000, "GoldBox", 1 };
            // week.Length / 2 is 7. Day 0 becomes Day_1 with 250 gold rings, and day 3 becomes
            // Day_4 with one BronzeBox.
            for (int day = 0; day < week.Length / 2; day++)
            {
                // Each day is its own object; its reward is added before its DailyLoginBonus
                // component.
                GameObject bonus = Object("Day_" + (day + 1));
                AddReward(bonus, (string)week[day * 2], (int)week[day * 2 + 1]);
                bonus.AddComponent<DailyLoginBonus>();
            }
        }

        // ---- the common scene

        /// <summary>
        /// Under the common scene's managers: the watch the landing page asks for prizes, the
        /// characters' upgradable score multipliers and the upgrade product, the achievements,
        /// and the targeted offers with the trigger that offers them after the daily bonus.
        /// </summary>
        static void StoreCommon()
        {
            // GameObject.Find returns null when no active object has the name, so the Characters,
            // Profile and Offers managers must already exist and be active when this runs.
            Object("Watch", "SonicBoomWatch");
            StoreAbilities(GameObject.Find("Characters"));
            StoreAchievements(GameObject.Find("Profile"));
            StoreOffers(GameObject.Find("Offers"));
        }

        /// <summary>Each character's score multiplier, one value per upgrade level (the first changes nothing).</summary>
        public static void StoreAbilities(GameObject characters)
        {
            // The same id that StoreProducts gives the upgrade product, which links the ability
            // levels to its price tiers.
            Set(characters.GetComponent<CharacterAbilityLevels>(), "m_characterUpgradeProductIDs", UpgradeProduct);
            // Indexed by character id, so GetCharacterID must return 0 to 5 for every type except
            // None, or the lookup below throws.
            Scoring.ScoreCriteria[] criteria = { Scoring.ScoreCriteria.EnemiesDestroyed, Scoring.ScoreCriteria.RingsCollected, Scoring.ScoreCriteria.ObstacleDestroyed,
                Scoring.ScoreCriteria.Hoop, Scoring.ScoreCriteria.SpringHit, Scoring.ScoreCriteria.Mine };
            // Unlike the store products, this covers every character except None.
            foreach (CharacterDefines.Type character in Enum.GetValues(typeof(CharacterDefines.Type)))
            {
                if (character != CharacterDefines.Type.None)
                {
                    // One ScoreMultiplier per character, all on the same Characters object, each
                    // told which character and which score criterion it affects.
                    ScoreMultiplier multiplier = characters.AddComponent<ScoreMultiplier>();
                    multiplier.AffectsCharacterType = character;
                    multiplier.AffectsScoreModifier = criteria[CharacterDefines.GetCharacterID(character)];
                    // Six values: level 0 keeps the score as it is at 1, and each later level adds
                    // 0.1, up to 1.5. That is one base value plus five, as many as the upgrade
                    // product's five prices.
                    Set(multiplier, "m_multiplierValues", new[] { 1f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f });
                }
            }
        }

        /// <summary>A few achievements: characters unlocked, one fully upgraded, an XP level.</summary>
        public static void StoreAchievements(GameObject manager)
        {
            // Same type, different targets: one unlocked character, then three.
            AddAchievement(manager, "UnlockACharacter", SonicDash.Achievement.AchievementType.UnlockCharacter, 1);
            AddAchievement(manager, "UnlockThreeCharacters", SonicDash.Achievement.AchievementType.UnlockCharacter, 3);
            AddAchievement(manager, "UpgradeACharacterFully", SonicDash.Achievement.AchievementType.UpgradeCharacter, 1);
            AddAchievement(manager, "ReachLevelFive", SonicDash.Achievement.AchievementType.ReachXPLevel, 5);
        }

        static void AddAchievement(GameObject manager, string name, Achievement.AchievementType type, int target)
        {
            // Counts the Achievement components already on the manager or its active children, so
            // the first call with none present gets 0 and the next gets 1. Call order therefore
            // decides which string ids each achievement gets.
            int index = manager.GetComponentsInChildren<Achievement>().Length;
            Achievement achievement = Child(manager, name).AddComponent<Achievement>();
            // Enum.Parse throws ArgumentException when no ACHIEVEMENT_n_TITLE value exists for
            // this index, so the string table must have one per achievement added.
            achievement.SetTitleStringId((LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), "ACHIEVEMENT_" + index + "_TITLE"));
            achievement.SetInfoStringId((LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), "ACHIEVEMENT_" + index + "_INFO"));
            Set(achievement, "m_Type", type);
            Set(achievement, "m_NumericalTarget", target);
            // The achievement's name doubles as its external id.
            Set(achievement, "m_AchievementID_Google", name);
        }

        /// <summary>
        /// Two offers (a gold pack at a discount, then a red star ring pack) and the trigger that
        /// shows the current one once a day after the daily bonus, once the tutorial is over.
        /// </summary>
        public static void StoreOffers(GameObject offers)
        {
            // Replaces the manager's offer list with two offers, each naming a store product id
            // and a discount.
            Set(offers.GetComponent<TargettedOfferManager>(), "m_offers", new[]
            {
                new TargettedOfferManager.Offer { ProductId = "GoldBundle2", Discount = 20 },
                new TargettedOfferManager.Offer { ProductId = "RSRBundle2", Discount = 10 },
            });
            // Declared as the base trigger type, but the component added is the targeted-offer
            // subclass.
            InterstitialTriggerController trigger = Child(offers, "Offer trigger").AddComponent<TargettedOfferInterstitialTriggerController>();
            // Fires at most once a day, at the point after the daily bonus, opening the
            // targetted_offer dialog this file registers below.
            trigger.m_triggerType = InterstitialTriggerController.TriggerType.OnceDaily;
            trigger.m_locationType = InterstitialTriggerController.LocationType.AfterDailyBonus;
            trigger.m_dialogId = "targetted_offer";
            trigger.m_pageToOpen = DialogPageIdentifier.targetted_offer;
        }

        // ---- pages

        static void RegisterStorePages()
        {
            // The ring store menu page, whose two buttons switch between the tabs that Store
            // fills.
            Page("ringstore", PageType.Menu, "MenuPage", page =>
            {
                RingStore store = Store(page, RingTab, RedRingTab);
                Button(page, "Rings", store, "ShowRingTab");
                Button(page, "RedStarRings", store, "ShowRedRingTab");
                Back(page);
                // Entering the store offers VIP once a day (once the tutorial is over).
                InterstitialTriggerController trigger = Child(page, "VIP offer").AddComponent<InterstitialTriggerController>();
                // Set up like the offer trigger, but placed on the ring store page location and
                // opening vip_main.
                trigger.m_triggerType = InterstitialTriggerController.TriggerType.OnceDaily;
                trigger.m_locationType = InterstitialTriggerController.LocationType.PageLocation;
                trigger.m_location = MenuPageIdentifier.ringstore;
                trigger.m_dialogId = "vip_store";
                trigger.m_pageToOpen = DialogPageIdentifier.vip_main;
                });

            // Reuses Store with the paid VIP pack as the only ring-tab product and an empty red
            // tab.
            Page("vip_main", PageType.Dialog, "DialogPage", page =>
            {
                page.AddComponent<VipChecker>();
                Store(page, new[] { Vendor.ProductNames.VIPModePaidProductName }, new string[0]);
                // Order matters: Store must run first because it creates the Banner template
                // searched on the next line, and Close must run first because it adds the
                // CloseDialogPage that the next line fetches with GetComponent.
                Close(page, "Close");
                // Buying closes the dialog too.
                page.transform.Find("Banner template").GetComponentInChildren<Button>(true).onClick.AddPersistentListener(page.GetComponent<CloseDialogPage>(), "ClosePage");
            });

            // Fills the shortfall dialog's icon, texts and the two price objects, one for red star
            // rings and one for money.
            Page("currency_shortfall", PageType.Dialog, "CurrencyShortfallDialog", page =>
            {
                Component shortfall = Get(page, "CurrencyShortfallDialog");
                Set(shortfall, "m_productIcon", Child(page, "Icon").AddComponent<Image>());
                Set(shortfall, "m_titleText", Text(page, "Title"));
                Set(shortfall, "m_infoText", Text(page, "Info"));
                Set(shortfall, "m_buyWithRedRings", Child(page, "Red star ring price"));
                Set(shortfall, "m_buyWithMoney", Child(page, "Money price"));
                Button(page, "Buy", shortfall, "ConfirmPurchase");
                Button(page, "Cancel", shortfall, "CancelPurchase");
            });

            // An overlay page with nothing to wire.
            Page("purchase_blocker", PageType.Overlay, "OverlayPage", null);

            Page("purchase_confirmed", PageType.Dialog, "DialogPage", page => Close(page, "OK"));

            // Builds one carousel element for every character except None, in enum order, before
            // handing the array to the Carousel.
            Page("characterselect", PageType.Menu, "CharacterSelectPage", page =>
            {
                GameObject strip = Child(page, "Carousel");
                List<GameObject> elements = new List<GameObject>();
                foreach (CharacterDefines.Type character in Enum.GetValues(typeof(CharacterDefines.Type)))
                {
                    if (character != CharacterDefines.Type.None)
                    {
                        elements.Add(CarouselElement(strip, character));
                    }
                }
                // The carousel gets its elements only after all of them are built, as one array.
                Set(strip.AddComponent<Carousel>(), "CarouselElements", elements.ToArray());
                // Upgrade calls UpgradeAbility on the page's own CharacterSelectPage component.
                Button(page, "Upgrade", Get(page, "CharacterSelectPage"), "UpgradeAbility");
                Back(page);
            });

            // The picked character's information and name; the level-up dialog's show-me opens it over the select page.
            Page("character_select_info", PageType.Dialog, "DialogPage", page =>
            {
                DialogPage dialog = (DialogPage)Get(page, "DialogPage");
                GameObject info = Child(page, "Information");
                // The information object is switched off before its component is added, so it
                // starts inactive; Unity does not run Awake on a component whose object is
                // inactive until it is activated.
                info.SetActive(false);
                // TypeOf resolves the component type by its name.
                Component information = info.AddComponent(TypeOf("TeamSwapCharacterInformation"));
                Set(information, "m_usedInGame", false);
                Text name = Text(info, "Name");
                // Binds the information's Name to the localised string's StringID on the name
                // text.
                Bind(name.gameObject, information, "Name", name.gameObject.AddComponent<HLLocalisedString>(), "StringID");
                // The information object is shown while the dialog is shown and hidden when it
                // hides.
                dialog.m_onShow.AddPersistentListener(info, "SetActive", true);
                dialog.m_onHide.AddPersistentListener(info, "SetActive", false);
                Close(page, "Close");
            });

            Page("character_unpurchased", PageType.Dialog, "DialogPage", page =>
            {
                // Its texts refresh each time the dialog shows, so they reflect the character
                // picked at that moment.
                CharacterPurchase purchase = page.AddComponent<CharacterPurchase>();
                ((GuiPage)Get(page, "DialogPage")).m_onShow.AddPersistentListener(purchase, "RefreshTextFields");
                CloseDialogPage close = page.AddComponent<CloseDialogPage>();
                // Persistent listeners run in the order they were added, so the purchase or cancel
                // call runs before the dialog closes.
                Button(page, "Buy", purchase, "PurchaseCharacter").onClick.AddPersistentListener(close, "ClosePage");
                Button(page, "Cancel", purchase, "CancelPurchaseCharacter").onClick.AddPersistentListener(close, "ClosePage");
            });

            Page("upgrade_confirm", PageType.Dialog, "DialogPage", page =>
            {
                // The confirmation component plus an OK button that closes the dialog.
                page.AddComponent<DialogConfirmedPurchase>();
                Close(page, "OK");
            });

            Page("daily_login_bonus", PageType.Dialog, "DialogPage", page =>
            {
                // Prize totals are refreshed each time the dialog shows.
                DailyLoginBonusPage bonus = page.AddComponent<DailyLoginBonusPage>();
                ((GuiPage)Get(page, "DialogPage")).m_onShow.AddPersistentListener(bonus, "SetAllDailyPrizeTotals");
                // Days 1 to 7 match the seven Day_n bonuses that StoreDailyLoginBonuses creates.
                for (int day = 1; day <= 7; day++)
                {
                    GameObject widget = Child(page, "Day " + day);
                    // Both per-day components are given the same claim day.
                    widget.AddComponent<DailyLoginBonusEvents>().m_claimDay = day;
                    DailyLoginBonusPrizeEvent prize = widget.AddComponent<DailyLoginBonusPrizeEvent>();
                    prize.m_claimDay = day;
                    Set(prize, "m_prizeImage", Child(widget, "Prize").AddComponent<Image>());
                    Set(prize, "m_prizeDescription", Text(widget, "Description"));
                }
                // Claiming first claims the bonuses, then closes the dialog.
                Button(page, "Claim", bonus, "ClaimBonuses").onClick.AddPersistentListener(page.AddComponent<CloseDialogPage>(), "ClosePage");
            });

            Page("inbox", PageType.Menu, "InboxMenu", page =>
            {
                // The panel gets its RectTransform before the banner template is built under it.
                InboxMenu inbox = (InboxMenu)Get(page, "InboxMenu");
                inbox.m_inboxPanel = Child(page, "Messages");
                inbox.m_inboxPanel.AddComponent<RectTransform>();
                inbox.m_inboxBanner = BuildInboxBanner(inbox.m_inboxPanel);
                Back(page);
            });

            Page("inbox_message", PageType.Dialog, "DialogPage", page =>
            {
                page.AddComponent<InboxMessageBox>();
                Close(page, "OK");
            });

            Page("won_VIP", PageType.Dialog, "WonVipDialog", page =>
            {
                // Fills the duration and description texts and adds an OK button that closes the
                // dialog.
                Component won = Get(page, "WonVipDialog");
                Set(won, "m_durationText", Text(page, "Duration"));
                Set(won, "m_descriptionText", Text(page, "Description"));
                Close(page, "OK");
            });

            Page("tickets", PageType.Dialog, "TicketsDialog", page =>
            {
                // TicketTexts fills the three shared ticket texts and returns the dialog
                // component.
                Component tickets = TicketTexts(page);
                // Refill opens the confirm dialog rather than refilling at once, and the same
                // object is stored as the dialog's refill button.
                GameObject refill = Child(page, "Refill");
                Component open = refill.AddComponent<OpenDialogPage>();
                Set(open, "m_pageToOpen", DialogPageIdentifier.ticketsconfirm);
                refill.AddComponent<Button>().onClick.AddPersistentListener(open, "OpenPage");
                Set(tickets, "m_refillButton", refill);
                // The advert button's object is stored so the dialog can reach it.
                Set(tickets, "m_watchAdvertButton", Button(page, "Advert", tickets, "WatchAdvert").gameObject);
                Close(page, "Close");
            });

            // Uses the same TicketsDialog type as tickets, with the same texts; only Confirm
            // refills.
            Page("ticketsconfirm", PageType.Dialog, "TicketsDialog", page =>
            {
                CloseDialogPage close = page.AddComponent<CloseDialogPage>();
                // Refills, then closes.
                Button(page, "Confirm", TicketTexts(page), "RefillTickets").onClick.AddPersistentListener(close, "ClosePage");
                Button(page, "Cancel", close, "ClosePage");
            });

            Page("rate_us", PageType.Dialog, "DialogPage", page =>
            {
                CloseDialogPage close = page.AddComponent<CloseDialogPage>();
                // Each name is a RateUs method. The button name is the part after the 12-character
                // prefix, so UserRequest_RateLater gives a button named RateLater that calls
                // UserRequest_RateLater and then closes the dialog.
                foreach (string answer in new[] { "UserRequest_Rate", "UserRequest_RateLater", "UserRequest_DontRate" })
                {
                    Button(page, answer.Substring("UserRequest_".Length), RateUs.Instance, answer).onClick.AddPersistentListener(close, "ClosePage");
                }
            });

            Page("achievements", PageType.Menu, "AchievementsMenu", page =>
            {
                Component menu = Get(page, "AchievementsMenu");
                GameObject list = Child(page, "Achievements");
                list.AddComponent<RectTransform>();
                // The entry prefab is tagged and given its RectTransform, then handed to the menu
                // as the entry to show in the panel.
                GameObject entry = EngineHost.CreatePrefab("Achievement");
                entry.AddComponent<RectTransform>();
                entry.tag = "Achievement Menu Entry";
                AchievementEntry row = entry.AddComponent<AchievementEntry>();
                foreach (string value in new[] { "Title", "Info" })
                {
                    // Binds each entry's Title and Info to a Text component on a child of the same
                    // name.
                    PropertyBinding binding = Child(entry, value).AddComponent<PropertyBinding>();
                    binding.Source = new PropertyReference(row, value);
                    binding.Target = new PropertyReference(binding.gameObject.AddComponent<Text>(), "text");
                }
                Set(menu, "m_achievementsPanel", list);
                Set(menu, "m_achievementEntry", entry);
                Text count = Text(page, "Count");
                // The count text has a localised string and its text bound to the menu, so the
                // menu can set both the count and the string id.
                Set(count.gameObject.AddComponent<HLLocalisedString>(), "m_stringID", LanguageStringIdentifier.LABEL_ACHIEVEMENTS_VALUES);
                Set(menu, "m_countText", new PropertyReference(count, "text"));
                Set(menu, "m_countLocalisedText", new PropertyReference(count.GetComponent<HLLocalisedString>(), "StringID"));
                Button(page, "Social", menu, "DisplayAchievements");
                Back(page);
            });

            // Buy and Cancel call the offer dialog's own handlers; nothing here closes the page.
            Page("targetted_offer", PageType.Dialog, "TargettedOfferDialog", page =>
            {
                Component offer = Get(page, "TargettedOfferDialog");
                Button(page, "Buy", offer, "OnBuyButtonPressed");
                Button(page, "Cancel", offer, "OnCancelButtonPressed");
            });
        }

        /// <summary>
        /// The landing page's part: its show-complete asks for the daily bonus (and what follows
        /// it), the store and inbox buttons, and the character slots that open the character
        /// select page for their slot.
        /// </summary>
        static void StoreLanding(GameObject page)
        {
            // The LandingPage component is cast to GuiPage, which throws InvalidCastException if
            // it is not one. Its show-complete event then calls ShowDailyLoginBonus on the same
            // component.
            Component landing = Get(page, "LandingPage");
            ((GuiPage)landing).m_onShowComplete.AddPersistentListener(landing, "ShowDailyLoginBonus");
            OpenPage(page, "Store", MenuPageIdentifier.ringstore);
            OpenPage(page, "Inbox", MenuPageIdentifier.inbox);
            LandingScreen screen = page.AddComponent<LandingScreen>();
            // Three fields for slots 0 to 2, matched to the children named Character 0 to
            // Character 2. A missing child makes Find return null and .gameObject throw.
            string[] fields = { "m_characterSelectLeft", "m_characterSelectCentre", "m_characterSelectRight" };
            for (int slot = 0; slot < fields.Length; slot++)
            {
                GameObject slotObject = page.transform.Find("Character " + slot).gameObject;
                // Each slot opens the character select page and is stored on the LandingScreen as
                // its left, centre or right button.
                Component open = slotObject.AddComponent<OpenMenuPage>();
                Set(open, "m_pageToOpen", MenuPageIdentifier.characterselect);
                Button button = slotObject.AddComponent<Button>();
                button.onClick.AddPersistentListener(open, "OpenPage");
                Set(screen, fields[slot], button);
            }
        }

        /// <summary>
        /// A store list: the banner template (a panel whose first child is the banner with its Buy
        /// button), the list it fills and the products of its two tabs; the ring tab fills it as
        /// the page shows.
        /// </summary>
        static RingStore Store(GameObject page, string[] ringTab, string[] redRingTab)
        {
            // Builds the banner template under the page, with its Buy button wired to the banner's
            // own Buy, before turning the template off.
            RingStore store = page.AddComponent<RingStore>();
            GameObject list = Child(page, "Banners");
            list.AddComponent<RectTransform>();
            GameObject template = Child(page, "Banner template");
            template.AddComponent<RectTransform>();
            RingStoreBanner banner = Child(template, "Banner").AddComponent<RingStoreBanner>();
            Button(banner.gameObject, "Buy", banner, "Buy");
            // The template is inactive, so it does not show as an entry in the list.
            template.SetActive(false);
            Set(store, "m_storeBannerTemplate", template);
            Set(store, "m_scrollContainer", list);
            // Each tab's products become display items built from the same id arrays.
            Set(store, "m_storeItems", DisplayItems(ringTab));
            Set(store, "m_storeItemsRedRing", DisplayItems(redRingTab));
            ((GuiPage)page.GetComponent<GuiPage>()).m_onShow.AddPersistentListener(store, "ShowRingTab");
            return store;
        }

        /// <summary>
        /// One display item per product id, in the array's order; an empty array gives no items.
        /// </summary>
        static RingStore.StoreDisplayItem[] DisplayItems(string[] products)
        {
            RingStore.StoreDisplayItem[] items = new RingStore.StoreDisplayItem[products.Length];
            for (int i = 0; i < products.Length; i++)
            {
                items[i] = new RingStore.StoreDisplayItem();
                Set(items[i], "m_productId", products[i]);
            }
            return items;
        }

        /// <summary>One character on the select carousel: its pick button, price and lock.</summary>
        static GameObject CarouselElement(GameObject strip, CharacterDefines.Type character)
        {
            // The element is named by the character's enum name, and its pick button calls OnClick
            // on the selection button.
            GameObject element = Child(strip, character.ToString());
            element.AddComponent<RectTransform>();
            CharacterSelectionButton pick = element.AddComponent<CharacterSelectionButton>();
            Set(pick, "m_character", character);
            element.AddComponent<Button>().onClick.AddPersistentListener(pick, "OnClick");
            CharacterUnlockCostsBinding price = Child(element, "Price").AddComponent<CharacterUnlockCostsBinding>();
            Set(price, "m_character", character);
            // Its unlock level shows while it is locked.
            Text unlocks = Text(price.gameObject, character + " unlocks at");
            // IsLocked is bound to the unlocks text's SetActive, so the text shows only while the
            // character is locked.
            Set(price, "m_unlocksText", unlocks);
            Bind(price.gameObject, price, "IsLocked", unlocks, "SetActive");
            Set(price, "m_charImage", Child(price.gameObject, "Image").AddComponent<Image>());
            element.AddComponent<CharacterSpecificContent>();
            return element;
        }

        /// <summary>The inbox's banner template, tagged as the list's banners are, with its five prize icons.</summary>
        static GameObject BuildInboxBanner(GameObject list)
        {
            // The banner is a child of the message list and tagged InboxBanner.
            GameObject banner = Child(list, "Message");
            banner.AddComponent<RectTransform>();
            banner.tag = "InboxBanner";
            InboxBanner inboxBanner = banner.AddComponent<InboxBanner>();
            // Read shows the message.
            Button(banner, "Read", inboxBanner, "ShowMessage");
            // A claimed banner no longer offers its claim; the next message's setup offers it again.
            GameObject claim = Button(banner, "Claim", inboxBanner, "ClaimPrize").gameObject;
            ((UnityEngine.Events.UnityEvent)Field(inboxBanner, "m_onClaimed")).AddPersistentListener(claim, "SetActive", false);
            ((UnityEngine.Events.UnityEvent)Field(inboxBanner, "m_onReset")).AddPersistentListener(claim, "SetActive", true);
            // Five prize icons per banner.
            InboxPrizeIcon[] icons = new InboxPrizeIcon[5];
            for (int i = 0; i < icons.Length; i++)
            {
                icons[i] = Child(banner, "Prize " + i).AddComponent<InboxPrizeIcon>();
                // Each icon field gets a child named by the field without its "m_" prefix;
                // m_goldRingIcon gives a child named goldRingIcon.
                foreach (string icon in new[] { "m_goldRingIcon", "m_redRingIcon", "m_customIcon", "m_xpIcon", "m_vipIcon" })
                {
                    Set(icons[i], icon, Child(icons[i].gameObject, icon.Substring(2)));
                }
                Set(icons[i], "m_customImage", Child(icons[i].gameObject, "Image").AddComponent<Image>());
                Set(icons[i], "m_prizeLabel", Text(icons[i].gameObject, "Label"));
            }
            // The banner gets its five icons as one array.
            Set(inboxBanner, "m_prizeIcons", icons);
            return banner;
        }

        /// <summary>
        /// Shared by both ticket dialogs, so each has its own copy of the three texts.
        /// </summary>
        static Component TicketTexts(GameObject page)
        {
            Component tickets = Get(page, "TicketsDialog");
            Set(tickets, "m_ticketsText", Text(page, "Tickets"));
            Set(tickets, "m_costText", Text(page, "Cost"));
            Set(tickets, "m_refillCostText", Text(page, "Refill cost"));
            return tickets;
        }

        /// <summary>A button that closes the dialog on top.</summary>
        static void Close(GameObject page, string name)
        {
            // Adds a new CloseDialogPage on every call, so a page that calls Close twice carries
            // two of them.
            Button(page, name, page.AddComponent<CloseDialogPage>(), "ClosePage");
        }

        /// <summary>A button back to the menu page before.</summary>
        static void Back(GameObject page)
        {
            // Like Close, this adds a new OpenPreviousMenuPage component on each call.
            Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
        }
    }
}
