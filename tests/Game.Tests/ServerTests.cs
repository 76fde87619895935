using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ServerTests : EngineTest
    {
        public ServerTests()
        {
            ServerTestScene.Reset();
        }

        [Fact]
        public void LogsInAtBootAndReportsOnline()
        {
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
            ServerTestScene.Server.Offline = true;
            ServerDispatch dispatch = ServerTestScene.StartDispatch(false);
            EngineHost.Step();
            Assert.Equal(ServerDispatch.SynchState.LoggingIn, dispatch.GetSynchState());
            Assert.True(ServerTestScene.WaitFor(() => dispatch.GetSynchState() == ServerDispatch.SynchState.Offline));

            Assert.False(ServerDispatch.IsServerContactable());
            Assert.False(ServerDispatch.IsOnline);
            Assert.False(ServerDispatch.EnsureConnectionNotifyUser());

            // The server comes back: the next try logs in.
            ServerTestScene.Server.Offline = false;
            EngineHost.Run(ServerDispatch.LoginRetryInterval);
            Assert.True(ServerTestScene.WaitFor(() => ServerDispatch.IsServerOnline()));
        }
    }
}
