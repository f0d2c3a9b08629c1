/*
 * Fades a sky mesh according to the main camera's local x rotation. Opacity is 0 at EndXAngle and
 * 1 at StartXAngle, clamped between them, and is written to the material's _TotalOpacity. The
 * renderer is switched off while opacity is effectively zero. Work is skipped unless the angle
 * moved more than 0.1 degrees and the opacity changed by more than 0.001.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    [RequireComponent(typeof(MeshRenderer))]
    public class SkyOpacity : MonoBehaviour
    {
        public float StartXAngle = 40;
        public float EndXAngle = 20;

        private Transform _cam;
        /// <summary>
        /// MaxValue forces the first frame to evaluate the angle, and -1 forces the first opacity
        /// to be applied.
        /// </summary>
        private float _lastXAngle = float.MaxValue;
        private Material _mat;
        private float _lastOpacity = -1f;
        private MeshRenderer _meshRenderer;

        public void Update()
        {
            if (_cam == null)
            {
                if (Camera.main == null)
                {
                    return;
                }
                _cam = Camera.main.transform;
            }

            var angle = _cam.localRotation.eulerAngles.x;

            if (Math.Abs(angle - _lastXAngle) > 0.1f)
            {
                _lastXAngle = angle;

                // Example: with the defaults 40 and 20, a pitch of 30 gives 0.5, and a pitch of 15
                // clamps to 0 and hides the renderer.
                var opacity = Mathf.InverseLerp(EndXAngle, StartXAngle, angle);
                if (Math.Abs(_lastOpacity - opacity) > 0.001f)
                {
                    if (_mat == null)
                    {
                        _meshRenderer = GetComponent<MeshRenderer>();
                        // Reading .material gives this renderer its own material instance. That
                        // instance is what OnDestroy destroys.
                        _mat = _meshRenderer.material;
                    }

                    if (opacity <= .001f)
                    {
                        _meshRenderer.enabled = false;
                    }
                    else
                    {
                        // The renderer is re-enabled only on the step after it was hidden.
                        // Otherwise it is already on.
                        if (_lastOpacity <= .001f)
                        {
                            _meshRenderer.enabled = true;
                        }
                        _mat.SetFloat("_TotalOpacity", opacity);
                    }
                    _lastOpacity = opacity;
                }
            }
        }

        public void OnDestroy()
        {
            if (_mat != null)
            {
                Destroy(_mat);
                _mat = null;
            }
        }
    }
}
