using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BelriNex.Unity.Game;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace BelriNex.Host
{
    /// <summary>
    /// Builds in code what the engine loads from the start scene, with placeholder prefabs, and runs
    /// its frames.
    /// </summary>
    public static class StartScene
    {
        /// <summary>
        /// The main camera, "Config" with the prefab links and "Main" with the UI canvas and the event
        /// system. The endpoint is the game server's address, optionally with ":port".
        /// </summary>
        public static Main Build(string endpoint)
        {
            var camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener));
            camera.tag = "MainCamera";
            BuildConfig();
            return BuildMain(endpoint);
        }

        private static void BuildConfig()
        {
            var config = Object.Instantiate(PlaceholderPrefab.Create<PrefabLinks>());
            config.name = "Config";
            var links = config.GetComponent<PrefabLinks>();
            links.UiLayerPrefabs = typeof(UiLayerBase).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(UiLayerBase)) && !t.IsAbstract && !t.ContainsGenericParameters)
                .Select(t => PlaceholderPrefab.Create(t, true))
                .ToArray();
            links.UiBackgroundPrefab = PlaceholderPrefab.Create<BackingLayer>(true);
            links.MainScenePrefab = PlaceholderPrefab.Create<Transform>();
            links.MainScenePrefab.name = "MainScene";
            links.UiModelCamera = PlaceholderPrefab.Create<Camera>();
            links.UiModelCamera.GetComponent<Camera>().targetTexture = new RenderTexture(256, 256, 24);

            PlaceholderPrefab.AddFilled(config, typeof(BackgroundEnvironment));
            PlaceholderPrefab.AddFilled(config, typeof(FontsLinks));
            foreach (var type in new[] { typeof(BuildingLinks), typeof(CreaturesLinks), typeof(UnitLinks), typeof(PveLinks), typeof(QuestLinks), typeof(PrefabBattleLinks), typeof(AudioLinks) })
            {
                Object.Instantiate(PlaceholderPrefab.Create(type)).transform.SetParent(config.transform, false);
            }
        }

        private static Main BuildMain(string endpoint)
        {
            var obj = new GameObject("Main");
            var canvas = Object.Instantiate(PlaceholderPrefab.Create<UiCanvas>(true));
            canvas.name = "UiCanvas";
            canvas.AddComponent<Canvas>();
            canvas.transform.SetParent(obj.transform, false);
            new GameObject("EventSystem", typeof(EventSystem)).transform.SetParent(obj.transform, false);

            var main = obj.AddComponent<Main>();
            main.Endpoints = new[] { endpoint };
            main.GameMode = GameMode.Debug;
            main.AuthMode = AuthMode.Default;
            return main;
        }

        /// <summary>
        /// Runs up to count frames, each lasting at least Engine.FrameDuration of real time so the
        /// network keeps pace, and stops early once until gives true. Returns the frames run.
        /// </summary>
        public static int RunFrames(int count, Func<bool> until = null)
        {
            var clock = Stopwatch.StartNew();
            for (int i = 0; i < count; i++)
            {
                if (until != null && until())
                    return i;
                UnityEngine.Engine.RunFrames(1);
                var ahead = TimeSpan.FromSeconds((i + 1) * UnityEngine.Engine.FrameDuration) - clock.Elapsed;
                if (ahead > TimeSpan.Zero)
                    Thread.Sleep(ahead);
            }
            return count;
        }
    }
}
