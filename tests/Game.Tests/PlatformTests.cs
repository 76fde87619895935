/*
 * End-to-end tests of the game's platform services, driven through the host. Most tests type
 * commands such as "press <object> <method>", "back", "wait <seconds>" and "notify ...", wait on
 * game state, then read what the device plugins recorded: analytics lines, scheduled
 * notifications, adverts shown and opened URLs. The helpers chain together: OpenDebugMenu starts a
 * new player on the landing page, opens settings, runs an optional hook and opens the debug page,
 * and BackToLanding walks back. The asset bundle tests instead build a bare scene: they register
 * bundle contents and a catalog, point persistent data at a new folder and add the AssetManager
 * last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The device plugins' stand-ins (analytics, social login, notifications, adverts), A/B files,
    /// downloadable bundles and the debug menu, played through the host.
    /// </summary>
    public class PlatformTests : EngineTest
    {
        /// <summary>
        /// Forwards one command line to the host. The commands used here are press, back, wait and
        /// notify.
        /// </summary>
        static void Type(string line)
        {
            HostTests.Type(line);
        }

        /// <summary>
        /// Gives back whether the condition came true in time. Each call here is wrapped in
        /// Assert.True, so a timeout fails the test.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            return HostTests.WaitFor(condition);
        }

        /// <summary>
        /// Read on each use, so after a restart or a save reset it gives the current profile rather
        /// than one held from before.
        /// </summary>
        static PlayerState State
        {
            get { return PlayerState.Instance; }
        }

        /// <summary>A new player on the landing page; returns the save folder.</summary>
        static string StartOnLanding()
        {
            // The folder is returned so a test can restart the game on the same save, as the
            // reminders test does.
            string folder = HostTests.NewSaveFolder();
            HostTests.StartNewPlayer(folder);
            HostTests.GoToLanding();
            return folder;
        }

        static void OpenSettings()
        {
            Type("press Settings OpenPage");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.settings)));
        }

        /// <summary>A new player on the debug menu, opened from the settings page's button.</summary>
        static void OpenDebugMenu(Action beforeOpening = null)
        {
            // The hook runs with settings open and before the debug page opens, so a profile set
            // up there (funds, XP, a tutorial phase) is in place when the debug page comes up.
            StartOnLanding();
            OpenSettings();
            if (beforeOpening != null)
            {
                beforeOpening();
            }
            Type("press Debug OpenPage");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.debug)));
            // Its buttons click on the source the downloaded bundle brings.
            Assert.True(WaitFor(() => GameObject.Find("CommonAudio").GetComponent<nwPrefabPool>().AreAllPrefabPoolsPrepared()));
        }

        /// <summary>From the debug menu back through the settings page to the landing page.</summary>
        static void BackToLanding()
        {
            Type("back");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.settings)));
            Type("back");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.landing)));
        }

        /// <summary>What a debug button's label shows.</summary>
        static string Label(string button)
        {
            // GameObject.Find only finds active objects, so a hidden label makes this throw rather
            // than return text.
            return GameObject.Find(button + " label").GetComponent<UnityEngine.UI.Text>().text;
        }

        [Fact]
        public void ARunsStartAndEndGoToAnalyticsAndTheInterstitialAfterItCloses()
        {
            StartOnLanding();
            // Past the gameplay tutorial, which a new player's first run is.
            SonicDash.FTUE.FTUEManager.Instance.CompletePhase(SonicDash.FTUE.FTUEManager.Phase.Tutorial_Gameplay);
            // 250 rings are added so that the EndRun line's starting gold ring balance can be
            // checked as 250.
            using (PlayerStateWriter writer = new PlayerStateWriter("rings"))
            {
                writer.PlayerState.AddRings(250);
            }

            Type("press landing StartGame");
            Assert.True(WaitFor(() => GameFlow.Instance.RunInProgress));
            // Over before the first mission's distance, so the results page goes back to the landing page.
            Type("wait 1");
            // Killed after one second; the EndRun line still reports the run as Completed.
            SonicDash.Player.Team.Instance.CurrentCharacter.KillPlayer();
            Assert.True(WaitFor(() => MenuSystem.Instance.CurrentPage is SonicDash.UI.Content.ResultsPage));

            string endRun = DevicePlugins.Analytics.Find("EndRun");
            // The EndRun line starts "EndRun: RunID=<id>, ". The text before the first comma, less
            // that prefix, is the run id. It must parse as a non-empty GUID and must also open the
            // RunStageEnd line.
            string runId = endRun.Substring(0, endRun.IndexOf(',')).Replace("EndRun: RunID=", "");
            Assert.NotEqual(Guid.Empty, Guid.Parse(runId));
            Assert.StartsWith("RunStageEnd: RunID=" + runId + ", ", DevicePlugins.Analytics.Find("RunStageEnd"));
            Assert.Contains(", RunStatus=Completed, RunType=FreeRun, ", endRun);
            Assert.Contains(", RunDistance=" + PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run) + ", ", endRun);
            Assert.Contains(", PlaysTotal=1, ", endRun);
            Assert.Contains(", GoldRingsBalanceStart=250, ", endRun);

            // The interstitial counts only after the results page is left, and it is no longer
            // showing once the press returns.
            Type("press results GotoNextScreen");
            Assert.Equal(1, AdNetwork.Sdk.InterstitialsShown);
            Assert.False(Lorsalio.Ads.InterstitialsShowing);
        }

        [Fact]
        public void PurchaseAndLevelUpHandTheirEventsToAnalytics()
        {
            StartOnLanding();
            using (PlayerStateWriter writer = new PlayerStateWriter("funds"))
            {
                // Tops red star rings up to exactly 20 whatever the new profile starts with; with
                // 3, it adds 17.
                writer.PlayerState.AddFreeRedStarRings(20 - State.RedStarRings);
            }

            // The purchase completes over frames, so the wait ends when its BenefitUsed line is
            // logged.
            Vendor.Instance.AttemptPurchase("GoldBundle1", 0, false, null);
            Assert.True(WaitFor(() => DevicePlugins.Analytics.Find("BenefitUsed") != null));
            SonicDash.Progress.ProgressLadderManager.Instance.ProgressLevelAchieved(1000, 0, 1);

            // 20 less the 5 the line reports as used leaves 15. The level-up line then reports
            // level 2, with 1000 gold rings and these 15.
            Assert.Equal(15, State.RedStarRings);
            Assert.Equal("BenefitUsed: BenefitGivenType=Currency, BenefitGivenID=Gold Rings, BenefitGivenLevel=0, QuantityGiven=1000, QuantityTotal=1000, Source=ShopPurchase, "
                + "BenefitUsedType=Currency, BenefitUsedID=Red Star Rings, BenefitUsedLevel=0, QuantityUsed=5, QuantityLeft=15, "
                + "XP=0, PlaysTotal=0, MissionsCompletedTotal=0, RunDistanceTotal=0, RunDurationTotal=0, CurrentLeague=0", DevicePlugins.Analytics.Find("BenefitUsed"));
            string levelUp = DevicePlugins.Analytics.Find("PlayerLevelUp");
            Assert.StartsWith("PlayerLevelUp: NewLevel=2, ", levelUp);
            Assert.Contains(", GRBalance=1000, RSRBalance=15, ", levelUp);
        }

        [Fact]
        public void ARewardedAdPaysForThePurchaseItWasShownFor()
        {
            OpenDebugMenu();
            int red = State.RedStarRings;

            Type("press Popups OpenPage");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.debug_popups)));
            // The reward lands over frames, hence the wait on the balance rather than a direct
            // check.
            Type("press RewardedAd Click");

            Assert.True(WaitFor(() => State.RedStarRings == red + 100));
            Assert.Equal(1, AdNetwork.Sdk.VideosShown);
            // The analytics line carries an empty advert provider.
            Assert.Equal("IncentivisedAdRewarded: AdProvider=, RewardCurrency=RedStarRing, RewardValue=100", DevicePlugins.Analytics.Find("IncentivisedAdRewarded"));
        }

        [Fact]
        public void TheLevelUpsCharacterShowMeOpensTheSelectPageAndTheInformationOnThatCharacter()
        {
            OpenDebugMenu();
            Type("press Popups OpenPage");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.debug_popups)));
            // Each of the three earlier dialogs is closed, and the dialog system must be shut
            // before the next one opens.
            Type("press LevelUpRewards Click");
            // The debug button queues a level-up dialog of each kind: the multiplier's, the prize
            // box's and the combo's come before the character's.
            for (int i = 0; i < 3; i++)
            {
                Assert.True(WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.level_up_interstitial)));
                Type("press level_up_interstitial ClosePage");
                Assert.True(WaitFor(() => !DialogSystem.Instance.IsOpen));
            }
            Assert.True(WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.level_up_interstitial)));
            // The fourth dialog's show-me button opens the character information dialog over the
            // character select page, so both are checked.
            Type("press level_up_interstitial OnCharacterShowMe");

            Assert.True(WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.character_select_info)));
            Assert.True(HostTests.MenuShows(MenuPageIdentifier.characterselect));
            Assert.Equal("Tails", SonicDash.UI.Content.CharacterSelectPage.Instance.m_characterName);
            GuiPage info = DialogSystem.Instance.CurrentPage;
            Assert.Equal(CharacterDefines.Type.Tails, info.GetComponentInChildren<SonicDash.Player.Components.TeamSwapCharacterInformation>().Character);
            Assert.Equal("NAME_TAILS", MissionsTestScene.Text(info, "Information/Name"));
        }

        [Fact]
        public void SocialLoginFromTheSettingsPagePaysItsRewardOnce()
        {
            StartOnLanding();
            OpenSettings();
            // The reward marker shows while the player has not logged in.
            Assert.True(GameObject.Find("Reward offer").activeSelf);

            Type("press Social Click");
            Assert.True(WaitFor(() => HostTests.DialogShows(DialogPageIdentifier.facebook_login_confirm)));
            // Accepting logs in and pays the reward; the wait ends when no dialog is left.
            Type("press facebook_login_confirm AwardFacebookLogin");
            Assert.True(WaitFor(() => DialogSystem.Instance.Empty));

            Assert.True(State.FacebookLoginRewarded);
            // The reward arrives as one inbox item, and the ID change line has an empty old id.
            Assert.Equal("FacebookBox", Assert.Single(State.LocalInboxItems).ProductId);
            Assert.StartsWith("PlayerIDChange: IDType=Facebook, OldID=, NewID=" + DevicePlugins.Social.UserId, DevicePlugins.Analytics.Find("PlayerIDChange"));
            // The game logs in to the server again under the social id.
            Assert.True(ServerTestScene.WaitFor(() => ServerTestScene.Server.FindPlayer(ServerDispatch.LocalPlayerID).FacebookId == DevicePlugins.Social.UserId));
            // Once logged in, the settings page shows the signed-in marker.
            Assert.True(WaitFor(() => GameObject.Find("Signed in") != null));

            // Two more presses while logged in open no dialog and add no item, so the reward was
            // paid once.
            Type("press Social Click");
            Type("press Social Click");
            Type("wait 2");
            Assert.True(SLPluginSocial.IsSocialLoggedIn());
            Assert.True(DialogSystem.Instance.Empty);
            Assert.Single(State.LocalInboxItems);
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC; 1970-01-02 00:00 UTC gives 86,400,000. DateTime
        /// subtraction ignores Kind, so the argument has to be a UTC time, as DateTime.UtcNow is.
        /// </summary>
        static long UnixMilliseconds(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        [Fact]
        public void RemindersAreScheduledAtTheirTimesOnceThePlayerAllowsNotifications()
        {
            // On a device clock away from UTC, so local and UTC times differ.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // On Unix, .NET reads the local zone from TZ. ClearCachedData makes TimeZoneInfo.Local
            // read it again, and the finally block puts the old zone back even when an assert
            // fails.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                string folder = StartOnLanding();
                OpenSettings();
                // Nothing is scheduled until the player allows notifications with the toggle.
                Assert.Empty(DevicePlugins.Notifications.Scheduled);
                Type("press settings ToggleSpriteNotification");

                // Quits and restarts on the same save; the reminder is scheduled by the time the
                // restart returns.
                EngineHost.ApplicationQuit();
                HostTests.Restart(folder);
                long now = UnixMilliseconds(DateTime.UtcNow);
                DevicePlugins.Notifications.Notification reminder = Assert.Single(DevicePlugins.Notifications.Scheduled);
                Assert.StartsWith("PlayReminder:NOTIFICATION_PLAYER_INACTIVE", reminder.ToString());
                // The reminder fires three days out: 3 × 86,400,000 = 259,200,000 ms, with 5
                // seconds either way for the time the restart took.
                Assert.InRange(reminder.FireTime - now, 3 * 86400000L - 5000, 3 * 86400000L + 5000);

                using (PlayerStateWriter writer = new PlayerStateWriter("tickets"))
                {
                    writer.PlayerState.SetNotificationEnabled(NotificationManager.NotificationType.TicketsRefilled, true);
                    // Three tickets short of the maximum. The refresh is stamped with the local
                    // clock, which in this zone is nine hours ahead of UTC, while fire times are
                    // checked in UTC milliseconds.
                    writer.PlayerState.SetTickets(TicketManager.Instance.MaxPlayerTickets - 3);
                    writer.PlayerState.SetLastTicketRefresh(DateTime.Now);
                }
                // These two events are what lead to the refill and sprite drop notifications
                // checked below.
                HLEventDispatch.GenerateEvent("OnTicketsRefreshed");
                HLEventDispatch.GenerateEvent("OnSpriteDropRefresh");

                DevicePlugins.Notifications.Notification refill = DevicePlugins.Notifications.Scheduled.Find(n => n.Type == "TicketsRefilled");
                Assert.Equal("TicketsRefilled:NOTIFICATION_TICKETS_REFILLED?action=GoToPage&pageName=events", refill.ToString());
                // The refill fires after three refresh periods. TicketRefreshTime is multiplied by
                // 1000 here, so a value of 600 would give 1,800,000 ms.
                long refillTime = (long)(TicketManager.Instance.TicketRefreshTime * 3 * 1000);
                Assert.InRange(refill.FireTime - now, refillTime - 5000, refillTime + 5000);
                DevicePlugins.Notifications.Notification drop = DevicePlugins.Notifications.Scheduled.Find(n => n.Type == "FreeSpriteDrop");
                Assert.Equal("FreeSpriteDrop:NOTIFICATION_NEW_SPRITE_AVAILABLE?action=GoToPage&pageName=sprite_drop", drop.ToString());
                // The drop must fire within 5 seconds of the manager's own time until the next
                // drop.
                Assert.InRange(drop.FireTime - now, (long)SpriteDropManager.Instance.GetTimeUntilNextSpriteDrop().TotalMilliseconds - 5000, (long)SpriteDropManager.Instance.GetTimeUntilNextSpriteDrop().TotalMilliseconds + 5000);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void ANotificationsDeepLinkOpensItsPageOnceTheTutorialIsDone()
        {
            StartOnLanding();
            OpenSettings();
            Type("press settings ToggleSpriteNotification");

            // While the tutorial is unfinished, the deep link is ignored: a second later the
            // settings page is still showing.
            Type("notify action=GoToPage pageName=landing");
            Type("wait 1");
            Assert.True(HostTests.MenuShows(MenuPageIdentifier.settings));

            using (PlayerStateWriter writer = new PlayerStateWriter("tutorial done"))
            {
                // -1 has every bit set, so every phase is marked complete, and the same link then
                // opens the landing page.
                writer.PlayerState.SetCompletedFTUEPhases(-1);
            }
            Type("notify action=GoToPage pageName=landing");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.landing)));
        }

        [Fact]
        public void AnABFileInTheServersFolderChangesAProductUntilItsOverrideEnds()
        {
            string folder = HostTests.NewSaveFolder();
            string serverFolder = folder + "-server";
            // The A/B server serves a folder beside the save folder, and the file is named after
            // the cohort a new player gets.
            Directory.CreateDirectory(Path.Combine(serverFolder, "abtests"));
            // Invariant culture keeps the day/month/year text fixed whatever the machine's
            // culture. The override ends ten minutes from now.
            string endTime = DateTime.UtcNow.AddMinutes(10).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            // The file sets the first item's quantity of the GoldRing vendor product to 2 until
            // endTime, and to 1 after it.
            File.WriteAllText(Path.Combine(serverFolder, "abtests", ServerTestScene.Server.NewPlayerCohort + ".json"), "{\"Vendor_GoldRing\":{\"0\":{\"component_type\":\"VendorProduct\","
                + "\"component_index\":0,\"m_items[0].m_quantity\":{\"value\":\"2\",\"endTime\":\"" + endTime + "\",\"expiredValue\":\"1\"}}}}");
            using (GameServer.Server abServer = new GameServer.Server(serverFolder))
            {
                abServer.Start();
                // Set before the player starts so the updater fetches from this server. The server
                // is disposed once the files are up to date, and the quantity checks run after
                // that.
                ServerURLs.ABTestServer = abServer.Url + "abtests/";

                HostTests.StartNewPlayer(folder);
                Assert.True(WaitFor(() => ABFileUpdater.IsUpToDate));
            }
            VendorProduct rings = Vendor.Instance.GetProduct("GoldRing");
            Assert.Equal(2, rings.InventoryItems[0].Quantity);

            // Moving server time an hour ahead passes endTime, so after one step the product falls
            // back to the expired value, 1.
            HLTime.SetServerTime(DateTime.UtcNow.AddHours(1));
            Host.Program.Step(1);
            Assert.Equal(1, rings.InventoryItems[0].Quantity);
        }

        [Fact]
        public void TheCatalogsBundleIsDownloadedAndItsPrefabPlaysTheClicks()
        {
            OpenDebugMenu();
            AssetBundleManager.AssetBundleRef bundle = AssetBundleManager.Contents[Host.Scenes.BundleName];
            // The bundle's address is built from the server address, the platform folder and the
            // bundle name with a suffix, and the bundle was loaded from the cache.
            Assert.Equal(ServerTestScene.Server.Url + "bundles/android/" + Host.Scenes.BundleName + "1A2B.unity3d", bundle.m_url);
            Assert.Equal(AssetBundleManager.AssetBundleRef.LoadSource.Cache, bundle.m_loadSource);

            GameObject prefab = (GameObject)bundle.m_assetBundle.LoadAsset(Host.Scenes.BundleAsset);
            nwPrefabPool pool = GameObject.Find("CommonAudio").GetComponent<nwPrefabPool>();
            // The pool's property list is private, so it is read through reflection. Its first
            // entry must be the very prefab the bundle holds.
            Assert.Same(prefab, ((List<nwPrefabPool.PoolProperties>)typeof(nwPrefabPool).GetField("m_poolProperties", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(pool))[0].m_prefab);

            Type("press Rings Click");
            // The debug Rings button's click must play through one of the pool's audio sources.
            Assert.Contains(pool.GetComponentsInChildren<AudioSource>(), source => source.isPlaying);
        }

        [Fact]
        public void AnAssetInABundleShippedWithTheGameLoadsFromThePackage()
        {
            GameObject prefab = EngineHost.CreatePrefab("RingPickup");
            // The content is registered under the bundle name followed by the CRC's hex digits,
            // matching the catalog entry built below.
            AssetBundle.RegisterContent("ringsAB12.unity3d", null, prefab);
            AssetBundleCatalog.AssetBundleData data = new AssetBundleCatalog.AssetBundleData { BundleName = "rings", CRC = 0xAB12 };
            data.Assets.Add("RingPickup");
            AssetBundleCatalog catalog = ScriptableObject.CreateInstance<AssetBundleCatalog>();
            catalog.Bundles.Add(data);
            AssetBundle.RegisterContent("catalog.unity3d", catalog);
            ResourceList embedded = ScriptableObject.CreateInstance<ResourceList>();
            // Listing the file in the resource list marks it as shipped in the package, which the
            // asserted load source confirms.
            embedded.Items.Add("ringsAB12.unity3d");
            EngineHost.RegisterResource("AssetBundles/resourcelist", embedded);
            // A new persistent data folder keeps bundles cached by earlier tests out of this one.
            Application.persistentDataPath = HostTests.NewSaveFolder();
            Directory.CreateDirectory(Application.persistentDataPath);
            // The AssetManager is added last, after the catalog and resource list it reads are
            // registered.
            EngineHost.Build(() => new GameObject("Assets").AddComponent<AssetManager>());

            AssetHandle handle = AssetManager.LoadAsset("RingPickup", null, typeof(GameObject));
            Assert.True(EngineHost.RunUntil(() => handle.IsReady, 2.0f));

            Assert.Same(prefab, handle.Asset);
            Assert.Equal(AssetBundleManager.AssetBundleRef.LoadSource.Package, AssetBundleManager.Contents["rings"].m_loadSource);
        }

        /// <summary>Starts the bundle manager on a new save folder over this shipped catalog, whose bundles are downloaded.</summary>
        static void StartBundles(AssetBundleCatalog catalog)
        {
            // An empty resource list ships nothing in the package, so every bundle in the catalog
            // has to come from the server.
            AssetBundle.RegisterContent("catalog.unity3d", catalog);
            EngineHost.RegisterResource("AssetBundles/resourcelist", ScriptableObject.CreateInstance<ResourceList>());
            Application.persistentDataPath = HostTests.NewSaveFolder();
            Directory.CreateDirectory(Application.persistentDataPath);
            EngineHost.Build(() => new GameObject("Assets").AddComponent<AssetManager>());
        }

        static AssetBundleCatalog Catalog(params AssetBundleCatalog.AssetBundleData[] bundles)
        {
            AssetBundleCatalog catalog = ScriptableObject.CreateInstance<AssetBundleCatalog>();
            catalog.Bundles.AddRange(bundles);
            return catalog;
        }

        [Fact]
        public void ACommonBundleThatFailsToDownloadLetsTheNextOneLoad()
        {
            AssetBundle.RegisterContent("ringsAB12.unity3d", null, EngineHost.CreatePrefab("RingPickup"));
            // The server holds a one-byte file under the platform folder; the bundle's content
            // comes from the registration above.
            ServerTestScene.Server.SetBundle("android/ringsAB12.unity3d", new byte[1]);
            // The bundle address has no "missing" bundle: its download fails.
            StartBundles(Catalog(new AssetBundleCatalog.AssetBundleData { BundleName = "missing", CRC = 0xCD34, IsCommon = true },
                new AssetBundleCatalog.AssetBundleData { BundleName = "rings", CRC = 0xAB12, IsCommon = true }));

            // The missing bundle comes first in the catalog, so the rings bundle loading shows the
            // failed download did not hold up the next one, and the missing bundle ends up not
            // ready.
            Assert.True(ServerTestScene.WaitFor(() => AssetBundleManager.Contents.ContainsKey("rings") && AssetBundleManager.Contents["rings"].IsLoaded));
            Assert.False(AssetBundleManager.Contents["missing"].IsReady);
        }

        [Fact]
        public void ANewerCatalogsBundleIsDownloadedAndAnAssetUpdatesToIt()
        {
            GameObject older = EngineHost.CreatePrefab("RingPickup"), newer = EngineHost.CreatePrefab("RingPickup");
            AssetBundleCatalog.AssetBundleData rings = new AssetBundleCatalog.AssetBundleData { BundleName = "rings", CRC = 0xAB12 };
            AssetBundleCatalog.AssetBundleData newerRings = new AssetBundleCatalog.AssetBundleData { BundleName = "rings", CRC = 0xCD34 };
            rings.Assets.Add("RingPickup");
            newerRings.Assets.Add("RingPickup");
            AssetBundle.RegisterContent("ringsAB12.unity3d", null, older);
            AssetBundle.RegisterContent("ringsCD34.unity3d", null, newer);
            // The newer catalog is a bundle too, found by its checksum setting.
            AssetBundle.RegisterContent("catalogEF56.unity3d", Catalog(newerRings));
            foreach (string file in new[] { "ringsAB12", "ringsCD34", "catalogEF56" })
            {
                // All three files are served the same way, one byte each.
                ServerTestScene.Server.SetBundle("android/" + file + ".unity3d", new byte[1]);
            }
            StartBundles(Catalog(rings));
            AssetHandle handle = AssetManager.LoadAsset("RingPickup", null, typeof(GameObject));
            Assert.True(ServerTestScene.WaitFor(() => handle.IsReady));
            // Started on the older catalog, the handle first gets the older prefab.
            Assert.Same(older, handle.Asset);

            // Setting the private checksum leads the manager to the newer catalog, whose rings
            // entry has the newer CRC. Within 60 seconds the handle reports a newer version
            // pending, and UpdateToLatest swaps it in.
            UITestScene.Set(AssetBundleManager.Instance, "m_androidChecksum", "EF56");
            Assert.True(ServerTestScene.WaitFor(() => handle.IsLatestPending, 60));
            AssetManager.Instance.StartCoroutine(handle.UpdateToLatest());
            Assert.True(ServerTestScene.WaitFor(() => handle.Asset == newer));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheDebugMenusCheatsAndTogglesChangeTheGame()
        {
            OpenDebugMenu();
            // The balances and gyro state before the presses, for the differences checked below.
            int rings = State.Rings, red = State.RedStarRings;
            bool gyro = Input.gyro.enabled;

            Type("press Rings Click");
            Type("press UnlockCharacters Click");
            Type("press Invincibility Toggle");
            Type("press Gyro Toggle");

            // The Rings cheat adds 500 rings and 10 red star rings; the unlock and the two toggles
            // are checked through the game's state and the buttons' labels.
            Assert.Equal(rings + 500, State.Rings);
            Assert.Equal(red + 10, State.RedStarRings);
            Assert.True(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails));
            Assert.True(SonicDash.Player.CharacterDefaultParameters.Instance.m_characterParameters.m_debugInvincible);
            Assert.Equal("Invincibility: ON", Label("Invincibility"));
            Assert.Equal(!gyro, Input.gyro.enabled);
            Assert.Equal("Gyro: " + (gyro ? "Disabled" : "Enabled"), Label("Gyro"));
            // The gyro setting is put back so the flip does not carry into later tests.
            Input.gyro.enabled = gyro;

            // The HUD toggle hides the HUD of the next run; pressed again on the reopened menu, it
            // shows the HUD of the run after.
            Type("press HUD Toggle");
            BackToLanding();
            Assert.False(RunShowsHud());
            OpenSettings();
            Type("press Debug OpenPage");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.debug)));
            Assert.Equal("HUD Invisible: ON", Label("HUD"));
            Type("press HUD Toggle");
            Assert.Equal("HUD Invisible: OFF", Label("HUD"));
            BackToLanding();
            Assert.True(RunShowsHud());
        }

        /// <summary>Starts a run and quits it to the landing page; whether its HUD showed with its canvas on.</summary>
        static bool RunShowsHud()
        {
            Type("press landing StartGame");
            Assert.True(WaitFor(() => OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingameHUD)));
            // Read while the run's HUD overlay is open. Quitting then closes the overlay, and the
            // results page leads back to the landing page so the next call can start a run.
            bool shown = UnityEngine.Object.FindObjectOfType<SonicDash.UI.Content.GameplayHud>().GetComponentInParent<Canvas>().enabled;
            Type("back");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.pause)));
            Type("press pause ConfirmClick");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.results)));
            Assert.False(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.ingameHUD));
            Type("press results GotoNextScreen");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.landing)));
            return shown;
        }

        [Fact]
        public void TheDebugMenusButtonShowsInDevelopmentBuildsOnly()
        {
            HLBuildConfiguration.Current = HLBuildConfiguration.Build.QA;
            StartOnLanding();
            OpenSettings();

            // GameObject.Find also returns null for an inactive object, so this holds whether the
            // button is removed or only hidden.
            Assert.Null(GameObject.Find("Debug"));
        }

        [Fact]
        public void DebugCharacterButtonsBuyReturnAndLockAsLabelled()
        {
            OpenDebugMenu(() =>
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("funds"))
                {
                    // Red star rings are set to 30 before the debug page opens, so its buy labels
                    // are worked out against that balance.
                    writer.PlayerState.AddFreeRedStarRings(30 - State.RedStarRings);
                }
            });
            CharacterDefines.Type tails = CharacterDefines.Type.Tails;

            Type("press BuyTails Toggle");
            Assert.True(CharacterUnLocks.Instance.GetIsUnlocked(tails));
            // 30 less 20 leaves 10, and the buy label turns into a return for 20.
            Assert.Equal(10, State.RedStarRings);
            Assert.Equal("RETURN TAILS 20 RSR", Label("BuyTails"));
            Assert.Equal("LOCK TAILS", Label("LockTails"));
            // The unlock goes through a player state transaction named after it.
            Assert.Contains(PlayerStateManager.Instance.PlayerStateDataTransactions, transaction => transaction.TransactionName == "Unlock Tails");

            Type("press BuyKnuckles Toggle");
            // The second buy takes the remaining 10.
            Assert.Equal(0, State.RedStarRings);

            Type("press LockTails Toggle");
            Assert.False(CharacterUnLocks.Instance.GetIsUnlocked(tails));
            Assert.Equal("UNLOCK TAILS - for FREE!!!", Label("LockTails"));
            // Locked again, the character offers a free unlock, and with 0 red star rings the buy
            // label reads unaffordable.
            Assert.Equal("TAILS UNAFFORDABLE 20 RSR", Label("BuyTails"));
        }

        [Fact]
        public void DebugResetsAndInboxRewardsChangeTheProfile()
        {
            OpenDebugMenu(() =>
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("played"))
                {
                    // 1200 XP is given first so the XP reset has something to clear.
                    writer.PlayerState.SetXP(1200);
                }
            });
            int unlocks = State.CharacterUnlocks;

            Type("press ResetXP Click");
            Type("press UnlockCharacters Click");
            Type("press OneCharacter Click");
            Type("press InboxRewards Click");

            Assert.Equal(0, State.XP);
            // OneCharacter leaves a single character, in the middle slot, and InboxRewards adds
            // four inbox items.
            Assert.Equal(new[] { 0, (int)CharacterDefines.Type.Sonic, 0 }, State.CharacterSlots);
            Assert.Equal(4, State.LocalInboxItems.Count);

            // The reset clears the queue an upload still in flight would fold in: let it land first.
            Assert.True(WaitFor(() => !PlayerStateManager.Instance.HasTransactionsPending));
            Type("press ResetSave Click");
            Assert.Empty(PlayerState.Instance.LocalInboxItems);
            // ResetSave empties the inbox and takes the unlock count back to what it was before
            // the presses.
            Assert.Equal(unlocks, PlayerState.Instance.CharacterUnlocks);

            // The boxes it adds open from the inbox, the first into a character.
            Type("press InboxRewards Click");
            BackToLanding();
            Type("press Inbox OpenPage");
            Assert.True(WaitFor(() => HostTests.MenuShows(MenuPageIdentifier.inbox)));
            int messages = State.LocalInboxItems.Count;
            Type("press inbox ClaimPrize");
            // The first box claimed unlocks a character.
            Assert.True(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Shadow));
            // The claimed banner no longer offers its claim: the next press claims the next message.
            Type("press inbox ClaimPrize");
            Assert.Equal(messages - 2, State.LocalInboxItems.Count);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void DebugTutorialToggleCompletesTheTutorialInProgress()
        {
            OpenDebugMenu(() =>
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("tutorial"))
                {
                    // The gameplay tutorial is made the active phase before the page opens, so the
                    // toggle's label offers to complete it.
                    writer.PlayerState.SetActiveFTUEPhases((int)SonicDash.FTUE.FTUEManager.Phase.Tutorial_Gameplay);
                }
            });
            Assert.Equal("Complete Tutorials", Label("Tutorial"));

            Type("press Tutorial Toggle");

            Assert.False(SonicDash.FTUE.FTUEManager.Instance.GameplayTutorialInProgress);
            // Completing also marks later phases, the boss tutorial included, and the label flips
            // to a reset.
            Assert.True(SonicDash.FTUE.FTUEManager.Instance.IsPhaseComplete(SonicDash.FTUE.FTUEManager.Phase.Tutorial_Boss));
            Assert.Equal("Reset Tutorials", Label("Tutorial"));
        }

        [Fact]
        public void EmailLogsOpensAMailtoWithTheIdsSaveFileAndNetworkLog()
        {
            OpenDebugMenu();
            // A network log in the persistent data folder, whose lines the email body has to
            // carry.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "ctnet_log.txt"), "[Login] ===\n{\"token\":1}\n");

            Type("press EmailLogs Click");

            string mail = Assert.Single(Application.openedURLs);
            Assert.StartsWith("mailto:debuglogs@mail.example?subject=SonicBoom%20IDs%20and%20Logs&body=Player%20ID%3A%20", mail);
            Assert.Contains("SAVE%20FILE%3A%20%0A", mail);
            // Everything from the escaped newline and log heading onward is unescaped to find the
            // file's lines.
            string log = WWW.UnEscapeURL(mail.Substring(mail.IndexOf("%0ACTNet%20LOG", StringComparison.Ordinal)));
            Assert.Contains("[Login] ", log);
            Assert.Contains("{\"token\":1}", log);
            // Every space in the link has been percent-escaped.
            Assert.DoesNotContain(" ", mail);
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
                GameObject button = new GameObject("UnlockSprites");
                button.AddComponent<UnityEngine.UI.Button>();
                unlock = button.AddComponent<SonicDash.DebugMenu.DebugUnlockSpritesHandler>();
                GameObject panelObject = new GameObject("SpritePanel");
                // Unity holds back Awake and OnEnable on an inactive object until the test
                // activates it, by which time every button and text field below is set.
                panelObject.SetActive(false);
                panel = panelObject.AddComponent<SonicDash.DebugMenu.SpriteDebugHandler>();
                foreach (string name in new[] { "selectSprite", "purchaseSprite", "removeSprite", "upgradeSprite", "equipSprite", "unequipSprite", "resetSprite", "clearInventory", "decreaseDropTime" })
                {
                    parts[name] = new GameObject(name).AddComponent<UnityEngine.UI.Button>();
                    // Each part is kept by name and put in the panel's private field
                    // m_<name>Button or m_<name>Text, for example m_equipSpriteButton.
                    UITestScene.Set(panel, "m_" + name + "Button", parts[name]);
                }
                foreach (string name in new[] { "spriteType", "currentSprite", "spriteLevel" })
                {
                    parts[name] = new GameObject(name).AddComponent<UnityEngine.UI.Text>();
                    UITestScene.Set(panel, "m_" + name + "Text", parts[name]);
                }
            });
            // These read and click the parts by the same names used to build them.
            Func<string, string> text = name => ((UnityEngine.UI.Text)parts[name]).text;
            Func<string, bool> shown = name => parts[name].gameObject.activeSelf;
            Action<string> press = name => ((UnityEngine.UI.Button)parts[name]).onClick.Invoke();
            SpriteInventory inventory = SpriteInventory.Instance;

            unlock.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // The unlock cheat leaves two sprites and unlocks slot index 2.
            Assert.Equal(2, inventory.GetNumSprites());
            Assert.True(State.GetSpriteSlotUnlocked(2));

            panel.gameObject.SetActive(true);
            // Once activated, the panel starts on the durable sprite, which is owned, so it shows
            // no purchase button.
            Assert.Equal(SpriteTestScene.Durable, text("currentSprite"));
            Assert.Equal("Type: Durable", text("spriteType"));
            Assert.False(shown("purchaseSprite"));
            press("upgradeSprite");
            Assert.Equal("Level2", text("spriteLevel"));
            press("equipSprite");
            // Equipping puts inventory index 0 in slot 0. Unequipping leaves -1 in that slot, and
            // the two buttons swap which one shows.
            Assert.Equal(0, State.GetSpriteInventoryIndexInSlot(0));
            Assert.True(shown("unequipSprite") && !shown("equipSprite"));
            press("unequipSprite");
            Assert.Equal(-1, State.GetSpriteInventoryIndexInSlot(0));
            press("removeSprite");
            Assert.Equal(1, inventory.GetNumSprites());
            // Removing the durable sprite brings the purchase button back, and buying it again
            // starts it at level 1.
            Assert.True(shown("purchaseSprite"));
            press("purchaseSprite");
            Assert.Equal("Level1", text("spriteLevel"));

            press("selectSprite");
            Assert.Equal(SpriteTestScene.Consumable, text("currentSprite"));
            // The consumable has no level, so the level text hides.
            Assert.False(shown("spriteLevel"));
            press("clearInventory");
            Assert.Equal(0, inventory.GetNumSprites());
            // Taken before the press, so decreaseDropTime must move the last drop refresh an hour
            // back, checked to within 5 seconds.
            DateTime hourAgo = HLTime.GetCurrentTime().CurrentTime.AddHours(-1);
            press("decreaseDropTime");
            Assert.InRange(State.LastSpriteDropRefresh.CurrentTime, hourAgo.AddSeconds(-5), hourAgo.AddSeconds(5));
        }
    }
}
