/*
 * Drives a pooled UI icon pinned over one map cell that shows an exploration countdown. The
 * constructor anchors the icon at the cell's view-space centre and applies the shared distance
 * scaling from PveIconOverModel. It also gives the icon's PveIconExploreCell a click callback that
 * passes the cell position to the supplied reveal delegate. Init stores the remaining time and
 * flags, and each Update turns them into a progress fraction and a cached time string for the icon
 * before the base class runs.
 */
namespace BelriNex.Unity.Game.Components.Pve
{
    using System;
    using Ui;
    using Game.Ui.Pve;
    using Unity;
    using global::Unity.Localization;
    using global::Unity.Utils;
    using UnityEngine;
    using Exception = System.Exception;
    using PooledObject = global::Unity.Utils.PoolManager.PooledObject;

    public class PveIconExploreCellComponent : UiJointTransformComponent, IDestroyableComponent
    {
        public delegate void PveActionAtCell(global::Common.Geometry.Vector position);

        private PooledObject _icon;

        private readonly PveActionAtCell _doReveal; // обработчик нажатия
        private readonly global::Common.Geometry.Vector _position;
        private readonly PveIconExploreCell _iconSwitcher;

        private TimeSpan _fullExploreTimeLength;
        /// <summary>
        /// Absolute UTC deadline. Until Init sets it, the time left is negative, so an open cell
        /// shows as finished.
        /// </summary>
        private DateTime _endExploreTime = DateTime.MinValue;
        private bool _exclamation;
        private bool _closed;

        /// <summary>
        /// _lastSeconds and _lastStr cache the formatted countdown, so ToUiString runs only when
        /// the whole-second count changes, not every frame.
        /// </summary>
        private int _lastSeconds;
        private string _lastStr;

        public PveIconExploreCellComponent(global::Common.Geometry.Vector position, PooledObject icon, PveActionAtCell doReveal) :
            base(ViewPve.CellCenter2View(position), icon.Model.transform as RectTransform)
        {
            _icon = icon;
            _doReveal = doReveal;
            _position = position;
            _iconSwitcher = icon.Model.GetComponent<PveIconExploreCell>();
            _iconSwitcher.Init(OnIconClick);
            ScaleIconByDistance = PveIconOverModel.PveIconsScale;
        }

        public bool ShowTutorialArrow { get; set; }

        public void Init(TimeSpan left, TimeSpan fullExploreTimeLength, bool exclamation, bool closed)
        {
            _fullExploreTimeLength = fullExploreTimeLength;
            _closed = closed;
            // Kept as an absolute deadline so Update can derive the time left from the clock
            // alone; for example, 90 s left at 12:00:00 gives a deadline of 12:01:30.
            _endExploreTime = DateTime.UtcNow + left;
            _exclamation = exclamation;
            ShowTutorialArrow = false;
        }

        public override void Update()
        {
            var leftTime = _endExploreTime - DateTime.UtcNow;
            // Fraction of exploration done: with a full length of 100 s and 25 s left, 1 - 25/100
            // = 0.75. Closed cells report 0.
            var posInWork = _closed ? 0 : (float)(1 - (double)leftTime.Ticks / _fullExploreTimeLength.Ticks); // 0..1 exploring in progress
            string strTime;
            if (_closed)
            {
                // Closed cells pass null, which differs from the empty string used for a finished
                // timer.
                strTime = null;
            }
            else
            {
                if (leftTime <= TimeSpan.Zero)
                {
                    strTime = string.Empty;
                    // Clamped because once the deadline has passed, the formula above would give
                    // more than 1.
                    posInWork = 1;
                }
                else
                {
                    // Truncated to whole seconds; 61.8 s gives 61, so the string is rebuilt at
                    // most once per second.
                    var totalSeconds = (int)leftTime.TotalSeconds;
                    if (totalSeconds != _lastSeconds)
                    {
                        _lastSeconds = totalSeconds;
                        _lastStr = leftTime.ToUiString();
                    }
                    strTime = _lastStr;
                }
            }
            _iconSwitcher.UpdateIcon(posInWork, strTime, _exclamation, _closed, ShowTutorialArrow);
            base.Update();
        }

        public virtual void Destroy()
        {
            // The pooled icon is destroyed and the component disabled only while the pooled model
            // is still present.
            if (_icon.Model != null)
            {
                _icon.Destroy();
                Enabled = false;
            }
        }

        /// <summary>
        /// Registered with the icon in the constructor; passes this cell's grid position to the
        /// reveal handler.
        /// </summary>
        private void OnIconClick()
        {
            _doReveal(_position);
        }
    }
}
