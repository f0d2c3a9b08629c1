using System;
using BelriNex.Unity.Game.Common;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class BarracksTimer : MonoBehaviour
    {
        public GameObject Error;
        public GameObject Crowded;
        public GameObject Idle;
        public GameObject NormalContainer;
        public Image TimerIcon;
        public BuildingProgressBar ProgressBar;

        /// <summary>
        /// Caches the formatted time so the string is rebuilt only when the whole-second value
        /// changes.
        /// </summary>
        private int _lastSeconds;
        private string _lastStr;

        public void Start()
        {
            // Every state stays hidden until the first UpdateInfo call.
            if (Error != null) Error.SetActive(false);
            if (Crowded != null) Crowded.SetActive(false);
            if (Idle != null) Idle.SetActive(false);
            if (NormalContainer != null) NormalContainer.SetActive(false);
        }

        public void UpdateInfo(bool error, bool crowded, bool idle, float percent, TimeSpan leftTime, Sprite iconSprite = null)
        {
            if (Error != null && Error.activeSelf != error)
                Error.SetActive(error);

            // Priority is error, then crowded, then idle. Crowded gives way to error only when an
            // Error object exists.
            bool crowdedShow = (crowded && (!error || Error == null));
            if (Crowded != null && Crowded.activeSelf != crowdedShow)
                Crowded.SetActive(crowdedShow);

            bool idleShow = (idle && !crowdedShow);
            if (Idle != null && Idle.activeSelf != idleShow)
                Idle.SetActive(idleShow);

            // Uses the raw flags, so normal progress is hidden whenever any state flag is set,
            // even one whose object is missing.
            bool normalShow = (!error && !crowded && !idle);
            if (NormalContainer != null && NormalContainer.activeSelf != normalShow)
                NormalContainer.SetActive(normalShow);

            if (normalShow && ProgressBar != null)
            {
                // Truncates, e.g. 59.9 s gives 59.
                int leftSeconds = (int)leftTime.TotalSeconds;
                if (leftSeconds != _lastSeconds)
                {
                    _lastSeconds = leftSeconds;
                    _lastStr = global::Unity.Localization.TimeUtils.ToUiString(leftTime);
                }
                ProgressBar.UpdateInfo(percent, _lastStr);
            }

            // A null sprite keeps the current icon.
            if (iconSprite != null && TimerIcon != null && TimerIcon.sprite != iconSprite)
                TimerIcon.sprite = iconSprite;
        }
    }
}
