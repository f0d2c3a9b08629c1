/*
 * Shows a remaining time as whole seconds. InitTime must come first because it clears the options
 * of the previous count; the chained setters follow it. Update lowers the time only after GoDown.
 * Show redraws only when the rounded second changes, and sets the colour and scale at the same
 * moment.
 */
using System;
using TMPro;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Time-left label. The owner feeds it with UpdateTime, or after GoDown it counts down by
    /// itself; the last seconds can turn red or big, and reaching zero calls the zero action once.
    /// </summary>
    public class TimeLeftScript : MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public Color RedColor = Color.red;
        public float BigScale = 1.5f;

        private TimeSpan _left;
        private bool _goDown;
        private int _redSeconds;
        private int _bigSeconds;
        private Action _onZero;
        private Color _normalColor = Color.white;
        private Vector3 _normalScale = Vector3.one;
        /// <summary>
        /// -1 never equals a rounded-up non-negative second, so the next Show always redraws.
        /// </summary>
        private int _shownSeconds = -1;

        private void Awake()
        {
            if (Text == null)
            {
                Text = GetComponent<TextMeshProUGUI>();
            }
            // The label's own colour and scale become the normal look, restored once the time is
            // outside the red or big range.
            if (Text != null)
            {
                _normalColor = Text.color;
                _normalScale = Text.transform.localScale;
            }
        }

        /// <summary>
        /// Starts a new count: clears the options set for the previous one.
        /// </summary>
        public TimeLeftScript InitTime(TimeSpan left)
        {
            _goDown = false;
            _redSeconds = 0;
            _bigSeconds = 0;
            _onZero = null;
            _shownSeconds = -1;
            UpdateTime(left);
            return this;
        }

        public TimeLeftScript GoDown()
        {
            _goDown = true;
            return this;
        }

        public TimeLeftScript RedSeconds(int seconds)
        {
            _redSeconds = seconds;
            // Resetting the cache makes Show apply the new colour now, even if the second has not
            // changed.
            _shownSeconds = -1;
            Show();
            return this;
        }

        public TimeLeftScript LastSecondsBig(int seconds)
        {
            _bigSeconds = seconds;
            _shownSeconds = -1;
            Show();
            return this;
        }

        public TimeLeftScript ActionOnZero(Action action)
        {
            _onZero = action;
            return this;
        }

        public void UpdateTime(TimeSpan left)
        {
            // Negative input is clamped, so the label never reads below zero.
            _left = left < TimeSpan.Zero ? TimeSpan.Zero : left;
            Show();
        }

        private void Update()
        {
            // Once zero is reached the count stops. A zero passed in through UpdateTime returns
            // here first, so the zero action is not called for it.
            if (!_goDown || _left <= TimeSpan.Zero)
            {
                return;
            }
            UpdateTime(_left - TimeSpan.FromSeconds(Time.deltaTime));
            if (_left <= TimeSpan.Zero && _onZero != null)
            {
                // The field is cleared before the call, so the action runs at most once and can
                // set a new action without having it erased.
                var action = _onZero;
                _onZero = null;
                action();
            }
        }

        private void Show()
        {
            // Whole seconds, rounded up: 0.4 s left still reads 1 s.
            var seconds = (int)Math.Ceiling(_left.TotalSeconds);
            if (seconds == _shownSeconds || Text == null)
            {
                return;
            }
            _shownSeconds = seconds;
            Text.text = TimeSpan.FromSeconds(seconds).ToUiString();
            // A value of 0 turns the red range off. Example: RedSeconds(10) with 9.2 s left rounds
            // up to 10, which is within 10, so the text is red.
            Text.color = _redSeconds > 0 && seconds <= _redSeconds ? RedColor : _normalColor;
            Text.transform.localScale = _bigSeconds > 0 && seconds <= _bigSeconds ? _normalScale * BigScale : _normalScale;
        }
    }
}
