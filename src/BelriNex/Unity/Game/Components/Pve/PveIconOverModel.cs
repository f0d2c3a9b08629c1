/*
 * Places a pooled icon above a 3D model at a given world position and scales it by camera
 * distance. The scaling uses the shared PveIconsScale settings that the other PVE icon components
 * here also use. UpdateModel changes which model the icon follows and asks for the offset to be
 * recomputed. CalcLocalOffsetPosition then puts the icon at the top centre of that model's mesh
 * bounds.
 */
namespace BelriNex.Unity.Game.Components.Pve
{
    using Ui;
    using global::Unity.Utils;
    using UnityEngine;

    public class PveIconOverModel : UiOverModel
    {
        /// <summary>
        /// Shared by the PVE icon components in this folder: scale 1.1 at distance 30, down to 0.7
        /// at distance 100.
        /// </summary>
        public static readonly UiJointTransformComponent.ScaleByDistance PveIconsScale = new UiJointTransformComponent.ScaleByDistance
            {
                MinDistance = 30.0f, // каменты клетка, т.е. игрок здесь (и дальше по line of sight)
                ScaleOnMinDistance = 1.1f, // приблизил
                MaxDistance = 100.0f, // дистанция viewPort.height
                ScaleOnMaxDistance = 0.7f, // отдалил
            };

        public PveIconOverModel(GameObject model, Vector3 worldPosition, PoolManager.PooledObject icon) : base(model, icon)
        {
            OffsetFromCamera = 0;
            WorldPosition = worldPosition;
            ScaleIconByDistance = PveIconsScale;
            Enabled = true;
        }

        public void UpdateModel(GameObject model)
        {
            OwnerTransform = model  != null ? model.transform : null;
            NeedUpdateOffsetPosition();
        }

        protected override bool CalcLocalOffsetPosition()
        {
            // An inactive model is dropped, so the icon falls back to WorldPosition with a zero
            // offset.
            if (OwnerTransform != null  &&  !OwnerTransform.gameObject.activeSelf)
            {
                OwnerTransform = null;
            }
            if (OwnerTransform != null)
            {
                var model = OwnerTransform.gameObject;
                var bound = model.CalcBigBoundOnlyMeshRender();
                var boundPoint = bound.center;
                // Centre of the bounds raised to their top: bounds centred at y=2 with max.y=5
                // give the point (cx, 5, cz), so the icon sits on top of the model.
                boundPoint.y = bound.max.y;
                GlobalOffsetPosition = boundPoint - model.transform.position;
            }
            else
            {
                GlobalOffsetPosition = Vector3.zero;
            }
            return true;
        }
    }
}
