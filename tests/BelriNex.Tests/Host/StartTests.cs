/*
 * Drives the full client through start-up against a game server, using Start, RunFrames, RunUntil,
 * Server and Errors, which this class inherits rather than declares. Each test boots the scenes
 * and then checks one visible result. These are the active home layer and its scheduled season
 * reminder, the lag counts in the home frame-rate report, the stored login reused by a second
 * start, and the reconnect path when no server is listening. Private members are reached by
 * reflection, so renaming them breaks these tests when they run, not when they compile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using BelriNex.GameServer;
using BelriNex.Host;
using BelriNex.Model;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui;
using UnityEngine;
using UTNotifications;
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
            // The new-season reminder is set for the next season's start, also on a season's first day.
            var scheduled = (Dictionary<int, DateTime>)typeof(Manager).GetField("_scheduled", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager.Instance);
            // The key holds the notification type in the upper 16 bits of the int. The stored time
            // is converted to UTC before it is compared with League.SeasonEnd, with a one-second
            // tolerance because both sides read the clock at slightly different moments.
            Assert.Equal(League.SeasonEnd(DateTime.UtcNow), scheduled[(int)NotificationType.NewSeason << 16].ToUniversalTime(), TimeSpan.FromSeconds(1));
            // The test also requires that nothing was added to Errors during the start.
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheHomeFrameRateReportCountsEachLagLengthApart()
        {
            Start();
            var reports = new List<string>();
            Application.LogCallback onLog = (message, stackTrace, type) =>
            {
                if (message.Contains("fps_home"))
                    reports.Add(message);
            };
            // The scene's first measured frame only sets the rate and counts no lag.
            RunFrames(10);
            // The normal frame length is saved and restored in finally, so a failed assignment or
            // frame cannot leave every later frame of this test at 0.7 s.
            var frame = UnityEngine.Engine.FrameDuration;
            try
            {
                // One frame of 0.7 s: a lag over half a second, under one second.
                UnityEngine.Engine.FrameDuration = 0.7f;
                RunFrames(1);
            }
            finally
            {
                UnityEngine.Engine.FrameDuration = frame;
            }
            // The handler is attached only after the frames have run, so it captures just the
            // report written by the Fps call below.
            Application.logMessageReceived += onLog;
            // The report that the home scene schedules three minutes in.
            typeof(FlurryUtils).GetMethod("Fps", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Application.logMessageReceived -= onLog;

            // Single demands exactly one fps_home message. The 0.7 s frame must leave lag1 at zero
            // but raise both lag05 and lag02.
            Assert.Contains("lag1=0,", reports.Single());
            Assert.DoesNotContain("lag05=0,", reports.Single());
            Assert.DoesNotContain("lag02=0", reports.Single());
        }

        [Fact]
        public void SecondStartLogsInAsTheStoredUser()
        {
            Start();
            var user = Share.Client.Auth.User;

            // Starting again on the same host must log in as the user created by the first start
            // rather than create a new one.
            Start();

            Assert.Equal(user, Share.Client.Auth.User);
        }

        [Fact]
        public void WithoutServerTheReconnectLayerShowsAndItsButtonEntersOnceTheServerRuns()
        {
            // The port is read before the server is disposed, so the restarted server listens on
            // the same address the client was built with.
            var port = Server.EndPoint.Port;
            Server.Dispose();
            StartScene.Build("127.0.0.1:" + port);
            // Frames run until the failed connection produces the reconnect layer, while the
            // connect scene stays on top.
            RunUntil(() => Object.FindObjectOfType<ReconnectLayer>() != null);
            var reconnect = Object.FindObjectOfType<ReconnectLayer>();
            Assert.NotNull(reconnect);
            Assert.IsType<ConnectScene>(Share.Scenes.TopScene);

            Server = Server.Start(IPAddress.Loopback, port);
            // OnAction runs the layer's button action, which retries against the restarted server
            // until the home scene is on top.
            reconnect.OnAction();
            RunUntil(() => Share.Scenes.TopScene is HomeScene);

            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
        }
    }
}
