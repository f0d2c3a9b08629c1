/*
 * Drives a healer shooter's beam effect and turns its eye toward the current target. ShowFlash
 * stores the target, shows EffectBody and sets an end time MaxEffectTime seconds ahead. Each
 * Update rotates Eye toward that target and, once the end time passes, calls GotoNextTarget, which
 * clears the target, hides the effect and zeroes the end time.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    public class ShoterHealerUnity : ShoterUnityBase {
        public float MaxEffectTime = 1.5f;
        public float RotateEyeSpeed = 180.0f;
        public GameObject EffectBody;
        public Transform Eye;
        public bool EyeInversedDirection;
        private BelriNex.Model.Battle.LiveBattleObject _target;
        /// <summary>
        /// Time at which the effect ends. A value of 0 means no effect is running, and Update
        /// checks this before calling GotoNextTarget.
        /// </summary>
        private float _endEffectTime;

        public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
            _target = target;
            if (EffectBody != null)
                EffectBody.SetActive(true);
            _endEffectTime = Time.time + MaxEffectTime;
            
            // No pause is requested before the bullet; the effect's length is governed by
            // _endEffectTime instead.
            return 0.0f;
        }

        public override void GotoNextTarget() {
            _target = null;
            if (EffectBody != null)
                EffectBody.SetActive(false);
            _endEffectTime = 0.0f;
        }

        public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
            pos = transform.position;
            rotate = transform.rotation;
        }

        public void Awake() {
            if (EffectBody != null)
                EffectBody.SetActive(false);
        }

        public void Update() {
            if (_target != null) {
                // The direction is taken in the parent's space, so zeroing y below keeps the turn
                // level relative to the parent. EyeInversedDirection makes the eye face away from
                // the target.
                Vector3 localDirection = Eye.parent.InverseTransformDirection(
                    EyeInversedDirection
                        ? Eye.position - View.Model2View(_target.Position)
                        : View.Model2View(_target.Position) - Eye.position);
                localDirection.y = 0;
                // RotateTowards caps the turn at RotateEyeSpeed degrees per second, e.g. 180 × a
                // 0.02 s frame = 3.6 degrees per frame.
                Eye.localRotation = Quaternion.RotateTowards(Eye.localRotation,
                    Quaternion.LookRotation(localDirection), RotateEyeSpeed * Time.deltaTime);
            }
            if (_endEffectTime > 0.0f && _endEffectTime <= Time.time) {
                GotoNextTarget();
            }
        }
    }
}
