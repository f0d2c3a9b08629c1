/*
 * Unity component that shows the time left until To in the TextMeshPro text on its own object and
 * can fill a progress bar and a percent label over the span from _from to To. The Set overloads
 * chain; each ends in Set(to), which re-arms counting, clears the cached value, fetches the text
 * component and draws once. Update redraws text only when the shown number changes, and calls
 * OnZero once at zero. The current time comes from NowFunc if set, otherwise from Share.City.Now.
 */
using System;
using Unity.Localization;
using Unity.Net;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Common
{
    public class CountDownTimerScript : MonoBehaviour
    {
        public CountDownTimerOptions option;
        public int StartSecs;

        public Image ProgressBar;
        public TMPro.TextMeshProUGUI Percents;
        private DateTime _from;
        /// <summary>
        /// The last number drawn; -1 forces the next Update to redraw.
        /// </summary>
        private int _prevsec = -1;
        public DateTime To { get; private set; }
        private bool _counting = true;
        TMPro.TextMeshProUGUI _textpro;

        public Action OnZero;

        public bool Updating
        {
            get { return _counting; }
        }

        public Func<DateTime> NowFunc;

        private int _lastPercents = -1;

        private DateTime Now()
        {
            return NowFunc == null ? Share.City.Now : NowFunc();
        }

        public CountDownTimerScript SetNow(Func<DateTime> nowFunc)
        {
            NowFunc = nowFunc;
            return this;
        }

        public CountDownTimerScript Set(DateTime from, TimeSpan length)
        {
            Set(from, from + length);
            return this;
        }

        public CountDownTimerScript SetAction(Action a)
        {
            OnZero = a;
            return this;
        }

        public CountDownTimerScript Set(DateTime from, DateTime to)
        {
            _from = from;
            Set(to);
            return this;
        }

        public CountDownTimerScript Set(DateTime to)
        {
            To = to;
            _prevsec = -1;
			_counting = true;
            _textpro = gameObject.GetComponent<TMPro.TextMeshProUGUI> ();
            Update();
            return this;
        }

        /// <summary>
        /// Counts from now; with updating false the value is drawn once and then frozen.
        /// </summary>
        public CountDownTimerScript Set(TimeSpan time, bool updating)
        {
            Set(Now() + time);
            _counting = updating;
            return this;
        }

        public void SetUpdating(bool updating)
        {
            _counting = updating;
        }

        /// <summary>
        /// Zeroing StartSecs makes a later Start do nothing; counting stops only when disable is
        /// true.
        /// </summary>
        public void Stop(bool disable = false)
        {
            StartSecs = 0;
            if (disable)
            {
                _counting = false;
            }
        }

        /// <summary>
        /// Unity's Start: with StartSecs 30 the timer runs 30 s from now. _from is set only when a
        /// bar or a percent label needs it.
        /// </summary>
        public void Start()
        {
            if (StartSecs > 0)
            {
                if (ProgressBar != null || Percents != null)
                {
                    _from = Now();
                }
                Set(Now() + TimeSpan.FromSeconds(StartSecs));
            }
        }

        // Update is called once per frame
        public void Update()
        {
            if (!_counting)
            {
                return;
            }

            // Past the deadline the time is held at zero, so the text shows zero rather than a
            // negative value.
            TimeSpan val = To - Now();
            if (val < TimeSpan.Zero) {
                val = TimeSpan.Zero;
            }
            // Decided before drawing so the zero text is shown before OnZero. OnZero is cleared
            // and then fires once, so an action that it sets again is kept.
            var finish = val == TimeSpan.Zero && OnZero != null;

            string newValue = null;
            if (option == CountDownTimerOptions.MinSec || option == CountDownTimerOptions.Detailed) {
                // val.Seconds is only the seconds part (0..59), so the text is redrawn once per
                // second.
                int sec = val.Seconds;

                if (sec != _prevsec) {
                    _prevsec = sec;
                    newValue = option == CountDownTimerOptions.MinSec ? val.ToUiStringMinSec () : val.ToUiString (detailed: true);
                }
            } else if (option == CountDownTimerOptions.TwoLeading) {
                int sec = val.NumberForNotDetailedUiString();
                if (sec != _prevsec) {
                    _prevsec = sec;
                    newValue = val.ToUiString (detailed: false);
                }
            }

            if (newValue != null && _textpro != null) {
                _textpro.text = newValue;
            }
            UpdateProgress();
            if (finish) {
                var onZero = OnZero;
                OnZero = null;
                onZero ();
            }
        }

        void UpdateProgress()
        {
            if (ProgressBar != null)
            {
                // Share of the span elapsed: from 10:00, To 10:10 and now 10:05 give 0.5.
                ProgressBar.fillAmount = (float) ((Now() - _from).TotalMilliseconds/(To - _from).TotalMilliseconds);
            }
            if (Percents != null)
            {
                // Capped at 100 so the label stops at 100% after the deadline.
                int percents = Math.Min(100, (int) ((Now() - _from).TotalMilliseconds*100/(To - _from).TotalMilliseconds));
                if (percents != _lastPercents)
                {
                    Percents.text = string.Format("{0}%", percents);
                    _lastPercents = percents;
                }
            }
        }
    }
}
