// Stand-in for the game's server: answers the CTNet calls (Login.hl and the rest) on 127.0.0.1 from state kept in a folder and a small events data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>
    /// A plain HTTP server for the game. Bodies are JSON; a body with an HL-Ctrl header is deflated
    /// and base64 encoded, as the game's HLNetCrypto does, and long answers are sent that way too.
    /// Every call but Login.hl and the A/B files needs the HL-Auth token Login.hl gave. Given a
    /// folder, the players (devices, names, friends, inboxes, uploaded states, scores and event
    /// entries) are kept there in state.json across starts, read again when another server on the
    /// same folder has written it; the live strings come from live_strings/&lt;locale&gt;.txt there
    /// and the events from its events.json, when there are such files.
    /// </summary>
    public class Server : IDisposable
    {
        // CTNet.Status codes.
        public const int OK = 0, BadHandshake = 1, UnsupportedVersion = 3, PlayerStateConflict = 4, NotFound = 5;
        public const int CompressThreshold = 512;
        public const int ClientVersion = 22;

        public class Message
        {
            public long Id, FromId, ToId, Marker;
            public int Type, Flags, GiftQuantity;
            public string GiftProductId, Caption, Body;
        }

        public class Player
        {
            public long Id;
            public string DeviceId, Name, FriendCode, FacebookId, GamecenterId;
            public long Cohort;
            public int Rank;
            public int StateVersion;
            public Dictionary<string, string> State = new Dictionary<string, string>();
            public List<JsonObject> Transactions = new List<JsonObject>();
            /// <summary>How many transactions the upload from each state version took.</summary>
            public Dictionary<int, int> UploadSizes = new Dictionary<int, int>();
            public long HiScore, SnapshotData1, SnapshotData2;
            public HashSet<long> Friends = new HashSet<long>();
            public List<Message> Inbox = new List<Message>();
            public List<string> Notifications = new List<string>();
            public Dictionary<int, long> EventProgress = new Dictionary<int, long>();
            public HashSet<int> Promoted = new HashSet<int>();
        }

        readonly object m_lock = new object();
        readonly Dictionary<long, Player> m_players = new Dictionary<long, Player>();
        readonly Dictionary<string, long> m_tokens = new Dictionary<string, long>();
        readonly Dictionary<string, Dictionary<string, string>> m_liveStrings = new Dictionary<string, Dictionary<string, string>>();
        readonly Dictionary<long, string> m_abFiles = new Dictionary<long, string>();
        readonly JsonArray m_events;
        readonly DateTime m_started = DateTime.UtcNow;
        readonly string m_folder;
        long m_nextPlayerId = 1000;
        long m_nextMessageId = 1;
        /// <summary>The ranking events whose rewards have gone out.</summary>
        HashSet<int> m_rewardedEvents = new HashSet<int>();
        DateTime m_stateWritten;
        HttpListener m_listener;

        /// <summary>What state.json holds.</summary>
        class SavedState
        {
            public long NextPlayerId, NextMessageId;
            public List<Player> Players = new List<Player>();
            public HashSet<int> RewardedEvents = new HashSet<int>();
        }

        static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>How many custom friends a player may have.</summary>
        public int MaxCustomFriends = 20;
        /// <summary>The A/B cohort new players are put in (0 for none).</summary>
        public long NewPlayerCohort = 1;
        /// <summary>While set, the port is closed, as when the server is out of reach.</summary>
        public bool Offline
        {
            get { return m_listener == null; }
            set
            {
                if (value)
                {
                    Stop();
                }
                else if (m_listener == null)
                {
                    Start(Port);
                }
            }
        }

        public int Port { get; private set; }

        /// <summary>How far the server's clock runs ahead of the real one (as when time has passed).</summary>
        public TimeSpan ClockAhead;

        DateTime Now
        {
            get { return DateTime.UtcNow + ClockAhead; }
        }

        /// <summary>The address the game's GAME_SERVER_URL setting takes.</summary>
        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        /// <summary>
        /// Keeps its state in folder (null: in memory only). Loads the events from eventsFile, the
        /// folder's events.json, or the events.json shipped beside this file.
        /// </summary>
        public Server(string folder = null, string eventsFile = null)
        {
            m_folder = folder;
            if (folder != null)
            {
                Directory.CreateDirectory(folder);
                string folderEvents = Path.Combine(folder, "events.json");
                eventsFile = eventsFile ?? (File.Exists(folderEvents) ? folderEvents : null);
                string strings = Path.Combine(folder, "live_strings");
                foreach (string file in Directory.Exists(strings) ? Directory.GetFiles(strings, "*.txt") : new string[0])
                {
                    m_liveStrings[Path.GetFileNameWithoutExtension(file)] = File.ReadAllLines(file).Where(l => l.Contains('=') && !l.StartsWith("#"))
                        .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1).Replace("\\n", "\n"));
                }
                Load();
            }
            string text;
            if (eventsFile != null)
            {
                text = File.ReadAllText(eventsFile);
            }
            else
            {
                using (Stream s = typeof(Server).Assembly.GetManifestResourceStream("GameServer.events.json"))
                using (StreamReader r = new StreamReader(s))
                {
                    text = r.ReadToEnd();
                }
            }
            m_events = (JsonArray)JsonNode.Parse(text)["events"];
        }

        /// <summary>Listens on 127.0.0.1 at the port given, or a free one for 0.</summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            if (m_listener != null)
            {
                m_listener.Close();
                m_listener = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Forgets every player, session, string table and A/B file; the events stay.</summary>
        public void Reset()
        {
            Offline = false;
            lock (m_lock)
            {
                m_players.Clear();
                m_tokens.Clear();
                m_liveStrings.Clear();
                m_abFiles.Clear();
                m_rewardedEvents.Clear();
                MaxCustomFriends = 20;
                ClockAhead = TimeSpan.Zero;
                Save();
            }
        }

        /// <summary>Reads state.json when it has been written since this server last read or wrote it.</summary>
        void Load()
        {
            string path = m_folder == null ? null : Path.Combine(m_folder, "state.json");
            if (path == null || !File.Exists(path) || File.GetLastWriteTimeUtc(path) == m_stateWritten)
            {
                return;
            }
            m_stateWritten = File.GetLastWriteTimeUtc(path);
            SavedState saved = JsonSerializer.Deserialize<SavedState>(File.ReadAllText(path), s_json);
            m_nextPlayerId = saved.NextPlayerId;
            m_nextMessageId = saved.NextMessageId;
            m_rewardedEvents = saved.RewardedEvents;
            m_players.Clear();
            foreach (Player p in saved.Players)
            {
                m_players[p.Id] = p;
            }
        }

        /// <summary>Writes state.json whole (through a file of its own, so a reader never sees half of it).</summary>
        void Save()
        {
            if (m_folder == null)
            {
                return;
            }
            string path = Path.Combine(m_folder, "state.json");
            string temp = path + "." + Environment.ProcessId + ".tmp";
            SavedState saved = new SavedState { NextPlayerId = m_nextPlayerId, NextMessageId = m_nextMessageId, Players = m_players.Values.ToList(), RewardedEvents = m_rewardedEvents };
            File.WriteAllText(temp, JsonSerializer.Serialize(saved, s_json));
            File.Move(temp, path, true);
            m_stateWritten = File.GetLastWriteTimeUtc(path);
        }

        async Task Listen()
        {
            HttpListener listener = m_listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                if (path.StartsWith("abtests/"))
                {
                    ServeABFile(context, path.Substring("abtests/".Length));
                    return;
                }
                if (path.StartsWith("bundles/"))
                {
                    ServeBundle(context, path.Substring("bundles/".Length));
                    return;
                }
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                if (context.Request.Headers["HL-Ctrl"] != null)
                {
                    body = Decompress(body);
                }
                JsonObject request = body.Length > 0 ? (JsonObject)JsonNode.Parse(body) : new JsonObject();
                JsonObject answer;
                lock (m_lock)
                {
                    Load();
                    PostRankingRewards();
                    answer = Answer(path, request, context.Request.Headers["HL-Auth"], context.Request.QueryString);
                    Save();
                }
                if (answer == null)
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }
                string text = answer.ToJsonString();
                if (text.Length > CompressThreshold)
                {
                    context.Response.Headers["HL-Ctrl"] = text.Length.ToString();
                    text = Compress(text);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
        }

        JsonObject Answer(string path, JsonObject request, string token, System.Collections.Specialized.NameValueCollection query)
        {
            if (path == "Login.hl")
            {
                return Login(request);
            }
            long playerId;
            if (token == null || !m_tokens.TryGetValue(token, out playerId))
            {
                return Status(BadHandshake);
            }
            Player me = m_players[playerId];
            switch (path)
            {
                case "Logout.hl":
                    m_tokens.Remove(token);
                    return Status(OK).With("deviceId", me.DeviceId);
                case "KeepAlive.hl":
                    return Status(OK).With("lastMessageId", me.Inbox.Count > 0 ? me.Inbox.Max(m => m.Id) : 0L)
                        .With("serverTime", new DateTimeOffset(Now).ToUnixTimeSeconds())
                        .With("playerStateVersion", me.StateVersion).With("eventsHash", EventsHash());
                case "UploadPlayerState.hl":
                    return UploadPlayerState(me, request);
                case "GetPlayerState.hl":
                    return Status(OK).With("playerStateVersion", me.StateVersion).With("playerState", StateArray(me.State));
                case "CheckName.hl":
                    return CheckName(me, (string)request["name"]);
                case "AddCustomFriend.hl":
                    return AddCustomFriend(me, (string)request["friendCode"]);
                case "RemoveCustomFriend.hl":
                    return RemoveCustomFriend(me, (long)request["playerId"]);
                case "GetFriendLeaderboard.hl":
                    return FriendLeaderboard(me);
                case "GetMessages.hl":
                    return Status(OK).With("messages", new JsonArray(me.Inbox.Select(MessageObject).ToArray()));
                case "PostMessage.hl":
                    return PostMessage(me, (JsonObject)request["message"]);
                case "PostNotification.hl":
                    return PostNotification(me, (JsonArray)request["messages"]);
                case "GetLiveStrings.hl":
                    return LiveStrings(query["locale"]);
                case "GetEvents.hl":
                    return Status(OK).With("eventsHash", EventsHash()).With("events", new JsonArray(m_events.Select(e => (JsonNode)EventEntry((JsonObject)e)).ToArray()));
                case "EventEnter.hl":
                    return EventEnter(me, (int)request["eventId"]);
                case "EventData.hl":
                    return EventData(me, (int)request["eventId"]);
            }
            return null;
        }

        static JsonObject Status(int status)
        {
            return new JsonObject { ["status"] = status };
        }

        // ---- players and login ----

        JsonObject Login(JsonObject request)
        {
            if ((int)request["version"] != ClientVersion)
            {
                return Status(UnsupportedVersion);
            }
            string deviceId = (string)request["deviceId"];
            string facebookId = (string)request["facebookId"];
            string gamecenterId = (string)request["gamecenterId"];
            // The account of a signed-in social id wins over the device's.
            Player me = m_players.Values.FirstOrDefault(p => facebookId != null && p.FacebookId == facebookId)
                ?? m_players.Values.FirstOrDefault(p => gamecenterId != null && p.GamecenterId == gamecenterId)
                ?? m_players.Values.FirstOrDefault(p => p.DeviceId == deviceId);
            bool isNew = me == null;
            if (isNew)
            {
                me = AddPlayer(null);
                me.DeviceId = deviceId;
            }
            me.FacebookId = facebookId ?? me.FacebookId;
            me.GamecenterId = gamecenterId ?? me.GamecenterId;
            string token = Guid.NewGuid().ToString("N");
            m_tokens[token] = me.Id;
            string locale = (string)request["locale"];
            return Status(OK)
                .With("isNewAccount", isNew)
                .With("playerStateVersion", me.StateVersion)
                .With("playerStateMarker", 0L)
                .With("latestMessageId", me.Inbox.Count > 0 ? me.Inbox.Max(m => m.Id) : 0L)
                .With("latestMessageCount", me.Inbox.Count)
                .With("accountIsExactMatch", true)
                .With("accountOptionsCount", 1)
                .With("assetsVersions", "")
                .With("playerRank", me.Rank)
                .With("serverVersionCreated", ClientVersion)
                .With("playerId", me.Id)
                .With("cohortId", me.Cohort)
                .With("friendListsHash", (long)string.Join(",", me.Friends.OrderBy(f => f)).GetHashCode())
                .With("dob", 0L)
                .With("cohortData", me.Cohort.ToString())
                .With("eventsHash", EventsHash())
                .With("liveStringsHash", LiveStringsHash(locale))
                .With("urlBundle", "")
                .With("urlAB", Url + "abtests/")
                .With("authenticationToken", token)
                .With("serverTime", new DateTimeOffset(Now).ToUnixTimeSeconds())
                .With("useClientCompression", true)
                .With("friendCode", me.FriendCode)
                .With("playerName", me.Name)
                .With("customParams", new JsonArray());
        }

        /// <summary>Makes a player, as another device's login would; null name for none.</summary>
        public Player AddPlayer(string name)
        {
            lock (m_lock)
            {
                Player p = new Player();
                p.Id = m_nextPlayerId++;
                p.Name = name ?? "";
                p.Cohort = NewPlayerCohort;
                // Six letters and digits from the id, unique as the id is.
                const string digits = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                long n = p.Id * 7919 + 104729;
                StringBuilder code = new StringBuilder();
                for (int i = 0; i < 6; i++, n /= digits.Length)
                {
                    code.Append(digits[(int)(n % digits.Length)]);
                }
                p.FriendCode = code.ToString();
                m_players[p.Id] = p;
                return p;
            }
        }

        public Player FindPlayer(long id)
        {
            lock (m_lock)
            {
                Player p;
                return m_players.TryGetValue(id, out p) ? p : null;
            }
        }

        // ---- player state ----

        /// <summary>
        /// Takes the transactions queued since the state version the device last had. A device that
        /// quit before reading the answer to its last upload sends those transactions again, from
        /// the same version: where every version since then came from this player's uploads and
        /// what they took leads the request, that much counts as taken and only the rest is applied.
        /// Any other state since then (another device's) is a conflict.
        /// </summary>
        JsonObject UploadPlayerState(Player me, JsonObject request)
        {
            JsonArray transactions = (JsonArray)request["transactions"];
            int baseVersion = (int)request["baseVersion"];
            int taken = 0;
            for (int version = baseVersion; version < me.StateVersion && taken >= 0; version++)
            {
                int size;
                taken = me.UploadSizes.TryGetValue(version, out size) ? taken + size : -1;
            }
            if (baseVersion > me.StateVersion || taken < 0 || taken > transactions.Count
                || Enumerable.Range(0, taken).Any(i => !JsonNode.DeepEquals(me.Transactions[me.Transactions.Count - taken + i], transactions[i])))
            {
                return Status(PlayerStateConflict);
            }
            foreach (JsonObject t in transactions.Skip(taken))
            {
                foreach (JsonObject pair in Pairs(t["removals"]))
                {
                    me.State.Remove((string)pair["k"]);
                }
                foreach (JsonObject pair in Pairs(t["additions"]).Concat(Pairs(t["updates"])))
                {
                    me.State[(string)pair["k"]] = (string)pair["v"];
                }
                JsonObject hiScore = t["hiScore"] as JsonObject;
                if (hiScore != null && (long)hiScore["score"] > me.HiScore)
                {
                    me.HiScore = (long)hiScore["score"];
                    ReadSnapshot(hiScore["snapshot"], out me.SnapshotData1, out me.SnapshotData2);
                }
                JsonObject eventScore = t["eventScore"] as JsonObject;
                if (eventScore != null)
                {
                    int eventId = (int)eventScore["eventId"];
                    long progress;
                    me.EventProgress.TryGetValue(eventId, out progress);
                    JsonObject e = FindEvent(eventId);
                    bool global = e != null && (int)e["classification"] == 2;
                    long before = global ? GlobalProgress(e) : progress;
                    me.EventProgress[eventId] = progress + (long)eventScore["score"];
                    PostProgressRewards(e, before, global ? GlobalProgress(e) : me.EventProgress[eventId], global ? m_players.Values.Where(p => p.EventProgress.ContainsKey(eventId)) : new[] { me });
                }
                JsonObject claim = t["messageClaim"] as JsonObject;
                if (claim != null)
                {
                    me.Inbox.RemoveAll(m => m.Id == (long)claim["messageId"]);
                }
                me.Transactions.Add(t);
            }
            if (transactions.Count > taken)
            {
                me.UploadSizes[me.StateVersion] = transactions.Count - taken;
                me.StateVersion++;
            }
            return Status(OK).With("playerStateVersion", me.StateVersion).With("transactionCount", transactions.Count);
        }

        static IEnumerable<JsonObject> Pairs(JsonNode pairArray)
        {
            JsonArray data = pairArray?["playerStateData"] as JsonArray;
            return data == null ? Enumerable.Empty<JsonObject>() : data.Cast<JsonObject>();
        }

        static JsonObject StateArray(Dictionary<string, string> state)
        {
            return new JsonObject { ["playerStateData"] = new JsonArray(state.Select(kv => (JsonNode)new JsonObject { ["k"] = kv.Key, ["v"] = kv.Value }).ToArray()) };
        }

        /// <summary>Replaces a player's state as another device's uploads would, moving its version on.</summary>
        public void SetPlayerState(long playerId, Dictionary<string, string> state)
        {
            lock (m_lock)
            {
                Player p = m_players[playerId];
                p.State = new Dictionary<string, string>(state);
                p.StateVersion++;
            }
        }

        static void ReadSnapshot(JsonNode snapshot, out long data1, out long data2)
        {
            data1 = snapshot != null ? (long)snapshot["playerData1"] : 0L;
            data2 = snapshot != null ? (long)snapshot["playerData2"] : 0L;
        }

        // ---- names and friends ----

        JsonObject CheckName(Player me, string name)
        {
            int result;
            string trimmed = (name ?? "").Trim();
            if (trimmed.Length < 3 || trimmed.Length > 16 || !trimmed.All(c => char.IsLetterOrDigit(c) || c == ' ' || c == '_'))
            {
                result = 2;
            }
            else if (m_players.Values.Any(p => p != me && string.Equals(p.Name, trimmed, StringComparison.OrdinalIgnoreCase)))
            {
                result = 1;
            }
            else
            {
                me.Name = trimmed;
                result = 0;
            }
            return Status(OK).With("result", result).With("name", me.Name);
        }

        JsonObject AddCustomFriend(Player me, string friendCode)
        {
            Player friend = m_players.Values.FirstOrDefault(p => string.Equals(p.FriendCode, friendCode, StringComparison.OrdinalIgnoreCase));
            int result;
            if (friend == null || friend == me)
            {
                result = 2;
            }
            else if (me.Friends.Contains(friend.Id))
            {
                result = 4;
            }
            else if (me.Friends.Count >= MaxCustomFriends || friend.Friends.Count >= MaxCustomFriends)
            {
                result = 3;
            }
            else
            {
                me.Friends.Add(friend.Id);
                friend.Friends.Add(me.Id);
                result = 1;
            }
            return Status(OK).With("result", result).With("playerId", friend != null ? friend.Id : 0L);
        }

        JsonObject RemoveCustomFriend(Player me, long playerId)
        {
            int result = 2;
            if (me.Friends.Remove(playerId))
            {
                m_players[playerId].Friends.Remove(me.Id);
                result = 1;
            }
            return Status(OK).With("result", result).With("playerId", playerId);
        }

        JsonObject FriendLeaderboard(Player me)
        {
            List<Player> board = me.Friends.Select(id => m_players[id]).Concat(new[] { me }).OrderByDescending(p => p.HiScore).ToList();
            JsonArray friends = new JsonArray(me.Friends.Select(id => (JsonNode)new JsonObject { ["playerId"] = id, ["type"] = 1 }).ToArray());
            return Status(OK).With("leaderboard", new JsonArray(board.Select(p => (JsonNode)Entry(p, p.HiScore)).ToArray())).With("friends", friends);
        }

        static JsonObject Entry(Player p, long score)
        {
            return new JsonObject
            {
                ["playerId"] = p.Id, ["name"] = p.Name, ["score"] = score, ["rank"] = p.Rank, ["vip"] = false,
                ["snapshot"] = new JsonObject { ["playerData1"] = p.SnapshotData1, ["playerData2"] = p.SnapshotData2 }
            };
        }

        // ---- messages and notifications ----

        /// <summary>Puts a message in a player's inbox, as the server's admins or another player would.</summary>
        public Message AddMessage(long toId, long fromId, int type, string caption, string body, string giftProductId, int giftQuantity)
        {
            lock (m_lock)
            {
                Message m = new Message { Id = m_nextMessageId++, FromId = fromId, ToId = toId, Type = type, Caption = caption, Body = body, GiftProductId = giftProductId, GiftQuantity = giftQuantity };
                m_players[toId].Inbox.Add(m);
                return m;
            }
        }

        static JsonNode MessageObject(Message m)
        {
            return new JsonObject
            {
                ["messageId"] = m.Id, ["fromId"] = m.FromId, ["toId"] = m.ToId, ["messageType"] = m.Type, ["messageFlags"] = m.Flags,
                ["giftProductId"] = m.GiftProductId ?? "", ["giftQuantity"] = m.GiftQuantity, ["messageCaption"] = m.Caption ?? "",
                ["messageBody"] = m.Body ?? "", ["messageMarker"] = m.Marker
            };
        }

        /// <summary>
        /// A marker whose top 16 bits are 1 asks to delete the message toId from the sender's inbox
        /// (done once it is gone, even when it already was); any other message is delivered to
        /// player toId.
        /// </summary>
        JsonObject PostMessage(Player me, JsonObject message)
        {
            long toId = (long)message["toId"];
            long marker = (long)message["messageMarker"];
            if ((marker >> 48) == 1)
            {
                me.Inbox.RemoveAll(m => m.Id == toId);
                return Status(OK).With("messageId", toId);
            }
            if (!m_players.ContainsKey(toId))
            {
                return Status(NotFound).With("messageId", 0L);
            }
            Message sent = AddMessage(toId, me.Id, (int)message["messageType"], (string)message["messageCaption"], (string)message["messageBody"], (string)message["giftProductId"], (int)message["giftQuantity"]);
            sent.Flags = (int)message["messageFlags"];
            sent.Marker = marker;
            return Status(OK).With("messageId", sent.Id);
        }

        /// <summary>Each text reaches the recipients who are players; sent counts them.</summary>
        JsonObject PostNotification(Player me, JsonArray messages)
        {
            int sent = 0;
            foreach (JsonObject message in messages)
            {
                foreach (JsonNode id in (JsonArray)message["recipientIds"])
                {
                    Player to;
                    if (m_players.TryGetValue((long)id, out to) && to != me)
                    {
                        // With no push service here, the notice also arrives as a plain-text message.
                        to.Notifications.Add((string)message["message"]);
                        AddMessage(to.Id, me.Id, 1, "", (string)message["message"], "", 0).Flags = 1;
                        sent++;
                    }
                }
            }
            return Status(OK).With("sent", sent);
        }

        // ---- live strings and A/B files ----

        public void SetLiveStrings(string locale, Dictionary<string, string> strings)
        {
            lock (m_lock)
            {
                m_liveStrings[locale] = new Dictionary<string, string>(strings);
            }
        }

        string LiveStringsHash(string locale)
        {
            Dictionary<string, string> strings;
            if (locale == null || !m_liveStrings.TryGetValue(locale, out strings))
            {
                return "";
            }
            return string.Join(";", strings.OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value)).GetHashCode().ToString("x");
        }

        JsonObject LiveStrings(string locale)
        {
            Dictionary<string, string> strings;
            if (locale == null || !m_liveStrings.TryGetValue(locale, out strings))
            {
                strings = new Dictionary<string, string>();
            }
            return Status(OK).With("locale", locale).With("strings", StateArray(strings)["playerStateData"].DeepClone());
        }

        /// <summary>The A/B test file (plain JSON) for a cohort; it is served encrypted as the game expects.</summary>
        public void SetABFile(long cohort, string json)
        {
            lock (m_lock)
            {
                m_abFiles[cohort] = json;
            }
        }

        void ServeABFile(HttpListenerContext context, string file)
        {
            long cohort;
            string json = null;
            lock (m_lock)
            {
                if (!file.EndsWith(".json") || !long.TryParse(file.Substring(0, file.Length - 5), out cohort) || !m_abFiles.TryGetValue(cohort, out json))
                {
                    json = null;
                }
            }
            json = json ?? FolderABFile(file);
            if (json == null)
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
                aes.IV = Encoding.UTF8.GetBytes("IV_PLACEHOLDER__");
                byte[] plain = Encoding.UTF8.GetBytes(json);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                context.Response.OutputStream.Write(cipher, 0, cipher.Length);
            }
            context.Response.Close();
        }

        /// <summary>An A/B file put in the folder's abtests/ (plain JSON named after its cohort: 1.json), else null.</summary>
        string FolderABFile(string file)
        {
            string path = m_folder == null ? null : Path.Combine(m_folder, "abtests", Path.GetFileName(file));
            return path != null && File.Exists(path) ? File.ReadAllText(path) : null;
        }

        readonly Dictionary<string, byte[]> m_bundles = new Dictionary<string, byte[]>();

        /// <summary>A downloadable bundle, served at bundles/&lt;path&gt; (the game asks for android/&lt;name&gt;&lt;CRC&gt;.unity3d).</summary>
        public void SetBundle(string path, byte[] data)
        {
            lock (m_lock)
            {
                m_bundles[path] = data;
            }
        }

        void ServeBundle(HttpListenerContext context, string path)
        {
            byte[] data;
            lock (m_lock)
            {
                m_bundles.TryGetValue(path, out data);
            }
            if (data == null)
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
            context.Response.Close();
        }

        // ---- events ----

        /// <summary>An event's start: the data file gives it in hours from the server's start.</summary>
        DateTime EventStart(JsonObject e)
        {
            return m_started.AddHours((double)e["startOffsetHours"]);
        }

        DateTime EventEnd(JsonObject e)
        {
            return EventStart(e).AddHours((double)e["durationHours"]);
        }

        JsonObject FindEvent(int eventId)
        {
            return m_events.Cast<JsonObject>().FirstOrDefault(e => (int)e["eventId"] == eventId);
        }

        string EventsHash()
        {
            return string.Join(",", m_events.Select(e => (int)e["eventId"])).GetHashCode().ToString("x") + m_started.Ticks.ToString("x");
        }

        JsonObject EventEntry(JsonObject e)
        {
            JsonObject entry = (JsonObject)e.DeepClone();
            foreach (string key in new[] { "startOffsetHours", "durationHours", "bots", "segments", "globalBase", "globalVelocity", "rankUpThreshold" })
            {
                entry.Remove(key);
            }
            entry["startTime"] = new DateTimeOffset(EventStart(e)).ToUnixTimeSeconds();
            entry["duration"] = (long)((double)e["durationHours"] * 3600);
            return entry;
        }

        JsonObject EventEnter(Player me, int eventId)
        {
            JsonObject e = FindEvent(eventId);
            DateTime now = Now;
            if (e == null || now < EventStart(e) || now >= EventEnd(e))
            {
                return Status(NotFound);
            }
            if (!me.EventProgress.ContainsKey(eventId))
            {
                me.EventProgress[eventId] = 0;
            }
            return Status(OK).With("eventId", eventId).With("playerRank", me.Rank);
        }

        /// <summary>
        /// The standings mix the players who entered with the data file's other entrants. A ranking
        /// event that has ended promotes the player one league when placed within rankUpThreshold.
        /// </summary>
        JsonObject EventData(Player me, int eventId)
        {
            JsonObject e = FindEvent(eventId);
            if (e == null)
            {
                return Status(NotFound);
            }
            bool closed = Now >= EventEnd(e);
            List<JsonObject> board = Standings(e);
            int rankUpThreshold = e["rankUpThreshold"] != null ? (int)e["rankUpThreshold"] : 0;
            int place = board.FindIndex(b => (long)b["playerId"] == me.Id) + 1;
            if (closed && place > 0 && place <= rankUpThreshold && (int)e["classification"] == 3 && me.Promoted.Add(eventId))
            {
                me.Rank++;
            }
            long progress;
            me.EventProgress.TryGetValue(eventId, out progress);
            JsonObject answer = Status(OK).With("eventId", eventId).With("progress", (int)progress)
                .With("globalProgress", GlobalProgress(e)).With("globalVelocity", e["globalVelocity"] != null ? (long)e["globalVelocity"] : 0L)
                .With("playerRank", me.Rank).With("rankUpThreshold", rankUpThreshold).With("eventClosed", closed);
            string reward = LatestReward(e, progress);
            if (reward != null)
            {
                answer["latestReward"] = reward;
            }
            if ((int)e["classification"] == 3 || (int)e["classification"] == 1)
            {
                answer["leaderboard"] = new JsonArray(board.Select(b => (JsonNode)b).ToArray());
            }
            JsonArray segments = e["segments"] as JsonArray;
            if (segments != null)
            {
                // Each band's lowest score is the score at that share of the standings.
                long[] scores = board.Select(b => (long)b["score"]).ToArray();
                answer["segments"] = new JsonArray(segments.Select(s =>
                {
                    int percent = (int)s;
                    int index = Math.Max(0, (int)Math.Ceiling(scores.Length * percent / 100.0) - 1);
                    return (JsonNode)new JsonObject { ["minScore"] = scores.Length > 0 ? scores[Math.Min(index, scores.Length - 1)] : 0L, ["percentage"] = percent };
                }).ToArray());
            }
            return answer;
        }

        /// <summary>The players who entered and the data file's other entrants, best first.</summary>
        List<JsonObject> Standings(JsonObject e)
        {
            int eventId = (int)e["eventId"];
            List<JsonObject> board = new List<JsonObject>();
            foreach (Player p in m_players.Values.Where(p => p.EventProgress.ContainsKey(eventId)))
            {
                board.Add(Entry(p, p.EventProgress[eventId]));
            }
            JsonArray bots = e["bots"] as JsonArray ?? new JsonArray();
            for (int i = 0; i < bots.Count; i++)
            {
                board.Add(new JsonObject { ["playerId"] = -(i + 1L), ["name"] = (string)bots[i]["name"], ["score"] = (long)bots[i]["score"], ["rank"] = 0, ["vip"] = false });
            }
            return board.OrderByDescending(b => (long)b["score"]).ToList();
        }

        /// <summary>A global event's total: the data file's base and what every player has put in.</summary>
        long GlobalProgress(JsonObject e)
        {
            int eventId = (int)e["eventId"];
            return (e["globalBase"] != null ? (long)e["globalBase"] : 0L) + m_players.Values.Sum(p => p.EventProgress.TryGetValue(eventId, out long v) ? v : 0L);
        }

        /// <summary>
        /// Each progress reward whose threshold the progress has just passed goes to the players'
        /// inboxes as a gift, typed as the game reads it: EventRewardProgress (3) plus the event id
        /// times 16, the caption the event's title as plain text (flag IsLocalised).
        /// </summary>
        void PostProgressRewards(JsonObject e, long before, long after, IEnumerable<Player> players)
        {
            JsonArray rewards = e?["progressRewards"] as JsonArray;
            if (rewards == null)
            {
                return;
            }
            foreach (JsonNode r in rewards.Where(r => before < (long)r["threshold"] && (long)r["threshold"] <= after))
            {
                foreach (Player p in players.ToList())
                {
                    AddMessage(p.Id, 0, (int)e["eventId"] * 16 + 3, (string)e["title"], "", (string)r["productId"], (int)r["quantity"]).Flags = 1;
                }
            }
        }

        /// <summary>
        /// Once a ranking event has ended, each entrant placed within a band of its rankingRewards
        /// (a band's threshold is the lowest place it covers) gets that band's reward as a gift,
        /// typed EventRewardFinal (4) plus the event id times 16, captioned as progress rewards are.
        /// </summary>
        void PostRankingRewards()
        {
            foreach (JsonObject e in m_events.Cast<JsonObject>().Where(e => (int)e["classification"] == 3 && e["rankingRewards"] is JsonArray && Now >= EventEnd(e)))
            {
                int eventId = (int)e["eventId"];
                if (!m_rewardedEvents.Add(eventId))
                {
                    continue;
                }
                List<JsonObject> board = Standings(e);
                JsonArray bands = (JsonArray)e["rankingRewards"];
                for (int place = 1; place <= board.Count; place++)
                {
                    JsonNode band = bands.FirstOrDefault(b => place <= (int)b["threshold"]);
                    Player p;
                    if (band != null && m_players.TryGetValue((long)board[place - 1]["playerId"], out p))
                    {
                        AddMessage(p.Id, 0, eventId * 16 + 4, (string)e["title"], "", (string)band["productId"], (int)band["quantity"]).Flags = 1;
                    }
                }
            }
        }

        static string LatestReward(JsonObject e, long progress)
        {
            JsonArray rewards = e["progressRewards"] as JsonArray;
            string productId = null;
            if (rewards != null)
            {
                foreach (JsonNode r in rewards)
                {
                    if ((long)r["threshold"] <= progress)
                    {
                        productId = (string)r["productId"];
                    }
                }
            }
            return productId;
        }

        // ---- body encoding ----

        static string Compress(string text)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    deflate.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        static string Decompress(string text)
        {
            using (MemoryStream input = new MemoryStream(Convert.FromBase64String(text)))
            using (DeflateStream inflate = new DeflateStream(input, CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(inflate, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    static class JsonObjectExtensions
    {
        /// <summary>Sets a field and hands the object back, for building answers in one expression.</summary>
        public static JsonObject With(this JsonObject o, string key, JsonNode value)
        {
            o[key] = value;
            return o;
        }
    }
}
