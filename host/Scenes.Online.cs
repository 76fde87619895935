using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Events;
using SonicDash.Missions;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The server's side of the host and its pages: the friends leaderboard with its name, code
    /// and friend dialogs, the events with their details, entry and pop-up, and the cloud
    /// conflict dialog.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// Starts the game-server stand-in on a free loopback port, keeping its state in the server
        /// folder (the one given, else GAME_SERVER_FOLDER, else server/ beside the program) that
        /// every save folder shares, and points the game at it. Each save folder is one device: its
        /// id is kept in the folder's device_id file.
        /// </summary>
        public static GameServer.Server StartServer(string serverFolder, string dataFolder)
        {
            serverFolder = serverFolder ?? Environment.GetEnvironmentVariable("GAME_SERVER_FOLDER") ?? Path.Combine(AppContext.BaseDirectory, "server");
            GameServer.Server server = new GameServer.Server(serverFolder);
            server.Start();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
            Environment.SetEnvironmentVariable("AB_TEST_SERVER_URL", server.Url + "abtests/");
            Directory.CreateDirectory(dataFolder);
            string device = Path.Combine(dataFolder, "device_id");
            if (!File.Exists(device))
            {
                File.WriteAllText(device, Guid.NewGuid().ToString("N"));
            }
            EngineHost.DeviceId = File.ReadAllText(device).Trim();
            return server;
        }

        /// <summary>The online pages' scenes.</summary>
        public static void RegisterOnlinePages()
        {
            s_online = new OnlineReporter();
            Page("leaderboards", PageType.Menu, "LeaderboardsMenu", LeaderboardsPage);
            Page("info", PageType.Overlay, "OverlayPage", null);
            Page("change_name", PageType.Dialog, "ChangeNameDialog", ChangeNamePage);
            Page("player_code", PageType.Dialog, "PlayerCodeDialog", PlayerCodePage);
            Page("friend_info", PageType.Dialog, "FriendInfoDialog", FriendInfoPage);
            Page("events", PageType.Menu, "EventsMenu", EventsPage);
            Page("Events_Info", PageType.Menu, "EventInfo", EventInfoPage);
            Page("event_enter", PageType.Dialog, "EventEnterDialog", page =>
            {
                Button(page, "Cancel", Get(page, "EventEnterDialog"), "UserCancelled");
                SavedHidden(page);
            });
            Page("event_pop_up", PageType.Overlay, "EventPopUp", EventPopUpPage);
            Page("ingame_event", PageType.Overlay, "OverlayPage", null);
            Page("cloud_conflict", PageType.Dialog, "DialogPage", CloudConflictPage);
        }

        static OnlineReporter s_online;

        /// <summary>Prints the server's answers as the game hears them: boards, messages, the answers to names, codes and entries.</summary>
        class OnlineReporter
        {
            public OnlineReporter()
            {
                foreach (string name in new[] { "FriendLeaderboardResponse", "EventDataUpdated", "OnInboxMessagesFetched", "ChangeNameResponse", "AddCustomFriendResponse", "RemoveCustomFriendResponse", "EnterEventResponse" })
                {
                    HLEventDispatch.RegisterInterest(name, this);
                }
            }

            static string Board(CTNetTypes.EventLeaderboardEntry[] board)
            {
                return board == null ? "-" : string.Join(", ", board.Select(e => e.Name + " " + e.Score));
            }

            void Event_FriendLeaderboardResponse(CTNetTypes.GetFriendLeaderboardResponse response)
            {
                Console.WriteLine("[online] friends board: " + (response == null ? "no answer" : Board(response.Leaderboard)));
            }

            void Event_EventDataUpdated(CTNetTypes.EventDataResponse response)
            {
                Console.WriteLine(response == null ? "[online] event data: no answer" : "[online] event " + response.EventId + ": progress " + response.Progress + ", standings " + Board(response.Leaderboard));
            }

            void Event_OnInboxMessagesFetched()
            {
                Console.WriteLine("[online] messages: " + string.Join(", ", ServerDispatchMessages.Messages.Select(m => "\"" + m.Caption + "\" \"" + m.Body + "\" " + (m.GiftProductId.Length > 0 ? m.GiftProductId + " x" + m.GiftQuantity : "no gift"))));
            }

            void Event_ChangeNameResponse(CTNetTypes.CheckNameResponse response)
            {
                Console.WriteLine("[online] change name answered " + (response == null ? "nothing" : response.Result.ToString()));
            }

            void Event_AddCustomFriendResponse(CTNetTypes.CustomFriendResponse response)
            {
                Console.WriteLine("[online] add friend answered " + (response == null ? "nothing" : response.Result.ToString()));
            }

            void Event_RemoveCustomFriendResponse(CTNetTypes.CustomFriendResponse response)
            {
                Console.WriteLine("[online] remove friend answered " + (response == null ? "nothing" : response.Result.ToString()));
            }

            void Event_EnterEventResponse(int status)
            {
                Console.WriteLine("[online] enter event answered " + status);
            }
        }

        /// <summary>
        /// The pages loaded for good at the start: the leaderboards page keeps the friends board
        /// fetched, and the dialogs that wait on the server drive their answers after they close.
        /// </summary>
        static void OnlineGui(GameObject gui)
        {
            Component initializer = Get(gui, "GuiInitializer");
            AlwaysLoaded(initializer, "m_alwaysLoadedMenuPages", MenuPageIdentifier.leaderboards);
            AlwaysLoaded(initializer, "m_alwaysLoadedDialogs", DialogPageIdentifier.change_name, DialogPageIdentifier.player_code, DialogPageIdentifier.friend_info, DialogPageIdentifier.event_enter);
        }

        /// <summary>
        /// A page that stays loaded comes up hidden, as its scene is saved: not interactable (so
        /// neither its buttons nor its back-key trigger act) until it shows, and then at once.
        /// </summary>
        static void SavedHidden(GameObject page)
        {
            page.GetComponent<CanvasGroup>().interactable = false;
            Set(page.GetComponent<GuiGroup>(), "m_immediatelyInteractable", true);
        }

        static void AlwaysLoaded<T>(Component initializer, string field, params T[] pages)
        {
            T[] loaded = (T[])initializer.GetType().GetField(field, AllFields).GetValue(initializer) ?? new T[0];
            Set(initializer, field, loaded.Concat(pages).ToArray());
        }

        /// <summary>The league ranks' names, lowest first (no art).</summary>
        public static void RankDisplay(GameObject events)
        {
            LanguageStringIdentifier[] names = { LanguageStringIdentifier.RANK_NAME_STEEL, LanguageStringIdentifier.RANK_NAME_BRONZE, LanguageStringIdentifier.RANK_NAME_SILVER,
                LanguageStringIdentifier.RANK_NAME_GOLD, LanguageStringIdentifier.RANK_NAME_PLATINUM, LanguageStringIdentifier.RANK_NAME_RUBY, LanguageStringIdentifier.RANK_NAME_EMERALD };
            ((EventsController)Get(events, "EventsController")).m_rankDisplayData = names.Select(n => new EventsController.RankDisplayData { m_name = n }).ToArray();
        }

        /// <summary>
        /// The criteria the events count by, keyed by their type's name as the events name them,
        /// added to the missions' own.
        /// </summary>
        public static void EventCriteria(GameObject missions)
        {
            Component manager = Get(missions, "MissionManager");
            List<MissionCriteria> criteria = ((MissionCriteria[])manager.GetType().GetField("m_criteria", AllFields).GetValue(manager)).Where(c => c != null).ToList();
            criteria.Add(Criteria(MissionCriteria.CriteriaType.CriteriaCollectRings, PlayerStats.Stat.RingsCollected_Run, LanguageStringIdentifier.MISSION_COLLECT_RINGS));
            criteria.Add(Criteria(MissionCriteria.CriteriaType.CriteriaDistance, PlayerStats.Stat.DistanceRun_Run, LanguageStringIdentifier.MISSION_RUN_DISTANCE));
            criteria.Add(Criteria(MissionCriteria.CriteriaType.CriteriaUseDash, PlayerStats.Stat.UsedDash_Run, LanguageStringIdentifier.MISSION_USE_DASH));
            criteria.Add(Criteria(MissionCriteria.CriteriaType.CriteriaJump, PlayerStats.Stat.JumpedInTheAir_Run, LanguageStringIdentifier.MISSION_JUMPING));
            criteria.Add(Criteria(MissionCriteria.CriteriaType.CriteriaRoll, PlayerStats.Stat.UsedRoll_Run, LanguageStringIdentifier.MISSION_ROLLING));
            MissionCriteria score = Criteria(MissionCriteria.CriteriaType.CriteriaScore, PlayerStats.Stat.DistanceRun_Run, LanguageStringIdentifier.MISSION_SCORE_POINTS);
            // The run's score is the scoring's total, not a stat.
            score.UsePlayerStat = false;
            criteria.Add(score);
            Set(manager, "m_criteria", criteria.ToArray());
        }

        static MissionCriteria Criteria(MissionCriteria.CriteriaType type, PlayerStats.Stat stat, LanguageStringIdentifier info)
        {
            MissionCriteria criteria = new MissionCriteria(type.ToString());
            criteria.Type = type;
            criteria.PlayerStat = stat;
            criteria.InfoStringId = info;
            return criteria;
        }

        /// <summary>The landing page's events button (cycling through what the events offer) and leaderboards button.</summary>
        public static void OnlineLanding(GameObject page)
        {
            GameObject events = Child(page, "Events");
            events.AddComponent<ScrollRect>();
            EventButton eventButton = events.AddComponent<EventButton>();
            eventButton.Index = -1;
            Component open = events.AddComponent(TypeOf("OpenMenuPage"));
            Set(open, "m_pageToOpen", MenuPageIdentifier.events);
            Button button = events.AddComponent<Button>();
            button.onClick.AddPersistentListener(eventButton, "OnClick");
            button.onClick.AddPersistentListener(open, "OpenPage");
            EventsButtonContentHandler content = events.AddComponent<EventsButtonContentHandler>();
            foreach (string part in new[] { "m_winRSR", "m_eventNameDetails", "m_eventTimerDetails" })
            {
                GameObject child = Child(events, part);
                Set(content, part, child);
                if (part != "m_winRSR")
                {
                    Set(content, part + "Text", child.AddComponent<Text>());
                }
            }
            Set(content, "m_scrollRect", events.GetComponent<ScrollRect>());
            OpenPage(page, "Leaderboards", MenuPageIdentifier.leaderboards);
        }

        static RectTransform Rect(GameObject parent, string name, float width = 0, float height = 0)
        {
            RectTransform rect = Child(parent, name).AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }

        static void OpenDialog(GameObject parent, string name, DialogPageIdentifier target)
        {
            GameObject button = Child(parent, name);
            Component open = button.AddComponent(TypeOf("OpenDialogPage"));
            Set(open, "m_pageToOpen", target);
            button.AddComponent<Button>().onClick.AddPersistentListener(open, "OpenPage");
        }

        /// <summary>
        /// A standings list under a scroll view: the first row, tagged as the copies are, with its
        /// place, name, score and prize; pressing a row chooses its player and opens their
        /// information.
        /// </summary>
        public static RectTransform Board(GameObject parent, string name)
        {
            RectTransform scroll = Rect(parent, name + "Scroll", 400, 600);
            RectTransform board = Rect(scroll.gameObject, name);
            RectTransform row = Rect(board.gameObject, "Row", 400, 100);
            row.tag = "Ranking Leaderboard Entry";
            RankingEventEntry entry = row.gameObject.AddComponent<RankingEventEntry>();
            Set(entry, "m_rankText", Text(row.gameObject, "Rank"));
            Set(entry, "m_nameText", Text(row.gameObject, "Name"));
            Set(entry, "m_scoreText", Text(row.gameObject, "Score"));
            Set(entry, "m_prize", Child(row.gameObject, "Prize"));
            RankingEventEntryPicker picker = row.gameObject.AddComponent<RankingEventEntryPicker>();
            Button select = row.gameObject.AddComponent<Button>();
            select.onClick.AddPersistentListener(picker, "SelectEntry");
            Component open = row.gameObject.AddComponent(TypeOf("OpenDialogPage"));
            Set(open, "m_pageToOpen", DialogPageIdentifier.friend_info);
            select.onClick.AddPersistentListener(open, "OpenPage");
            return board;
        }

        /// <summary>The friends leaderboard, with the buttons to add a friend by code and to sort the other way.</summary>
        public static void LeaderboardsPage(GameObject page)
        {
            Component menu = Get(page, "LeaderboardsMenu");
            RectTransform board = Board(page, "Board");
            Set(menu, "m_leaderboard", board.gameObject);
            Set(menu, "m_originalEntry", board.GetChild(0).gameObject);
            Set(menu, "m_addFriendsText", Child(page, "AddFriendsText"));
            // A run here lasts seconds, not minutes: the board is fetched again after each one.
            Set(menu, "m_leaderboardEndRunFetchFrequencyInSeconds", 0f);
            OpenDialog(page, "AddFriend", DialogPageIdentifier.player_code);
            Button(page, "Sort", menu, "ToggleLeaderboard");
            Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
            SavedHidden(page);
        }

        public static void ChangeNamePage(GameObject page)
        {
            Component dialog = Get(page, "ChangeNameDialog");
            Set(dialog, "m_userName", Text(page, "Name"));
            InputField input = Child(page, "NameInput").AddComponent<InputField>();
            input.onEndEdit.AddPersistentListener(dialog, "EndEditing");
            Set(dialog, "m_nameInput", input);
            Button(page, "Set", dialog, "SetName");
            Button(page, "Cancel", dialog, "Close");
            SavedHidden(page);
        }

        /// <summary>The player's own name and code, a field for a friend's code (kept in capitals) and the change-name button.</summary>
        public static void PlayerCodePage(GameObject page)
        {
            Component dialog = Get(page, "PlayerCodeDialog");
            Set(dialog, "m_userName", Text(page, "Name"));
            Set(dialog, "m_userCode", Text(page, "Code"));
            Set(dialog, "m_friendCodeText", Text(page, "FriendCode"));
            InputField input = Child(page, "FriendCodeInput").AddComponent<InputField>();
            input.onValueChanged.AddPersistentListener(dialog, "ForceToUppercase");
            input.onEndEdit.AddPersistentListener(dialog, "EndEditing");
            Set(dialog, "m_friendCodeInput", input);
            Button(page, "Add", dialog, "AddFriendCode");
            OpenDialog(page, "ChangeName", DialogPageIdentifier.change_name);
            Button(page, "Cancel", dialog, "Close");
            SavedHidden(page);
        }

        /// <summary>A leaderboard player's name, score, league rank and VIP mark, and the button that removes a friend.</summary>
        public static void FriendInfoPage(GameObject page)
        {
            Component dialog = Get(page, "FriendInfoDialog");
            Set(dialog, "m_userName", Text(page, "Name"));
            Set(dialog, "m_userScore", Text(page, "Score"));
            Set(dialog, "m_userRank", Child(page, "Rank").AddComponent<Image>());
            Set(dialog, "m_vipImage", Child(page, "VIP"));
            Set(dialog, "m_removeFriendButton", Button(page, "Remove", dialog, "RemoveFriend").gameObject);
            Button(page, "Cancel", dialog, "Close");
            SavedHidden(page);
        }

        /// <summary>
        /// An event's banner as the events page's prefab holds it: a root with the EventBanner on
        /// a child, every part it switches on and off, and its theme states; pressing it opens the
        /// event's details.
        /// </summary>
        public static GameObject BannerPrefab()
        {
            GameObject root = EngineHost.CreatePrefab("Banner");
            root.AddComponent<RectTransform>();
            root.tag = "Event Banner";
            GameObject body = Child(root, "Body");
            EventBanner banner = body.AddComponent<EventBanner>();
            foreach (string image in new[] { "m_eventSpecialImage", "m_bannerBackgroundImage", "m_bannerImage", "m_insertImage", "m_dailyIcon", "m_globalIcon", "m_progressIcon", "m_rankingIcon", "m_fill", "m_rankingPanel" })
            {
                Set(banner, image, Child(body, image).AddComponent<Image>());
            }
            foreach (string text in new[] { "m_titleText", "m_eventLabelText", "m_timeLeftLabelText", "m_timeStartLabelText", "m_rankText", "m_totalText", "m_prizeTextLabel" })
            {
                Set(banner, text, Text(body, text));
            }
            foreach (string part in new[] { "m_timeLeftLabel", "m_timeStartLabel", "m_progress", "m_ranking", "m_runButton", "m_calculatingRibbon", "m_comingSoonRibbon", "m_finishedRibbon", "m_lockedUntilLevelRibbon" })
            {
                Set(banner, part, Rect(body, part).gameObject);
            }
            // The level an event asks for is told to the locked ribbon.
            GameObject locked = body.transform.Find("m_lockedUntilLevelRibbon").gameObject;
            locked.AddComponent<Text>();
            locked.AddComponent<EventLevelLockedInfo>();
            Text progressLabel = Text(body, "m_progressLabel");
            Set(progressLabel.gameObject.AddComponent<HLLocalisedString>(), "m_stringID", LanguageStringIdentifier.LABEL_PROGRESS_PERCENTAGE);
            Set(banner, "m_progressLabel", progressLabel.gameObject);
            Set(banner, "m_rankingProgressLabel", Text(body, "m_rankingProgressLabel").gameObject);
            Set(banner, "m_eventStateToThemeMapping", new List<StateToThemeMapping>
            {
                new StateToThemeMapping { m_eventState = EventBanner.EventBannerState.FinishingSoon, m_themeState = "finishing" },
            });
            body.AddComponent<Button>().onClick.AddPersistentListener(banner, "ShowEventInfo");
            return root;
        }

        /// <summary>The events page: a banner for each event under a scroll view.</summary>
        public static void EventsPage(GameObject page)
        {
            EventsMenu menu = (EventsMenu)Get(page, "EventsMenu");
            RectTransform scroll = Rect(page, "Scroll");
            menu.m_eventsPanel = Rect(scroll.gameObject, "Panel").gameObject;
            menu.m_eventBanner = BannerPrefab();
            Button(page, "Refresh", menu, "PullDownRefresh");
            Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
        }

        /// <summary>
        /// An event's details: title, time left, cost, the prize boxes of progress, daily and
        /// global events, the standings of ranking events and the leaderboards of progress and
        /// global ones; showing the page sets it up (and ends the events tutorial), and its run
        /// button enters the event.
        /// </summary>
        public static void EventInfoPage(GameObject page)
        {
            EventInfo info = (EventInfo)Get(page, "EventInfo");
            info.Label = Text(page, "Label").gameObject;
            info.TimeLeft = Text(page, "TimeLeft").gameObject;
            info.Character = Child(page, "Character");
            info.Progress = Rect(page, "Progress").gameObject;
            Set(info, "m_daily", Rect(page, "Daily").gameObject);
            Set(info, "m_global", Rect(page, "Global").gameObject);
            Set(info, "m_runCost", new PropertyReference(Text(page, "Cost"), "text"));
            Set(info, "m_firstVipUpsellCount", 5);
            info.EventRewardParent = Rect(page, "Rewards");
            GameObject prizebox = EngineHost.CreatePrefab("Prizebox");
            prizebox.AddComponent<RectTransform>();
            EventPrizebox box = prizebox.AddComponent<EventPrizebox>();
            Set(box, "m_locked", Child(prizebox, "Locked"));
            Set(box, "m_unlocked", Child(prizebox, "Unlocked"));
            info.EventRewardPrefab = prizebox;
            info.Ranking = Board(page, "Ranking").gameObject;
            Set(info, "m_tabProgressEvent", new PropertyReference(Board(page, "ProgressBoard"), "SetActive"));
            Set(info, "m_tabGlobalEvent", new PropertyReference(Board(page, "GlobalBoard"), "SetActive"));
            info.m_onShow.AddPersistentListener(info, "Setup");
            // The events tutorial ends as the player opens an event from the events page.
            info.m_onShow.AddPersistentListener(Sequence(page, SonicDash.FTUE.FTUEManager.Phase.FTUE_Events), "Complete");
            info.RunButton = Button(page, "Run", info, "StartEvent").gameObject;
            Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
        }

        /// <summary>The pop-up that says an event is about to end, or has ended.</summary>
        public static void EventPopUpPage(GameObject page)
        {
            Component popUp = Get(page, "EventPopUp");
            Set(popUp, "m_hurryUp", Child(page, "HurryUp"));
            Set(popUp, "m_timesUp", Child(page, "TimesUp"));
        }

        /// <summary>
        /// The choice between the device's copy of the profile and the cloud's: each side's rings,
        /// red star rings and level, and a button for each.
        /// </summary>
        public static void CloudConflictPage(GameObject page)
        {
            DialogPage dialog = (DialogPage)Get(page, "DialogPage");
            Component query = page.AddComponent(TypeOf("PlayerStateUIQuery"));
            // The values are read only while shown: outside a conflict the cloud side has none.
            GameObject values = Child(page, "Values");
            foreach (string value in new[] { "DeviceGoldRings", "DeviceRedStarRings", "DeviceXPLevel", "CloudGoldRings", "CloudRedStarRings", "CloudXPLevel" })
            {
                GameObject row = Child(values, value);
                Bind(row, query, value, row.AddComponent<Text>(), "text");
            }
            dialog.m_onShow.AddPersistentListener(values, "SetActive", true);
            dialog.m_onHide.AddPersistentListener(values, "SetActive", false);
            foreach (string side in new[] { "Local", "Server" })
            {
                Button choose = Button(page, side == "Local" ? "Device" : "Cloud", PlayerStateManager.Instance, "ResolveConflictAccept" + side + "Version");
                choose.onClick.AddPersistentListener(dialog, "Close");
            }
        }

        /// <summary>
        /// The friends on the XP ladder: the manager on the ladder's page with the markers it places
        /// for the player and each friend.
        /// </summary>
        public static void LadderFriends(GameObject page, Component ladder)
        {
            Component friends = page.AddComponent(TypeOf("ProgressLadderFriendsListManager"));
            Set(friends, "m_progressLadder", ladder);
            GameObject marker = EngineHost.CreatePrefab("Friend marker");
            Set(marker.AddComponent(TypeOf("ProgressLadderFriendItem")), "m_userLabel", Text(marker, "Label"));
            Set(friends, "m_friendListItemPrefab", marker);
            Set(friends, "m_playerItemPrefab", marker);
        }
    }
}
