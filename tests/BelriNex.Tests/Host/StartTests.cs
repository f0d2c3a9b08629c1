using System.Net;
using BelriNex.GameServer;
using BelriNex.Host;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    public class StartTests : HostJobs
    {
        [Fact]
        public void NewUserEntersTheHomeScene()
        {
            Start();

            Assert.True(Share.PrimaryScenes.HomeScene.Layer.Active);
            Assert.Empty(Errors);
        }

        [Fact]
        public void SecondStartLogsInAsTheStoredUser()
        {
            Start();
            var user = Share.Client.Auth.User;

            Start();

            Assert.Equal(user, Share.Client.Auth.User);
        }

        [Fact]
        public void WithoutServerTheReconnectLayerShowsAndItsButtonEntersOnceTheServerRuns()
        {
            var port = Server.EndPoint.Port;
            Server.Dispose();
            StartScene.Build("127.0.0.1:" + port);
            RunUntil(() => Object.FindObjectOfType<ReconnectLayer>() != null);
            var reconnect = Object.FindObjectOfType<ReconnectLayer>();
            Assert.NotNull(reconnect);
            Assert.IsType<ConnectScene>(Share.Scenes.TopScene);

            Server = Server.Start(IPAddress.Loopback, port);
            reconnect.OnAction();
            RunUntil(() => Share.Scenes.TopScene is HomeScene);

            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
        }
    }
}
