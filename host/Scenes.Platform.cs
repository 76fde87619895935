/*
 * Builds the device-facing and downloadable parts of the game and registers the social dialog and
 * debug pages. It makes the object that plugins report back to, a play reminder, a one-bundle
 * catalog whose bundle holds the UI click-sound source, and the audio pool that loads that source.
 * PlatformServer and PlatformCommon both build their paths from BundleName, BundleCRC and
 * BundleAsset through BundleFile. Because of that, the file the server holds, the content
 * registered under it and the catalog entry always agree, and changing a constant moves all three
 * together. The debug menu pages are made from HandlerButton, DebugButton and OpenOverlay.
 */
using System;
using Lorsalio.Localisation;
using SonicDash.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The bundle the shipped catalog lists and the bundle address serves: the source the UI's click sounds play on.</summary>
        public const string BundleName = "uiaudio", BundleAsset = "ButtonAudioSource";
        /// <summary>
        /// BundleCRC is used twice: once as the catalog entry's CRC and once, written in hex, as
        /// part of the bundle's file name.
        /// </summary>
        public const int BundleCRC = 0x1A2B;

        static string BundleFile
        {
            // ToString("X") writes upper-case hex with no prefix or padding. With the constants
            // above this gives "uiaudio" + "1A2B" + ".unity3d", which is uiaudio1A2B.unity3d.
            get { return BundleName + BundleCRC.ToString("X") + ".unity3d"; }
        }

        /// <summary>Points the game's bundle address at the server stand-in, which serves the catalog's bundle.</summary>
        public static void PlatformServer(GameServer.Server server)
        {
            // The variable is set for this process only. The concatenation adds no separator, so a
            // server Url without a trailing slash runs straight into "bundles/".
            Environment.SetEnvironmentVariable("BUNDLE_SERVER_URL", server.Url + "bundles/");
            // The server holds the file under the key "android/" plus BundleFile, which is
            // android/uiaudio1A2B.unity3d with the current constants.
            server.SetBundle("android/" + BundleFile, System.Text.Encoding.UTF8.GetBytes("placeholder bundle " + BundleFile));
        }

        /// <summary>The object the device's plugins report back to, the play reminders, the bundle catalog and the pool that loads from it.</summary>
        static void PlatformCommon()
        {
            // The report object takes its name from AdNetwork.Sdk.ReportObject and carries an
            // AlleLorController.
            Object(AdNetwork.Sdk.ReportObject, "AlleLorController");

            // This single reminder draws its text from three inactive-player strings and becomes
            // the scheduler's only entry. GameObject.Find returns null when no active object named
            // Notifications exists, so that object must already be built before this runs.
            SonicDash.NotificationScheduler.PlayReminderNotification reminder = new SonicDash.NotificationScheduler.PlayReminderNotification();
            reminder.m_notificationTextPool = new[] { LanguageStringIdentifier.NOTIFICATION_PLAYER_INACTIVE, LanguageStringIdentifier.NOTIFICATION_PLAYER_INACTIVE_1, LanguageStringIdentifier.NOTIFICATION_PLAYER_INACTIVE_2 };
            Set(Get(GameObject.Find("Notifications"), "NotificationScheduler"), "m_playReminderNotifications", new[] { reminder });

            // The prefab holding an AudioSource is registered as the content of BundleFile. The
            // catalog names the same bundle, CRC and single asset and is registered as
            // catalog.unity3d. The prefab name, bundle name and asset name all come from the
            // constants, so the catalog and the content stay matched.
            GameObject source = EngineHost.CreatePrefab(BundleAsset);
            source.AddComponent<AudioSource>();
            AssetBundle.RegisterContent(BundleFile, null, source);
            AssetBundleCatalog.AssetBundleData bundle = new AssetBundleCatalog.AssetBundleData { BundleName = BundleName, CRC = BundleCRC };
            bundle.Assets.Add(BundleAsset);
            AssetBundleCatalog catalog = ScriptableObject.CreateInstance<AssetBundleCatalog>();
            catalog.Bundles.Add(bundle);
            AssetBundle.RegisterContent("catalog.unity3d", catalog);
            // No bundle ships inside the game: the catalog's bundle is downloaded.
            EngineHost.RegisterResource("AssetBundles/resourcelist", ScriptableObject.CreateInstance<ResourceList>());

            // The pool first: CommonAudio looks its pool up when it starts.
            GameObject audio = Object("CommonAudio");
            // The pool named AudioSource takes BundleAsset from the asset bundle rather than from
            // a prefab. It starts with one instance and is set to ExpandIfFull.
            nwPrefabPool.PoolProperties pool = new nwPrefabPool.PoolProperties();
            pool.m_poolName = "AudioSource";
            pool.m_poolSource = nwPrefabPool.PoolProperties.Source.AssetBundle;
            pool.m_resourceName = BundleAsset;
            pool.m_initialSize = 1;
            pool.m_behaviour = nwPrefabPool.PoolProperties.Behaviour.ExpandIfFull;
            Set(audio.AddComponent<nwPrefabPool>(), "m_poolProperties", new System.Collections.Generic.List<nwPrefabPool.PoolProperties> { pool });
            // CommonAudio gets two clips, Positive and then Negative. Each is 4410 single-channel
            // samples at 44100 Hz, which is 0.1 seconds.
            Set(audio.AddComponent(TypeOf("CommonAudio")), "m_audio", new[] { AudioClip.Create("Positive", 4410, 1, 44100, false), AudioClip.Create("Negative", 4410, 1, 44100, false) });
        }

        /// <summary>The settings page's social panel and button, and the button that opens the debug menu in a development build.</summary>
        static void PlatformSettings(GameObject page)
        {
            // The panel content receives its reward-offer and signed-in children, its prize text,
            // its label string and a prize icon. The Social button's handler receives its Log in
            // and Log out children, and its Click method is wired to that button.
            GameObject panel = Child(page, "Social panel");
            Component content = panel.AddComponent(TypeOf("SettingsFacebookPanelContent"));
            Set(content, "m_rewardContent", Child(panel, "Reward offer"));
            Set(content, "m_simpleContent", Child(panel, "Signed in"));
            Set(content, "m_prizeText", Text(panel, "Social prize"));
            Set(content, "m_localisationId", LanguageStringIdentifier.LABEL_SETTINGS_FACEBOOK);
            Set(content, "m_prizeIcon", PrizeIcon(panel));
            Component social = HandlerButton(panel, "Social", "FacebookButtonHandler", "Click");
            Set(social, "m_logInText", Child(social.gameObject, "Log in"));
            Set(social, "m_logOutText", Child(social.gameObject, "Log out"));

            GameObject debug = Child(page, "Debug", "ShowIfDev");
            // The OpenMenuPage is added first and then fetched back through Get for the listener,
            // so both lines refer to the same component on the debug object.
            Set(debug.AddComponent(TypeOf("OpenMenuPage")), "m_pageToOpen", MenuPageIdentifier.debug);
            debug.AddComponent<Button>().onClick.AddPersistentListener(Get(debug, "OpenMenuPage"), "OpenPage");
        }

        /// <summary>The social login's prize box as the store sells it; each product takes A/B overrides, named Vendor_&lt;id&gt;.</summary>
        static void PlatformVendor(GameObject vendor)
        {
            // The box is priced in RedStarRings, quantity 1. The loop that follows covers every
            // VendorProduct under vendor, including inactive ones because of the true argument, so
            // products added before this call also get ABTesting, not only the box.
            Product(vendor, "FacebookBox", VendorProduct.ProductCategory.PrizeBox, Vendor.ProductItems.PrizeBoxItemName, 1, VendorProduct.ProductCost.Type.RedStarRings);
            foreach (VendorProduct product in vendor.GetComponentsInChildren<VendorProduct>(true))
            {
                product.gameObject.AddComponent<ABTesting>();
            }
        }

        /// <summary>The social login's prize box: red star rings.</summary>
        static void PlatformPrizes(GameObject prizes)
        {
            // The prize box uses the same name as the vendor product above, so the two match; it
            // holds 5 of the RedStarRing prize.
            AddPrizeBox(prizes, "FacebookBox", "RedStarRing", 5);
        }

        static Component PrizeIcon(GameObject parent)
        {
            GameObject go = Child(parent, "Prize icon");
            Component icon = go.AddComponent<PrizeIconController>();
            // There is one entry per ProductCategory value, in the order Enum.GetValues returns
            // them, which is sorted by underlying value. Each entry points at a child named after
            // the category plus " icon", for example "PrizeBox icon". A new enum value therefore
            // gets its own icon child without further changes here.
            Array categories = Enum.GetValues(typeof(VendorProduct.ProductCategory));
            PrizeIconController.CategoryIcon[] icons = new PrizeIconController.CategoryIcon[categories.Length];
            for (int i = 0; i < icons.Length; i++)
            {
                VendorProduct.ProductCategory category = (VendorProduct.ProductCategory)categories.GetValue(i);
                icons[i] = new PrizeIconController.CategoryIcon { m_category = category, m_icon = Child(go, category + " icon") };
            }
            Set(icon, "m_icons", icons);
            return icon;
        }

        /// <summary>
        /// A button with its handler on the same object: the handler adds its own listener, or the
        /// scene wires the method given. A handler's ButtonText shows on the button's label.
        /// </summary>
        static Component HandlerButton(GameObject parent, string name, string handler, string method = null)
        {
            GameObject go = Child(parent, name);
            Button button = go.AddComponent<Button>();
            // The handler type is found by name through TypeOf. When method is null, no listener
            // is added here.
            Component component = go.AddComponent(TypeOf(handler));
            if (method != null)
            {
                button.onClick.AddPersistentListener(component, method);
            }
            // GetProperty looks for a public property named ButtonText. When one exists, a label
            // child named after the button plus " label" is made and its text is bound to that
            // property.
            if (component.GetType().GetProperty("ButtonText") != null)
            {
                Text label = Text(go, name + " label");
                Bind(label.gameObject, component, "ButtonText", label, "text");
            }
            return component;
        }

        /// <summary>A debug cheat's button: it plays the UI click sound as well.</summary>
        static Component DebugButton(GameObject parent, string name, string handler, string method = null)
        {
            Component component = HandlerButton(parent, name, handler, method);
            // ButtonAudio goes on the same object as the button and handler, after both.
            component.gameObject.AddComponent(TypeOf("ButtonAudio"));
            return component;
        }

        static void OpenOverlay(GameObject page, string name, OverlayPageIdentifier overlay, bool open)
        {
            GameObject button = Child(page, name);
            // A single flag picks three matching choices: open uses OpenOverlayPage, m_pageToOpen
            // and OpenPage, and otherwise CloseOverlayPage, m_pageToClose and ClosePage. The
            // component, field and method therefore always fit each other.
            Component component = button.AddComponent(TypeOf(open ? "OpenOverlayPage" : "CloseOverlayPage"));
            Set(component, open ? "m_pageToOpen" : "m_pageToClose", overlay);
            button.AddComponent<Button>().onClick.AddPersistentListener(component, open ? "OpenPage" : "ClosePage");
        }

        /// <summary>The social login's reward dialog, the debug menu pages and the debug overlays.</summary>
        static void RegisterPlatformPages()
        {
            Page("facebook_login_confirm", PageType.Dialog, "DialogPage", page =>
            {
                Component confirm = page.AddComponent(TypeOf("DialogFacebookLoginConfirm"));
                Set(confirm, "m_prizeText", Text(page, "Prize"));
                Set(confirm, "m_prizeIcon", PrizeIcon(page));
                // Claim first runs the dialog's award method, wired by Button, and then closes the
                // dialog through a CloseDialogPage added to the page.
                Button(page, "Claim", confirm, "AwardFacebookLogin").onClick.AddPersistentListener(page.AddComponent<CloseDialogPage>(), "ClosePage");
            });

            Page("debug", PageType.Menu, "MenuPage", page =>
            {
                // Each pair is a button name and a handler type name. DebugButton is called here
                // without a method, so no click listener is added for these buttons in this scene.
                foreach (string[] cheat in new[]
                {
                    new[] { "Rings", "DebugGainRingsHandler" }, new[] { "UnlockCharacters", "DebugUnlockCharsHandler" }, new[] { "OneCharacter", "DebugResetToOneChar" },
                    new[] { "ResetXP", "DebugResetAllXP" }, new[] { "InboxRewards", "DebugAddInboxRewards" }, new[] { "UnlockSprites", "DebugUnlockSpritesHandler" },
                    new[] { "ResetSave", "ResetSaveButtonHandler" }, new[] { "EmailLogs", "DebugEmailLogs" },
                    new[] { "Invincibility", "ToggleInvincibilityHandler" }, new[] { "Gyro", "ToggleGyroDebug" }, new[] { "HUD", "ToggleHUDInvisibleHandler" },
                    new[] { "FPS", "ToggleFPSDebug" }, new[] { "Tutorial", "ToggleTutorialButtonHandler" }, new[] { "Difficulty", "ToggleResetDifficultyHelper" },
                    new[] { "LockSonic", "ToggleSONICLockButtonHandler" }, new[] { "LockTails", "ToggleTAILSLockButtonHandler" }, new[] { "BuyTails", "ToggleTAILSPurchaseButtonHandler" },
                    new[] { "LockKnuckles", "ToggleKNUCKLESLockButtonHandler" }, new[] { "BuyKnuckles", "ToggleKNUCKLESPurchaseButtonHandler" },
                    new[] { "LockAmy", "ToggleAMYLockButtonHandler" }, new[] { "LockSticks", "ToggleSTICKSLockButtonHandler" },
                })
                {
                    DebugButton(page, cheat[0], cheat[1]);
                }
                // The crasher object starts inactive and is handed to DebugCrash as m_crasher.
                GameObject crasher = Child(page, "Crasher");
                crasher.SetActive(false);
                Set(DebugButton(page, "Crash", "DebugCrash"), "m_crasher", crasher);
                DebugButton(page, "SmashMode", "DebugSmashMode", "TriggerSmashMode");
                Component enerbeam = DebugButton(page, "Enerbeam", "ToggleTestEnerbeam", "Toggle");
                // The Enerbeam handler receives its own label's text as a PropertyReference rather
                // than a Text component.
                Set(enerbeam, "m_buttonText", new PropertyReference(Text(enerbeam.gameObject, "Enerbeam label"), "text"));
                // DebugDailyLoginHandler sits on the page itself and gets the Button on the
                // FakeLoginYesterday child.
                Set(page.AddComponent(TypeOf("DebugDailyLoginHandler")), "m_fakeLoginYesterday", Child(page, "FakeLoginYesterday").AddComponent<Button>());

                GameObject sprites = Child(page, "Sprites");
                Component spriteDebug = sprites.AddComponent(TypeOf("SpriteDebugHandler"));
                // Field names are built from the list entries. For example, selectSprite becomes
                // m_selectSpriteButton and, below, spriteType becomes m_spriteTypeText. Each entry
                // also names its child, so an entry must match a field on SpriteDebugHandler.
                foreach (string button in new[] { "selectSprite", "purchaseSprite", "removeSprite", "upgradeSprite", "equipSprite", "unequipSprite", "resetSprite", "clearInventory", "decreaseDropTime" })
                {
                    Set(spriteDebug, "m_" + button + "Button", Child(sprites, button).AddComponent<Button>());
                }
                foreach (string text in new[] { "spriteType", "currentSprite", "spriteLevel" })
                {
                    Set(spriteDebug, "m_" + text + "Text", Text(sprites, text));
                }

                // Two buttons open debug sub-pages. The Status/HideStatus and Display/HideDisplay
                // pairs open and close the two debug overlays.
                OpenPage(page, "Abilities", MenuPageIdentifier.debug_abilities);
                OpenPage(page, "Popups", MenuPageIdentifier.debug_popups);
                OpenOverlay(page, "Status", OverlayPageIdentifier.debug_status, true);
                OpenOverlay(page, "HideStatus", OverlayPageIdentifier.debug_status, false);
                OpenOverlay(page, "Display", OverlayPageIdentifier.debug_display, true);
                OpenOverlay(page, "HideDisplay", OverlayPageIdentifier.debug_display, false);
                Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
            });

            Page("debug_abilities", PageType.Menu, "MenuPage", page =>
            {
                Component abilities = page.AddComponent(TypeOf("AbilitiesDebugHandler"));
                // Each pair is a field name and a child name. For example, m_toggleSlot1 takes the
                // Button on the child named Slot1.
                foreach (string[] button in new[]
                {
                    new[] { "m_decreaseAbility", "DecreaseAbility" }, new[] { "m_increaseAbility", "IncreaseAbility" }, new[] { "m_toggleSlot1", "Slot1" },
                    new[] { "m_toggleSlot2", "Slot2" }, new[] { "m_decreaseChar", "PreviousCharacter" }, new[] { "m_increaseChar", "NextCharacter" },
                })
                {
                    Set(abilities, button[0], Child(page, button[1]).AddComponent<Button>());
                }
                Set(abilities, "m_selectedCharacterText", Text(page, "Character"));
                Set(abilities, "m_UpgradableLevelText", Text(page, "Level"));
                Set(abilities, "m_BonusSlot1StatusText", Text(page, "Slot1Status"));
                Set(abilities, "m_BonusSlot2StatusText", Text(page, "Slot2Status"));
                Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
            });

            Page("debug_popups", PageType.Menu, "MenuPage", page =>
            {
                DebugButton(page, "LevelUpRewards", "LaunchLevelUpRewardInterstitial");
                DebugButton(page, "Notification", "TriggerNotificationDebugHandler");
                DebugButton(page, "Interstitial", "DebugShowAdHandler");
                // Both ad buttons use DebugShowAdHandler. Only the second one is set to
                // AdType.Rewarded; the first keeps the field's default.
                Set(DebugButton(page, "RewardedAd", "DebugShowAdHandler"), "m_adType", SonicDash.DebugMenu.DebugShowAdHandler.AdType.Rewarded);
                Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
            });

            Page("debug_status", PageType.Overlay, "OverlayPage", page =>
            {
                Component status = page.AddComponent(TypeOf("DebugStatusBar"));
                // Each name maps to its field by adding the m_ prefix, so versionText fills
                // m_versionText.
                foreach (string text in new[] { "versionText", "bundleText", "serverText", "gameplaySectionText", "adRewardedText", "adInterstitialText" })
                {
                    Set(status, "m_" + text, Text(page, text));
                }
            });

            Page("debug_display", PageType.Overlay, "OverlayPage", page =>
            {
                // The display overlay is just two Text children. FPS and Bundles each pass a type
                // name to Child along with their own name.
                Child(page, "FPS", "FPSText").AddComponent<Text>();
                Child(page, "Bundles", "AssetBundleDebugHelper").AddComponent<Text>();
            });
        }
    }
}
