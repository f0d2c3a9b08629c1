using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using BelriNex.GameServer;
using BelriNex.Host;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Net;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    [Collection("Engine")]
    public class StartTests : IDisposable
    {
        private Server _server = Server.Start(IPAddress.Loopback, 0);
        private readonly string _root = Path.Combine(Path.GetTempPath(), "belrinex-" + Guid.NewGuid().ToString("N"));

        private readonly List<string> _errors = new List<string>();

        public StartTests()
        {
            UnityEngine.Engine.Reset();
            ClientContextBase.DataRoot = _root;
            PlayerPrefs.UseFile(null);
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                _errors.Add(message);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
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
            RunUntilHome();
        }

        private static void RunUntilHome()
        {
            StartScene.RunFrames(20 * 60, () => Share.UiEngine != null && Share.Scenes.TopScene is HomeScene);
        }

        [Fact]
        public void NewUserEntersTheHomeScene()
        {
            Start();

            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            Assert.True(Share.PrimaryScenes.HomeScene.Layer.Active);
            Assert.Empty(_errors);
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

        [Fact]
        public void WithoutServerTheReconnectLayerShowsAndItsButtonEntersOnceTheServerRuns()
        {
            var port = _server.EndPoint.Port;
            _server.Dispose();
            StartScene.Build("127.0.0.1:" + port);
            StartScene.RunFrames(10 * 60, () => Object.FindObjectOfType<ReconnectLayer>() != null);
            var reconnect = Object.FindObjectOfType<ReconnectLayer>();
            Assert.NotNull(reconnect);
            Assert.IsType<ConnectScene>(Share.Scenes.TopScene);

            _server = Server.Start(IPAddress.Loopback, port);
            reconnect.OnAction();
            RunUntilHome();

            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
        }
    }
}
