/*
 * Owns one pooled 3D model placed at a map cell and runs its show and hide scale animation.
 * Setting Prefab releases the old model, takes a new one from the pool, and places it at the cell
 * centre with a rotation fixed at construction. AnimateScale starts a MoverTransform scale-up or
 * scale-down that Update advances each frame. When the animation ends, or at once for zero
 * duration, the model is activated or deactivated and its scale reset to one. Destroy releases the
 * model and drops any running animation.
 */
namespace BelriNex.Unity.Game.Components.Pve
{
    using global::Common.Geometry;
    using global::Unity.Utils;
    using UnityEngine;
    using PooledObject = global::Unity.Utils.PoolManager.PooledObject;

    public class PveModelComponent : IComponent, IDestroyableComponent, IUpdatableComponent
    {
        public Vector Position { get; private set; }

        /// <summary>
        /// Shared across instances, so successive models get 0, 90, 180 and 270 degrees about Y in
        /// turn.
        /// </summary>
        private static int _randomRotate;
        private readonly Quaternion _rotation;
        private GameObject _prefab;

        private PooledObject? _pooledModel;
        private MoverTransform _anim;
        private bool _lastHide;

        public PveModelComponent(Vector position, PoolManager pool)
        {
            Pool = pool;
            Position = position;
            _rotation = Quaternion.Euler(0, 90 * _randomRotate, 0);
            // The counter stays in 0..3: after the fourth instance it reaches 4 and is reset, so
            // the fifth instance again gets 0 degrees.
            if (++_randomRotate > 3)
            {
                _randomRotate = 0;
            }
        }

        public GameObject Prefab
        {
            get { return _prefab; }
            set
            {
                // Assigning the same prefab does nothing; a different or null prefab first
                // releases the current model.
                if (value != _prefab)
                {
                    Destroy();
                    _prefab = value;
                    if (_prefab != null)
                    {
                        _pooledModel = Pool.GetPooledObject(_prefab);
                        UpdatePosition();
                    }
                }
            }
        }

        public GameObject Model
        {
            get { return _pooledModel.HasValue ? _pooledModel.Value.Model : null; }
        }

        public PoolManager Pool { get; private set; }

        public void AnimateScale(bool hide, float duration = 0, float pause = 0)
        {
            var model = Model;
            // Repeating the current hide state is ignored, as is a call with no model. _lastHide
            // starts false, so a first AnimateScale(false) does nothing.
            if (model == null || _lastHide == hide)
            {
                return;
            }
            _lastHide = hide;
            if (duration > 0)
            {
                // Activated even when hiding so the shrink can be seen; AnimScaleDone deactivates
                // the model at the end.
                model.SetActive(true);
                if (hide)
                {
                    model.transform.localScale = Vector3.one;
                    _anim = new MoverTransform(model.transform, Space.World, duration, trajectory: ScaleDown);
                }
                else
                {
                    model.transform.localScale = Vector3.zero;
                    _anim = new MoverTransform(model.transform, Space.World, duration, trajectory: ScaleUp);
                }
                // Animation starts after the given pause, counted from the current Time.time.
                _anim.SetStart(Time.time + pause);
            }
            else
            {
                AnimScaleDone();
            }
        }

        public void Destroy()
        {
            _anim = null;
            if (_pooledModel != null)
            {
                var model = _pooledModel.Value.Model;
                if (model != null)
                {
                    // Scale is reset before release so the object does not keep a partial scale
                    // from an interrupted animation.
                    model.transform.localScale = Vector3.one;
                }
                _pooledModel.Value.Destroy();
                _pooledModel = null;
            }
        }

        public void Update()
        {
            // A true result from the mover ends the animation and applies the final active state
            // and unit scale.
            if (_anim != null && _anim.Update(Time.time))
            {
                AnimScaleDone();
            }
        }
        
        private void AnimScaleDone()
        {
            _anim = null;
            var model = Model;
            if (model != null)
            {
                model.SetActive(!_lastHide);
                model.transform.localScale = Vector3.one;
            }
        }

        private void UpdatePosition()
        {
            var model = Model;
            if (model != null)
            {
                model.transform.localPosition = ViewPve.CellCenter2View(Position);
                model.transform.localRotation = _rotation;
            }
        }

        private static Vector3 ScaleDown(Vector3 startPos, Vector3 targetPos, float percent)
        {
            // The floor of 0.0001 keeps the scale above zero; percent 0.25 gives a scale of 0.75.
            var scale = Mathf.Max(0.0001f, 1 - percent);
            return new Vector3(scale, scale, scale);
        }

        private static Vector3 ScaleUp(Vector3 startPos, Vector3 targetPos, float percent)
        {
            // Grows from 0.0001 to full size; percent 0.4 gives a scale of 0.4.
            var scale = Mathf.Max(0.0001f, percent);
            return new Vector3(scale, scale, scale);
        }
    }
}
