/*
 * Alternates shots between two rocket launchers. Each shot hides the fired rocket, and Update
 * shows it again ReloadTime seconds later. _useSecond records which launcher fired last, and
 * GetBulletWorldPosition reads it to start the bullet at FirePos2 or at this transform. Without
 * RocketBody2, every shot uses the first rocket.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
    public class ShoterRocketUnity : ShoterUnityBase {
        public float ReloadTime = 0.5f;
        public GameObject RocketBody;
        public GameObject RocketBody2;
        public Transform FirePos2;
        private float _timeOn;
        private float _timeOn2;
        private bool _useSecond;

        public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
            // Because _useSecond starts false, the first shot uses the second launcher when one is
            // set.
            if (!_useSecond && RocketBody2 != null) {
                _useSecond = true;
                RocketBody2.SetActive(false);
                _timeOn2 = Time.time + ReloadTime;
            }
            else {
                _useSecond = false;
                RocketBody.SetActive(false);
                _timeOn = Time.time + ReloadTime;
            }
            return 0.0f;
        }

        public override void GotoNextTarget() {
            
        }

        public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
            pos = _useSecond ? FirePos2.position : transform.position;
            rotate = _useSecond ? FirePos2.rotation : transform.rotation;
        }

        public void Update() {
            // A time of 0 means no reload is pending for that rocket.
            if (_timeOn > 0 && _timeOn <= Time.time) {
                _timeOn = 0;
                RocketBody.SetActive(true);
            }

            if (_timeOn2 > 0 && _timeOn2 <= Time.time) {
                _timeOn2 = 0;
                RocketBody2.SetActive(true);
            }
        }
    }
}
