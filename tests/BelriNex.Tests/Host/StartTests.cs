using System;
using System.IO;
using System.Net;
using BelriNex.GameServer;
using BelriNex.Host;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Net;
using UnityEngine;
using Xunit;

namespace BelriNex.Tests.Host
{
    [Collection("Engine")]
    public class StartTests : IDisposable
    {
        private readonly Server _server = Server.Start(IPAddress.Loopback, 0);
        private readonly string _root = Path.Combine(Path.GetTempPath(), "belrinex-" + Guid.NewGuid().ToString("N"));

        public StartTests()
        {
            UnityEngine.Engine.Reset();
            ClientContextBase.DataRoot = _root;
            PlayerPrefs.UseFile(null);
        }

        public void Dispose()
        {
            UnityEngine.Engine.Reset();
            _server.Dispose();
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        /// <summary>
        /// Builds the start scene and runs frames until the home scene is on top (20 s at most).
        /// </summary>
        private void Start()
        {
            StartScene.Build("127.0.0.1:" + _server.EndPoint.Port);
            StartScene.RunFrames(20 * 60, () => Share.UiEngine != null && Share.Scenes.TopScene is HomeScene);
        }

        [Fact]
        public void NewUserEntersTheHomeScene()
        {
            Start();

            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            Assert.True(Share.PrimaryScenes.HomeScene.Layer.Active);
        }

        [Fact]
        public void SecondStartLogsInAsTheStoredUser()
        {
            Start();
            var user = Share.Client.Auth.User;
            UnityEngine.Engine.Reset();

            Start();

            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            Assert.Equal(user, Share.Client.Auth.User);
        }
    }
}
