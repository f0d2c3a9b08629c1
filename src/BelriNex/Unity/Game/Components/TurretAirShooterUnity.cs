/*
 * Fires rockets in turn from a rotating holder and reloads them after the last one. ShowFlash
 * hides the current rocket, pushes the holder back by ImpactDistance, and moves to the next
 * rocket. Firing the last rocket starts a reload that Update runs step by step, turning the holder
 * one rocket spacing per step and showing rockets again from the end of the array. Recoil and
 * reload each run from stored timestamps and are inactive while their stop time is 0.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
	public class TurretAirShooterUnity : ShoterUnityBase {
        public float ReloadTime = 0.4f;
        public float ImpactTime = 0.2f;
        public float ImpactDistance = 0.07f;

        public Transform Holder;
        public GameObject[] Rockets;

        private int _current;
        private int _reloadedCount;
        private int _rocketsCount;
        private int _angleBetweenRockets;

        private float _stopReloadTime;
        private float _startReloadTime;
        private Quaternion _startRotation;
        private Quaternion _nextRotation;

        private float _stopImpactTime;
        private float _startImpactTime;
        private Vector3 _impactPosition;

        public void Start() {
            _rocketsCount = Rockets.Length;
            // Integer division, e.g. 4 rockets give 90 degrees and 7 give 51.
            _angleBetweenRockets = 360 / _rocketsCount;
            if (Holder == null) {
                Holder = transform;
            }
            // Recoil offset along the holder's local z axis.
            _impactPosition = new Vector3(0, 0, ImpactDistance);
        }

        public override void GotoNextTarget() {}

        public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
            // Uses the rocket at _current, which ShowFlash advances after hiding the fired one.
            Transform t = Rockets[_current].transform;
            pos = t.position;
            rotate = t.rotation;
        }

        public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null) {
            Rockets[_current].SetActive(false);
            // Reload starts only when the last rocket in the array fires.
            if (_current == _rocketsCount - 1) {
                _reloadedCount = 0;
                ReloadNext();
            }
            _current = (_current + 1) % Rockets.Length;

            StartImpact();
            return 0.0f;
        }

        public void Update() {
            if (_stopReloadTime > 0.0f) {
                if (_stopReloadTime <= Time.time) {
                    Holder.localRotation = _nextRotation;
                    // Pre-increment shows rockets from the last index down, e.g. with 4 rockets:
                    // 3, 2, 1, 0.
                    Rockets[_rocketsCount - ++_reloadedCount].SetActive(true);
                    if (_reloadedCount >= _rocketsCount) {
                        _reloadedCount = 0;
                        _stopReloadTime = 0;
                    } else {
                        ReloadNext();
                    }
                }
                else {
                    // Turns linearly across the step, so halfway through the step the holder has
                    // turned half a rocket spacing.
                    Holder.localRotation = Quaternion.Lerp(_startRotation, _nextRotation, (Time.time - _startReloadTime) / (_stopReloadTime - _startReloadTime));
                }
            }
            if (_stopImpactTime > 0.0f) {
                if (_stopImpactTime <= Time.time) {
                    Holder.localPosition = Vector3.zero;
                    _stopImpactTime = 0.0f;
                }
                else {
                    // The holder eases from the recoil offset back to its rest position over
                    // ImpactTime.
                    Holder.localPosition = Vector3.Lerp(_impactPosition, Vector3.zero, (Time.time - _startImpactTime) / (_stopImpactTime - _startImpactTime));
                }
            }
        }

        private void StartImpact() {
            Holder.transform.localPosition = _impactPosition;
            _startImpactTime = Time.time;
            _stopImpactTime = _startImpactTime + ImpactTime;
        }

        private void ReloadNext() {
            // The first step waits ImpactTime so recoil ends before the holder turns. Each step
            // then takes ReloadTime divided by the rocket count, e.g. 0.4 s / 4 = 0.1 s.
            _startReloadTime = Time.time + (_reloadedCount == 0 ? ImpactTime : 0f);
            _stopReloadTime = _startReloadTime + ReloadTime / _rocketsCount;
            // Rotations are absolute around Vector3.back, going from k to k+1 spacings. After a
            // full reload the holder has turned count × spacing, which is 360 degrees for 4
            // rockets.
            _startRotation = Quaternion.AngleAxis(_reloadedCount * _angleBetweenRockets, Vector3.back);
            _nextRotation = Quaternion.AngleAxis((_reloadedCount + 1) * _angleBetweenRockets, Vector3.back);
        }
    }
}
