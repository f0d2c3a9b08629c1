/*
 * Covers the tutorial camera flight's end event and the TimeSpan formatting helpers used by the
 * UI. Each test starts from a freshly reset engine, and the flight tests advance it frame by frame
 * to check that OnEndAnimation fires exactly once. That holds whether the flight runs out its
 * Duration or is ended early more than once.
 */
using System;
using BelriNex.Unity.Game;
using Unity.Localization;
using UnityEngine;
using Xunit;

namespace BelriNex.Tests.Game
{
    /// <summary>
    /// The tests share the static engine, so the collection stops them from running in parallel.
    /// </summary>
    [Collection("Engine")]
    public class GameTests
    {
        public GameTests()
        {
            // xUnit builds a new instance for each test, so every test starts on a reset engine.
            UnityEngine.Engine.Reset();
        }

        [Fact]
        public void TutorialCameraFlightEndsAfterItsDuration()
        {
            var flight = new GameObject("Camera").AddComponent<TutorialCameraAnimation>();
            flight.Duration = 0.5f;
            var ended = 0;
            flight.OnEndAnimation += () => ended++;

            flight.StartAnimation();
            UnityEngine.Engine.RunFrames(10);
            Assert.Equal(0, ended);
            UnityEngine.Engine.RunFrames(30);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void CuttingTheTutorialFlightShortEndsItOnce()
        {
            var flight = new GameObject("Camera").AddComponent<TutorialCameraAnimation>();
            var ended = 0;
            flight.OnEndAnimation += () => ended++;

            flight.StartAnimation();
            flight.EndAnimation();
            flight.EndAnimation();
            // Running past the full duration shows that the natural end does not fire the event a
            // second time.
            UnityEngine.Engine.RunFrames(Mathf.CeilToInt(flight.Duration * 60) + 5);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void DetailedTimeListsEveryUnitDownToSeconds()
        {
            Assert.Equal("1h 0m 5s", new TimeSpan(1, 0, 5).ToUiString(detailed: true));
            // The second argument is the separator between units; an empty one packs them
            // together.
            Assert.Equal("1h0m5s", new TimeSpan(1, 0, 5).ToUiString(string.Empty, true));
        }

        [Fact]
        public void RoundUpCountsAStartedSecond()
        {
            // 60.2 s rounds up to 61 s, shown as 1m 1s.
            Assert.Equal("1m 1s", TimeSpan.FromSeconds(60.2).ToUiString(null, false, true));
        }

        [Fact]
        public void NotDetailedNumberFollowsTheSmallestShownUnit()
        {
            // With days shown the number counts whole hours: 1 day 2 h is 26. With hours it counts
            // minutes: 3 h 5 m is 185. With only seconds it is the 250 seconds.
            Assert.Equal(26, new TimeSpan(1, 2, 3, 4).NumberForNotDetailedUiString());
            Assert.Equal(185, new TimeSpan(3, 5, 10).NumberForNotDetailedUiString());
            Assert.Equal(250, TimeSpan.FromSeconds(250).NumberForNotDetailedUiString());
        }

        [Fact]
        public void MinSecShowsTotalMinutes()
        {
            // The minutes are not capped at 60: 1 h 15 m shows as 75.
            Assert.Equal("75:03", new TimeSpan(1, 15, 3).ToUiStringMinSec());
        }
    }
}
