/*
 * Shows a start-work icon over one work cell. It keeps the icon's enabled look current by asking
 * the PVE service's Work call about that cell. The check runs at most once every CheckPeriod
 * seconds, and sooner when the path position changes. A change of the exclamation flag or a click
 * resets the timer, so the next Update checks again. A click passes the cell to the supplied
 * start-work handler.
 */
namespace BelriNex.Unity.Game.Components.Pve
{
    using Client.Net;
    using global::Common.Geometry;
    using Model.Pve;
    using Model.User;
    using Game.Ui.Pve;
    using UnityEngine;
    using PooledObject = global::Unity.Utils.PoolManager.PooledObject;

    public class PveIconWorkComponent : PveIconOverModel
    {
        public delegate void PveStartWork(Vector workPoint);

        /// <summary>
        /// Seconds, compared against Time.time in Update.
        /// </summary>
        private const float CheckPeriod = 3; // период проверки доступности сбора ресурсов

        private readonly Vector _workPoint; // проверяемая клетка
        private readonly PveStartWork _doStartWork; // обработчик нажатия
        private float _nextCheckTime;
        private readonly PveIconWork _pveSwitchIcon;
        private Vector _lastPosition;
        private bool _exclamation;

        public PveIconWorkComponent(GameObject model, Vector3 worldPosition, PooledObject icon, Vector workPoint,
                                    PveStartWork doStartWork) : base(model, worldPosition, icon)
        {
            _workPoint = workPoint;
            _doStartWork = doStartWork;
            _pveSwitchIcon = icon.Model.GetComponent<PveIconWork>();
            _pveSwitchIcon.Init(OnClickButtonStart);
        }

        public PveService Service
        {
            get
            {
                return Share.Client.Pve;
            }
        }

        public PvePath Path
        {
            get
            {
                return Share.User.Pve.Map.Path;
            }
        }

        public void UpdateParam(bool exclamation)
        {
            if (_exclamation != exclamation)
            {
                _exclamation = exclamation;
                // Zeroing the timer forces a status check on the next Update, so the new flag is
                // shown without waiting out the period.
                _nextCheckTime = 0;
            }
        }

        public void OnClickButtonStart()
        {
            _doStartWork(_workPoint);
            // Resets the timer so the icon reflects the result on the next frame, not up to three
            // seconds later.
            _nextCheckTime = 0;
        }

        public override void Update()
        {
            // Rechecks when the period has passed or when the path position differs from the last
            // one checked.
            if (_nextCheckTime < Time.time || _lastPosition != Path.Position)
            {
                _nextCheckTime = Time.time + CheckPeriod;
                _lastPosition = Path.Position;
                CheckStatus();
            }
            base.Update();
        }

        private void CheckStatus()
        {
            var response = Service.Work(_workPoint, false);
            // TooFar and Sailing still count as available, so the icon stays enabled; any other
            // reply shows it disabled.
            var enabled = response == PveReply.Ok || response == PveReply.TooFar || response == PveReply.Sailing;
            _pveSwitchIcon.UpdateIcon(enabled, _exclamation);
        }
    }
}
