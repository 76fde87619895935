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
    /// from the host's scenes, as the page loader loads them.
    /// </summary>
    public static class EventsTestScene
    {
        public static EventsController Controller { get; private set; }

        /// <summary>Builds the scene; strings are "IDENTIFIER=text" lines added to the table.</summary>
        public static void Boot(params string[] strings)
        {
            ServerTestScene.Reset();
            Host.Scenes.Register();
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
                Host.Scenes.StoreProducts(managers);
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
                // Ranking and daily events have their standings by then.
                return events.Count > 0 && events.TrueForAll(e => (e.EventClassification != EventDefinition.Classification.Ranking && e.EventClassification != EventDefinition.Classification.Daily) || e.GetLeaderboard() != null);
            });
        }

        /// <summary>
        /// What a run needs beside the scene: the scoring, the sprites, and the mission criteria
        /// the events count by, as the host's missions hold them.
        /// </summary>
        public static void BuildRun()
        {
            EngineHost.Build(() =>
            {
                GameObject run = new GameObject("Run");
                run.AddComponent<SonicDash.Gameplay.Scoring>();
                run.AddComponent<SonicDash.Inventory.SpriteInventory>();
                run.AddComponent<SonicDash.Missions.MissionManager>();
                Host.Scenes.EventCriteria(run);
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

        /// <summary>Loads the dialog for good and waits for it, as the host's start loads the dialogs that stay.</summary>
        public static void LoadPermanently(DialogPageIdentifier dialog)
        {
            GuiPageLoader.LoadPermanently((int)dialog);
            Xunit.Assert.True(EngineHost.RunUntil(() => GuiPageRegistry.Instance.GetGuiPageIfLoaded((int)dialog) != null, 5f));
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
