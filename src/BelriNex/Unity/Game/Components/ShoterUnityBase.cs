/*
 * Abstract shooter contract. ShowFlash starts a shot's visuals and returns a float, which
 * implementations here set to 0 or to a pause before the bullet. GotoNextTarget ends those
 * visuals, and GetBulletWorldPosition gives the bullet's start pose.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    public abstract class ShoterUnityBase : MonoBehaviour
    {
        public abstract float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null);
        public abstract void GotoNextTarget();
        public abstract void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate);
    }
}
