using System.Collections.Generic;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Events;
using SonicDash.Progress;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The scene the events tests share: the page base and a new player's profile, a ladder of
    /// ten levels for the eligibility, the server front end logged in to the stand-in, and the
    /// events controller holding the stand-in's events with their data. The event pages load
    /// from the scenes registered here, as the page loader loads them.
    /// </summary>
    public static class EventsTestScene
    {
        public static EventsController Controller { get; private set; }

        /// <summary>Builds the scene; strings are "IDENTIFIER=text" lines added to the table.</summary>
        public static void Boot(params string[] strings)
        {
            ServerTestScene.Reset();
            HLTime.SetServerTime(System.DateTime.UtcNow);
            EngineHost.Build(() =>
            {
                UITestScene.BuildPageBase();
                GameObject managers = UITestScene.BuildProfile();
                managers.AddComponent<ABFileUpdater>();
                managers.AddComponent<NotificationScheduler>();
                managers.AddComponent<TicketManager>();
                managers.AddComponent<SonicDash.Vip.VipManager>();
                managers.AddComponent<SonicDash.Inventory.PrizeManager>();
                managers.AddComponent<SonicDash.Inventory.InboxManager>();
                managers.AddComponent<Vendor>();
                ProfileTestScene.Product(managers, "GoldRing", VendorProduct.ProductCategory.GoldRing, "GoldRings", 1, VendorProduct.ProductCost.Type.GoldRings, 0);
                managers.AddComponent<SonicDash.Player.Team>();
                ProgressLadderManager ladder = managers.AddComponent<ProgressLadderManager>();
                List<ProgressLadderItem> levels = new List<ProgressLadderItem>();
                for (int i = 0; i < 10; i++)
                {
                    levels.Add(new ProgressLadderItem { m_xpThreshold = (i == 0) ? 0 : 100, m_levelMultiplier = 1f });
                }
                UITestScene.Set(ladder, "m_progressLadderItemList", levels);
                new GameObject("Tracks").AddComponent<SonicDash.Track.TracksManager>();
                Controller = new GameObject("Events").AddComponent<EventsController>();
            });
            // Time scales are static: an earlier test may have left the game paused.
            TimeScaler.Pause = 1f;
            TimeScaler.Game = 1f;
            UITestScene.StartProfile(true);
            ServerTestScene.StartDispatch(false);
            Dictionary<string, string> table = new Dictionary<string, string>();
            foreach (string line in strings)
            {
                table[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            }
            HLLanguage.Strings.AddStrings(table);
            List<Event> events = new List<Event>();
            ServerTestScene.WaitFor(() =>
            {
                events.Clear();
                Controller.GetVisibleEvents(events);
                return events.Count > 0 && events.TrueForAll(e => e.EventClassification != EventDefinition.Classification.Ranking || e.GetLeaderboard() != null);
            });
        }

        /// <summary>
        /// What a run needs beside the scene: the scoring, the sprites, and the mission criteria
        /// the events count by (rings collected and dashes used in the run).
        /// </summary>
        public static void BuildRun()
        {
            EngineHost.Build(() =>
            {
                GameObject run = new GameObject("Run");
                run.AddComponent<SonicDash.Gameplay.Scoring>();
                run.AddComponent<SonicDash.Inventory.SpriteInventory>();
                SonicDash.Missions.MissionManager missions = run.AddComponent<SonicDash.Missions.MissionManager>();
                SonicDash.Missions.MissionCriteria rings = new SonicDash.Missions.MissionCriteria("rings");
                rings.Type = SonicDash.Missions.MissionCriteria.CriteriaType.CriteriaCollectRings;
                rings.PlayerStat = PlayerStats.Stat.RingsCollected_Run;
                SonicDash.Missions.MissionCriteria dashes = new SonicDash.Missions.MissionCriteria("dashes");
                dashes.Type = SonicDash.Missions.MissionCriteria.CriteriaType.CriteriaUseDash;
                dashes.PlayerStat = PlayerStats.Stat.UsedDash_Run;
                UITestScene.Set(missions, "m_criteria", new[] { dashes, rings });
            });
            EngineHost.Step();
        }

        /// <summary>
        /// Plays a run for the event the way the game does: entered, started, the stat raised
        /// during it, ended; gives back the score the run's transaction carries.
        /// </summary>
        public static CTNetTypes.EventScoreReport PlayRun(Event theEvent, PlayerStats.GenericStat stat, int amount)
        {
            Controller.StartEventRun(theEvent);
            HLEventDispatch.GenerateEvent("StartRunning");
            PlayerStats.Instance.IncreaseStatBy(stat, amount);
            EngineHost.Step();
            using (PlayerStateWriter writer = new PlayerStateWriter("End of Run"))
            {
                HLEventDispatch.GenerateEvent("EndRunning", writer, "Completed");
                return writer.EventScoreData;
            }
        }

        public static Event Find(int eventId)
        {
            List<Event> events = new List<Event>();
            Controller.GetVisibleEvents(events);
            return events.Find(e => e.EventId == eventId);
        }

        /// <summary>Gives the player the XP for the (1-based) level asked.</summary>
        public static void SetLevel(int level)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("Test level"))
            {
                writer.PlayerState.SetXP((level - 1) * 100);
            }
        }

        static T Add<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// A banner as the events page's prefab holds it: a root with the EventBanner on a child,
        /// every part it switches on and off, and its theme states.
        /// </summary>
        static GameObject BuildBannerPrefab()
        {
            GameObject root = EngineHost.CreatePrefab("Banner");
            root.AddComponent<RectTransform>();
            root.tag = "Event Banner";
            GameObject body = new GameObject("Body");
            body.transform.SetParent(root.transform, false);
            EventBanner banner = body.AddComponent<EventBanner>();
            foreach (string image in new[] { "m_eventSpecialImage", "m_bannerBackgroundImage", "m_bannerImage", "m_insertImage", "m_dailyIcon", "m_globalIcon", "m_progressIcon", "m_rankingIcon", "m_fill", "m_rankingPanel" })
            {
                UITestScene.Set(banner, image, Add<Image>(body, image));
            }
            foreach (string text in new[] { "m_titleText", "m_eventLabelText", "m_timeLeftLabelText", "m_timeStartLabelText", "m_rankText", "m_totalText", "m_prizeTextLabel" })
            {
                UITestScene.Set(banner, text, Add<Text>(body, text));
            }
            foreach (string part in new[] { "m_timeLeftLabel", "m_timeStartLabel", "m_progress", "m_ranking", "m_runButton", "m_calculatingRibbon", "m_comingSoonRibbon", "m_finishedRibbon", "m_lockedUntilLevelRibbon" })
            {
                UITestScene.Set(banner, part, Add<RectTransform>(body, part).gameObject);
            }
            Text progressLabel = Add<Text>(body, "m_progressLabel");
            progressLabel.gameObject.AddComponent<HLLocalisedString>();
            UITestScene.Set(banner, "m_progressLabel", progressLabel.gameObject);
            UITestScene.Set(banner, "m_rankingProgressLabel", Add<Text>(body, "m_rankingProgressLabel").gameObject);
            UITestScene.Set(banner, "m_eventStateToThemeMapping", new List<StateToThemeMapping>
            {
                new StateToThemeMapping { m_eventState = EventBanner.EventBannerState.FinishingSoon, m_themeState = "finishing" },
            });
            return root;
        }

        /// <summary>The events page's scene: the banner list under a scroll view.</summary>
        public static void RegisterEventsMenu()
        {
            UITestScene.RegisterPage<EventsMenu>("events", menu =>
            {
                menu.gameObject.AddComponent<CanvasGroup>();
                RectTransform scroll = Add<RectTransform>(menu.gameObject, "Scroll");
                menu.m_eventsPanel = Add<RectTransform>(scroll.gameObject, "Panel").gameObject;
                menu.m_eventBanner = BuildBannerPrefab();
            });
        }

        /// <summary>
        /// A standings list as the info page holds it: a container under a scroll view with the
        /// first row, tagged as the rows are, that the page copies for the others.
        /// </summary>
        static RectTransform BuildBoard(GameObject parent, string name)
        {
            RectTransform scroll = Add<RectTransform>(parent, name + "Scroll");
            RectTransform board = Add<RectTransform>(scroll.gameObject, name);
            RectTransform row = Add<RectTransform>(board.gameObject, "Row");
            row.tag = "Ranking Leaderboard Entry";
            RankingEventEntry entry = row.gameObject.AddComponent<RankingEventEntry>();
            foreach (string text in new[] { "m_rankText", "m_nameText", "m_scoreText" })
            {
                UITestScene.Set(entry, text, Add<Text>(row.gameObject, text));
            }
            UITestScene.Set(entry, "m_prize", Add<RectTransform>(row.gameObject, "m_prize").gameObject);
            row.gameObject.AddComponent<RankingEventEntryPicker>();
            return board;
        }

        /// <summary>
        /// The event information page's scene: title, time left, cost, the prize boxes of
        /// progress events and the standings of ranking events; showing it runs Setup, as the
        /// page's scene wires it.
        /// </summary>
        public static void RegisterEventInfo()
        {
            UITestScene.RegisterPage<EventInfo>("Events_Info", info =>
            {
                GameObject page = info.gameObject;
                page.AddComponent<CanvasGroup>();
                info.Label = Add<Text>(page, "Label").gameObject;
                info.TimeLeft = Add<Text>(page, "TimeLeft").gameObject;
                info.Character = Add<RectTransform>(page, "Character").gameObject;
                info.RunButton = Add<RectTransform>(page, "Run").gameObject;
                UITestScene.Set(info, "m_runCost", new PropertyReference(Add<Text>(page, "Cost"), "text"));
                UITestScene.Set(info, "m_firstVipUpsellCount", 5);
                info.Progress = Add<RectTransform>(page, "Progress").gameObject;
                info.EventRewardParent = Add<RectTransform>(page, "Rewards");
                GameObject prizebox = EngineHost.CreatePrefab("Prizebox");
                prizebox.AddComponent<RectTransform>();
                EventPrizebox box = prizebox.AddComponent<EventPrizebox>();
                UITestScene.Set(box, "m_locked", Add<RectTransform>(prizebox, "Locked").gameObject);
                UITestScene.Set(box, "m_unlocked", Add<RectTransform>(prizebox, "Unlocked").gameObject);
                info.EventRewardPrefab = prizebox;
                info.Ranking = BuildBoard(page, "Ranking").gameObject;
                UITestScene.Set(info, "m_tabProgressEvent", new PropertyReference(BuildBoard(page, "ProgressBoard"), "SetActive"));
                info.m_onShow.AddListener(info.Setup);
            });
        }

        /// <summary>
        /// A dialog's scene holding a bare page of this type; a permanent one is loaded now and
        /// kept, as the boot scene's always-loaded dialogs are.
        /// </summary>
        public static void RegisterDialog<T>(string identifier, bool permanent = false) where T : DialogPage
        {
            UITestScene.RegisterPage<T>(identifier, dialog => dialog.gameObject.AddComponent<CanvasGroup>());
            if (permanent)
            {
                int id = (int)System.Enum.Parse(typeof(DialogPageIdentifier), identifier);
                GuiPageLoader.LoadPermanently(id);
                Xunit.Assert.True(EngineHost.RunUntil(() => GuiPageRegistry.Instance.GetGuiPageIfLoaded(id) != null, 5f));
            }
        }

        /// <summary>The event pop-up overlay's scene, with its two messages.</summary>
        public static void RegisterPopUp()
        {
            UITestScene.RegisterPage<EventPopUp>("event_pop_up", popUp =>
            {
                popUp.gameObject.AddComponent<CanvasGroup>();
                UITestScene.Set(popUp, "m_hurryUp", Add<RectTransform>(popUp.gameObject, "HurryUp").gameObject);
                UITestScene.Set(popUp, "m_timesUp", Add<RectTransform>(popUp.gameObject, "TimesUp").gameObject);
            });
        }

        /// <summary>Opens the menu page and runs the loop until it has finished opening.</summary>
        public static T OpenPage<T>(MenuPageIdentifier identifier) where T : MenuPage
        {
            MenuSystem.Instance.MoveToPage(identifier);
            return WaitForPage<T>();
        }

        /// <summary>Runs the loop until a menu page of this type has finished opening.</summary>
        public static T WaitForPage<T>() where T : MenuPage
        {
            Xunit.Assert.True(EngineHost.RunUntil(() => MenuSystem.Instance.CurrentPage is T && MenuSystem.Instance.IsOpen, 5f));
            return (T)MenuSystem.Instance.CurrentPage;
        }

        /// <summary>The banners the page shows, by event title.</summary>
        public static Dictionary<string, EventBanner> Banners(EventsMenu menu)
        {
            Dictionary<string, EventBanner> banners = new Dictionary<string, EventBanner>();
            foreach (EventBanner banner in menu.m_eventsPanel.GetComponentsInChildren<EventBanner>())
            {
                banners[Text(banner, "m_titleText")] = banner;
            }
            return banners;
        }

        /// <summary>Opens the information page from the event's banner, as its button does.</summary>
        public static EventInfo ShowInfo(EventsMenu menu, string title)
        {
            Banners(menu)[title].ShowEventInfo();
            return WaitForPage<EventInfo>();
        }

        public static bool Shows(Component parent, string part)
        {
            return parent.transform.Find(part).gameObject.activeSelf;
        }

        public static string Text(Component parent, string child)
        {
            return parent.transform.Find(child).GetComponent<Text>().text;
        }

        /// <summary>The rows of a standings list that are showing, top first.</summary>
        public static List<RankingEventEntry> Rows(GameObject board)
        {
            List<RankingEventEntry> rows = new List<RankingEventEntry>(board.GetComponentsInChildren<RankingEventEntry>());
            rows.Sort((a, b) => a.GetComponent<RankingEventEntryPicker>().LeaderboardIndex.CompareTo(b.GetComponent<RankingEventEntryPicker>().LeaderboardIndex));
            return rows;
        }
    }
}
