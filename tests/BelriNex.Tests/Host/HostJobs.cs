using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Client.Net;
using Common.Nexus;
using Model.Types;
using BelriNex.GameServer;
using BelriNex.Host;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Net;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    /// <summary>
    /// A player's jobs from the host's start scene against the stand-in server started in-process.
    /// Each player has a data folder and a PlayerPrefs file of its own; one client runs at a time.
    /// </summary>
    [Collection("Engine")]
    public abstract class HostJobs : IDisposable
    {
        protected Server Server = Server.Start(IPAddress.Loopback, 0);
        protected readonly List<string> Errors = new List<string>();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "belrinex-" + Guid.NewGuid().ToString("N"));

        protected HostJobs()
        {
            UnityEngine.Engine.Reset();
            UsePlayer("a");
            Application.logMessageReceived += OnLog;
        }

        /// <summary>
        /// Points the client's data folder and PlayerPrefs at the named player's.
        /// </summary>
        protected void UsePlayer(string player)
        {
            ClientContextBase.DataRoot = Path.Combine(_root, player);
            Directory.CreateDirectory(ClientContextBase.DataRoot);
            PlayerPrefs.UseFile(Path.Combine(ClientContextBase.DataRoot, "playerprefs.txt"));
        }

        private void OnLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                Errors.Add(message + "\n" + stackTrace);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            UnityEngine.Engine.Reset();
            PlayerPrefs.UseFile(null);
            Server.Dispose();
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        /// <summary>
        /// Starts the client from the host's start scene as the named player (a restart when that player
        /// ran before), with the host's Field=value settings, and runs frames until the home scene is on top.
        /// </summary>
        protected void Start(string player = "a", params string[] settings)
        {
            Launch(player, settings);
            RunUntil(() => Share.Scenes.TopScene is HomeScene);
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
        }

        /// <summary>
        /// Starts the client as Start does and runs its first frame only.
        /// </summary>
        protected void Launch(string player, params string[] settings)
        {
            // The last client quits as the host's does; a start is a new process, whose quitting flag is clear.
            Application.Quit();
            UnityEngine.Engine.Reset();
            Share.ApplicationIsQuiting = false;
            UsePlayer(player);
            StartScene.Build("127.0.0.1:" + Server.EndPoint.Port, settings);
            // Main.Start sets Share up anew in the first frame; until then Share holds the last client.
            RunFrames(1);
            if (Share.Client != null)
                RenewLabelUpdater();
        }

        /// <summary>
        /// The label updater follows the info caches of the process's first client for good; a start
        /// here stands for a new process, so it forgets the last client's labels and follows this one's.
        /// </summary>
        private static void RenewLabelUpdater()
        {
            UserLabelUpdater.Instance.Clear();
            Follow(Share.Client.Info.User, "UserUpdated");
            Follow(Share.Client.Info.Clan, "ClanUpdated");
        }

        private static void Follow<TInfo>(KindCache<TInfo> cache, string handler) where TInfo : IObjectInfo
        {
            var updater = UserLabelUpdater.Instance;
            var method = updater.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            var follow = (Action<ObjectId, TInfo>)Delegate.CreateDelegate(typeof(Action<ObjectId, TInfo>), updater, method);
            cache.Updated -= follow;
            cache.Updated += follow;
        }

        /// <summary>
        /// Runs paced frames until the condition holds (20 s at most); false when it never did.
        /// </summary>
        protected static bool RunUntil(Func<bool> condition)
        {
            return StartScene.RunFrames(20 * 60, condition) < 20 * 60 || condition();
        }

        /// <summary>
        /// Barracks built and finished at once, and warriors and archers trained in them at once, as
        /// the barracks' screens have it done.
        /// </summary>
        protected static void Train(int warriors, int archers = 0)
        {
            var city = Share.CityService;
            var config = Share.ConfigCity;
            Assert.Equal(ChangeCityReply.Success, city.Build(config.Building[StarterConfig.Barracks], new FVector(8.5f, 30.5f), Rotation.R0, true));
            var barracks = Share.City.Buildings.FindBarracks();
            Assert.Equal(ChangeCityReply.Success, city.ImmediateBuild(barracks.Worker().Owner.FindIndex(barracks), true));
            Assert.Equal(ChangeCityReply.Success, city.Produce(barracks.Index, config.Unit[StarterConfig.Warrior], warriors, true));
            if (archers > 0)
                Assert.Equal(ChangeCityReply.Success, city.Produce(barracks.Index, config.Unit[StarterConfig.Archer], archers, true));
            Assert.Equal(ChangeCityReply.Success, city.ImmediateComplete(barracks.Index, true));
        }

        protected static int Res(ResourceId resource)
        {
            return Share.City.Resources.Value[resource];
        }

        /// <summary>
        /// Whether a text shows on the screen.
        /// </summary>
        protected static bool Shows(string text)
        {
            return Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == text && t.gameObject.activeInHierarchy);
        }

        protected static void RunFrames(int count)
        {
            StartScene.RunFrames(count);
        }

        /// <summary>
        /// A tap at a screen point: pressed for one frame, released in the next.
        /// </summary>
        protected static void Tap(Vector2 screen)
        {
            Touch(screen, TouchPhase.Began);
            Touch(screen, TouchPhase.Ended);
        }

        /// <summary>
        /// A tap on the point of the ground that the main camera shows there.
        /// </summary>
        protected static void TapWorld(Vector3 world)
        {
            Tap(Camera.main.WorldToScreenPoint(world));
        }

        /// <summary>
        /// One finger in the given phase for one frame.
        /// </summary>
        protected static void Touch(Vector2 screen, TouchPhase phase)
        {
            UnityEngine.Input.InjectTouches(true, new UnityEngine.Touch {fingerId = 0, position = screen, phase = phase, tapCount = 1});
            RunFrames(1);
        }
    }
}
