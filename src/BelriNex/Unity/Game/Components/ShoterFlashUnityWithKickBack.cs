/*
 * Each shot in ShowFlash turns Flash on, snaps Barrel to its kicked position and records when the
 * flash and the kick end. Update then hides the flash and eases the barrel back to rest once those
 * times pass. A time of zero means nothing is pending. Awake has to run before the first shot,
 * because it records the rest position that every kick starts from and returns to.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    /// <summary>
    /// Gun that shows its Flash for FlashTime on each shot and kicks the barrel back by
    /// KickBackDistance on local -Z, returning it over KickBackTime.
    /// </summary>
    public class ShoterFlashUnityWithKickBack : ShoterUnityBase
    {
        public GameObject Flash;
        public float FlashTime = 0.1f;

        public Transform Barrel;
        public float KickBackTime = 0.2f;
        public float KickBackDistance = 0.1f;

        private float _flashOffTime;
        private float _startKickTime;
        private float _stopKickTime;
        private Vector3 _barrelPosition;

        public void Awake()
        {
            if (Barrel == null)
            {
                Barrel = transform;
            }
            // This rest position is read only once, so Barrel must already be at rest when Awake
            // runs; each kick snaps to an offset from it and ends exactly on it.
            _barrelPosition = Barrel.localPosition;
            if (Flash != null)
            {
                Flash.SetActive(false);
            }
        }

        public override float ShowFlash(BelriNex.Model.Battle.LiveBattleObject target = null)
        {
            if (Flash != null)
            {
                Flash.SetActive(true);
                _flashOffTime = Time.time + FlashTime;
            }
            // The jump goes straight to the full kick, so a shot fired while the barrel is still
            // returning starts a new return from the full offset.
            Barrel.localPosition = KickedPosition();
            _startKickTime = Time.time;
            _stopKickTime = _startKickTime + KickBackTime;
            return 0.0f;
        }

        public override void GotoNextTarget()
        {
        }

        public override void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate)
        {
            Transform t = Flash != null ? Flash.transform : transform;
            pos = t.position;
            rotate = t.rotation;
        }

        public void Update()
        {
            // _flashOffTime is set only when Flash exists, so Flash is never null when this branch
            // runs.
            if (_flashOffTime > 0.0f && _flashOffTime <= Time.time)
            {
                _flashOffTime = 0.0f;
                Flash.SetActive(false);
            }
            if (_stopKickTime > 0.0f)
            {
                if (_stopKickTime <= Time.time)
                {
                    Barrel.localPosition = _barrelPosition;
                    _stopKickTime = 0.0f;
                }
                else
                {
                    // With KickBackTime 0.2, at 0.05 s after the shot the fraction is 0.25. A
                    // KickBackDistance of 0.1 then leaves the barrel 0.075 behind rest.
                    Barrel.localPosition = Vector3.Lerp(KickedPosition(), _barrelPosition, (Time.time - _startKickTime) / (_stopKickTime - _startKickTime));
                }
            }
        }

        private Vector3 KickedPosition()
        {
            // The offset is along the parent's local -Z, because it is added to localPosition.
            return _barrelPosition + new Vector3(0, 0, -KickBackDistance);
        }
    }
}
