/*
 * Builds the boot scene and the long-lived content of the game, as part of the Scenes class. Each
 * Build method makes named objects with the listed components through Object and fills their
 * private fields by name through Get and Set, as a scene file's data would. BuildBoot sets up the
 * entry point in boot mode with the language, boot flow and device objects. The other Build
 * methods add the managers, page systems, store, missions, login bonuses and prizes, and hand the
 * rest to the Store, Sprite and Platform helpers. CharacterInformation registers one information
 * prefab per character value as a resource, under the path it was created with.
 */
using System;
using System.Collections.Generic;
using SonicDash.Constants;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Inventory;
using SonicDash.Loaders;
using SonicDash.Missions;
using SonicDash.Progress;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The first scene: the entry point, the language and the boot screen.</summary>
        static void BuildBoot()
        {
            GameObject entry = Object("EntryPoint", "EntryPoint");
            // The entry point's mode goes into its private field, the way serialized scene data
            // would set it.
            Set(Get(entry, "EntryPoint"), "m_entryMode", EntryPoint.Mode.Boot);

            Object("Language", "HLLanguageState", "HLLanguageStrings", "HLLanguageUtilities");

            GameObject boot = Object("BootFlow", "BootFlow");
            // The boot flow's canvas is a Canvas added to the same object.
            Set(Get(boot, "BootFlow"), "m_canvas", boot.AddComponent<Canvas>());

            Features(Object("Devices", "SupportedDevices", "SupportedFeatures"));
        }

        /// <summary>The managers that live for the whole app: profile, server, rewards, settings.</summary>
        static void BuildCommon()
        {
            Object("Profile", "PlayerStateManager", "PlayerStats", "GlobalSettings", "TimeScaler", "FrameTime", "AgeLimitManager", "RateUs", "AchievementsManager");
            GameObject music = Object("Music", "MusicManager");
            // The music manager plays through an AudioSource added to its own object.
            Set(Get(music, "MusicManager"), "m_audioPlayer", music.AddComponent<AudioSource>());
            Object("Social", "SLPluginSocial");
            Object("CharacterInformation", "CharacterInformationController");
            CharacterInformation();
            GameObject ladder = Object("ProgressLadder", "ProgressLadderManager");
            Set(Get(ladder, "ProgressLadderManager"), "m_progressLadderItemList", Ladder());
            Tutorial(Get(Object("Tutorial", "FTUEManager"), "FTUEManager"));
            Object("Server", "ServerDispatch", "ServerDispatchEvents", "ServerDispatchMessages");
            Object("Inbox", "InboxManager");
            Object("Tickets", "TicketManager", "VipManager", "DailyVipUpsellManager");
            Object("Notifications", "NotificationManager", "NotificationScheduler");
            Set(Get(Object("Progress", "FeatureUnlockManager", "XPProgressManager"), "FeatureUnlockManager"), "m_FeatureList", Features());
            RankDisplay(Object("Events", "EventsController", "EventThemeController"));
            Object("Services", "Telemetry", "ABFileUpdater", "AssetBundleManager", "AssetManager", "FyberAdsManager");
            Object("Characters", "CharacterUnLocks", "CharacterAbilityLevels", "CharacterSelectedInfo", "Currency", "DistancePrizeManager");
            Object("Sprites", "SpriteInventory", "SpriteDropManager", "SpriteLoader");
            Object("Offers", "InterstitialTriggerManager", "TargettedOfferManager");
            Object("Audio", "UISoundEffectManager");
            StoreCommon();
            PlatformCommon();
        }

        /// <summary>The page systems and the boot-time page settings.</summary>
        static void BuildGui()
        {
            GameObject gui = Object("Gui", "GuiInitializer", "AndroidBackButtonManager", "FadeTransition", "MenuBloomTransition", "FloatingScoreManager");
            // The GUI opens on the splash menu page with the hud overlay, and lists the menu
            // background as its one always-loaded overlay.
            Set(Get(gui, "GuiInitializer"), "m_defaultMenuPageIdentifier", SonicDash.UI.MenuPageIdentifier.splash);
            Set(Get(gui, "GuiInitializer"), "m_defaultOverlayPageIdentifier", SonicDash.UI.OverlayPageIdentifier.hud);
            Set(Get(gui, "GuiInitializer"), "m_alwaysLoadedOverlays", new[] { SonicDash.UI.OverlayPageIdentifier.menu_background });
            Child(gui, "Back key", "AndroidBackButtonTrigger");
            OnlineGui(gui);
        }

        /// <summary>
        /// The information prefab each character's pages show, as Resources holds it: its character,
        /// the ladder level it unlocks at and the string ids UpdateLocalisedStrings hands on (name,
        /// ability, score bonus).
        /// </summary>
        public static void CharacterInformation()
        {
            // One prefab per value of the character enum, None included. None has a fixed path;
            // every other value builds "Characters/<product name>/<scene name>_info" from its own
            // names.
            foreach (CharacterDefines.Type character in Enum.GetValues(typeof(CharacterDefines.Type)))
            {
                string path = character == CharacterDefines.Type.None ? "Characters/None_info"
                    : "Characters/" + CharacterDefines.GetProductName(character) + "/" + CharacterDefines.GetSceneName(character) + "_info";
                GameObject info = EngineHost.CreatePrefab(path);
                // The information component is added by type name; for None it stays with no
                // fields set.
                Component information = info.AddComponent(TypeOf("TeamSwapCharacterInformation"));
                if (character != CharacterDefines.Type.None)
                {
                    // The upper-cased enum name builds the string ids, so a value named Runner
                    // gives NAME_RUNNER, SIGNATURE_ABILITY_RUNNER_SHORT and so on.
                    string name = character.ToString().ToUpperInvariant();
                    // The unlock level below is taken from a seven-entry array indexed by the
                    // enum's integer value, so only values 0 to 6 have a level.
                    Set(information, "m_character", character);
                    // Past the starter and the tutorial's second runner, one character each on a
                    // later level of the ladder (0-based): 3, 4, 6, 8.
                    Set(information, "m_unlocksAtLevel", new[] { 0, 0, 0, 3, 4, 6, 8 }[(int)character]);
                    foreach (string[] id in new[]
                    {
                        new[] { "m_name", "NAME_" + name }, new[] { "m_abilityDescription", "SIGNATURE_ABILITY_" + name },
                        new[] { "m_abilityShortDescription", "SIGNATURE_ABILITY_" + name + "_SHORT" }, new[] { "m_abilityLongDescription", "SIGNATURE_ABILITY_" + name + "_LONG" },
                        new[] { "m_scoreBonusShortDescription", "SCORE_MULTIPLIER_" + name + "_SHORT" }, new[] { "m_scoreBonusLongDescription", "SCORE_MULTIPLIER_" + name + "_LONG" },
                    })
                    {
                        // Each id is parsed into the language enum, so an id with no matching
                        // member throws here, while the scene is built.
                        Set(information, id[0], Enum.Parse(typeof(LanguageStringIdentifier), id[1]));
                    }
                }
                // Registered under the path the prefab was created with, so a Resources load of
                // that path finds it.
                EngineHost.RegisterResource(path, info);
            }
        }

        static void BuildSprites()
        {
            SpriteDatabaseContent(Object("SpriteDatabase", "SpriteDatabase"));
        }

        /// <summary>The store: the currencies, and the revive paid with red star rings (1, 2, then 4, after an advert revive too).</summary>
        static void BuildVendor()
        {
            GameObject vendor = Object("Vendor", "Vendor");
            // Each call passes id, category, item, quantity, cost type and then the costs; the
            // three currency products each sell one unit of their item.
            Product(vendor, "GoldRing", VendorProduct.ProductCategory.GoldRing, Vendor.ProductItems.GoldRingsItemName, 1, VendorProduct.ProductCost.Type.GoldRings);
            Product(vendor, "RedStarRing", VendorProduct.ProductCategory.RedRing, Vendor.ProductItems.RedStarRingsItemName, 1, VendorProduct.ProductCost.Type.RedStarRings);
            Product(vendor, "XP", VendorProduct.ProductCategory.XP, Vendor.ProductItems.XPItemName, 1, VendorProduct.ProductCost.Type.GoldRings);
            // Skipping a mission costs 10 red star rings and gives no item.
            Product(vendor, Vendor.ProductNames.SkipMission, VendorProduct.ProductCategory.GoldRing, null, 0, VendorProduct.ProductCost.Type.RedStarRings, 10);
            Product(vendor, "Revive", VendorProduct.ProductCategory.InGameProduct, null, 0, VendorProduct.ProductCost.Type.RedStarRings, 1, 2, 4);
            Product(vendor, "Revive_UsedFreeRevive", VendorProduct.ProductCategory.InGameProduct, null, 0, VendorProduct.ProductCost.Type.RedStarRings, 1, 2, 4);
            StoreProducts(vendor);
            SpriteProducts(vendor);
            PlatformVendor(vendor);
        }

        /// <summary>
        /// Passes everything on unchanged to StoreProduct; params lets a caller list zero or more
        /// costs.
        /// </summary>
        static void Product(GameObject vendor, string id, VendorProduct.ProductCategory category, string item, int quantity, VendorProduct.ProductCost.Type costType, params int[] costs)
        {
            StoreProduct(vendor, id, category, item, quantity, costType, costs);
        }

        /// <summary>The missions: the tutorial's and the two chains, with the criteria they count.</summary>
        static void BuildMissions()
        {
            GameObject missions = Object("Missions", "MissionManager");
            // The criteria array comes from the mission chains built on this object, and
            // EventCriteria then adds its own criteria to the same object.
            Set(Get(missions, "MissionManager"), "m_criteria", MissionChains(missions).ToArray());
            EventCriteria(missions);
        }

        static void BuildDailyLoginBonuses()
        {
            Object("DailyLoginBonuses", "DailyLoginBonusManager");
            StoreDailyLoginBonuses();
        }

        static void BuildPrizes()
        {
            GameObject prizes = Object("Prizes", "PrizeManager", "PrizeBoxManager");
            // Store, sprite and platform prize boxes are all added to the same prizes object, in
            // that order.
            StorePrizeBoxes(prizes);
            SpritePrizeBoxes(prizes);
            PlatformPrizes(prizes);
        }
    }
}
