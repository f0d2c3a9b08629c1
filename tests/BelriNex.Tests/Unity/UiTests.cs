/*
 * Checks two timed UI widgets on the engine frame loop. One is the countdown that calls its zero
 * action once; the other is the press-and-hold button that counts while held and reports the total
 * on release.
 */
using System;
using BelriNex.Unity.Game.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace BelriNex.Tests.Unity
{
    [Collection("Engine")]
    public class UiTests
    {
        public UiTests()
        {
            UnityEngine.Engine.Reset();
        }

        [Fact]
        public void BattleCountdownStartsTheFightOnceAtZero()
        {
            var go = new GameObject("TimeLeft");
            go.AddComponent<TextMeshProUGUI>();
            var timeLeft = go.AddComponent<TimeLeftScript>();
            var started = 0;

            // A one-second countdown going down that turns red at 10 seconds, so the text is red
            // from the start.
            timeLeft.InitTime(TimeSpan.FromSeconds(1)).GoDown().RedSeconds(10).ActionOnZero(() => started++);
            // Thirty frames fall short of the full second, so the action hasn't run yet. Sixty
            // more frames pass zero, and it must run exactly once.
            UnityEngine.Engine.RunFrames(30);
            Assert.Equal(0, started);
            Assert.Equal(timeLeft.RedColor, timeLeft.Text.color);

            UnityEngine.Engine.RunFrames(60);
            Assert.Equal(1, started);
        }

        [Fact]
        public void HoldCountsAfterThePauseAndReleaseReportsTheTotal()
        {
            var button = new GameObject("Button").AddComponent<PressAndHoldButton>();
            var clicks = 0;
            button.onClick.AddListener(() => clicks++);
            var last = 0;
            var released = -1;
            // Sets the count callback, the release callback, and a 0.5-second pause before repeats
            // start.
            button.Events((count, grown) => last = count, count => released = count, TimeSpan.FromSeconds(0.5));
            button.PressAndHold = true;
            button.SoundsDisabled = true;

            button.OnPointerDown(null);
            UnityEngine.Engine.RunFrames(20);
            // Pressing counts 1 at once; repeats come only after the pause.
            Assert.Equal(1, last);

            UnityEngine.Engine.RunFrames(40);
            Assert.True(last > 1);
            Assert.True(button.Pressed());

            button.OnPointerUp(null);
            // In hold mode the click that follows release must not reach onClick, so clicks stays
            // 0. The release reports the last count.
            button.OnPointerClick(null);
            Assert.Equal(last, released);
            Assert.False(button.Pressed());
            Assert.Equal(0, clicks);
        }
    }
}
