/*
 * Checks the UI scene stack run by UiEngine. The constructor builds a canvas root, an event system
 * and a by-name prefab lookup for FreezeLayer and PlainLayer. It then makes the UiEngine and
 * attaches a UiDriver so every engine frame calls its Update. Tests push and pop LayeredScene
 * instances, run frames, and then inspect TopScene and the layer states. Pops and Escape presses
 * finish over the following frames, and a freeze keeps the back key from closing anything.
 */
using System.Collections.Generic;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace BelriNex.Tests.Engine
{
    [Collection("Engine")]
    public class ScenesTests
    {
        public class PlainLayer : UiLayerBase
        {
        }

        /// <summary>
        /// Runs the UI each frame, as Main does.
        /// </summary>
        public class UiDriver : MonoBehaviour
        {
            /// <summary>
            /// Set once by the test constructor right after the component is added, before any
            /// frame runs.
            /// </summary>
            public UiEngine Ui;

            public void Update()
            {
                Ui.Update();
            }
        }

        private readonly UiEngine _ui;

        public ScenesTests()
        {
            UnityEngine.Engine.Reset();
            // UiEngine resolves layer prefabs through this dictionary by name; a name not listed
            // throws KeyNotFoundException.
            var prefabs = new Dictionary<string, GameObject>
            {
                { "FreezeLayer", PlaceholderPrefab.Create<FreezeLayer>(true) },
                { "PlainLayer", PlaceholderPrefab.Create<PlainLayer>(true) },
            };
            var root = Object.Instantiate(PlaceholderPrefab.Create<UiCanvas>(true)).GetComponent<UiCanvas>();
            new GameObject("Canvas").AddComponent<Canvas>().transform.SetParent(root.transform, false);
            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            _ui = new UiEngine(null, root, eventSystem, name => prefabs[name], false);
            new GameObject("Main").AddComponent<UiDriver>().Ui = _ui;
        }

        private static void RunFrames(int count)
        {
            UnityEngine.Engine.RunFrames(count);
        }

        [Fact]
        public void LayerIsMadeUnderItsModeParent()
        {
            // The new layer object is named after the layer type and is parented to the popup root
            // that belongs to LayerUiMode.Popup.
            var layer = _ui.LayerManager.InstantiateLayer<PlainLayer>(LayerUiMode.Popup);

            Assert.Equal("PlainLayer", layer.name);
            Assert.Same(_ui.LayerManager.RootCanvas.PopupLayer, layer.transform.parent);
        }

        [Fact]
        public void PushShowsTheLayerAndPopHidesIt()
        {
            var scene = new LayeredScene<PlainLayer>(_ui.LayerManager, "plain");
            // A scene's layer exists but stays inactive until the scene is pushed.
            Assert.False(scene.Layer.Active);

            _ui.Scenes.Push(scene);
            // One frame is run so the push has been applied before TopScene and Active are read.
            RunFrames(1);
            Assert.Same(scene, _ui.Scenes.TopScene);
            Assert.True(scene.Layer.Active);

            _ui.Scenes.Pop(scene);
            // Pop starts disabling at once. Thirty frames let it finish, after which the stack is
            // empty and the layer's object is inactive.
            Assert.True(scene.Layer.Disabling);
            RunFrames(30);
            Assert.Null(_ui.Scenes.TopScene);
            Assert.False(scene.Layer.gameObject.activeSelf);
        }

        [Fact]
        public void BackButtonClosesTheScene()
        {
            var under = new LayeredScene<PlainLayer>(_ui.LayerManager, "under");
            var scene = new LayeredScene<PlainLayer>(_ui.LayerManager, "top");
            _ui.Scenes.Push(under);
            _ui.Scenes.Push(scene);
            RunFrames(1);

            Input.InjectKey(KeyCode.Escape, true);
            // Thirty frames let the Escape press close the top scene; the scene under it becomes
            // top with its layer active again.
            RunFrames(30);

            Assert.Same(under, _ui.Scenes.TopScene);
            Assert.False(scene.Layer.gameObject.activeSelf);
            Assert.True(under.Layer.Active);
        }

        [Fact]
        public void BackButtonIsIgnoredWhileFrozen()
        {
            var scene = new LayeredScene<PlainLayer>(_ui.LayerManager, "top");
            _ui.Scenes.Push(scene);
            _ui.Freezer.Freeze(1);

            Input.InjectKey(KeyCode.Escape, true);
            // With the freezer held, two frames pass after the Escape press and the scene is still
            // on top.
            RunFrames(2);

            Assert.Same(scene, _ui.Scenes.TopScene);
        }
    }
}
