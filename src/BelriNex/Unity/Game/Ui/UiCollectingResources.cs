using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Resource icons that burst out around the effect's place and then fly to a target given in
    /// the effect's local space. Each landing icon calls back; when the last one has landed the
    /// effect goes back to the UI pool it was taken from.
    /// </summary>
    public class UiCollectingResources : MonoBehaviour
    {
        /// <summary>
        /// Icon copied for every particle; kept inactive.
        /// </summary>
        public RectTransform Particle;
        public float ScatterRadius = 80f;
        public float ScatterDuration = 0.3f;
        public float FlyDuration = 0.6f;
        /// <summary>
        /// Delay between the launches of two icons.
        /// </summary>
        public float LaunchInterval = 0.04f;
        /// <summary>
        /// Camera depth at which the burst has its full radius; farther places burst smaller.
        /// </summary>
        public float ReferenceDepth = 20f;

        private readonly List<RectTransform> _particles = new List<RectTransform>();
        private readonly List<Vector2> _scatter = new List<Vector2>();
        private Vector2 _target;
        private int _count;
        private int _arrived;
        private float _startTime;
        private bool _running;
        private Action _onParticleArrived;

        public void Run(Vector2 target, float z, int count, Action onParticleArrived)
        {
            _target = target;
            _count = count;
            _arrived = 0;
            _onParticleArrived = onParticleArrived;
            _startTime = Time.time;
            if (Particle != null)
                Particle.gameObject.SetActive(false);
            var radius = ScatterRadius * Mathf.Clamp(ReferenceDepth / Mathf.Max(z, 0.01f), 0.5f, 1f);
            _scatter.Clear();
            for (var i = 0; i < count; i++)
            {
                if (_particles.Count <= i)
                    _particles.Add(Particle != null ? Instantiate(Particle, transform, false) : new GameObject("Particle", typeof(RectTransform)).GetComponent<RectTransform>());
                _particles[i].SetParent(transform, false);
                _particles[i].anchoredPosition = Vector2.zero;
                _particles[i].gameObject.SetActive(false);
                _scatter.Add(UnityEngine.Random.insideUnitCircle * radius);
            }
            for (var i = count; i < _particles.Count; i++)
                _particles[i].gameObject.SetActive(false);
            _running = count > 0;
            if (!_running)
                Finish();
        }

        private void Update()
        {
            if (!_running)
                return;
            var now = Time.time - _startTime;
            // Icons launch and land in index order, so the first _arrived have landed.
            for (var i = _arrived; i < _count; i++)
            {
                var p = _particles[i];
                var t = now - i * LaunchInterval;
                // Not launched yet, nor any after it.
                if (t < 0f)
                    break;
                if (t >= ScatterDuration + FlyDuration)
                {
                    p.anchoredPosition = _target;
                    p.gameObject.SetActive(false);
                    _arrived++;
                    if (_onParticleArrived != null)
                        _onParticleArrived();
                    continue;
                }
                if (!p.gameObject.activeSelf)
                    p.gameObject.SetActive(true);
                if (t < ScatterDuration)
                {
                    var s = t / ScatterDuration;
                    // Eases out: fast from the centre, slowing at the edge of the burst.
                    p.anchoredPosition = Vector2.Lerp(Vector2.zero, _scatter[i], 1f - (1f - s) * (1f - s));
                }
                else
                {
                    var f = (t - ScatterDuration) / FlyDuration;
                    // Eases in: slow off the burst, fast into the target.
                    p.anchoredPosition = Vector2.Lerp(_scatter[i], _target, f * f);
                }
            }
            if (_arrived >= _count)
            {
                _running = false;
                Finish();
            }
        }

        private void Finish()
        {
            _onParticleArrived = null;
            Share.Pools.UiPool.ReturnToPool(gameObject);
        }
    }
}
