/*
 * Drives a projectile's fade-in and fade-out through two shader values on the target's material.
 * Enabling starts a fade-in, which Update runs by lowering the fade-end value over FadeDuration.
 * Hide then starts a fade-out that raises the fade-start value and slides the target along local z
 * at the projectile's travel speed. Done becomes true when that fade-out ends.
 */
using UnityEngine;
using Unity.Utils.Animations;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class BulletDragonAnimator : MonoBehaviour, ISmothHideAnimation
    {
        public MeshRenderer Target;
        public GameObject BulletBody;
        /// <summary>
        /// Zero means no fade-in is running.
        /// </summary>
        private float _startTime;
        private Vector3 _startPos;
        private float _endZPos;
        /// <summary>
        /// The time of the first Update after enabling, taken with _startPos so that Hide can
        /// measure the travel speed.
        /// </summary>
        private float _started;
        public float FadeDuration = 0.1f;
        private float _endTime;

        private Material _material;

        public void OnEnable()
        {
            _startTime = Time.time;
            _started = 0;
            Done = false;
            BulletBody.SetActive(true);

            Target.transform.localPosition = Vector3.zero;

            if (_material == null)
            {
                // Reading Renderer.material gives this renderer its own copy, so the fade values
                // leave the shared material unchanged; OnDestroy destroys that copy.
                _material = Target.material;
            }

            _material.SetFloat(ShaderConstants.MaterialGraveFadeStartId, 0);
            _material.SetFloat(ShaderConstants.MaterialGraveFadeEndId, 1);
        }

        public void OnDestroy()
        {
            if (_material != null)
            {
                Destroy(_material);
                _material = null;
            }
        }

        public void Update()
        {
            if (_startTime > 0)
            {
                if (_started == 0)
                {
                    _started = Time.time;
                    _startPos = transform.position;
                }

                var startTime = Time.time - _startTime;
                var s = startTime / FadeDuration;
                if (s >= 1.0f)
                {
                    s = 1.0f;
                    _startTime = 0;
                }

                _material.SetFloat(ShaderConstants.MaterialGraveFadeEndId, Mathf.Lerp(1, 0, s));
            }

            if (_endTime > 0)
            {
                var endS = (Time.time - _endTime) / FadeDuration;
                if (endS >= 1.0f)
                {
                    endS = 1.0f;
                    _endTime = 0;
                    Done = true;
                }

                _material.SetFloat(ShaderConstants.MaterialGraveFadeStartId, Mathf.Lerp(0, 1, endS));
                Target.transform.localPosition = new Vector3(0, 0, Mathf.Lerp(0, _endZPos, endS));
            }
        }

        public bool Done { get; private set; }

        public void Hide()
        {
            _endTime = Time.time;
            BulletBody.SetActive(false);

            float l = (transform.position - _startPos).magnitude;
            var speed = l / (_endTime - _started);
            // For example, 5 units travelled in 0.5 seconds gives a speed of 10, so with
            // FadeDuration 0.1 the target slides 1 unit along local z.
            _endZPos = speed * FadeDuration;

            if (_material == null)
            {
                _material = Target.material;
            }
        }
    }
}
