/*
 * Creates one instance of the effect prefab under layer. On each Update it shows the effect while
 * the building's BoostStop is later than its Now and moves the effect onto the model. The
 * constructor calls Update once, so the effect starts in the right state. Destroy removes the
 * instance, and later Updates do nothing.
 */
using BelriNex.Model.User;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// The boost effect on a boostable building: shown at the building's model while its boost
    /// lasts and hidden after, so a later boost shows it again.
    /// </summary>
    public class BuildingBoostEffectComponent : IComponent, IUpdatableComponent, IDestroyableComponent
    {
        private readonly Building _building;
        private readonly IBoostable _boostable;
        private readonly GameObject _model;
        private GameObject _effect;

        public BuildingBoostEffectComponent(Building building, GameObject model, Transform layer, GameObject effectPrefab)
        {
            _building = building;
            // A building that is not IBoostable leaves this null, so its effect stays hidden.
            _boostable = building as IBoostable;
            _model = model;
            if (effectPrefab != null)
            {
                _effect = Object.Instantiate(effectPrefab);
                _effect.transform.SetParent(layer, false);
            }
            Update();
        }

        public void Update()
        {
            if (_effect == null)
            {
                return;
            }
            var boosted = _boostable != null && _boostable.BoostStop > _building.Now;
            // SetActive is called only when the shown state actually changes.
            if (_effect.activeSelf != boosted)
            {
                _effect.SetActive(boosted);
            }
            if (boosted && _model != null)
            {
                _effect.transform.position = _model.transform.position;
            }
        }

        public void Destroy()
        {
            if (_effect != null)
            {
                Object.Destroy(_effect);
            }
            _effect = null;
        }
    }
}
