/*
 * Drives the game's server features (name changes, friend codes, friend removal, friends
 * leaderboards, overtake notifications and save conflicts) through the pages and dialogs a player
 * uses, against a server object that is reset before each test. Each test calls Boot, which adds
 * the player "Me" on that server, builds the page base and profile, starts the dispatch and
 * registers two counters with HLEventDispatch. Tests then press page methods through
 * Host.Program.Press, wait with ServerTestScene.WaitFor and read labels off the dialogs. Answer
 * follows the waiting dialog to its result and closes it, keeping m_answered in step with the
 * Answers counter so that requests made one after another in a test are told apart.
 */
using System.Collections.Generic;
using SonicDash;
using SonicDash.Events;
using SonicDash.Progress;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The server's jobs through the pages the player uses, against the shared stand-in.</summary>
    public class ServerPageTests : EngineTest
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the server is reset and the host's scenes
        /// are registered before each test's Boot.
        /// </summary>
        public ServerPageTests()
        {
            ServerTestScene.Reset();
            Host.Scenes.Register();
        }

        /// <summary>Counts the friends leaderboards that arrive.</summary>
        class Boards
        {
            public int Count;
            /// <summary>
            /// This method has no caller here: the count rises only when HLEventDispatch delivers
            /// the event to this object, which Boot registers under the matching event name.
            /// </summary>
            void Event_FriendLeaderboardResponse(CTNetTypes.GetFriendLeaderboardResponse response) { Count++; }
        }

        /// <summary>
        /// The count runs for the whole test, so AwaitBoard(2) means the second board since Boot,
        /// not two more boards.
        /// </summary>
        readonly Boards m_boards = new Boards();

        /// <summary>Counts the server's answers to a name, a friend code or a removal that arrive.</summary>
        class Answers
        {
            /// <summary>
            /// One counter is shared by all three answer kinds, so Answer can only tell answers
            /// apart if a single request is outstanding at a time.
            /// </summary>
            public int Count;
            void Event_ChangeNameResponse(CTNetTypes.CheckNameResponse response) { Count++; }
            void Event_AddCustomFriendResponse(CTNetTypes.CustomFriendResponse response) { Count++; }
            void Event_RemoveCustomFriendResponse(CTNetTypes.CustomFriendResponse response) { Count++; }
        }

        readonly Answers m_answers = new Answers();
        /// <summary>
        /// Holds how many answers Answer has already consumed; a new answer is one that lifts
        /// m_answers.Count above this value.
        /// </summary>
        int m_answered;

        /// <summary>
        /// The page base, a new player's profile with its ladder, and the server front end,
        /// logged in as the stand-in's player "Me" (or not logged in at all).
        /// </summary>
        GameServer.Server.Player Boot(bool online = true)
        {
            GameServer.Server.Player me = ServerTestScene.Server.AddPlayer("Me");
            // Gives the server's player this device's id, which is how the session comes to be
            // logged in as "Me".
            me.DeviceId = AlleLor.Utils.GetDeviceId();
            EngineHost.Build(() =>
            {
                UITestScene.BuildPageBase();
                GameObject profile = UITestScene.BuildProfile();
                profile.AddComponent<ABFileUpdater>();
                // The league ranks' names only: the events do not run in this scene.
                GameObject events = new GameObject("Events");
                events.AddComponent<EventsController>().enabled = false;
                Host.Scenes.RankDisplay(events);
                ProgressLadderManager ladder = profile.AddComponent<ProgressLadderManager>();
                // The three thresholds, 0, 1000 and 4000 XP, give the ladder three levels.
                UITestScene.Set(ladder, "m_progressLadderItemList", new List<ProgressLadderItem>
                {
                    new ProgressLadderItem { m_xpThreshold = 0 }, new ProgressLadderItem { m_xpThreshold = 1000 }, new ProgressLadderItem { m_xpThreshold = 4000 },
                });
            });
            UITestScene.StartProfile(true);
            // With online false the dispatch starts without logging in, which is what the offline
            // test expects.
            ServerTestScene.StartDispatch(online);
            // AwaitBoard and Answer count only the events that arrive after these registrations.
            HLEventDispatch.RegisterInterest("FriendLeaderboardResponse", m_boards);
            foreach (string answer in new[] { "ChangeNameResponse", "AddCustomFriendResponse", "RemoveCustomFriendResponse" })
            {
                HLEventDispatch.RegisterInterest(answer, m_answers);
            }
            return me;
        }

        static T Add<T>(GameObject parent, string name) where T : Component
        {
            GameObject child = new GameObject(name);
            // Passing false keeps the child's local transform, so it sits at the parent's origin.
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<T>();
        }

        static void Press(string page, string method, string argument = null)
        {
            // Fails the test when the host finds no such page or method, instead of letting the
            // press pass silently.
            Assert.True(Host.Program.Press(page, method, argument));
        }

        /// <summary>The leaderboards page, loaded for good as the host's start loads it.</summary>
        static void LoadLeaderboards()
        {
            // Tests call this before AwaitBoard(1), so the first friends board arrives while the
            // page is loaded.
            GuiPageLoader.LoadPermanently((int)MenuPageIdentifier.leaderboards);
        }

        /// <summary>Opens the leaderboards page; returns its rows, top first.</summary>
        static List<RankingEventEntryPicker> OpenLeaderboards()
        {
            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.leaderboards);
            Assert.True(ServerTestScene.WaitFor(() => MenuSystem.Instance.IsOpen && MenuSystem.Instance.CurrentPage is LeaderboardsMenu));
            List<RankingEventEntryPicker> rows = new List<RankingEventEntryPicker>(MenuSystem.Instance.CurrentPage.GetComponentsInChildren<RankingEventEntryPicker>());
            // GetComponentsInChildren returns rows in hierarchy order, so sorting by
            // LeaderboardIndex makes the list follow the ranking whatever that order is.
            rows.Sort((a, b) => a.LeaderboardIndex.CompareTo(b.LeaderboardIndex));
            return rows;
        }

        static string Name(Component row)
        {
            return row.transform.Find("Name").GetComponent<Text>().text;
        }

        /// <summary>Waits for the next friends leaderboard to arrive.</summary>
        void AwaitBoard(int count)
        {
            // Uses >= so a board that has already arrived still satisfies the wait.
            Assert.True(ServerTestScene.WaitFor(() => m_boards.Count >= count));
        }

        static void Befriend(GameServer.Server.Player me, GameServer.Server.Player friend)
        {
            // Friendship is written on both players, so each side's friends list names the other.
            me.Friends.Add(friend.Id);
            friend.Friends.Add(me.Id);
        }

        /// <summary>Waits for the page to be the open dialog and returns its component.</summary>
        static T Dialog<T>(DialogPageIdentifier page) where T : Component
        {
            // The page id must match as well as the dialog being open, so a different dialog still
            // on top does not satisfy the wait.
            Assert.True(ServerTestScene.WaitFor(() => DialogSystem.Instance.IsOpen && DialogSystem.Instance.CurrentPageID == (int)page));
            return DialogSystem.Instance.CurrentPage.GetComponent<T>();
        }

        /// <summary>
        /// Follows the waiting dialog a page puts up to the answer it ends with (null for none),
        /// and closes that as the player would.
        /// </summary>
        string Answer()
        {
            // The waiting dialog gives up after 8 s of game time: until the server has answered,
            // game time keeps to real time.
            Assert.True(ServerTestScene.WaitFor(() => m_answers.Count > m_answered, 10, true));
            // The answer is marked as consumed first, so the next call waits for a new answer
            // rather than this one.
            m_answered = m_answers.Count;
            DialogGeneralInformation waiting = Dialog<DialogGeneralInformation>(DialogPageIdentifier.general_information);
            Assert.Equal("LABEL_WAITING_SERVER", waiting.m_informationLabel);
            // A notice offers only the buttons it enables: none while waiting, Confirm on an answer.
            Assert.Empty(waiting.GetComponentsInChildren<Button>());
            // Kept so that the wait below can tell a new page from the waiting dialog itself.
            GuiPage page = DialogSystem.Instance.CurrentPage;
            // There are two endings. Either the stack empties, meaning the request ended with no
            // notice and Answer returns null, or another page replaces the waiting dialog.
            Assert.True(ServerTestScene.WaitFor(() => DialogSystem.Instance.CurrentState == PageStackSystem<DialogPage>.State.Empty
                || (DialogSystem.Instance.IsOpen && DialogSystem.Instance.CurrentPage != page)));
            if (DialogSystem.Instance.CurrentState == PageStackSystem<DialogPage>.State.Empty)
            {
                return null;
            }
            string answer = Dialog<DialogGeneralInformation>(DialogPageIdentifier.general_information).m_informationLabel;
            // A notice with an answer must offer exactly one button, and it must be named Confirm.
            Assert.Equal("Confirm", Assert.Single(DialogSystem.Instance.CurrentPage.GetComponentsInChildren<Button>()).name);
            DialogSystem.Instance.CloseCurrentPage();
            // Waiting for an empty stack means the next ShowPage in a test's loop starts with no
            // dialog left over.
            Assert.True(ServerTestScene.WaitFor(() => DialogSystem.Instance.CurrentState == PageStackSystem<DialogPage>.State.Empty));
            return answer;
        }

        [Fact]
        public void WithNoServerThePlayerIsToldThereIsNoConnection()
        {
            // The server goes offline before Boot(false), so the dispatch settles in the Offline
            // state and makes no login attempt.
            ServerTestScene.Server.Offline = true;
            Boot(false);
            Assert.True(ServerTestScene.WaitFor(() => ServerDispatch.Instance.GetSynchState() == ServerDispatch.SynchState.Offline));

            bool confirmed = false;
            // The call returns false when there is no connection, and the callback runs only once
            // the notice is confirmed, which the final assertion checks.
            Assert.False(ServerDispatch.EnsureConnectionNotifyUser(() => confirmed = true));
            DialogGeneralInformation dialog = Dialog<DialogGeneralInformation>(DialogPageIdentifier.general_information);
            Assert.Equal("NO_INTERNET_TITLE", dialog.Title);
            Assert.Equal("NO_INTERNET_BODY", dialog.m_informationLabel);
            dialog.Confirm();
            Assert.True(confirmed);
        }

        [Fact]
        public void ChangeNameDialogIsAcceptedTakenOrRefused()
        {
            Boot();
            // The test expects the lowercase "taken" below to clash with this player's name.
            ServerTestScene.Server.AddPlayer("Taken");
            // The dialog drives its waiting and answer dialogs after it closes: it stays loaded.
            GuiPageLoader.LoadPermanently((int)DialogPageIdentifier.change_name);

            string[] answers = new string[3];
            string[] names = { "Runner", "taken", "<script>" };
            // Traced: "Runner" is accepted and closes with no notice (null), "taken" gives
            // LABEL_NAME_EXISTS, and "<script>" gives LABEL_NAME_PROFANITY.
            for (int i = 0; i < names.Length; i++)
            {
                DialogSystem.Instance.ShowPage(DialogPageIdentifier.change_name);
                Dialog<ChangeNameDialog>(DialogPageIdentifier.change_name);
                Press("change_name", "EndEditing", names[i]);
                Press("change_name", "SetName");
                answers[i] = Answer();
            }

            Assert.Equal(new[] { null, "LABEL_NAME_EXISTS", "LABEL_NAME_PROFANITY" }, answers);
            // The refused names leave the accepted name in place.
            Assert.Equal("Runner", ServerDispatch.CustomName);
            DialogSystem.Instance.ShowPage(DialogPageIdentifier.change_name);
            Assert.Equal("Runner", Dialog<ChangeNameDialog>(DialogPageIdentifier.change_name).transform.Find("Name").GetComponent<Text>().text);
        }

        [Fact]
        public void FriendsLeaderboardFillsTheLeaderboardsPageAndTheLadder()
        {
            GameServer.Server.Player me = Boot();
            GameServer.Server.Player friend = ServerTestScene.Server.AddPlayer("Friend");
            // A friend score of 5000 ranks Friend above Me, who has not played yet.
            friend.HiScore = 5000;
            Befriend(me, friend);
            ProgressLadder ladder = null;
            EngineHost.Build(() =>
            {
                GameObject level = EngineHost.CreatePrefab("Level");
                level.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 100);
                UITestScene.Set(level.AddComponent<ProgressLadderDisplayItem>(), "m_friendsContainer", Add<RectTransform>(level, "Friends").gameObject);
                GameObject page = new GameObject("Ladder");
                // On an inactive object, added components do not wake until activation, so the
                // ladder's fields are set before it starts.
                page.SetActive(false);
                ladder = page.AddComponent<ProgressLadder>();
                UITestScene.Set(ladder, "m_scrollContainer", Add<RectTransform>(page, "Levels"));
                List<ProgressLadder.ProgressLadderPrefab> prefabs = new List<ProgressLadder.ProgressLadderPrefab>();
                foreach (ProgressLadder.DisplayEntryType type in new[] { ProgressLadder.DisplayEntryType.First, ProgressLadder.DisplayEntryType.ItemDisplay, ProgressLadder.DisplayEntryType.End })
                {
                    // One prefab serves all three entry types.
                    prefabs.Add(new ProgressLadder.ProgressLadderPrefab { m_itemType = type, m_prefab = level });
                }
                UITestScene.Set(ladder, "prefabList", prefabs);
                Host.Scenes.LadderFriends(page, ladder);
                page.SetActive(true);
            });
            LoadLeaderboards();
            AwaitBoard(1);

            List<string> markers = new List<string>();
            // Passing true includes inactive items, so markers on levels that are not visible
            // still count; the sort below makes the check independent of hierarchy order.
            foreach (ProgressLadderFriendItem item in ladder.GetComponentsInChildren<ProgressLadderFriendItem>(true))
            {
                markers.Add(item.transform.Find("Label").GetComponent<Text>().text);
            }
            markers.Sort();
            Assert.Equal(new[] { "Friend", "Me" }, markers);
            Assert.Equal(new[] { "Friend", "Me" }, OpenLeaderboards().ConvertAll(Name));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void FriendsAreAddedByCodeAndRemovedFromTheirInformation()
        {
            GameServer.Server.Player me = Boot();
            GameServer.Server.Player friend = ServerTestScene.Server.AddPlayer("Friend");
            GameServer.Server.Player other = ServerTestScene.Server.AddPlayer("Other");
            // With a limit of one custom friend, the second different code hits the limit.
            ServerTestScene.Server.MaxCustomFriends = 1;
            LoadLeaderboards();
            // The dialogs drive their waiting and answer dialogs after they close: they stay loaded.
            GuiPageLoader.LoadPermanently((int)DialogPageIdentifier.player_code);
            GuiPageLoader.LoadPermanently((int)DialogPageIdentifier.friend_info);
            AwaitBoard(1);

            string[] answers = new string[4];
            // Traced: the lowercase code of Friend succeeds because the field shows codes in upper
            // case; the same code again gives "already friends"; Other's code exceeds the limit of
            // one; "NOSUCH" is not found.
            string[] codes = { friend.FriendCode.ToLower(), friend.FriendCode, other.FriendCode, "NOSUCH" };
            for (int i = 0; i < codes.Length; i++)
            {
                DialogSystem.Instance.ShowPage(DialogPageIdentifier.player_code);
                PlayerCodeDialog dialog = Dialog<PlayerCodeDialog>(DialogPageIdentifier.player_code);
                Assert.Equal(ServerDispatch.FriendCode, dialog.transform.Find("Code").GetComponent<Text>().text);
                Press("player_code", "EndEditing", codes[i]);
                Assert.Equal(codes[i].ToUpper(), dialog.transform.Find("FriendCode").GetComponent<Text>().text);
                Press("player_code", "AddFriendCode");
                answers[i] = Answer();
            }
            Assert.Equal(new[] { "LABEL_FRIEND_SUCCESS", "LABEL_FRIEND_ALREADY_FRIENDS", "LABEL_FRIEND_LIMIT_REACHED", "LABEL_FRIEND_NOT_FOUND" }, answers);
            Assert.Equal(new[] { friend.Id }, me.Friends);

            // The added friend's row opens their information, whose button removes them.
            AwaitBoard(2);
            Assert.Equal(new[] { "Friend", "Me" }, OpenLeaderboards().ConvertAll(Name));
            Press("leaderboards", "SelectEntry", "Friend");
            FriendInfoDialog info = Dialog<FriendInfoDialog>(DialogPageIdentifier.friend_info);
            Assert.Equal("Friend", info.transform.Find("Name").GetComponent<Text>().text);
            Press("friend_info", "RemoveFriend");
            Assert.Equal("LABEL_FRIEND_REMOVED", Answer());
            Assert.Empty(me.Friends);
            // The removal brings a third board; after it the dispatch no longer knows the friend.
            AwaitBoard(3);
            Assert.Null(ServerDispatch.FriendsDispatch.FindUser(friend.Id));
        }

        [Fact]
        public void OvertakenFriendsAreNotified()
        {
            GameServer.Server.Player me = Boot();
            GameServer.Server.Player friend = ServerTestScene.Server.AddPlayer("Friend");
            friend.HiScore = 5000;
            Befriend(me, friend);
            // Gives the notification text a {0} placeholder, which becomes the player's name in
            // the notification.
            Lorsalio.Localisation.HLLanguage.Strings.AddStrings(new Dictionary<string, string> { { "NOTIFICATION_FRIEND_LEADERBOARD_OVERTAKE", "{0} passed you" } });
            LoadLeaderboards();
            AwaitBoard(1);
            Assert.Empty(friend.Notifications);

            // A new best score: the next board has the player above the friend.
            ProfileTestScene.Write(state => state.SetBestScore(6000, new CTNetTypes.PlayerSnapshot()));
            // Asks the page for a new friends board; the notification to the overtaken friend
            // follows from that board.
            LeaderboardsMenu.Instance.FriendsLeaderboardChanged();
            AwaitBoard(2);
            Assert.True(ServerTestScene.WaitFor(() => friend.Notifications.Count > 0));
            Assert.Equal(new[] { "Me passed you" }, friend.Notifications);
            Assert.Equal("Me passed you", friend.Inbox[0].Body);
        }

        [Fact]
        public void AfterTheTutorialAConflictAsksWhichCopyToKeep()
        {
            GameServer.Server.Player me = Boot();
            // Both choices run in turn, and the second round starts from whatever state the first
            // one left.
            foreach (string choice in new[] { "ResolveConflictAcceptLocalVersion", "ResolveConflictAcceptServerVersion" })
            {
                // Another device moves the server's state on; this one's next change meets it.
                ProfileTestScene.Write(state => state.AddRings(1));
                // The first write must finish uploading before the server's copy changes, so the
                // conflict comes only from the second write.
                Assert.True(ServerTestScene.WaitFor(() => !PlayerStateManager.Instance.HasTransactionsPending));
                Dictionary<string, string> cloud = new Dictionary<string, string>(me.State);
                // The cloud copy gets a ring count the device does not have, so the two sides of
                // the dialog differ.
                cloud["Rings"] = "12345";
                ServerTestScene.Server.SetPlayerState(me.Id, cloud);
                ProfileTestScene.Write(state => state.AddRings(1));
                DialogPage dialog = Dialog<DialogPage>(DialogPageIdentifier.cloud_conflict);
                // Waits until the cloud value is shown, since the dialog can fill its values after
                // it opens.
                Assert.True(ServerTestScene.WaitFor(() => dialog.transform.Find("Values/CloudGoldRings").GetComponent<Text>().text == cloud["Rings"]));
                Assert.Equal(PlayerState.Instance.Rings.ToString(), dialog.transform.Find("Values/DeviceGoldRings").GetComponent<Text>().text);
                // The device's count is read before the choice, because choosing the server copy
                // replaces it.
                int device = PlayerState.Instance.Rings;
                Press("cloud_conflict", choice);

                // Either way the uploads go on, from the copy chosen.
                Assert.True(ServerTestScene.WaitFor(() => !PlayerStateManager.Instance.HasTransactionsPending && DialogSystem.Instance.Empty));
                // Keeping the local copy uploads the device's count; keeping the server copy
                // leaves 12345, and the device then matches the server either way.
                Assert.Equal(choice.Contains("Local") ? device.ToString() : cloud["Rings"], me.State["Rings"]);
                Assert.Equal(me.State["Rings"], PlayerState.Instance.Rings.ToString());
            }
        }
    }
}
