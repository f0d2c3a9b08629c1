/*
 * Creates the display containers for battle units and spells, using models kept in per-weapon
 * queues under a hidden UnitsPool object. UpdatePool fills each queue ahead of a battle, with one
 * queue per packed key of weapon type, level and description id. GetFromPool takes a model from
 * its queue, or instantiates one with a warning when the queue is empty. The unit and spell
 * builders then wrap the model in components that depend on the description id, and add hit
 * points, shadow, radius and launch-sound handling.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.Components.Ui;
using Unity.GameEngine;
using Unity.Utils;
using static Unity.Utils.PoolManager;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Ui.Battle
{
    internal class BattleModelUnitFactory
    {
        private readonly BattleScene _scene;
        private readonly Transform _parent;
        private readonly Transform _poolTransform;
        private readonly Transform _shadowsLayer;
        private readonly PoolOne _shadowPool;
        /// <summary>
        /// Pooled models keyed by GetId. Each queue holds inactive instances of one prefab.
        /// </summary>
        private readonly Dictionary<int, Queue<GameObject>> _weapons;

        public BattleModelUnitFactory(BattleScene scene)
        {
            _scene = scene;
            _parent = scene.Root.transform;
            _weapons = new Dictionary<int, Queue<GameObject>>();

            var unitsPool = new GameObject("UnitsPool");
            _poolTransform = unitsPool.transform;
            _poolTransform.SetParent(_parent, false);
            // The pool root is deactivated, so instances parented under it stay hidden until they
            // are moved elsewhere.
            unitsPool.SetActive(false);

            _shadowsLayer = (new GameObject("Shadows")).transform;
            _shadowsLayer.SetParent(_parent, false);
            // Shadows are pooled under their own layer through the shared battle pool, which the
            // object factory must have created first.
            _shadowPool = Share.Pools.BattlePool.CreatePool(Share.PrefabLinks.UnitLinks.UnitShadowDefPrefab, 8, _shadowsLayer);
        }

        public Container<IComponent> CreateContainerBattleUnit(BattleUnit unit)
        {
            // The graphics config controls only the size of the hit-points bar and whether a
            // circle shadow is added.
            var config = ConfigGraphics.GetUnitConfig(unit.Description.Name, unit.Level);
            var model = GetFromPool(WeaponType.Unit, unit.Description.Id, unit.Level);

            var result = new Container<IComponent>();
            ObjectComponent shooterModel;
            // Description ids 5, 4 and 8 get the dedicated bomber, thief and healer shooters.
            // Every other id uses BattleUnitShoterComponent.
            switch (unit.Description.Id)
            {
                case 5:
                    shooterModel = new UnitShoterBomber(unit, model);
                    break;
                case 4:
                    shooterModel = new UnitShoterThief(unit, model);
                    break;
                case 8:
                    shooterModel = new UnitShoterHealer(unit, model);
                    break;
                default:
                    shooterModel = new BattleUnitShoterComponent(unit, model);
                    break;
            }
            var shooter = result.Add(shooterModel);
            shooter.Root.transform.SetParent(_parent, false);

            IComponent position;
            // A separate choice by id: 3 uses the giant movement component, 1 uses the melee one,
            // and everything else uses the default.
            switch (unit.Description.Id)
            {
                case 3:
                    position = new UnitGiantPositionAndRotationComponent(_scene, shooter.Root, unit);
                    break;
                case 1:
                    position = new UnitMeleePositionAndRotationComponent(_scene, shooter.Root, unit);
                    break;
                default:
                    position = new UnitPositionAndRotationComponent(_scene, shooter.Root, unit);
                    break;
            }
            result.Add(position);
            
            // BiggerHpBar is passed as 1f when set and 0f otherwise.
            result.Add(new HitPointsComponent(unit, shooter.Root, Share.Pools.BattlePool.GetPooledObject(BattlePoolManager.Effect.UnitHitPointsBar, 8), config.BiggerHpBar ? 1f : 0f));
            if (_shadowsLayer != null && config.CircleShadow)
                result.Add(new ObjectShadowComponent(shooter.Root.transform, _shadowPool.GetPooledObject(16)));


            return result;
        }

        public Container<IComponent> CreateContainerBattleSpell(BattleSpell spell)
        {
            var result = new Container<IComponent>();

            var model = GetFromPool(WeaponType.Spell, spell.Description.Id, spell.Level);
            var modelComponent = result.Add(new BattleObjectComponentWithDeath(spell, model));
            modelComponent.Root.transform.SetParent(_parent, false);

            // A positive description radius is pushed to every IRadiusEffect on the spell model.
            // Zero or less keeps the prefab's size.
            var floatRadius = spell.Description.Radius.ToFloat();
            if (floatRadius > 0)
            {
                var radiusEffects = modelComponent.Model.GetComponents<IRadiusEffect>();
                foreach (var effect in radiusEffects)
                    effect.SetRadius(floatRadius, 0);
            }

            // The sound takes both the description id and this spell instance's Id.
            Share.SoundManager.PlaySpellLaunchSound(spell.Description.Id, spell.Id);
            return result;
        }

        /// <summary>
        /// Tops up each queue to the weapon's Count and never removes extras. If two entries share
        /// a key, the queue ends at the larger count, not the sum. For example, counts 3 then 5
        /// leave 5 models.
        /// </summary>
        public void UpdatePool(BattleWeapon[] weapons)
        {
            foreach (BattleWeapon weapon in weapons)
            {
                Queue<GameObject> queue;
                int id = GetId(weapon.Type, weapon.DescriptionId, weapon.Level);
                if (!_weapons.TryGetValue(id, out queue))
                {
                    queue = new Queue<GameObject>();
                    _weapons.Add(id, queue);
                }
                while (queue.Count < weapon.Count)
                    queue.Enqueue(CreateUnitModelForPool(weapon.Type, weapon.DescriptionId, weapon.Level));
            }
        }

        private GameObject GetFromPool(WeaponType type, int descriptionId, int level)
        {
            int id = GetId(type, descriptionId, level);
            GameObject result;
            Queue<GameObject> queue;
            _weapons.TryGetValue(id, out queue);

            // A missing or empty queue still gives a model: a fresh instance is made, and a
            // warning notes that the pool was too small.
            if ((queue == null) || (queue.Count == 0))
            {
                Debug.LogWarningFormat("Empty pool for {0} descriptionId={1} level={2}", type, descriptionId, level);
                result = CreateUnitModelForPool(type, descriptionId, level);
            }
            else
            {
                result = queue.Dequeue();
            }
            // The local transform is reset so a reused instance does not keep the position,
            // rotation or scale it had before it was pooled.
            var transform = result.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            return result;
        }

        /// <summary>
        /// Only Unit and Spell are valid; any other type throws ArgumentOutOfRangeException.
        /// </summary>
        private GameObject CreateUnitModelForPool(WeaponType type, int descriptionId, int level)
        {
            GameObject link;
            switch (type)
            {
                case WeaponType.Unit:
                    link = Share.PrefabLinks.UnitLinks.GetUnit(descriptionId, level);
                    break;
                case WeaponType.Spell:
                    link = Share.PrefabLinks.UnitLinks.GetSpell(descriptionId, level);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Each prefab that is instantiated is recorded for pre-rendering, including the
            // fallback instances made during a battle.
            PreRenderEffects.AddPrefab(link);

            GameObject result = Object.Instantiate(link);
            result.transform.SetParent(_poolTransform, false);
            return result;
        }

        /// <summary>
        /// Shift binds tighter than OR, so type occupies bits 0 to 7, level bits 8 to 15 and
        /// descriptionId bits 16 and up. For example, a type value of 1, level 3 and id 5 give 1 |
        /// 768 | 327680 = 328449. Keys stay distinct only while type and level each fit in 8 bits.
        /// </summary>
        private static int GetId(WeaponType type, int descriptionId, int level)
        {
            return ((int)type | level << 8) | descriptionId << 16;
        }
    }
}
