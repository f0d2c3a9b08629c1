/*
 * Turns one finger's touch into weapon shots through the supplied delegate, which gets the weapon
 * index and the latest touch position. Touch down starts a timer, and Update keeps firing while
 * the finger is held. Touch up fires once only if no shot has happened yet. Once the delegate
 * returns false, repeat firing stops.
 */
using System;
using BelriNex.Model.Types;
using UnityEngine;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.Battle
{
    public class FireWeapon : ISingleFingerInput
    {
        private Vector2 _position;
        private readonly Func<int, Vector2, bool> _fireWeapon;
        private int _fired;
        private float _fireTime;
        private readonly int _index;
        private readonly WeaponType _weaponType;
        private bool _cancelled;

        public FireWeapon(int index, WeaponType weaponType, Func<int, Vector2, bool> fireWeapon)
        {
            _weaponType = weaponType;
            _fireWeapon = fireWeapon;
            _index = index;
        }

        private void Fire()
        {
            _fired++;
            // The flag is combined with |=, so one false result keeps it set and blocks later
            // repeats from Update.
            _cancelled |= !_fireWeapon(_index, _position);
            if (_weaponType == WeaponType.Unit)
            {
                // The delay shrinks by 20 ms per shot down to a 65 ms floor. After shot 1 it is
                // 230 ms, and from shot 10 on (250 - 200 = 50) it is 65 ms.
                _fireTime = Time.unscaledTime + Math.Max(65, 250 - _fired * 20) / 1000f;
            }
            else
            {
                _fireTime = Time.unscaledTime + 0.5f;
            }
        }

        public bool TouchDown(Vector2 position)
        {
            _position = position;
            _fired = 0;
            // The first repeat comes 150 ms after touch down. A quick tap lifts before this and
            // fires through TouchUp instead.
            _fireTime = Time.unscaledTime + .15f;
            return !_cancelled;
        }

        public bool TouchMove(Vector2 position)
        {
            _position = position;
            return !_cancelled;
        }

        public bool TouchUp(Vector2 position)
        {
            Fire(position);
            return false;
        }

        public void Fire(Vector2 position)
        {
            // A shot happens here only if Update has not fired already. Zeroing the timer stops
            // any further firing from Update.
            if (_fired == 0) _fireWeapon(_index, position);
            _fireTime = 0;
        }

        public void Update()
        {
            if (!_cancelled && _fireTime > 0 && _fireTime <= Time.unscaledTime)
            {
                Fire();
            }
        }
    }
}
