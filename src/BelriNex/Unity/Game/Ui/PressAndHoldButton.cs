using System;
using BelriNex.Unity.Game.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// A button that, with PressAndHold on, counts while held: the press reports 1, and after Pause
    /// one more every RepeatInterval; the release reports the total. With PressAndHold off it is a
    /// plain button.
    /// </summary>
    public class PressAndHoldButton : Button, IPointerDownHandler, IPointerUpHandler
    {
        public float RepeatInterval = 0.1f;

        public bool PressAndHold;
        public TimeSpan Pause { get; set; }
        public bool SoundsDisabled { get; set; }

        private Action<int, int> _hold;
        private Action<int> _release;
        private bool _pressed;
        private int _count;
        private float _nextStepTime;

        /// <summary>
        /// hold gets the running total and what it grew by; release gets the total.
        /// </summary>
        public void Events(Action<int, int> hold, Action<int> release)
        {
            _hold = hold;
            _release = release;
        }

        public void Events(Action<int, int> hold, Action<int> release, TimeSpan pause)
        {
            Events(hold, release);
            Pause = pause;
        }

        public bool Pressed()
        {
            return _pressed;
        }

        /// <summary>
        /// Ends a running hold as if the finger were lifted.
        /// </summary>
        public void ForceRelease()
        {
            if (!_pressed)
            {
                return;
            }
            _pressed = false;
            if (_release != null)
            {
                _release(_count);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!PressAndHold || _pressed || !IsActive() || !IsInteractable())
            {
                return;
            }
            _pressed = true;
            _count = 0;
            Step();
            _nextStepTime = Time.unscaledTime + (float)Pause.TotalSeconds + RepeatInterval;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            ForceRelease();
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // In hold mode the press and release do the work; a click would count twice.
            if (!PressAndHold)
            {
                base.OnPointerClick(eventData);
            }
        }

        private void Update()
        {
            if (!_pressed || Time.unscaledTime < _nextStepTime)
            {
                return;
            }
            if (!PressAndHold || !IsActive() || !IsInteractable())
            {
                ForceRelease();
                return;
            }
            Step();
            _nextStepTime = Time.unscaledTime + RepeatInterval;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            ForceRelease();
        }

        private void Step()
        {
            _count++;
            if (!SoundsDisabled)
            {
                AudioSounds.HoldButtonShortClick.PlaySingle(true);
            }
            if (_hold != null)
            {
                _hold(_count, 1);
            }
        }
    }
}
