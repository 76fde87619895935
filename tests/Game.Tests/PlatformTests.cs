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
        public void RewardedVideoPaysItsCallbackAndInterstitialsReachTheNetwork()
        {
            StartAds();
            List<bool> results = new List<bool>();

            Assert.True(Lorsalio.Ads.IsRewardedReady());
            Lorsalio.Ads.ShowRewarded((success, provider) => results.Add(success));
            Lorsalio.Ads.ShowInterstitial();

            Assert.Equal(new[] { true }, results);
            Assert.True(Lorsalio.Ads.RewardedFullyWatched());
            Assert.Equal(1, AdNetwork.Sdk.InterstitialsShown);
        }

        [Fact]
        public void DownloadedOverrideFileSetsAFieldUntilItExpires()
        {
            HLTime.SetServerTime(DateTime.UtcNow);
            string folder = NewFolder();
            Application.persistentDataPath = folder;
            string endTime = DateTime.UtcNow.AddMinutes(10).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            string json = "{\"credits\":{\"0\":{\"component_type\":\"CreditsScroller\",\"component_index\":0,"
                + "\"m_scrollSpeed\":{\"value\":\"2.5\",\"endTime\":\"" + endTime + "\",\"expiredValue\":\"0.5\"}}}}";
            File.WriteAllBytes(Path.Combine(folder, "cohort A.json"), ABFileParser.EncryptABTest(json));
            GameObject credits = null;
            EngineHost.Build(() =>
            {
                new GameObject("AB").AddComponent<ABFileUpdater>();
                credits = new GameObject("Credits");
                credits.AddComponent<ABTesting>().ObjectIdentifier = "credits";
            });

            ABFileUpdater.Instance.StartCoroutine(ABFileUpdater.RequestFileFromServer(new Uri(folder).AbsoluteUri + "/", "cohort A"));
            Assert.True(EngineHost.RunUntil(() => ABFileUpdater.IsUpToDate, 2.0f));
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
    }
}
