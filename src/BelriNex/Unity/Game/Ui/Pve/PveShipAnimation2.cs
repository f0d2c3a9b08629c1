using System;
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
    /// <summary>
    /// The player's ship on the sea map. It sails from cell to cell as PveShipAnimationController2
    /// tells it and reports each finished step through OnAnimationDoneAction. Showing and hiding
    /// scale the ship and never stop a move.
    /// </summary>
    public class PveShipAnimation2 : MonoBehaviour
    {
        /// <summary>
        /// Cells per second, and on steps with nothing to stop for.
        /// </summary>
        public float Speed = 1.5f;
        public float FullSpeed = 3f;
        /// <summary>
        /// Degrees per second.
        /// </summary>
        public float TurnSpeed = 270f;

        public Action OnAnimationDoneAction;

        private Vector3 _scale = Vector3.one;
        private Vector3 _from;
        private Vector3 _to;
        private Quaternion _toRotation = Quaternion.identity;
        private float _moveStart;
        private float _moveDuration;
        private bool _moving;
        private bool _slowDown;

        private float _visibleFrom = 1f;
        private float _visibleTo = 1f;
        private float _visibleStart;
        private float _visibleEnd;
        private bool _visibleAnimating;

        /// <summary>
        /// The cell the ship stands on, or sails to while moving.
        /// </summary>
        public Vector Position { get; private set; }

        /// <summary>
        /// Keeps the authored scale and puts the ship in the home port.
        /// </summary>
        public void Init(Vector hqPosition)
        {
            _scale = transform.localScale;
            Reset(hqPosition, Share.PveAnimator != null ? Share.PveAnimator.RotationAtBase : Rotation.R0);
        }

        /// <summary>
        /// Places the ship at once; a move under way is dropped without a report.
        /// </summary>
        public void Reset(Vector pos, Rotation rot)
        {
            _moving = false;
            Position = pos;
            transform.localPosition = ViewPve.CellCenter2View(pos);
            _toRotation = ToQuaternion(rot);
            transform.localRotation = _toRotation;
        }

        /// <summary>
        /// Sails to pos, turning to rot on the way. slowDown eases the ship into the cell where the
        /// animation ends; fullSpeed sails at FullSpeed. The step lasts at least as long as the
        /// turn, so a turn on the spot is reported too.
        /// </summary>
        public void MoveTo(Vector pos, Rotation rot, bool slowDown, bool fullSpeed)
        {
            _from = transform.localPosition;
            _to = ViewPve.CellCenter2View(pos);
            _toRotation = ToQuaternion(rot);
            _slowDown = slowDown;
            Position = pos;

            var cells = Vector3.Distance(_from, _to) / ViewPve.Scale;
            var sailTime = cells / (fullSpeed ? FullSpeed : Speed);
            var turnTime = Quaternion.Angle(transform.localRotation, _toRotation) / TurnSpeed;
            _moveDuration = Mathf.Max(sailTime, turnTime);
            _moveStart = Time.time;
            _moving = true;
            if (_moveDuration <= 0f)
            {
                FinishMove();
            }
        }

        public void RotateTo(Rotation rot)
        {
            _toRotation = ToQuaternion(rot);
        }

        /// <summary>
        /// After pause seconds, scales the ship from its present size to full (or zero) over
        /// duration seconds.
        /// </summary>
        public void AnimateVisible(bool visible, float duration, float pause)
        {
            _visibleFrom = CurrentVisible();
            _visibleTo = visible ? 1f : 0f;
            _visibleStart = Time.time + pause;
            _visibleEnd = _visibleStart + duration;
            _visibleAnimating = true;
            ApplyVisible();
        }

        public void Update()
        {
            if (_moving)
            {
                var t = (Time.time - _moveStart) / _moveDuration;
                if (t >= 1f)
                {
                    FinishMove();
                }
                else
                {
                    var k = _slowDown ? 1f - (1f - t) * (1f - t) : t;
                    transform.localPosition = Vector3.Lerp(_from, _to, k);
                }
            }
            transform.localRotation = Quaternion.RotateTowards(transform.localRotation, _toRotation, TurnSpeed * Time.deltaTime);
            if (_visibleAnimating)
            {
                ApplyVisible();
            }
        }

        private void FinishMove()
        {
            _moving = false;
            transform.localPosition = _to;
            transform.localRotation = _toRotation;
            if (OnAnimationDoneAction != null)
            {
                OnAnimationDoneAction();
            }
        }

        private float CurrentVisible()
        {
            var now = Time.time;
            if (!_visibleAnimating || now >= _visibleEnd)
            {
                return _visibleTo;
            }
            if (now <= _visibleStart)
            {
                return _visibleFrom;
            }
            return Mathf.Lerp(_visibleFrom, _visibleTo, (now - _visibleStart) / (_visibleEnd - _visibleStart));
        }

        private void ApplyVisible()
        {
            var value = CurrentVisible();
            transform.localScale = _scale * value;
            if (Time.time >= _visibleEnd)
            {
                _visibleAnimating = false;
            }
        }

        private static Quaternion ToQuaternion(Rotation rot)
        {
            return Quaternion.Euler(0f, (int)rot * 90f, 0f);
        }
    }
}
