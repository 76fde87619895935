using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ServerTests : EngineTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test. It
        /// clears the server's players and the game's token and player id, so each login makes a
        /// new player.
        /// </summary>
        public ServerTests()
        {
            ServerTestScene.Reset();
        }

        [Fact]
        public void LogsInAtBootAndReportsOnline()
        {
            // StartDispatch waits for IsServerOnline. The checks below show what that login leaves
            // behind: a server player whose friend code the game also holds, a synched state, and
            // a trusted clock.
            ServerDispatch dispatch = ServerTestScene.StartDispatch();

            Assert.True(ServerDispatch.IsServerOnline());
            GameServer.Server.Player player = ServerTestScene.Server.FindPlayer(ServerDispatch.LocalPlayerID);
            Assert.NotNull(player);
            Assert.Equal(player.FriendCode, ServerDispatch.FriendCode);
            Assert.Equal(ServerDispatch.SynchState.Synched, dispatch.GetSynchState());
            Assert.True(HLTime.IsTrustedTime);
        }

        [Fact]
        public void WithNoServerReportsOfflineAndRetries()
        {
            // Offline is set before the dispatch exists, so the very first login fails. Waiting
            // for login would only use up WaitFor's ten seconds, so that wait is skipped.
            ServerTestScene.Server.Offline = true;
            ServerDispatch dispatch = ServerTestScene.StartDispatch(false);
            Assert.True(ServerTestScene.WaitFor(() => dispatch.GetSynchState() == ServerDispatch.SynchState.Offline));

            Assert.False(ServerDispatch.IsServerContactable());
            Assert.False(ServerDispatch.IsOnline);
            Assert.False(ServerDispatch.EnsureConnectionNotifyUser());

            // The server comes back: the next try logs in.
            ServerTestScene.Server.Offline = false;
            // This moves game time on by the retry interval, so the next login try falls due. The
            // WaitFor after it gives the server real time to answer that try.
            EngineHost.Run(ServerDispatch.LoginRetryInterval);
            Assert.True(ServerTestScene.WaitFor(() => ServerDispatch.IsServerOnline()));
        }
        /// <summary>Records the server replies the game raises.</summary>
        class Replies
        {
            /// <summary>
            /// Replies of mixed types land here: response objects, and a bare int status for
            /// EnterEventResponse.
            /// </summary>
            public readonly List<object> Values = new List<object>();
            public Replies(params string[] events)
            {
                foreach (string name in events)
                {
                    // Each handler below is named Event_ plus one of these event names. A test
                    // registers only the events whose replies it reads.
                    HLEventDispatch.RegisterInterest(name, this);
                }
            }
            void Event_AddCustomFriendResponse(CTNetTypes.CustomFriendResponse r) { Values.Add(r); }
            void Event_RemoveCustomFriendResponse(CTNetTypes.CustomFriendResponse r) { Values.Add(r); }
            void Event_ChangeNameResponse(CTNetTypes.CheckNameResponse r) { Values.Add(r); }
            void Event_FriendLeaderboardResponse(CTNetTypes.GetFriendLeaderboardResponse r) { Values.Add(r); }
            void Event_EnterEventResponse(int status) { Values.Add(status); }
            void Event_EventDataUpdated(CTNetTypes.EventDataResponse r) { Values.Add(r); }
        }

        /// <summary>
        /// Taking the count before the request means an earlier reply is never returned as this
        /// one. If no reply comes, the assert fails before the list is indexed. If the first new
        /// reply is of another type, the cast throws.
        /// </summary>
        static T Await<T>(Replies replies, System.Action request)
        {
            int count = replies.Values.Count;
            request();
            Assert.True(ServerTestScene.WaitFor(() => replies.Values.Count > count));
            return (T)replies.Values[count];
        }

        [Fact]
        public void FriendCodesAddAndRemoveFriends()
        {
            ServerDispatch dispatch = ServerTestScene.StartDispatch();
            Replies replies = new Replies("AddCustomFriendResponse", "RemoveCustomFriendResponse");
            GameServer.Server.Player friend = ServerTestScene.Server.AddPlayer("Friend");
            GameServer.Server.Player other = ServerTestScene.Server.AddPlayer("Other");
            // A limit of one lets the first add succeed and makes the add for Other go over the
            // limit.
            ServerTestScene.Server.MaxCustomFriends = 1;

            // As the checks expect: a lower-case code still finds the friend (1), that friend
            // again gives 4, a second friend over the limit gives 3, and both an unknown code and
            // the player's own code give 2.
            Assert.Equal(1, Await<CTNetTypes.CustomFriendResponse>(replies, () => dispatch.RequestAddCustomFriend(friend.FriendCode.ToLower())).Result);
            Assert.Equal(4, Await<CTNetTypes.CustomFriendResponse>(replies, () => dispatch.RequestAddCustomFriend(friend.FriendCode)).Result);
            Assert.Equal(3, Await<CTNetTypes.CustomFriendResponse>(replies, () => dispatch.RequestAddCustomFriend(other.FriendCode)).Result);
            Assert.Equal(2, Await<CTNetTypes.CustomFriendResponse>(replies, () => dispatch.RequestAddCustomFriend("NOSUCH")).Result);
            Assert.Equal(2, Await<CTNetTypes.CustomFriendResponse>(replies, () => dispatch.RequestAddCustomFriend(ServerDispatch.FriendCode)).Result);

            // The first removal by id gives 1 and the repeat gives 2. The friend's own empty
            // Friends list shows the link is gone on the server's side too.
            Assert.Equal(1, Await<CTNetTypes.CustomFriendResponse>(replies, () => dispatch.RequestRemoveCustomFriend(friend.Id)).Result);
            Assert.Equal(2, Await<CTNetTypes.CustomFriendResponse>(replies, () => dispatch.RequestRemoveCustomFriend(friend.Id)).Result);
            Assert.Empty(friend.Friends);
        }

        [Fact]
        public void ChangeNameIsAcceptedTakenOrRefused()
        {
            ServerTestScene.StartDispatch();
            Replies replies = new Replies("ChangeNameResponse");
            ServerTestScene.Server.AddPlayer("Taken");

            // An accepted name gives 0 and updates CustomName. "taken" clashes with "Taken"
            // despite the case and gives 1. "<script>" is refused with 2. Neither refusal changes
            // the name.
            Assert.Equal(0, Await<CTNetTypes.CheckNameResponse>(replies, () => ServerDispatch.RequestChangeName("Runner")).Result);
            Assert.Equal("Runner", ServerDispatch.CustomName);
            Assert.Equal(1, Await<CTNetTypes.CheckNameResponse>(replies, () => ServerDispatch.RequestChangeName("taken")).Result);
            Assert.Equal(2, Await<CTNetTypes.CheckNameResponse>(replies, () => ServerDispatch.RequestChangeName("<script>")).Result);
            Assert.Equal("Runner", ServerDispatch.CustomName);
        }

        [Fact]
        public void FriendsLeaderboardAndOvertakeNotices()
        {
            ServerDispatch dispatch = ServerTestScene.StartDispatch();
            Replies replies = new Replies("AddCustomFriendResponse", "FriendLeaderboardResponse");
            GameServer.Server.Player friend = ServerTestScene.Server.AddPlayer("Friend");
            // The friend's high score of 5000 is what puts them first on the board, ahead of the
            // new local player.
            friend.HiScore = 5000;
            Await<CTNetTypes.CustomFriendResponse>(replies, () => dispatch.RequestAddCustomFriend(friend.FriendCode));

            CTNetTypes.GetFriendLeaderboardResponse board = Await<CTNetTypes.GetFriendLeaderboardResponse>(replies, () => dispatch.FetchFriendsLeaderboard());
            Assert.Equal(new[] { friend.Id, ServerDispatch.LocalPlayerID }, System.Array.ConvertAll(board.Leaderboard, e => e.PlayerId));
            Assert.Equal(5000, board.Leaderboard[0].Score);
            // Adding the friend by code leaves them in the friends list with type 1.
            Assert.Equal(1, ServerDispatch.FriendsDispatch.FindUser(friend.Id).Type);

            // A custom friend has no social network: the notice goes out under Max.
            CTNetTypes.PostNotificationMessage message = null;
            // The callback runs once for each network with that network's ids. If it never runs,
            // message stays null and the post below has nothing to send.
            ServerDispatch.FriendsDispatch.SplitFriendsIntoSocialGroups(new[] { friend.Id }, (network, ids) =>
            {
                Assert.Equal(SLSocialNetworkType.Max, network);
                message = new CTNetTypes.PostNotificationMessage { Message = "overtaken", RecipientIds = ids };
            });
            bool sent = false;
            // The callback treats status 0 as sent. WaitFor keeps stepping until the callback
            // runs, and then the server's notices for the friend are checked.
            dispatch.DoPostNotification(new[] { message }, (status, value) => sent = status == 0);
            Assert.True(ServerTestScene.WaitFor(() => sent));
            Assert.Equal(new[] { "overtaken" }, friend.Notifications);
        }

        [Fact]
        public void EnteringAnEventAnswersWithTheStatus()
        {
            ServerTestScene.StartDispatch();
            Replies replies = new Replies("EnterEventResponse");

            // Event 101 answers 0 and event 106 answers 5. Each Await waits only for its own
            // reply.
            Assert.Equal(0, Await<int>(replies, () => ServerDispatchEvents.Instance.EnterEvent(101)));
            Assert.Equal(5, Await<int>(replies, () => ServerDispatchEvents.Instance.EnterEvent(106)));
        }

        [Fact]
        public void EventDataCarriesStandingsAndSegments()
        {
            ServerTestScene.StartDispatch();
            Replies replies = new Replies("EnterEventResponse", "EventDataUpdated");
            Await<int>(replies, () => ServerDispatchEvents.Instance.EnterEvent(102));
            // Progress is set straight on the server after entering. The event data then carries
            // 30000 without any game being played.
            ServerTestScene.Server.FindPlayer(ServerDispatch.LocalPlayerID).EventProgress[102] = 30000;

            CTNetTypes.EventDataResponse ranking = Await<CTNetTypes.EventDataResponse>(replies, () => ServerDispatchEvents.Instance.RequestEventData(102));
            Assert.Equal(30000, ranking.Progress);
            Assert.False(ranking.EventClosed);
            // With 30000 the player stands third of five, between 45000 and 20000. That is why
            // index 2 is the local player.
            Assert.Equal(new long[] { 90000, 45000, 30000, 20000, 8000 }, System.Array.ConvertAll(ranking.Leaderboard, e => e.Score));
            Assert.Equal(ServerDispatch.LocalPlayerID, ranking.Leaderboard[2].PlayerId);

            CTNetTypes.EventDataResponse daily = Await<CTNetTypes.EventDataResponse>(replies, () => ServerDispatchEvents.Instance.RequestEventData(104));
            // Event 104 returns its segments in order. The four percentages line up with the four
            // minimum scores.
            Assert.Equal(new[] { 1, 10, 50, 100 }, System.Array.ConvertAll(daily.Segments, s => s.Percentage));
            Assert.Equal(new long[] { 40, 40, 25, 12 }, System.Array.ConvertAll(daily.Segments, s => s.MinScore));
        }
        [Fact]
        public void AClosingRankingEventPaysEachRewardedPlaceThroughTheInbox()
        {
            // A booted profile supplies PlayerState and InboxManager, which the payout is read
            // from.
            ProfileTestScene.NewSaveFolder();
            ProfileTestScene.Boot();
            ServerTestScene.StartDispatch();
            Replies replies = new Replies("EnterEventResponse");
            Await<int>(replies, () => ServerDispatchEvents.Instance.EnterEvent(102));
            ServerTestScene.Server.FindPlayer(ServerDispatch.LocalPlayerID).EventProgress[102] = 30000;

            // The event's two days pass: third of five, the player is in the second band.
            ServerTestScene.Server.ClockAhead = System.TimeSpan.FromHours(48);
            // Once the server clock is two days ahead, running one keep-alive interval makes the
            // game ask again. The reward then shows up as the one inbox item.
            EngineHost.Run(ServerDispatch.KeepAliveInterval);
            Assert.True(ServerTestScene.WaitFor(() => SonicDash.Inventory.InboxManager.Instance.NumItems == 1));
            Assert.Equal(102, ServerDispatchMessages.Messages[0].EventId);
            int rings = SonicDash.PlayerState.Instance.Rings;
            // Claiming the item adds 2000 rings, the reward the checks expect for the player's
            // band.
            SonicDash.Inventory.InboxManager.Instance.ClaimPrize(SonicDash.Inventory.InboxManager.Instance.GetItem(0));
            Assert.Equal(rings + 2000, SonicDash.PlayerState.Instance.Rings);
        }
        [Fact]
        public void LiveStringsForTheDeviceLocaleReachTheStringTable()
        {
            // The string table is built first, so live strings fetched at login have a table to
            // land in.
            EngineHost.Build(() => UITestScene.BuildLanguage());
            ServerTestScene.Server.SetLiveStrings(AlleLor.Utils.GetDeviceLocale(), new Dictionary<string, string> { { "NO_INTERNET_TITLE", "T1" } });
            // These strings are set only for fr_FR, a locale other than the device's. GetString is
            // expected to return the identifier's own name here, so they do not reach the table.
            ServerTestScene.Server.SetLiveStrings("fr_FR", new Dictionary<string, string> { { "NO_INTERNET_BODY", "T2" } });

            ServerTestScene.StartDispatch();

            Assert.True(ServerTestScene.WaitFor(() => Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.NO_INTERNET_TITLE) == "T1"));
            Assert.Equal("NO_INTERNET_BODY", Lorsalio.Localisation.HLLanguage.Strings.GetString(Lorsalio.Localisation.LanguageStringIdentifier.NO_INTERNET_BODY));
        }
        [Fact]
        public void WireObjectsKeepOptionalAndRequiredFieldsApart()
        {
            // Both fields are null but are written differently. The optional gift id is left out,
            // while the required body is written as an explicit null.
            CTNetTypes.MessageItem item = new CTNetTypes.MessageItem { MessageId = 7, MessageBody = null, GiftProductId = null };
            string json = HLNetJSONSerializer.Encode(item.toObject());
            Assert.DoesNotContain("giftProductId", json);
            Assert.Contains("\"messageBody\":null", json);
            // The encoded map reads back into an item that keeps its id.
            Assert.Equal(7, CTNetTypes.MessageItem.fromObject(HLNetJSONSerializer.Decode<HLNetObjectMap>(json)).MessageId);

            // A required field missing, of the wrong type or out of range fails the whole read.
            Assert.Null(CTNetTypes.MessageItem.fromObject(HLNetJSONSerializer.Decode<HLNetObjectMap>(json.Replace("\"messageId\":7,", ""))));
            // playerData1 is a string where a number is expected, so the whole snapshot reads as
            // null.
            Assert.Null(CTNetTypes.PlayerSnapshot.fromObject(HLNetJSONSerializer.Decode<HLNetObjectMap>("{\"playerData1\":\"1\",\"playerData2\":1}")));
            // 4294967296 is one more than the largest 32-bit unsigned value, so giftQuantity is
            // out of range.
            Assert.Null(CTNetTypes.MessageItem.fromObject(HLNetJSONSerializer.Decode<HLNetObjectMap>(json.Replace("\"giftQuantity\":0", "\"giftQuantity\":4294967296"))));
            // Cut-off JSON decodes to null instead of a partial map.
            Assert.Null(HLNetJSONSerializer.Decode<HLNetObjectMap>("{\"status\":"));

            // Nested arrays of wire objects come back whole.
            CTNetTypes.PlayerStateDataPairArray pairs = new CTNetTypes.PlayerStateDataPairArray { PlayerStateData = new[] { new CTNetTypes.PlayerStateDataPair { K = "Rings", V = "10" } } };
            // The array goes out to JSON and back, and its nested pair keeps its value.
            CTNetTypes.PlayerStateDataPairArray back = CTNetTypes.PlayerStateDataPairArray.fromObject(HLNetJSONSerializer.Decode<HLNetObjectMap>(HLNetJSONSerializer.Encode(pairs.toObject())));
            Assert.Equal("10", back.PlayerStateData[0].V);
        }
        [Fact]
        public void PlayerStateGoesUpAndAConflictingStateTakesTheConflictPath()
        {
            ProfileTestScene.NewSaveFolder();
            ProfileTestScene.Boot();
            ServerTestScene.StartDispatch();
            // After the using block, the manager has the transaction pending, as the next assert
            // checks. It clears once the upload is answered.
            using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("Test"))
            {
                Vendor.Instance.RewardContent(new Vendor.RewardContext("GoldRing") { Quantity = 500 }, writer, null, "Test");
            }
            SonicDash.PlayerStateManager manager = SonicDash.PlayerStateManager.Instance;
            Assert.True(manager.HasTransactionsPending);

            Assert.True(ServerTestScene.WaitFor(() => !manager.HasTransactionsPending));
            GameServer.Server.Player player = ServerTestScene.Server.FindPlayer(ServerDispatch.LocalPlayerID);
            // After the upload the game's state version matches the server's, and the server has
            // logged the named transaction with its 500-ring delta.
            Assert.Equal(player.StateVersion, manager.GetInitialStateVersion());
            Assert.Contains(player.Transactions, t => (string)t["transactionName"] == "Test" && (int)t["goldRingsDelta"] == 500);
            Assert.Equal(SonicDash.PlayerState.Instance.Rings.ToString(), player.State["Rings"]);

            // Another device moves the server's state on: the next upload meets the conflict, and
            // before the tutorial is done the server's copy wins.
            Dictionary<string, string> cloud = new Dictionary<string, string>(player.State);
            cloud["Rings"] = "12345";
            // Setting the server's state out of step with the game's makes the next upload
            // conflict. Before the tutorial is done, the server's 12345 rings replace the local
            // total, and the one-ring reward is lost.
            ServerTestScene.Server.SetPlayerState(player.Id, cloud);
            using (SonicDash.PlayerStateWriter writer = new SonicDash.PlayerStateWriter("Test"))
            {
                Vendor.Instance.RewardContent(new Vendor.RewardContext("GoldRing") { Quantity = 1 }, writer, null, "Test");
            }
            Assert.True(ServerTestScene.WaitFor(() => SonicDash.PlayerState.Instance.Rings == 12345));
            Assert.Equal(player.StateVersion, manager.GetInitialStateVersion());
            Assert.False(manager.HasTransactionsPending);
        }
        [Fact]
        public void InboxMessagesArriveAfterLoginAndDeletesGoThroughTheOutbox()
        {
            ProfileTestScene.NewSaveFolder();
            ProfileTestScene.Boot();
            GameServer.Server.Player me = ServerTestScene.Server.AddPlayer("Me");
            // The server player is made in advance with this device's id. Going by the checks
            // below, the login lands on this player and receives its inbox.
            me.DeviceId = AlleLor.Utils.GetDeviceId();
            // This gift message holds 100 GoldRing, the product the first fetched message must
            // carry.
            GameServer.Server.Message gift = ServerTestScene.Server.AddMessage(me.Id, 0, 1, "C", "B", "GoldRing", 100);

            ServerTestScene.StartDispatch();
            Assert.True(ServerTestScene.WaitFor(() => ServerDispatchMessages.Messages != null));
            Assert.Equal(gift.Id, ServerDispatchMessages.Messages[0].MessageID);
            Assert.Equal("GoldRing", ServerDispatchMessages.Messages[0].GiftProductId);

            // A new message is noticed at the next keep-alive, and the inbox hears of it.
            GameServer.Server.Message next = ServerTestScene.Server.AddMessage(me.Id, 0, 1, "C2", "B2", null, 0);
            // The flag is cleared first, so the later assert shows the keep-alive fetch set it
            // again.
            SonicDash.Inventory.InboxManager.Instance.IsUpdated = false;
            EngineHost.Run(ServerDispatch.KeepAliveInterval);
            Assert.True(ServerTestScene.WaitFor(() => ServerDispatchMessages.LastFetchedMessageId == next.Id));
            Assert.True(SonicDash.Inventory.InboxManager.Instance.IsUpdated);

            // Claimed, the message with no gift gives nothing and leaves the server's inbox.
            SonicDash.Inventory.InboxManager.Instance.ClaimPrize(SonicDash.Inventory.InboxManager.Instance.GetItem(1));
            // The gift is deleted as well. The server's inbox reaches zero only once both removals
            // have gone through the outbox.
            ServerDispatchMessages.Instance.DeleteMessage(gift.Id);
            Assert.True(ServerTestScene.WaitFor(() => me.Inbox.Count == 0));
        }

        [Fact]
        public void TheServerKeepsThePlayerAcrossItsRestarts()
        {
            // A folder of its own keeps this boot's saves apart from other tests and lets the
            // second boot reuse them.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "server-tests-" + System.Guid.NewGuid().ToString("N"));
            Host.Program.Boot(folder);
            Assert.True(ServerTestScene.WaitFor(() => ServerDispatch.IsOnline));
            long id = ServerDispatch.LocalPlayerID;
            ProfileTestScene.Write(state => state.SetBestScore(94, new CTNetTypes.PlayerSnapshot()));
            // Waiting until nothing is pending makes sure the best score reached the server before
            // the restart.
            Assert.True(ServerTestScene.WaitFor(() => !SonicDash.PlayerStateManager.Instance.HasTransactionsPending));

            // The server and the game start again: the same player, whose state needs no conflict.
            ServerTestScene.Restart();
            // The engine and the game's statics are reset, so the second boot over the same folder
            // behaves like a fresh launch.
            EngineHost.Reset();
            ResetGameStatics();
            Host.Program.Boot(folder);
            Assert.True(ServerTestScene.WaitFor(() => ServerDispatch.IsOnline));
            // Adding rings forces an upload. With nothing pending afterwards and the server's
            // Rings matching the game's, the state went up without a conflict.
            ProfileTestScene.Write(state => state.AddRings(5));
            Assert.True(ServerTestScene.WaitFor(() => !SonicDash.PlayerStateManager.Instance.HasTransactionsPending));
            Assert.Equal(id, ServerDispatch.LocalPlayerID);
            Assert.Equal(94, SonicDash.PlayerState.Instance.BestScore);
            Assert.Equal(SonicDash.PlayerState.Instance.Rings.ToString(), ServerTestScene.Server.FindPlayer(id).State["Rings"]);
        }
    }
}
