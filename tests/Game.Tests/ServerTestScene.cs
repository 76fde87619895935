using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// One game-server stand-in for the whole test run, keeping its state in a folder of its own,
    /// on a free loopback port that the game's GAME_SERVER_URL setting points at before the game
    /// reads it.
    /// </summary>
    public static class ServerTestScene
    {
        public static GameServer.Server Server { get; private set; }

        static readonly string s_folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void StartServer()
        {
            Server = new GameServer.Server(s_folder);
            Server.Start();
            // A first save now, so no test's first answer waits on the state file's first write.
            Server.Reset();
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.Url);
            Environment.SetEnvironmentVariable("AB_TEST_SERVER_URL", Server.Url + "abtests/");
            Host.Scenes.PlatformServer(Server);
        }

        /// <summary>The server stops and starts again over its folder, on the same port.</summary>
        public static void Restart()
        {
            int port = Server.Port;
            Server.Dispose();
            Server = new GameServer.Server(s_folder);
            Server.Start(port);
            Host.Scenes.PlatformServer(Server);
        }

        /// <summary>A server with no players and a game with no session.</summary>
        public static void Reset()
        {
            Server.Reset();
            // CTNet is internal to the game: its session statics are cleared by name.
            System.Type ctnet = typeof(ServerDispatch).Assembly.GetType("CTNet");
            ctnet.GetProperty("AuthenticationToken").SetValue(null, null);
            ctnet.GetProperty("LocalPlayerId").SetValue(null, -1L);
        }

        /// <summary>
        /// Steps the loop until the condition holds, giving the server real time to answer: a few
        /// milliseconds each frame, or, in real time, each frame's own time.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, double realSeconds = 10, bool realTime = false)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > realSeconds)
                {
                    return false;
                }
                EngineHost.Step();
                // Otherwise game time runs ahead of real time: each frame leaves the server a few
                // milliseconds, and a slow answer can come after a game time-out.
                Thread.Sleep(realTime ? (int)(EngineHost.FrameTime * 1000) : 5);
            }
            return true;
        }

        /// <summary>Builds the server front end and waits for its first login to be answered.</summary>
        public static ServerDispatch StartDispatch(bool waitForLogin = true)
        {
            ServerDispatch dispatch = null;
            EngineHost.Build(() =>
            {
                GameObject go = new GameObject("Server");
                go.AddComponent<SLPluginSocial>();
                dispatch = go.AddComponent<ServerDispatch>();
                go.AddComponent<ServerDispatchEvents>();
                go.AddComponent<ServerDispatchMessages>();
            });
            if (waitForLogin)
            {
                WaitFor(() => ServerDispatch.IsServerOnline());
            }
            return dispatch;
        }
    }
}
