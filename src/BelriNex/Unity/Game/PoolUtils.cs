/*
 * Extension that fetches an instance of a prefab from Share's UI pool, passing icreasePoolIfEmpty
 * through unchanged.
 */
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public static class PoolUtils
    {
        public static GameObject GetFromUiPool(this GameObject prefab, int icreasePoolIfEmpty = 0)
        {
            return Share.Pools.UiPool.GetFromPool(prefab, icreasePoolIfEmpty);
        }
    }
}
