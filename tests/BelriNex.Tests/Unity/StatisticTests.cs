/*
 * Checks the detail switch driven by measured fps, and the UI's touch counter. HdManager is
 * static, so its state and its HdChanged subscribers carry over between tests; the first test
 * unsubscribes in finally so its list stops growing. The touch test builds a UiEngine on
 * placeholder prefabs and drives it each frame through UiDriver.
 */
using System.Collections.Generic;
using BelriNex.Unity.Game;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace BelriNex.Tests.Unity
{
    [Collection("Engine")]
    public class StatisticTests
    {
        /// <summary>
        /// An empty layer type, so a scene can be pushed without any content.
        /// </summary>
        public class PlainLayer : UiLayerBase
        {
        }

        /// <summary>
        /// UiEngine is created with new rather than added as a component, so this behaviour calls
        /// its Update once per engine frame.
        /// </summary>
        public class UiDriver : MonoBehaviour
        {
            public UiEngine Ui;

            public void Update()
            {
                Ui.Update();
            }
        }

        public StatisticTests()
        {
            UnityEngine.Engine.Reset();
            PlayerPrefs.UseFile(null);
        }

        [Fact]
        public void MeasuredFpsSwitchesTheDetailBothWays()
        {
            var changes = new List<bool>();
            System.Action<bool, bool> record = (hd, manual) => changes.Add(hd);
            HdManager.HdChanged += record;
            try
            {
                // An fps at HdFromFps turns detail on, and one below SdBelowFps turns it off. The
                // event fires once for each change, in that order.
                HdManager.Fps(HdManager.HdFromFps);
                Assert.True(HdManager.Hd);
                HdManager.Fps(HdManager.SdBelowFps - 1);
                Assert.False(HdManager.Hd);
                Assert.Equal(new[] { true, false }, changes);
            }
            finally
            {
                HdManager.HdChanged -= record;
            }
        }

        [Fact]
        public void FpsBetweenTheBoundsKeepsEitherDetail()
        {
            // Between the two bounds the detail doesn't change. Just below HdFromFps it stays off,
            // and at SdBelowFps, after being switched on, it stays on.
            HdManager.Fps(HdManager.HdFromFps - 1);
            Assert.False(HdManager.Hd);

            HdManager.Fps(HdManager.HdFromFps);
            HdManager.Fps(HdManager.SdBelowFps);
            Assert.True(HdManager.Hd);
        }

        [Fact]
        public void TouchesAreCountedUntilRead()
        {
            var root = Object.Instantiate(PlaceholderPrefab.Create<UiCanvas>(true)).GetComponent<UiCanvas>();
            new GameObject("Canvas").AddComponent<Canvas>().transform.SetParent(root.transform, false);
            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            var freezer = PlaceholderPrefab.Create<FreezeLayer>(true);
            var plain = PlaceholderPrefab.Create<PlainLayer>(true);
            // The layer factory returns the freeze layer for the name FreezeLayer and the plain
            // layer for any other name.
            var ui = new UiEngine(null, root, eventSystem, name => name == "FreezeLayer" ? freezer : plain, false);
            ui.Scenes.Push(new LayeredScene<PlainLayer>(ui.LayerManager, "plain"));
            new GameObject("Main").AddComponent<UiDriver>().Ui = ui;
            // One frame runs so the UI is set up before the touch arrives.
            UnityEngine.Engine.RunFrames(1);

            // A single began touch is injected, and two frames let the driver's updates count it.
            Input.InjectTouches(true, new UnityEngine.Touch { fingerId = 0, phase = TouchPhase.Began });
            UnityEngine.Engine.RunFrames(2);

            // Reading returns the count and clears it, so a second read gives 0.
            Assert.Equal(1, ui.GetTouchesAndReset());
            Assert.Equal(0, ui.GetTouchesAndReset());
        }
    }
}
