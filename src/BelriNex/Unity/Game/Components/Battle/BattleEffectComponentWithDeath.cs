/*
 * Ties a pooled effect's GameObject to a BattleObject. Update moves the model to the view position
 * of the object's model position. Setting Death to true once triggers any IRemovableModel on the
 * model. NeedDestroyContainer turns true once that animation reports RemoveDone, or at once if
 * there is none, and Destroy then tears down the auto-return effects and the pooled object.
 */
using Unity.Utils;
using static Unity.Utils.PoolManager;
using BelriNex.Model.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
    public class BattleEffectComponentWithDeath : IShowDeath, IComponent, IDestroyableComponent, IUpdatableComponent
    {
        private readonly BattleObject _obj;
        private PooledObject _pooledObj;
        private IRemovableModel _deathAnimation;

        private bool _death;

        public BattleEffectComponentWithDeath(BattleObject obj, PooledObject effect)
        {
            _obj = obj;
            _pooledObj = effect;
            _deathAnimation = Model.GetComponent<IRemovableModel>();
            // Places the model at the object's position when the component is built, before any
            // Update tick.
            Update();
        }

        public GameObject Model { get { return _pooledObj.Model; } }

        public bool Death
        {
            get { return _death; }
            set
            {
                // Acts only on the false-to-true change; setting false is ignored, so death cannot
                // be undone.
                if (value && !_death)
                {
                    _death = true;
                    AnimateDeath();
                }
            }
        }

        public virtual void PrepareForBattle()
        {
        }

        public bool NeedDestroyContainer
        {
            get { return _death && (_deathAnimation == null || _deathAnimation.RemoveDone); }
        }

        public void Update()
        {
            if (Model != null)
            {
                Model.transform.position = View.Model2View(_obj.Position);
            }
        }

        public void Destroy()
        {
            // Passing true also reaches inactive children, so disabled effects are destroyed too.
            foreach (var r in _pooledObj.Model.GetComponentsInChildren<IEffectWithAutoReturn>(true))
            {
                r.Destroy();
            }
            _pooledObj.Destroy();
            _deathAnimation = null;
        }

        protected virtual void AnimateDeath()
        {
            if (_deathAnimation != null)
            {
                _deathAnimation.DoRemove();
            }
        }
    }
}
