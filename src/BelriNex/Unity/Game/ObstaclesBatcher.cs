/*
 * Static-batches every mesh under the scene object named "Obstacles" into one combined set rooted
 * there. It runs only when the static Batch flag is on and the tutorial is not active, and it logs
 * each object name and the elapsed milliseconds.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Unity.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace BelriNex.Unity.Game
{
    public class ObstaclesBatcher : MonoBehaviour
    {
        /// <summary>
        /// False by default, so BatchObstacles returns immediately until something sets it.
        /// </summary>
        public static bool Batch = false;

        public static void BatchObstacles()
        {
            if (!Batch || QuestsUtils.InTutorial())
                return;

            var stopwatch = new Stopwatch();
            stopwatch.Start();


            var root = GameObject.Find("Obstacles").transform;
            var list = new List<GameObject>();

            foreach (var meshFilter in global::Unity.Utils.Utils.ComponentInAllChildren<MeshFilter>(root.gameObject))
            {
                Debug.Log(meshFilter.gameObject.name);
                // Each gathered object is flagged static before the whole list is passed to
                // StaticBatchingUtility.Combine.
                meshFilter.gameObject.isStatic = true;
                list.Add(meshFilter.gameObject);
            }

            StaticBatchingUtility.Combine(list.ToArray(), root.gameObject);
            stopwatch.Stop();

            Debug.LogFormat("batching obstacles {0}, {1} ms", list.Count, stopwatch.ElapsedMilliseconds);
        }
    }
}
