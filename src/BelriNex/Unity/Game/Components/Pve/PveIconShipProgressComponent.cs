/*
 * Keeps the ship's overhead icon in step with the player's PVE path on every frame. While the PVE
 * animator is playing, the icon is hidden. Otherwise it shows when the ship is home with cargo to
 * unload, or when the path is working, sailing, returning or fighting. At home it tells
 * PveShipIcon whether any carried resource still has room in the city. Away from home it passes
 * the step progress and time left, and hides the icon once the step time has run out. The
 * constructor wires the icon's unload button to the given action.
 */
namespace BelriNex.Unity.Game.Components.Pve
{
    using System;
    using Model.Config;
    using Model.Pve;
    using Model.Types;
    using Ui;
    using Game.Ui.Pve;
    using global::Unity.Utils;
    using UnityEngine;
    using PooledObject = global::Unity.Utils.PoolManager.PooledObject;
    using Resources = Model.Types.Resources;

    public class PveIconShipProgressComponent : UiOverModel
    {
        private readonly PveShipIcon _shipIcons; // вид кораблика при погрузке или плавании

        public PveIconShipProgressComponent(GameObject shipModel, PooledObject icon, Action doUnloadHold) :
            base(shipModel, icon)
        {
            _shipIcons = icon.Model.GetComponent<PveShipIcon>();
            _shipIcons.Init(doUnloadHold);
            ScaleIconByDistance = PveIconOverModel.PveIconsScale;
            LocalOffsetBoundsScale = 2.0f;
        }

        /// <summary>
        /// Rebinds the icon to a new ship model and recomputes its offset at once instead of
        /// waiting for a later update.
        /// </summary>
        public void SetShip(GameObject shipModel)
        {
            OwnerTransform = shipModel.transform;
            CalcLocalOffsetPosition();
        }

        public override void Update()
        {
            if (Share.PveAnimator.InAnimation)
            {
                Enabled = false;
            }
            else
            {
                var map = Share.User.Pve.Map;
                var path = map.Path;
                var work = path.Status == PveStatus.Work;
                var hold = map.Ship.Hold;

                // Unloading is offered only when the ship is at home, not sailing, and the hold is
                // not empty.
                var unloadNow = path.AtHome && !path.Sailing && hold != Resources.Empty;

                Enabled = unloadNow || work || path.Status == PveStatus.Sail || path.Status == PveStatus.Return ||
                          path.Status == PveStatus.Fight;
                if (Enabled)
                {
                    if (unloadNow)
                    {
                        // Stays true unless some carried resource is below full city capacity. For
                        // example, with wood at 1.0 filled and stone at 0.6, the loop reaches
                        // stone and sets it to false.
                        var empty = true;
                        for (var i = 0; i < Resources.All.Length; ++i)
                        {
                            var resourceId = Resources.All[i];
                            if (hold[resourceId] > 0) // есть ресурс на погруз, проверяем возможность
                            {
                                if (Share.City.ResourceCapacityFilled(resourceId) < 1)
                                {
                                    empty = false;
                                    break;
                                }
                            }
                        }
                        _shipIcons.SetUnload(empty);
                    }
                    else
                    {
                        var left = path.StepTimeLeft;
                        if (left > TimeSpan.Zero)
                        {
                            // Length of the current step, measured from the path start to the step
                            // stop time.
                            var step = path.StepTimeStop - path.Start;
                            // Share of the step done: a 60 s step with 15 s left gives 1 - 15/60 =
                            // 0.75.
                            var position = 1 - (double)left.Ticks / step.Ticks;
                            // Work status gets the work display; the other shown statuses get the
                            // travel progress display.
                            if (work)
                            {
                                _shipIcons.SetWork((float)position, left);
                            }
                            else
                            {
                                _shipIcons.SetProgress((float)position, left);
                            }
                        }
                        else
                        {
                            // No time left in this step, so the icon is hidden for this frame.
                            Enabled = false;
                        }
                    }
                }
            }
            // Runs in every branch, after Enabled has been decided.
            base.Update();
        }
    }
}
