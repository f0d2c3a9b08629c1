/*
 * Animates a sniper turret's reload after each shot. ShowFlash starts the reload before running
 * the base flash. StartReloading records where each part turns from and to: Holder turns one step
 * of 360/ReloadPositions degrees around RotationAxis, and the optional Holder2 turns 90 degrees
 * around y through four positions. It also shows the optional RotatedArrow at its start pose.
 * Update interpolates all three by the elapsed fraction of ReloadTime, then snaps them to their
 * end poses and hides the arrow once the time has passed.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class TurretSniperShooterUnity : ShoterRocketUnity 
    {
        private const float Holder2RotateAngle = 90f; // Must be 360 / totalHolder2Positions

        public Transform Holder;
        private int _currentPosition = 0;
        private float _angleBetweenBullets = 0;
        private Quaternion _nextRotation;
        private Quaternion _startRotation;
        /// <summary>
        /// Time at which the current reload ends. 0 means no reload is running, which is what
        /// Update checks.
        /// </summary>
        private float _stopReloadTime = 0;
        private float _startReloadTime;
        /// <summary>
        /// Holder's z angle at start, added to every computed position so the steps are relative to
        /// the pose set in the scene.
        /// </summary>
        private float _startAngle;

        public Transform Holder2; // Tower Plate
        private Quaternion _holder2StartRotation;
        private Quaternion _holder2NextRotation;
        private int _currentHolder2Position = 0;
        private int _totalHolder2Positions = 0;

        public Transform RotatedArrow;

        public int ReloadPositions = 2; // Count of turret roations before next bullet
        public Vector3 RotationAxis = Vector3.back;

        private readonly Quaternion _arrowStartRotation = Quaternion.AngleAxis(-90, Vector3.up);
        private readonly Quaternion _arrowEndRotation = Quaternion.identity;

        public void Start()
        {
            // ReloadPositions must not be 0. The modulo in StartReloading would throw
            // DivideByZeroException. With 2, each shot turns Holder 180 degrees.
            _angleBetweenBullets = 360f/ReloadPositions;
            _startAngle = Holder.localRotation.eulerAngles.z;
            _totalHolder2Positions = 4;

            if (RotatedArrow != null)
            {
                RotatedArrow.gameObject.SetActive(false);
            }
        }

        public override float ShowFlash(LiveBattleObject target = null)
        {
            StartReloading();
            return base.ShowFlash(target);
        }

        public void Update()
        {
            base.Update();
            if (_stopReloadTime > 0)
            {
                if (_stopReloadTime <= Time.time)
                {
                    Holder.localRotation = _nextRotation;
                    if (Holder2 != null)
                    {
                        Holder2.localRotation = _holder2NextRotation;
                    }

                    if (RotatedArrow)
                    {
                        RotatedArrow.localRotation = _arrowEndRotation;
                        RotatedArrow.gameObject.SetActive(false);
                    }

                    _stopReloadTime = 0;
                }
                else
                {
                    // Fraction of the reload elapsed. For example, with ReloadTime 1 and 0.25 s
                    // gone, each part is a quarter of the way through its turn.
                    var delta = (Time.time - _startReloadTime)/(_stopReloadTime - _startReloadTime);
                    Holder.localRotation = Quaternion.Lerp(_startRotation, _nextRotation, delta);

                    if (Holder2 != null)
                    {
                        Holder2.localRotation = Quaternion.Lerp(_holder2StartRotation, _holder2NextRotation, delta);
                    }

                    if (RotatedArrow != null)
                    {
                        RotatedArrow.localRotation = Quaternion.Lerp(_arrowStartRotation, _arrowEndRotation, delta);
                    }
                }
            }
        }

        private void StartReloading()
        {
            // turret state
            _startRotation = Quaternion.AngleAxis(_currentPosition*_angleBetweenBullets + _startAngle, RotationAxis);
            // The start pose comes from the position index, not the current transform. A shot
            // during an unfinished reload therefore starts from the exact slot angle.
            _nextRotation = _startRotation * Quaternion.AngleAxis(_angleBetweenBullets, RotationAxis);
            // Wraps the index. With 2 positions it goes 0, 1, 0.
            _currentPosition = (_currentPosition + 1) % ReloadPositions;

            _startReloadTime = Time.time;
            _stopReloadTime = _startReloadTime + ReloadTime;

            // tower state
            if (Holder2 != null)
            {
                // Same scheme for the plate: start from the slot index, turn one 90-degree step,
                // and wrap the index over the 4 positions.
                _holder2StartRotation = Quaternion.AngleAxis(_currentHolder2Position*Holder2RotateAngle, Vector3.up);
                _holder2NextRotation = _holder2StartRotation * Quaternion.AngleAxis(Holder2RotateAngle, Vector3.up);
                _currentHolder2Position = (_currentHolder2Position + 1)%_totalHolder2Positions;
            }

            // TurretSniperRotatedArrow
            if (RotatedArrow != null)
            {
                // The arrow starts at -90 degrees about y and is turned to identity during the
                // reload.
                RotatedArrow.localRotation = _arrowStartRotation;
                RotatedArrow.gameObject.SetActive(true);
            }
        }
    }
}
