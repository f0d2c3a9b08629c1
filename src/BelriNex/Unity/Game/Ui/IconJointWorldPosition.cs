/*
 * Keeps a UI icon over a point in the world by projecting WorldPosition to screen space every
 * frame. Subclasses set Enabled, WorldPosition and ScaleIconByDistance. The icon is hidden when
 * disabled or when the point is behind the camera, and it is rescaled from camera distance when
 * that distance changes.
 */
using System;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public class IconJointWorldPosition : MonoBehaviour
    {
        public GameObject VisibleContent;
        protected UiJointTransformComponent.ScaleByDistance ScaleIconByDistance;
        protected bool Enabled;
        protected Vector3 WorldPosition;

        private Transform _transform;
        private Camera _cam;
        private float _lastDistance;

        public bool Visible
        {
            get
            {
                return VisibleContent.activeSelf;
            }
            protected set
            {
                // Calls SetActive only on an actual change of state.
                if (VisibleContent.activeSelf != value)
                    VisibleContent.SetActive(value);
            }
        }

        public virtual void Update()
        {
            if (!Enabled)
            {
                Visible = false;
                return;
            }
            // Camera.main is looked up until it is found; without a camera nothing moves this
            // frame.
            if (_cam == null)
                _cam = Camera.main;
            if (_cam == null)
                return;
            if (_transform == null)
                _transform = transform;
            var position = _cam.WorldToScreenPoint(WorldPosition);
            // z is the distance in front of the camera, so zero or below means the point is behind
            // it.
            if (position.z > 0)
            {
                Visible = true;
                // Rescales only when the distance moves by more than 0.01, and caches the new
                // distance.
                if (ScaleIconByDistance != null && Math.Abs(_lastDistance - position.z) > 0.01f)
                {
                    var scale = ScaleIconByDistance.CalcScale(_lastDistance = position.z);
                    _transform.localScale = new Vector3(scale, scale, scale);
                }
                position.z = 0;
                _transform.position = position;
            }
            else
            {
                Visible = false;
            }
        }
    }
}
