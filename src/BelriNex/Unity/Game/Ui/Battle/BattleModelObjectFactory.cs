/*
 * Builds the view-side component containers for battle model objects and sets up the shared battle
 * effect pool that they draw from. The constructor installs a new BattlePoolManager in Share.Pools
 * before it creates the unit factory, which needs that pool. StartBattle sizes and pre-renders the
 * pools and prepares existing objects. CreateContainer then sorts each BattleObject by runtime
 * type: bullets go to the bullet factory, units and spells go to BattleModelUnitFactory, and
 * buildings and obstacles are built here and registered with the NeighborsController. Explosions
 * are not objects; they are played as pooled effects through AddExplosion.
 */
using System;
using Common.Geometry;
using JetBrains.Annotations;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.Components.Ui;
using BelriNex.Unity.Game.Islands;
using Unity.GameEngine;
using Unity.Utils;
using static Unity.Utils.PoolManager;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Ui.Battle
{
    internal class BattleModelObjectFactory
    {
        /// <summary>
        /// Kept for turret and bullet components, which take the scene when they are built.
        /// </summary>
        private readonly BattleScene _scene;
        private readonly NeighborsController _neighborsController;
        /// <summary>
        /// Scene root; building models, island effects and the obstacles holder are parented under
        /// it.
        /// </summary>
        private readonly Transform _parent;
        private readonly Transform _obstaclesParent;
        private readonly BattleModelUnitFactory _units;

        /// <summary>
        /// Records whether PreparePool has already pre-rendered the battle pool since the last
        /// StartBattle.
        /// </summary>
        private bool _preRendered;


        public BattleModelObjectFactory(BattleScene scene, [NotNull] GameObject iconsLayer, NeighborsController neighborsController)
        {
            _scene = scene;
            _parent = scene.Root.transform;
            _obstaclesParent = new GameObject("Obstacles").transform;
            _obstaclesParent.SetParent(_parent, false);
            _neighborsController = neighborsController;

            var battleEffects = new GameObject("BattleEffects");
            battleEffects.transform.SetParent(scene.Root.transform, false);
            // This must be set before BattleModelUnitFactory is constructed, because that
            // constructor creates its shadow pool from Share.Pools.BattlePool.
            Share.Pools.BattlePool = new BattlePoolManager(battleEffects.transform, iconsLayer.transform);

            ConfigBulletsPos.Init();
            _units = new BattleModelUnitFactory(scene);
        }

        public void StartBattle(Model.Battle.Battle battle, [NotNull] Container<IComponent>[] objects)
        {
            _neighborsController.Update();

            // Cleared before any pooling happens, because BattleModelUnitFactory.UpdatePool adds
            // every prefab it instantiates to PreRenderEffects. The list then holds only what this
            // battle created.
            PreRenderEffects.Clear();
            Share.Pools.BattlePool.UpdatePoolSizeForBattle(battle.Config.Building, battle.Defender.Buildings, battle.Weapons);

            // Every IShowDestroyed component in every existing container is prepared before the
            // pools are pre-rendered.
            foreach (Container<IComponent> container in objects)
            {
                foreach (var obj in container.AllOf<IShowDestroyed>())
                    obj.PrepareForBattle();
            }
            _units.UpdatePool(battle.Weapons);

            PreRenderUtils.PrerenderAllPool(Share.Pools.BattlePool);
            // Reset after pre-rendering, so the next PreparePool call pre-renders once more.
            _preRendered = false;
        }

        /// <summary>
        /// Sizes the effect pool for the defender's buildings only, passing null for weapons. It
        /// pre-renders on the first call after StartBattle and only resizes on later calls.
        /// </summary>
        public void PreparePool(Model.Battle.Battle battle)
        {
            Share.Pools.BattlePool.UpdatePoolSizeForBattle(battle.Config.Building, battle.Defender.Buildings, null);
            if (!_preRendered)
            {
                _preRendered = true;
                PreRenderUtils.PrerenderAllPool(Share.Pools.BattlePool);
            }
        }

        public void Clear()
        {
            // Returns every pooled battle object, including unit models, effects and shadows, and
            // resets the shared unit target timer.
            Share.Pools.BattlePool.ReturnAllToPool();
            UnitTargetComponent.ClearTargetsTimer();
        }

        /// <summary>
        /// Type tests run in a fixed order and the first match wins. For anything unrecognised,
        /// including null, the method logs a warning and returns null.
        /// </summary>
        public Container<IComponent> CreateContainer(BattleObject obj)
        {
            var bullet = obj as Bullet;
            if (bullet != null)
                return BattleModelBulletsFactory.CreateContainerBullet(bullet, _scene);

            var unit = obj as BattleUnit;
            if (unit != null)
                return _units.CreateContainerBattleUnit(unit);

            var spell = obj as BattleSpell;
            if (spell != null)
                return _units.CreateContainerBattleSpell(spell);

            var building = obj as BattleBuilding;
            if (building != null)
                return CreateContainerBattleBuilding(building);

            var obstacle = obj as BattleObstacle;
            if (obstacle != null)
                return CreateContainerBattleObstacle(obstacle);

            var explosion = obj as Explosion;
            if (explosion != null)
                return CreateContainerExplosion(explosion);

            Debug.LogWarning("Unknown BattleObject=" + obj);
            return null;
        }

        /// <summary>
        /// Places a pooled explosion effect at the model position converted to view space. If
        /// GetExplosionModel gives no model, the method returns early and no sound plays.
        /// </summary>
        public void AddExplosion(BulletType bulletType, FVector position, FInt radius)
        {
            var model = GetExplosionModel(bulletType);
            if (model == null)
                return;

            model.transform.position = View.Model2View(position);
            
            var floatRadius = radius.ToFloat();
            // A radius of zero or less leaves every IRadiusEffect at its prefab size.
            if (floatRadius > 0)
            {
                var radiusEffects = model.GetComponents<IRadiusEffect>();
                foreach (var effect in radiusEffects)
                    effect.SetRadius(floatRadius, 0);
            }

            // The sound is looked up from the bullet type again and is skipped when it maps to
            // Effect.Undefined.
            var sound = bulletType.ExplosionEffect();
            if (sound != BattlePoolManager.Effect.Undefined)
                sound.Play();
        }

        private Container<IComponent> CreateContainerBattleBuilding(BattleBuilding building)
        {
            var result = new Container<IComponent>();
            ObjectComponent model;
            // The model component depends on the special type: TurretSungun and Trap each get
            // their own component, and every other building uses BuildingModelComponent.
            if (building.Description.SpecialType == SpecialBuilding.TurretSungun)
                model = result.Add(new TurretModelWithPrepareComponent(building));
            else if (building.Description.SpecialType == SpecialBuilding.Trap)
                model = result.Add(new TrapBattleModelComponent(building));
            else
                model = result.Add(new BuildingModelComponent(building, true, building.Battle.Pve));
            model.Root.transform.SetParent(_parent, false);

            // SyncDestroyedPercent receives the container under construction, so it can reach the
            // components added after it.
            result.Add(new SyncDestroyedPercent(building, result));

            // The Create factories may yield nothing, as the null check on islandEffect below
            // shows. CheckedAdd is used for their results, and the value it returns can be null.
            result.CheckedAdd(HitPointsComponent.Create(building, model.Root));
            result.CheckedAdd(TurretComponent.Create(_scene, building, model.Root));
            result.CheckedAdd(FallDownDestroyedBuildingComponent.Create(building, result));
            result.CheckedAdd(BuildingWorkingAnimaitonComponent.Create(building, model.Root));

            var islandEffect = result.CheckedAdd(IslandModelComponent.Create(building));
            if (islandEffect != null)
                islandEffect.Root.transform.SetParent(_parent, false);

            // Registered only once the container is complete, so the neighbors controller gets the
            // full set of components.
            _neighborsController.AddBuilding(building, result);
            return result;
        }

        private Container<IComponent> CreateContainerBattleObstacle(BattleObstacle obstacle)
        {
            var result = new Container<IComponent>();

            var model = result.Add(new ObstacleModelComponent(obstacle, obstacle.Description, true, obstacle.Battle.Pve));
            model.Root.transform.SetParent(_obstaclesParent, false);

            // The obstacle's rectangle is added as a static obstacle. Its container holds only the
            // model component.
            _neighborsController.AddStaticObstacle(obstacle.Rect());
            return result;
        }

        /// <summary>
        /// Explosions must go through AddExplosion. Reaching this method logs an error and yields
        /// no container.
        /// </summary>
        private Container<IComponent> CreateContainerExplosion(Explosion explosion)
        {
            Debug.LogError("Added explosion as object! " + explosion);
            return null;
        }

        private GameObject GetExplosionModel(BulletType bulletType)
        {
            // The trap bombs use a different GetEffect argument from the mortar. The types that
            // return null have no pooled explosion model, so AddExplosion does nothing for them.
            // Any unlisted type logs a warning and falls back to the generic Explosion effect.
            switch (bulletType)
            {
                case BulletType.TurretMortar:
                    return Share.Pools.BattlePool.GetEffect(bulletType.ExplosionEffect(), 8);
                case BulletType.TrapBomb:
                case BulletType.TrapBigBomb:
                case BulletType.TrapMomentoMore:
                    return Share.Pools.BattlePool.GetEffect(bulletType.ExplosionEffect(), 1);
                case BulletType.TrapAir:
                    return null;
                case BulletType.UnitHealer:
                    return null;
                case BulletType.UnitBomber:
                    return null;
                case BulletType.TurretSungun:
                    return null;
                default:
                    Debug.LogWarning("Create unknown explosion: " + bulletType);
                    return Share.Pools.BattlePool.GetEffect(BattlePoolManager.Effect.Explosion, 8);
            }
        }
    }
}
