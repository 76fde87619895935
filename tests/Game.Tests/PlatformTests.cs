using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlatformTests : EngineTest
    {
        static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "platform-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        static AssetBundleCatalog.AssetBundleData BundleData(string name, int crc, params string[] assets)
        {
            AssetBundleCatalog.AssetBundleData data = new AssetBundleCatalog.AssetBundleData();
            data.BundleName = name;
            data.CRC = crc;
            foreach (string asset in assets)
            {
                data.Assets.Add(asset);
            }
            return data;
        }

        /// <summary>A shipped catalog with the given bundles, the embedded ones listed in the resource list, and the bundle managers.</summary>
        static void BuildBundleScene(AssetBundleCatalog.AssetBundleData[] bundles, string[] embedded)
        {
            // The managers keep their bundles in statics, as for one run of the game: start afresh.
            foreach (string field in new[] { "m_isReady", "m_overrideCatalog", "m_assetBundleContents", "m_assetBundleUpgrades" })
            {
                System.Reflection.FieldInfo info = typeof(AssetBundleManager).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                info.SetValue(null, info.FieldType == typeof(bool) ? (object)false : info.FieldType == typeof(AssetBundleCatalog) ? null : Activator.CreateInstance(info.FieldType));
            }
            System.Reflection.FieldInfo contents = typeof(AssetManager).GetField("m_contents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            contents.SetValue(null, Activator.CreateInstance(contents.FieldType));
            Application.persistentDataPath = NewFolder();
            Application.streamingAssetsPath = NewFolder();
            AssetBundleCatalog catalog = ScriptableObject.CreateInstance<AssetBundleCatalog>();
            catalog.Bundles.AddRange(bundles);
            AssetBundle.RegisterContent("catalog.unity3d", catalog);
            ResourceList list = ScriptableObject.CreateInstance<ResourceList>();
            list.Items.AddRange(embedded);
            EngineHost.RegisterResource("AssetBundles/resourcelist", list);
            EngineHost.Build(() => new GameObject("Assets").AddComponent<AssetManager>());
        }

        [Fact]
        public void AssetLoadsFromItsEmbeddedBundle()
        {
            GameObject prefab = EngineHost.CreatePrefab("RingPickup");
            AssetBundle.RegisterContent("ringsAB12.unity3d", null, prefab);
            BuildBundleScene(new[] { BundleData("rings", 0xAB12, "RingPickup") }, new[] { "ringsAB12.unity3d" });

            Assert.True(EngineHost.RunUntil(() => AssetBundleManager.IsReady, 2.0f));
            List<AssetBundleCatalog.AssetBundleData> found;
            Assert.Equal(1, AssetBundleManager.GetAssetBundlesForBaseName("rings", out found));

            AssetHandle handle = AssetManager.LoadAsset("RingPickup", null, typeof(GameObject));
            Assert.True(EngineHost.RunUntil(() => handle.IsReady, 2.0f));
            Assert.Same(prefab, handle.Asset);
            Assert.True(handle.IsLatest);
            AssetBundleManager.AssetBundleRef bundle = AssetBundleManager.Contents["rings"];
            Assert.True(bundle.IsReady && bundle.IsLoaded);
            Assert.Equal(AssetBundleManager.AssetBundleRef.LoadSource.Package, bundle.m_loadSource);
        }

        [Fact]
        public void BundleNotShippedIsDownloadedFromTheBundleAddress()
        {
            ServerURLs.BundleAddress = "http://127.0.0.1:1/bundles/";
            Material material = new Material((Shader)null);
            material.name = "Skin";
            AssetBundle.RegisterContent("skins7.unity3d", null, material);
            BuildBundleScene(new[] { BundleData("skins", 7, "Skin") }, new string[0]);

            AssetHandle handle = AssetManager.LoadAsset("Skin", null, typeof(Material));
            Assert.True(EngineHost.RunUntil(() => handle.IsReady, 2.0f));

            AssetBundleManager.AssetBundleRef bundle = AssetBundleManager.Contents["skins"];
            Assert.Equal("http://127.0.0.1:1/bundles/android/skins7.unity3d", bundle.m_url);
            Assert.Equal(AssetBundleManager.AssetBundleRef.LoadSource.Cache, bundle.m_loadSource);
            Assert.Same(material, handle.Asset);
        }

        /// <summary>The ad services as the game starts them, with the ad network's SDK up.</summary>
        static void StartAds()
        {
            EngineHost.Build(() => new GameObject("Ads").AddComponent<FyberAdsManager>());
            typeof(Lorsalio.Ads).GetField("m_enabled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            Lorsalio.Ads.Initialise();
        }

        [Fact]
        public void CohortOverrideFileFromTheServerSetsAFieldUntilItExpires()
        {
            ServerTestScene.Reset();
            ServerURLs.ABTestServer = ServerTestScene.Server.Url + "abtests/";
            Application.persistentDataPath = NewFolder();
            HLTime.SetServerTime(DateTime.UtcNow);
            string endTime = DateTime.UtcNow.AddMinutes(10).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            ServerTestScene.Server.SetABFile(ServerTestScene.Server.NewPlayerCohort, "{\"credits\":{\"0\":{\"component_type\":\"CreditsScroller\",\"component_index\":0,"
                + "\"m_scrollSpeed\":{\"value\":\"2.5\",\"endTime\":\"" + endTime + "\",\"expiredValue\":\"0.5\"}}}}");
            GameObject credits = null;
            EngineHost.Build(() =>
            {
                new GameObject("AB").AddComponent<ABFileUpdater>();
                credits = new GameObject("Credits");
                credits.AddComponent<ABTesting>().ObjectIdentifier = "credits";
            });

            ServerTestScene.StartDispatch();
            Assert.True(ServerTestScene.WaitFor(() => ABFileUpdater.IsUpToDate && credits.GetComponent<SonicDash.UI.CreditsScroller>() != null));
            SonicDash.UI.CreditsScroller scroller = credits.GetComponent<SonicDash.UI.CreditsScroller>();
            Assert.Equal(2.5f, scroller.m_scrollSpeed);

            HLTime.SetServerTime(DateTime.UtcNow.AddHours(1));
            EngineHost.Step();
            HLTime.SetServerTime(DateTime.UtcNow);
            Assert.Equal(0.5f, scroller.m_scrollSpeed);
        }

        static T DebugButton<T>(string name) where T : MonoBehaviour
        {
            GameObject button = new GameObject(name);
            button.AddComponent<UnityEngine.UI.Button>();
            return button.AddComponent<T>();
        }

        [Fact]
        public void DebugTogglesSwitchWhatTheirLabelsSay()
        {
            SonicDash.DebugMenu.ToggleInvincibilityHandler invincibility = null;
            SonicDash.DebugMenu.ToggleGyroDebug gyro = null;
            SonicDash.DebugMenu.ToggleHUDInvisibleHandler hud = null;
            Canvas hudCanvas = null;
            EngineHost.Build(() =>
            {
                new GameObject("Parameters").AddComponent<SonicDash.Player.CharacterDefaultParameters>();
                hudCanvas = new GameObject("HUD").AddComponent<Canvas>();
                new GameObject("Hud").AddComponent<SonicDash.UI.Content.GameplayHud>().transform.SetParent(hudCanvas.transform);
                invincibility = DebugButton<SonicDash.DebugMenu.ToggleInvincibilityHandler>("Invincible");
                gyro = DebugButton<SonicDash.DebugMenu.ToggleGyroDebug>("Gyro");
                hud = DebugButton<SonicDash.DebugMenu.ToggleHUDInvisibleHandler>("HudToggle");
            });
            bool gyroWas = Input.gyro.enabled;

            foreach (MonoBehaviour handler in new MonoBehaviour[] { invincibility, gyro, hud })
            {
                handler.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            }

            Assert.True(SonicDash.Player.CharacterDefaultParameters.Instance.m_characterParameters.m_debugInvincible);
            Assert.Equal("Invincibility: ON", invincibility.ButtonText);
            Assert.Equal(!gyroWas, Input.gyro.enabled);
            Assert.Equal("Gyro: " + (gyroWas ? "Disabled" : "Enabled"), gyro.ButtonText);
            Assert.False(hudCanvas.enabled);
            Assert.Equal("HUD Invisible: ON", hud.ButtonText);

            hud.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(hudCanvas.enabled);
            Input.gyro.enabled = gyroWas;
        }

        [Fact]
        public void EmailLogsOpensAMailtoWithTheIdsSaveFileAndNetworkLog()
        {
            Application.persistentDataPath = NewFolder();
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "ctnet_log.txt"), "[Login] ===\n{\"token\":1}\n");
            SonicDash.DebugMenu.DebugEmailLogs logs = null;
            EngineHost.Build(() => logs = DebugButton<SonicDash.DebugMenu.DebugEmailLogs>("EmailLogs"));

            logs.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

            string mail = Assert.Single(Application.openedURLs);
            Assert.StartsWith("mailto:debuglogs@mail.example?subject=SonicBoom%20IDs%20and%20Logs&body=Player%20ID%3A%20", mail);
            Assert.Contains("SAVE%20FILE%3A%20%0A", mail);
            string log = WWW.UnEscapeURL(mail.Substring(mail.IndexOf("%0ACTNet%20LOG", StringComparison.Ordinal)));
            Assert.Contains("[Login] ", log);
            Assert.Contains("{\"token\":1}", log);
            Assert.DoesNotContain(" ", mail);
        }

        /// <summary>A fresh profile loaded from an empty save, as at boot.</summary>
        static void LoadProfile()
        {
            Application.persistentDataPath = NewFolder();
            EngineHost.Build(() =>
            {
                GameObject profile = new GameObject("Profile");
                profile.AddComponent<SonicDash.PlayerStateManager>();
                profile.AddComponent<SonicDash.PlayerStats>();
                profile.AddComponent<SonicDash.FTUE.FTUEManager>();
            });
            EngineHost.Step();
            HLPropertyStore.Load();
        }

        /// <summary>The device's notification plugin as a test plays it: what was scheduled, and the notification it was opened from.</summary>
        class NotificationPlugin
        {
            public readonly List<string> Scheduled = new List<string>();
            public readonly Dictionary<string, long> FireTimes = new Dictionary<string, long>();
            public readonly List<KeyValuePair<string, string>> Received = new List<KeyValuePair<string, string>>();
            readonly List<string> m_params = new List<string>();

            public NotificationPlugin()
            {
                EngineHost.RegisterJavaClass("com.dorbetor.sonicboomandroid.plugin.notifications.HLNotificationInterface", Call);
            }

            object Call(AndroidJavaObject target, string method, object[] args)
            {
                switch (method)
                {
                    case "ScheduleNotificationParams":
                        m_params.Add(args[0] + "=" + args[1]);
                        return null;
                    case "ScheduleNotification":
                        Scheduled.Add(args[2] + ":" + args[0] + (m_params.Count > 0 ? "?" + string.Join("&", m_params) : ""));
                        FireTimes[(string)args[2]] = (long)args[1];
                        m_params.Clear();
                        return null;
                    case "GetNotificationsSize":
                        return Received.Count;
                    case "GetNotificationsKey":
                        return Received[(int)args[0]].Key;
                    case "GetNotificationsValue":
                        return Received[(int)args[0]].Value;
                    default:
                        return null;
                }
            }
        }

        static long UnixMilliseconds(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        /// <summary>Runs the test body on a device clock away from UTC, so local and UTC times differ.</summary>
        static void OnDeviceClockAwayFromUtc(Action body)
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                body();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void SchedulerAsksForRemindersAndRefillNoticesAtTheirTimes()
        {
            OnDeviceClockAwayFromUtc(SchedulerAsksForRemindersAndRefillNotices);
        }

        static void SchedulerAsksForRemindersAndRefillNotices()
        {
            NotificationPlugin plugin = new NotificationPlugin();
            SonicDash.NotificationScheduler scheduler = null;
            EngineHost.Build(() =>
            {
                UITestScene.BuildLanguage("# test table", "REMINDER=Come back");
                GameObject services = new GameObject("Notifications");
                services.AddComponent<SonicDash.NotificationManager>();
                scheduler = services.AddComponent<SonicDash.NotificationScheduler>();
                SonicDash.NotificationScheduler.PlayReminderNotification reminder = new SonicDash.NotificationScheduler.PlayReminderNotification();
                reminder.m_notificationTextPool = new[] { (Lorsalio.Localisation.LanguageStringIdentifier)HLCRC32.GenerateInt("REMINDER") };
                UITestScene.Set(scheduler, "m_playReminderNotifications", new[] { reminder });
                GameObject tickets = new GameObject("Tickets");
                tickets.AddComponent<SonicDash.TicketManager>();
                tickets.AddComponent<SonicDash.SpriteDropManager>();
            });
            LoadProfile();
            DateTime lastRefill = DateTime.Now;
            using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("test"))
            {
                writer.PlayerState.SetNotificationEnabled(SonicDash.NotificationManager.NotificationType.TicketsRefilled, true);
                writer.PlayerState.SetTickets(SonicDash.TicketManager.Instance.MaxPlayerTickets - 3);
                writer.PlayerState.SetLastTicketRefresh(lastRefill);
                writer.PlayerState.SetNotificationEnabled(SonicDash.NotificationManager.NotificationType.FreeSpriteDrop, true);
            }
            SonicDash.NotificationManager.Instance.TryPromptForNotifications();

            long now = UnixMilliseconds(DateTime.UtcNow);
            HLEventDispatch.GenerateEvent("InitialGameLoadComplete");
            HLEventDispatch.GenerateEvent("OnTicketsRefreshed");
            HLEventDispatch.GenerateEvent("OnSpriteDropRefresh");

            Assert.Equal(new[] { "PlayReminder:Come back", "TicketsRefilled:NOTIFICATION_TICKETS_REFILLED?action=GoToPage&pageName=events",
                "FreeSpriteDrop:NOTIFICATION_NEW_SPRITE_AVAILABLE?action=GoToPage&pageName=sprite_drop" }, plugin.Scheduled);
            Assert.InRange(plugin.FireTimes["PlayReminder"] - now, 3 * 86400000L - 5000, 3 * 86400000L + 5000);
            long refill = (long)((SonicDash.TicketManager.Instance.TicketRefreshTime * 3) * 1000);
            Assert.InRange(plugin.FireTimes["TicketsRefilled"] - now, refill - 5000, refill + 5000);
            Assert.InRange(plugin.FireTimes["FreeSpriteDrop"] - now, -5000, 5000);
        }

        [Fact]
        public void NotificationOpenedAtBootOpensItsPage()
        {
            NotificationPlugin plugin = new NotificationPlugin();
            plugin.Received.Add(new KeyValuePair<string, string>("action", "GoToPage"));
            plugin.Received.Add(new KeyValuePair<string, string>("pageName", "sprite_drop"));
            EngineHost.Build(() => new GameObject("Notifications").AddComponent<SonicDash.NotificationManager>());
            LoadProfile();
            using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("tutorial done"))
            {
                writer.PlayerState.SetCompletedFTUEPhases(-1);
            }
            SonicDash.NotificationManager.Instance.TryPromptForNotifications();

            HLEventDispatch.GenerateEvent("InitialGameLoadCompletePreGui");

            System.Reflection.FieldInfo initialPage = typeof(SonicDash.UI.GuiInitializer).GetField("s_initialMenuPage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.Equal(SonicDash.UI.MenuPageIdentifier.sprite_drop, initialPage.GetValue(null));
            initialPage.SetValue(null, SonicDash.UI.MenuPageIdentifier.NONE);
        }

        /// <summary>The device's analytics plugin as a test plays it: each event sent, as "type: name=value, ...".</summary>
        class AnalyticsPlugin
        {
            public readonly List<string> Sent = new List<string>();
            readonly Dictionary<AndroidJavaObject, List<string>> m_events = new Dictionary<AndroidJavaObject, List<string>>();

            public AnalyticsPlugin()
            {
                EngineHost.RegisterJavaClass("com.dorbetor.sonicboomandroid.plugin.analytics.AnalyticsEvent", (target, method, args) =>
                {
                    if (method == "<init>")
                    {
                        m_events[target] = new List<string> { (string)args[0] };
                    }
                    else if (method == "AddParameter")
                    {
                        m_events[target].Add(args[0] + "=" + args[1]);
                    }
                    return null;
                });
                EngineHost.RegisterJavaClass("com.dorbetor.sonicboomandroid.plugin.analytics.HLAnalyticsInterface", (target, method, args) =>
                {
                    if (method == "SendEvent")
                    {
                        List<string> e = m_events[(AndroidJavaObject)args[0]];
                        Sent.Add(e[0] + ": " + string.Join(", ", e.GetRange(1, e.Count - 1)));
                    }
                    return null;
                });
            }

            public string Find(string type)
            {
                return Sent.Find(e => e.StartsWith(type + ": ", StringComparison.Ordinal));
            }
        }

        static VendorProduct Product(Transform vendor, string id, string item, int quantity)
        {
            VendorProduct product = new GameObject(id).AddComponent<VendorProduct>();
            product.transform.SetParent(vendor);
            UITestScene.Set(product, "m_id", id);
            VendorProduct.ProductItem productItem = new VendorProduct.ProductItem();
            UITestScene.Set(productItem, "m_inventoryId", item);
            UITestScene.Set(productItem, "m_quantity", quantity);
            UITestScene.Set(product, "m_items", new[] { productItem });
            return product;
        }

        [Fact]
        public void RewardedAdPaysForAPurchase()
        {
            AnalyticsPlugin analytics = new AnalyticsPlugin();
            EngineHost.Build(() =>
            {
                GameObject features = new GameObject("Features");
                features.AddComponent<SonicDash.SupportedDevices>();
                SonicDash.SupportedFeatures supported = features.AddComponent<SonicDash.SupportedFeatures>();
                Type featureType = typeof(SonicDash.SupportedFeatures).GetNestedType("Feature", System.Reflection.BindingFlags.NonPublic);
                object ads = Activator.CreateInstance(featureType);
                UITestScene.Set(ads, "m_featureType", SonicDash.SupportedFeatures.FeatureType.Ads);
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(featureType));
                list.Add(ads);
                UITestScene.Set(supported, "m_features", list);
                Transform vendor = new GameObject("Vendor").AddComponent<Vendor>().transform;
                Product(vendor, "RedStarRing", "RedStarRings", 1);
            });
            LoadProfile();
            StartAds();
            int before = SonicDash.PlayerState.Instance.RedStarRings;
            List<bool> paid = new List<bool>();

            Vendor.PurchaseContext context = new Vendor.PurchaseContext("RedStarRing");
            context.Quantity = 100;
            context.PayWithIncentivisedAd = true;
            Vendor.Instance.AttemptPurchase(context, (success, writer, purchase) => { paid.Add(success); return true; });

            Assert.True(EngineHost.RunUntil(() => paid.Count > 0, 2.0f));
            Assert.Equal(new[] { true }, paid);
            Assert.Equal(before + 100, SonicDash.PlayerState.Instance.RedStarRings);
            Assert.Equal(1, AdNetwork.Sdk.VideosShown);
            Assert.Equal("IncentivisedAdRewarded: AdProvider=, RewardCurrency=RedStarRing, RewardValue=100", analytics.Find("IncentivisedAdRewarded"));
        }

        [Fact]
        public void InterstitialShowsAfterARunWhenDue()
        {
            SonicDash.UI.Content.ResultsPage results = null;
            EngineHost.Build(() =>
            {
                GameObject page = new GameObject("Results");
                page.SetActive(false);
                results = page.AddComponent<SonicDash.UI.Content.ResultsPage>();
                UITestScene.Set(results, "m_visitsBetweenAds", 1);
            });
            LoadProfile();
            StartAds();

            results.TryToTriggerInterstitalAd();
            Assert.Equal(0, AdNetwork.Sdk.InterstitialsShown);

            SonicDash.PlayerStats.Instance.IncreaseStatBy(SonicDash.PlayerStats.GenericStat.NumberOfRuns, 1);
            for (int visit = 0; visit < 3; visit++)
            {
                results.TryToTriggerInterstitalAd();
            }
            Assert.Equal(2, AdNetwork.Sdk.InterstitialsShown);
        }

        static void Click(MonoBehaviour handler)
        {
            handler.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }

        [Fact]
        public void DebugCheatsChangeTheProfile()
        {
            SonicDash.DebugMenu.DebugGainRingsHandler rings = null;
            SonicDash.DebugMenu.DebugResetAllXP resetXP = null;
            SonicDash.DebugMenu.DebugUnlockCharsHandler unlock = null;
            SonicDash.DebugMenu.DebugResetToOneChar oneChar = null;
            SonicDash.DebugMenu.DebugAddInboxRewards inbox = null;
            SonicDash.DebugMenu.ResetSaveButtonHandler resetSave = null;
            EngineHost.Build(() =>
            {
                Transform vendor = new GameObject("Vendor").AddComponent<Vendor>().transform;
                Product(vendor, "GoldRing", "GoldRings", 1);
                Product(vendor, "RedStarRing", "RedStarRings", 1);
                GameObject inventory = new GameObject("Inventory");
                inventory.AddComponent<SonicDash.Inventory.CharacterUnLocks>();
                inventory.AddComponent<SonicDash.Inventory.InboxManager>();
                inventory.AddComponent<SonicDash.Progress.ProgressLadderManager>();
                rings = DebugButton<SonicDash.DebugMenu.DebugGainRingsHandler>("Rings");
                resetXP = DebugButton<SonicDash.DebugMenu.DebugResetAllXP>("ResetXP");
                unlock = DebugButton<SonicDash.DebugMenu.DebugUnlockCharsHandler>("Unlock");
                oneChar = DebugButton<SonicDash.DebugMenu.DebugResetToOneChar>("OneChar");
                inbox = DebugButton<SonicDash.DebugMenu.DebugAddInboxRewards>("Inbox");
                resetSave = DebugButton<SonicDash.DebugMenu.ResetSaveButtonHandler>("ResetSave");
            });
            LoadProfile();
            EngineHost.Step();
            UITestScene.Set(SonicDash.Progress.ProgressLadderManager.Instance, "m_xpTotal", 5000);
            using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("played"))
            {
                writer.PlayerState.SetXP(1200);
            }
            int rings0 = SonicDash.PlayerState.Instance.Rings;
            int redRings0 = SonicDash.PlayerState.Instance.RedStarRings;
            int unlocks0 = SonicDash.PlayerState.Instance.CharacterUnlocks;

            Click(rings);
            Click(resetXP);
            Click(unlock);
            Click(oneChar);
            Click(inbox);

            SonicDash.PlayerState state = SonicDash.PlayerState.Instance;
            Assert.Equal(rings0 + 500, state.Rings);
            Assert.Equal(redRings0 + 10, state.RedStarRings);
            Assert.Equal(0, state.XP);
            foreach (SonicDash.Constants.CharacterDefines.Type type in Enum.GetValues(typeof(SonicDash.Constants.CharacterDefines.Type)))
            {
                if (type != SonicDash.Constants.CharacterDefines.Type.None && SonicDash.Constants.CharacterDefines.GetCharacterID(type) >= 0)
                {
                    Assert.True(SonicDash.Inventory.CharacterUnLocks.Instance.GetIsUnlocked(type), type.ToString());
                }
            }
            Assert.Equal(new[] { 0, (int)SonicDash.Constants.CharacterDefines.Type.Sonic, 0 }, state.CharacterSlots);
            Assert.Equal(4, state.LocalInboxItems.Count);

            Click(resetSave);
            Assert.Empty(SonicDash.PlayerState.Instance.LocalInboxItems);
            Assert.Equal(unlocks0, SonicDash.PlayerState.Instance.CharacterUnlocks);
        }

        class SocialListener
        {
            public readonly List<string> LoggedIn = new List<string>();

            void Event_OnSocialLoginSuccess(SLSocialUser user)
            {
                LoggedIn.Add(user.network + ":" + user.id + ":" + user.name);
            }
        }

        [Fact]
        public void SocialLoginSuccessGrantsTheFacebookRewardAndSwitchesThePanel()
        {
            AnalyticsPlugin analytics = new AnalyticsPlugin();
            // The device's social plugin: signing in answers through the object's OnLoginSuccess, as the plugin does.
            EngineHost.RegisterJavaClass("com.dorbetor.sonicboomandroid.plugin.social.HLSocialInterface", (target, method, args) =>
            {
                if (method == "SocialAuthenticate")
                {
                    GameObject.Find("SocialPlugin").SendMessage("OnLoginSuccess", "fb\n1001\nPlayer One");
                }
                return null;
            });
            SocialListener listener = new SocialListener();
            HLEventDispatch.RegisterInterest("OnSocialLoginSuccess", listener);
            GameObject reward = null, plain = null, bar = null;
            DialogFacebookLoginConfirm confirm = null;
            EngineHost.Build(() =>
            {
                new GameObject("SocialPlugin").AddComponent<SLPluginSocial>();
                GameObject settings = new GameObject("Settings");
                settings.AddComponent<SonicDash.AgeLimit.AgeLimitManager>();
                settings.AddComponent<SonicDash.GlobalSettings>();
                new GameObject("Vendor").AddComponent<Vendor>();
                new GameObject("Inbox").AddComponent<SonicDash.Inventory.InboxManager>();
                bar = new GameObject("SocialBar");
                bar.SetActive(false);
                SocialBarFacebookContent content = bar.AddComponent<SocialBarFacebookContent>();
                reward = new GameObject("Reward");
                plain = new GameObject("Plain");
                UITestScene.Set(content, "m_rewardContent", reward);
                UITestScene.Set(content, "m_nonRewardContent", plain);
                GameObject dialog = new GameObject("FacebookConfirm");
                dialog.SetActive(false);
                confirm = dialog.AddComponent<DialogFacebookLoginConfirm>();
            });
            LoadProfile();
            using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("age"))
            {
                writer.PlayerState.SetPlayersAge(20);
            }
            bar.SetActive(true);
            EngineHost.Step(2);
            Assert.True(reward.activeSelf);

            SLPluginSocial.Login();
            confirm.AwardFacebookLogin();
            EngineHost.Step();

            Assert.Equal(new[] { "Facebook:1001:Player One" }, listener.LoggedIn);
            Assert.True(SLPluginSocial.IsSocialLoggedIn());
            Assert.StartsWith("PlayerIDChange: IDType=Facebook, OldID=, NewID=1001", analytics.Find("PlayerIDChange"));
            Assert.True(SonicDash.PlayerState.Instance.FacebookLoginRewarded);
            Assert.Equal("FacebookBox", Assert.Single(SonicDash.PlayerState.Instance.LocalInboxItems).ProductId);
            Assert.False(reward.activeSelf);
            Assert.True(plain.activeSelf);
            HLEventDispatch.UnregisterAllInterests(listener);
        }

        [Fact]
        public void PurchaseAndLevelUpHandTheirEventsToAnalytics()
        {
            AnalyticsPlugin analytics = new AnalyticsPlugin();
            EngineHost.Build(() =>
            {
                Transform vendor = new GameObject("Vendor").AddComponent<Vendor>().transform;
                VendorProduct pack = Product(vendor, "GoldRingPack", "GoldRings", 1000);
                VendorProduct.ProductCost cost = new VendorProduct.ProductCost();
                cost.m_type = VendorProduct.ProductCost.Type.RedStarRings;
                cost.m_cost = 5;
                UITestScene.Set(pack, "m_cost", new[] { cost });
                SonicDash.Progress.ProgressLadderManager ladder = new GameObject("Ladder").AddComponent<SonicDash.Progress.ProgressLadderManager>();
                List<SonicDash.Progress.ProgressLadderItem> levels = new List<SonicDash.Progress.ProgressLadderItem>();
                foreach (int threshold in new[] { 0, 100, 200 })
                {
                    SonicDash.Progress.ProgressLadderItem level = new SonicDash.Progress.ProgressLadderItem();
                    level.m_xpThreshold = threshold;
                    level.m_levelMultiplier = 1 + threshold / 100;
                    levels.Add(level);
                }
                UITestScene.Set(ladder, "m_progressLadderItemList", levels);
            });
            LoadProfile();
            using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("funds"))
            {
                writer.PlayerState.AddFreeRedStarRings(20 - SonicDash.PlayerState.Instance.RedStarRings);
            }

            Vendor.Instance.AttemptPurchase("GoldRingPack", 0, false, null);
            Assert.True(EngineHost.RunUntil(() => analytics.Find("BenefitUsed") != null, 2.0f));
            SonicDash.Progress.ProgressLadderManager.Instance.ProgressLevelAchieved(100, 0, 1);

            Assert.Equal(15, SonicDash.PlayerState.Instance.RedStarRings);
            string used = analytics.Find("BenefitUsed");
            Assert.Equal("BenefitUsed: BenefitGivenType=Currency, BenefitGivenID=Gold Rings, BenefitGivenLevel=0, QuantityGiven=1000, QuantityTotal=1000, Source=ShopPurchase, "
                + "BenefitUsedType=Currency, BenefitUsedID=Red Star Rings, BenefitUsedLevel=0, QuantityUsed=5, QuantityLeft=15, "
                + "XP=0, PlaysTotal=0, MissionsCompletedTotal=0, RunDistanceTotal=0, RunDurationTotal=0, CurrentLeague=", used);
            string levelUp = analytics.Find("PlayerLevelUp");
            Assert.StartsWith("PlayerLevelUp: NewLevel=2, ", levelUp);
            Assert.Contains(", GRBalance=1000, RSRBalance=15, LevelUpRewardItem=, LevelUpRewardQuantity=, XP=0, ", levelUp);
        }

        [Fact]
        public void ARunsStartAndEndHandTheirEventsToAnalytics()
        {
            AnalyticsPlugin analytics = new AnalyticsPlugin();
            EngineHost.Build(() =>
            {
                RunTestScene.Build();
                RunTestScene.Child(RunTestScene.Root, "Telemetry").AddComponent<SonicDash.Analytics.Telemetry>();
            });
            RunTestScene.Boot();
            using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("rings"))
            {
                writer.PlayerState.AddRings(250);
            }

            RunTestScene.StartRun();
            EngineHost.Run(1f);
            RunTestScene.Runner.KillPlayer();

            string endRun = analytics.Find("EndRun");
            string stageEnd = analytics.Find("RunStageEnd");
            string runId = endRun.Substring(0, endRun.IndexOf(',')).Replace("EndRun: RunID=", "");
            Assert.NotEqual(Guid.Empty, Guid.Parse(runId));
            Assert.StartsWith("RunStageEnd: RunID=" + runId + ", ", stageEnd);
            Assert.StartsWith("EndRun: RunID=" + runId + ", Characters=Sonic||, ", endRun);
            Assert.Contains(", RunStatus=Completed, RunType=FreeRun, PersistentMissionID=Mission A, ", endRun);
            Assert.Contains(", RunDistance=20, ", endRun);
            Assert.Contains(", PlaysTotal=1, ", endRun);
            Assert.Contains(", GoldRingsBalanceStart=250, ", endRun);
            Assert.Contains(", StageIndex=1, ", stageEnd);
            Assert.Contains(", RunState=Ended, RunType=FreeRun, ", stageEnd);
        }

        [Fact]
        public void DebugCharacterButtonsBuyReturnAndLockAsLabelled()
        {
            EngineHost.Build(() => new GameObject("Inventory").AddComponent<SonicDash.Inventory.CharacterUnLocks>());
            LoadProfile();
            using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("funds"))
            {
                writer.PlayerState.AddFreeRedStarRings(30 - SonicDash.PlayerState.Instance.RedStarRings);
            }
            SonicDash.DebugMenu.ToggleTAILSPurchaseButtonHandler buyTails = null;
            SonicDash.DebugMenu.ToggleTAILSLockButtonHandler lockTails = null;
            SonicDash.DebugMenu.ToggleKNUCKLESPurchaseButtonHandler buyKnuckles = null;
            EngineHost.Build(() =>
            {
                buyTails = DebugButton<SonicDash.DebugMenu.ToggleTAILSPurchaseButtonHandler>("BuyTails");
                lockTails = DebugButton<SonicDash.DebugMenu.ToggleTAILSLockButtonHandler>("LockTails");
                buyKnuckles = DebugButton<SonicDash.DebugMenu.ToggleKNUCKLESPurchaseButtonHandler>("BuyKnuckles");
                DebugButton<SonicDash.DebugMenu.ToggleKNUCKLESLockButtonHandler>("LockKnuckles");
            });
            SonicDash.Inventory.CharacterUnLocks unlocks = SonicDash.Inventory.CharacterUnLocks.Instance;
            SonicDash.Constants.CharacterDefines.Type tails = SonicDash.Constants.CharacterDefines.Type.Tails;

            Click(buyTails);
            Assert.True(unlocks.GetIsUnlocked(tails));
            Assert.Equal(10, SonicDash.PlayerState.Instance.RedStarRings);
            Assert.Equal("RETURN TAILS 20 RSR", buyTails.ButtonText);
            Assert.Equal("LOCK TAILS", lockTails.ButtonText);
            CTNetTypes.PlayerStateDataTransaction[] transactions = SonicDash.PlayerStateManager.Instance.PlayerStateDataTransactions;
            Assert.Equal("Unlock Tails", transactions[transactions.Length - 1].TransactionName);

            Click(buyKnuckles);
            Assert.Equal(0, SonicDash.PlayerState.Instance.RedStarRings);

            Click(lockTails);
            Assert.False(unlocks.GetIsUnlocked(tails));
            Assert.Equal("UNLOCK TAILS - for FREE!!!", lockTails.ButtonText);
            Assert.Equal("TAILS UNAFFORDABLE 20 RSR", buyTails.ButtonText);
        }

        [Fact]
        public void DebugSpriteCheatAndPanelEditTheInventory()
        {
            SonicDash.DebugMenu.DebugUnlockSpritesHandler unlock = null;
            SonicDash.DebugMenu.SpriteDebugHandler panel = null;
            Dictionary<string, MonoBehaviour> parts = new Dictionary<string, MonoBehaviour>();
            SpriteTestScene.Build(() =>
            {
                SpriteTestScene.Managers.AddComponent<SonicDash.SpriteDropManager>();
                unlock = DebugButton<SonicDash.DebugMenu.DebugUnlockSpritesHandler>("UnlockSprites");
                GameObject panelObject = new GameObject("SpritePanel");
                panelObject.SetActive(false);
                panel = panelObject.AddComponent<SonicDash.DebugMenu.SpriteDebugHandler>();
                foreach (string name in new[] { "selectSprite", "purchaseSprite", "removeSprite", "upgradeSprite", "equipSprite", "unequipSprite", "resetSprite", "clearInventory", "decreaseDropTime" })
                {
                    parts[name] = new GameObject(name).AddComponent<UnityEngine.UI.Button>();
                    UITestScene.Set(panel, "m_" + name + "Button", parts[name]);
                }
                foreach (string name in new[] { "spriteType", "currentSprite", "spriteLevel" })
                {
                    parts[name] = new GameObject(name).AddComponent<UnityEngine.UI.Text>();
                    UITestScene.Set(panel, "m_" + name + "Text", parts[name]);
                }
            });
            System.Func<string, string> text = name => ((UnityEngine.UI.Text)parts[name]).text;
            System.Func<string, bool> shown = name => parts[name].gameObject.activeSelf;
            Action<string> press = name => ((UnityEngine.UI.Button)parts[name]).onClick.Invoke();
            SonicDash.Inventory.SpriteInventory inventory = SonicDash.Inventory.SpriteInventory.Instance;

            Click(unlock);
            Assert.Equal(2, inventory.GetNumSprites());
            Assert.True(SonicDash.PlayerState.Instance.GetSpriteSlotUnlocked(2));

            panel.gameObject.SetActive(true);
            Assert.Equal(SpriteTestScene.Durable, text("currentSprite"));
            Assert.Equal("Type: Durable", text("spriteType"));
            Assert.False(shown("purchaseSprite"));
            press("upgradeSprite");
            Assert.Equal("Level2", text("spriteLevel"));
            press("equipSprite");
            Assert.Equal(0, SonicDash.PlayerState.Instance.GetSpriteInventoryIndexInSlot(0));
            Assert.True(shown("unequipSprite") && !shown("equipSprite"));
            press("unequipSprite");
            Assert.Equal(-1, SonicDash.PlayerState.Instance.GetSpriteInventoryIndexInSlot(0));
            press("removeSprite");
            Assert.Equal(1, inventory.GetNumSprites());
            Assert.True(shown("purchaseSprite"));
            press("purchaseSprite");
            Assert.Equal("Level1", text("spriteLevel"));

            press("selectSprite");
            Assert.Equal(SpriteTestScene.Consumable, text("currentSprite"));
            Assert.False(shown("spriteLevel"));
            press("clearInventory");
            Assert.Equal(0, inventory.GetNumSprites());
            DateTime hourAgo = HLTime.GetCurrentTime().CurrentTime.AddHours(-1);
            press("decreaseDropTime");
            Assert.InRange(SonicDash.PlayerState.Instance.LastSpriteDropRefresh.CurrentTime, hourAgo.AddSeconds(-5), hourAgo.AddSeconds(5));
        }

        [Fact]
        public void DebugTutorialToggleCompletesTheTutorialInProgress()
        {
            EngineHost.Build(() => new GameObject("Missions").AddComponent<SonicDash.Missions.MissionManager>());
            LoadProfile();
            using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("tutorial"))
            {
                writer.PlayerState.SetActiveFTUEPhases((int)SonicDash.FTUE.FTUEManager.Phase.Tutorial_Gameplay);
            }
            SonicDash.DebugMenu.ToggleTutorialButtonHandler tutorial = null;
            EngineHost.Build(() => tutorial = DebugButton<SonicDash.DebugMenu.ToggleTutorialButtonHandler>("Tutorial"));
            Assert.Equal("Complete Tutorials", tutorial.ButtonText);

            Click(tutorial);

            Assert.False(SonicDash.FTUE.FTUEManager.Instance.GameplayTutorialInProgress);
            Assert.True(SonicDash.FTUE.FTUEManager.Instance.IsPhaseComplete(SonicDash.FTUE.FTUEManager.Phase.Tutorial_Boss));
            Assert.Equal("Reset Tutorials", tutorial.ButtonText);
        }
    }
}
