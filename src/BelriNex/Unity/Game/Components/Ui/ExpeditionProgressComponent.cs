/*
 * Keeps the expedition-ship icon over its building in step with the shared PVE path state. Update
 * rechecks at most every CheckPeriod seconds of real time. While the path is idle, it decides
 * whether the ship is home and visible, and whether the hold carries anything the city can still
 * store. Otherwise it computes trip progress and time left. It passes the result to the
 * PveShipTimer on the icon and shows or hides the ship model. The timer's unload action calls
 * DoUnload, which forces a recheck and passes the building's position to the supplied doUnload.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Pve;
using static Unity.Utils.PoolManager;
using Unity.Utils;
using UnityEngine;
using Resources = BelriNex.Model.Types.Resources;

namespace BelriNex.Unity.Game.Components.Ui {
    class ExpeditionProgressComponent : UiOverModel, IUpdatableIcon {
        /// <summary>
        /// Measured against realtimeSinceStartup below, so the period ignores time scale.
        /// </summary>
        private const float CheckPeriod = 0.3f;

        private readonly Building _shipBuilding;
        private readonly PveShipTimer _progressUpdater;
        private readonly Action<Vector3> _doUnload;
        private float _nextTimeCheck;
        private PveShipAtHomeBase _ship;

        public ExpeditionProgressComponent(Action<Vector3> doUnload, GameObject buildingModel, Building shipBuilding, PooledObject icon) : base(buildingModel, icon) {
            _shipBuilding = shipBuilding;
            _doUnload = doUnload;
            // The icon is expected to carry a PveShipTimer; its unload action is wired to DoUnload
            // here.
            _progressUpdater = icon.Model.GetComponent<PveShipTimer>();
            _progressUpdater.Init(DoUnload);
        }

        public void UpdateNow() {
            // Zero makes the next Update recheck immediately.
            _nextTimeCheck = 0f;
        }

        public override void Update() {
            if (Time.realtimeSinceStartup >= _nextTimeCheck) {
                _nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod;
                if (_shipBuilding.UnderConstruction) {
                    Enabled = false;
                }
                else {
                    Enabled = true;
                    PvePath pve = Share.User.Pve.Map.Path;
                    bool idle = pve.Status == PveStatus.Idle;

                    float progress = 0f;
                    TimeSpan timeLeft = TimeSpan.Zero;
                    bool hold = false;
                    bool holdFilled = false;
                    bool showShip;
                    bool skippedAnimation = false;
                    if (idle) {
                        bool inAnimation = Share.PveAnimator.InAnimation;
                        if (pve.AtHome && inAnimation) {
                            // With no pending events, the return animation is skipped: the path is
                            // reset and the ship shown at once. The ship's own return animation is
                            // then started further down.
                            if (!Share.PveAnimator.HasNewEvents()) {
                                Debug.Log("Skip animation return PVE ship to base");
                                Share.Client.Pve.ResetPath(true);
                                inAnimation = false;
                                skippedAnimation = true;
                            }
                            else if (Share.PveAnimator.AtLastPoint()) {
                                inAnimation = false;
                            }
                        }
                        showShip = pve.AtHome && !inAnimation;
                        if (showShip) {
                            Resources holding = Share.User.Pve.Map.Ship.Hold;
                            hold = (holding != Resources.Empty);
                            if (hold) {
                                holdFilled = true;
                                foreach (ResourceId res in Resources.All) {
                                    // holdFilled stays true only if every resource carried in the
                                    // hold is one the city has no room for (capacity filled at 1
                                    // or more). Any carried resource with room left clears it.
                                    if (holding[res] <= 0 || Share.City.ResourceCapacityFilled(res) >= 1f)
                                        continue;
                                    holdFilled = false;
                                    break;
                                }
                            }
                        }
                    }
                    else {
                        showShip = false;
                        timeLeft = pve.TimeLeft(true);
                        if (timeLeft > TimeSpan.Zero)
                            progress = 1f - (float)((double)timeLeft.Ticks / (pve.TimeStop(true) - pve.Start).Ticks);
                    }

                    // The first flag is true only while the path is idle and the player is outside
                    // the tutorial.
                    _progressUpdater.UpdateInfo(idle && !QuestsUtils.InTutorial(), hold, holdFilled, progress, timeLeft);

                    UpdateShowShip(showShip);
                    // Runs only after a skipped animation, so the ship plays its return once it is
                    // visible.
                    if (skippedAnimation && showShip && _ship != null) {
                        _ship.StartAnimationReturnToBase();
                    }

                    // A loaded hold uses the mine collect-icon scaling; otherwise the default
                    // scaling applies.
                    ScaleIconByDistance = hold
                        ? MineBuildingCollectIconComponent.MineIconScaleByDistance
                        : UiJointTransformComponent.DefaultScaleIconByDistance;
                    LastDistance = 0f;
                }
            }
            base.Update();
        }

        private void UpdateShowShip(bool showShipModel) {
            if (_ship == null) {
                // Looked up lazily and retried on each call until a ship is found.
                _ship = OwnerTransform.GetComponentInChildren<PveShipAtHomeBase>();
            }
            if (_ship != null) {
                _ship.UpdateShowShip(showShipModel, _shipBuilding.Level);
            }
        }

        public void OnEnabled() {
            UpdateNow();
        }

        private void DoUnload() {
            UpdateNow();
            if (_doUnload != null) {
                // Falls back to WorldPosition when there is no owner transform.
                _doUnload(OwnerTransform == null
                    ? WorldPosition
                    : OwnerTransform.position);
            }
        }
    }
}
