/*
 * Renders every prefab of a PoolManager once: takes one pooled object per prefab, queues its Model
 * with PreRenderEffects, renders, then destroys the pooled objects.
 */
using UnityEngine;
using Unity.Utils; 

namespace Unity.GameEngine {
  public static class PreRenderUtils {
    public static void PrerenderAllPool (this PoolManager pool) {
      var pooledObjs = new System.Collections.Generic.List<PoolManager.PooledObject>();
      foreach (GameObject prefab in pool.AllPrefabs()) {
        PoolManager.PooledObject obj = pool.GetPooledObject(prefab, 1);
        pooledObjs.Add(obj);
        PreRenderEffects.AddModel(obj.Model);
      }
      PreRenderEffects.Render();
      // Destroyed only after Render, since the models must stay alive while the camera draws them.
      foreach (PoolManager.PooledObject obj in pooledObjs) {
        obj.Destroy();
      }
    }
  }
}
