/*
 * Holds the game's object pools. The constructor creates only the UI pool, under a new inactive
 * child of the UI canvas, and leaves the battle, home and PvE pool fields unset.
 */
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class Pools
    {
        public readonly PoolManager UiPool;
        public BattlePoolManager BattlePool;
        public PoolManager HomePool;
        public PoolManager PvePool;

        public Pools(UiCanvas canvas)
        {
            var uiPoolObj = new GameObject("UiPool");
            uiPoolObj.transform.SetParent(canvas.transform, false);
            // The pool root is inactive, so objects parked under it stay hidden.
            uiPoolObj.SetActive(false);
            UiPool = new PoolManager(uiPoolObj.transform);
        }
    }
}
