using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
    /// <summary>
    /// Shows or hides the ship by scaling its Propellers (the ship itself when none are set)
    /// between zero and their authored scale. Showing activates the ship at once; hiding
    /// deactivates it when the scale reaches zero.
    /// </summary>
    public class PveShipPropellers : MonoBehaviour
    {
        public Transform[] Propellers;

        private Vector3[] _scales;
        private bool _visible = true;
        private bool _animating;
        private float _startTime;
        private float _endTime;

        /// <summary>
        /// Waits pause seconds, then scales in (or out) over duration seconds.
        /// </summary>
        public void AnimateVisible(bool visible, float duration, float pause)
        {
            if (_scales == null)
            {
                if (Propellers == null || Propellers.Length == 0)
                {
                    Propellers = new[] { transform };
                }
                _scales = new Vector3[Propellers.Length];
                for (var i = 0; i < Propellers.Length; i++)
                {
                    _scales[i] = Propellers[i].localScale;
                }
            }
            _visible = visible;
            _startTime = Time.time + pause;
            _endTime = _startTime + duration;
            _animating = true;
            if (visible)
            {
                gameObject.SetActive(true);
            }
            Apply();
        }

        public void Update()
        {
            if (_animating)
            {
                Apply();
            }
        }

        private void Apply()
        {
            var now = Time.time;
            float progress;
            if (now >= _endTime)
            {
                progress = 1f;
            }
            else if (now <= _startTime)
            {
                progress = 0f;
            }
            else
            {
                progress = (now - _startTime) / (_endTime - _startTime);
            }
            var scale = _visible ? progress : 1f - progress;
            for (var i = 0; i < Propellers.Length; i++)
            {
                Propellers[i].localScale = _scales[i] * scale;
            }
            if (progress >= 1f)
            {
                _animating = false;
                if (!_visible)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
