/*
 * Shows a preparation effect when a shot starts and reports PauseBeforeCreateBullet as the delay
 * before the bullet. The effect stays on until GotoNextTarget, and Awake hides it so it starts
 * off.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    public class ShoterWithPrepareEffect : ShoterUnityBase {
        public float PauseBeforeCreateBullet;
        public GameObject EffectGameObject;

        public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
            EffectGameObject.SetActive(true);
            return PauseBeforeCreateBullet;
        }

        public override void GotoNextTarget() {
            EffectGameObject.SetActive(false);
        }

        public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
            pos = transform.position;
            rotate = transform.rotation;
        }

        public void Awake() {
            EffectGameObject.SetActive(false);
        }
    }
}
