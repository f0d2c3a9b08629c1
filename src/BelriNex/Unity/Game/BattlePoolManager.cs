/*
 * Pools battle effects and icons per Effect value on top of the PoolManager base class. Pools live
 * in _cache: the three icon pools are built up front on the icons layer and four frequent effects
 * are created with size 8. Every other pool is created on first request from the prefab that
 * GetPool picks out of the battle prefab links. Before a battle, UpdatePoolSizeForBattle estimates
 * how many of each effect the defenders and attackers may need, sums them in _effectsInc and
 * resizes the matching pools. Callers then take instances through GetEffect or GetPooledObject,
 * which create a missing pool on demand.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Audio;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class BattlePoolManager : global::Unity.Utils.PoolManager
    {
        /// <summary>
        /// Also serves as the key for explosion sounds in the audio extension methods.
        /// </summary>
        public enum Effect
        {
            Undefined,
            UnitHitPointsBar,
            BuildingHitPointsBar,
            UnitTargetIcon,
            BulletTurret,
            BulletTurretMortar,
            BulletTurretAir,
            BulletTurretSungun,
            BulletTurretSniper,
            BulletUnitArcher,
            BulletUnitThief,
            BulletUnitAir,
            BulletUnitBazooka,
            BulletUnitHealer1,
            BulletUnitHealer2,
            BulletUnitHealer3,
            BulletUnitDragon,
            BulletHit,
            BulletSniperHit,
            Explosion,
            ExplosionBarrel,
            ExplosionUnitArcher,
            ExplosionUnitBazooka,
            ExplosionSungun,
            TrapBombExplosion,
            TrapBigBombExplosion,
            TrapAirExplosion,
            TrapAir3Explosion,
            TrapAirDirectExplosion,
            TrapMomentoMoreExplosion,
            UnitTheftGold,
            UnitTheftSteam,
            IslansDustFalling,
            GoldCollecting,
            SteamCollecting,
        }

        /// <summary>
        /// One pool per effect; nothing in this class removes an entry, so a pool is reused by
        /// every later call.
        /// </summary>
        private readonly Dictionary<Effect, PoolOne> _cache;
        /// <summary>
        /// Scratch totals for UpdatePoolSizeForBattle, cleared at the start of each call.
        /// </summary>
        private readonly Dictionary<Effect, int> _effectsInc;

        public BattlePoolManager(Transform effectLayer, Transform iconsLayer)
            : base(effectLayer)
        {
            // Icon pools get explicit sizes on iconsLayer here; GetPool has no case for them, so
            // they must already be in the cache before any lookup.
            _cache = new Dictionary<Effect, PoolOne>
            {
                {Effect.UnitHitPointsBar, CreatePool(Share.PrefabLinks.UnitHitPointsBarPrefab, 32, iconsLayer)},
                {Effect.BuildingHitPointsBar, CreatePool(Share.PrefabLinks.BuildingHitPointsBarPrefab, 32, iconsLayer)},
                {Effect.UnitTargetIcon, CreatePool(Share.PrefabLinks.UnitTargetIconPrefab, 8, iconsLayer)},
            };
            _effectsInc = new Dictionary<Effect, int>();
            // Creates these four pools with 8 as their initial size; GetPool uses the size only
            // when it creates a pool.
            GetPool(Effect.IslansDustFalling, 8);
            GetPool(Effect.Explosion, 8);
            GetPool(Effect.GoldCollecting, 8);
            GetPool(Effect.SteamCollecting, 8);
        }

        public void UpdatePoolSizeForBattle(BuildingConfig buildingConfig, DefenderBuilding[] defenders, BattleWeapon[] attackers)
        {
            // One building bar per defender and, when attackers are known, one unit bar per
            // attacker entry; defenders must not be null.
            SetPoolSize(Effect.BuildingHitPointsBar, defenders.Length);
            if (attackers != null)
            {
                SetPoolSize(Effect.UnitHitPointsBar, attackers.Length);
            }
            // Cleared so totals from a previous battle do not add to this one.
            _effectsInc.Clear();
            // Each defender adds fixed counts of projectile and impact effects by its special
            // type, and other building types add nothing. Shared pools accumulate: two TurretAir
            // defenders plus an Airship entry with Count 3 give ExplosionBarrel 2 + 2 + 6 = 10.
            foreach (DefenderBuilding defender in defenders)
            {
                BuildingDescription description = buildingConfig[defender.DescriptionId];
                switch (description.SpecialType)
                {
                    case SpecialBuilding.TurretCannon:
                        AddEffect(Effect.BulletTurret, 2);
                        AddEffect(Effect.BulletHit, 2);
                        break;
                    case SpecialBuilding.TurretMortar:
                        AddEffect(Effect.BulletTurretMortar, 2);
                        AddEffect(Effect.Explosion, 2);
                        break;
                    case SpecialBuilding.TurretSungun:
                        AddEffect(Effect.BulletTurretSungun, 2);
                        AddEffect(Effect.ExplosionSungun, 2);
                        break;
                    case SpecialBuilding.TurretSniper:
                        AddEffect(Effect.BulletTurretSniper, 2);
                        AddEffect(Effect.BulletSniperHit, 2);
                        break;
                    case SpecialBuilding.TurretAir:
                        AddEffect(Effect.BulletTurretAir, 4);
                        AddEffect(Effect.ExplosionBarrel, 2);
                        break;
                    case SpecialBuilding.Trap:
                        // Traps pick their explosion from the bullet type of their level
                        // description, which the cast requires to be a TrapLevel.
                        AddTrapEffectByBulletType(((TrapLevel) description.Level(defender.Level)).ShooterDesc.BulletType, defender.Level);
                        break;
                }
            }
            if (attackers != null)
            {
                foreach (BattleWeapon attacker in attackers)
                {
                    if (attacker.Type == WeaponType.Unit)
                    {
                        switch (attacker.DescriptionId)
                        {
                            case UnitTypes.LeatherArcher:
                                // Counts scale with the attacker's Count: a LeatherArcher entry
                                // with Count 3 asks for 6 bullets and 6 explosions.
                                AddEffect(Effect.BulletUnitArcher, 2*attacker.Count);
                                AddEffect(Effect.ExplosionUnitArcher, 2 * attacker.Count);
                                break;
                            case UnitTypes.Thief:
                                AddEffect(Effect.BulletUnitThief, 2 * attacker.Count);
                                AddEffect(Effect.BulletHit, 2 * attacker.Count);
                                AddEffect(Effect.UnitTheftGold, 3 * attacker.Count);
                                AddEffect(Effect.UnitTheftSteam, 3 * attacker.Count);
                                break;
                            case UnitTypes.Airship:
                                AddEffect(Effect.BulletUnitAir, 2 * attacker.Count);
                                AddEffect(Effect.ExplosionBarrel, 2 * attacker.Count);
                                break;
                            case UnitTypes.Bazooka:
                                AddEffect(Effect.BulletUnitBazooka, 2 * attacker.Count);
                                AddEffect(Effect.ExplosionUnitBazooka, 2 * attacker.Count);
                                break;
                            // Healers add one of each of the three healer bullet variants per
                            // unit.
                            case UnitTypes.Healer:
                                AddEffect(Effect.BulletUnitHealer1, attacker.Count);
                                AddEffect(Effect.BulletUnitHealer2, attacker.Count);
                                AddEffect(Effect.BulletUnitHealer3, attacker.Count);
                                break;
                            case UnitTypes.Dragon:
                                AddEffect(Effect.BulletUnitDragon, 2 * attacker.Count);
                                AddEffect(Effect.ExplosionBarrel, 2 * attacker.Count);
                                break;
                        }
                    }
                    else if (attacker.Type == WeaponType.Spell)
                    {
                        // Spells only feed the shared Explosion pool. Shell adds one per cast and
                        // Aoe three, so Aoe with Count 2 adds 6; Medkit needs no pooled effect.
                        switch (attacker.DescriptionId)
                        {
                            case SpellTypes.Shell:
                                AddEffect(Effect.Explosion, attacker.Count);
                                break;
                            case SpellTypes.Medkit:
                                break;
                            case SpellTypes.Aoe:
                                AddEffect(Effect.Explosion, attacker.Count * 3);
                                break;
                        }
                    }
                }
            }
            // Only effects that received an estimate are resized; other pools keep their current
            // size, and a missing pool is created at the estimated size.
            foreach (KeyValuePair<Effect, int> pair in _effectsInc)
            {
                SetPoolSize(pair.Key, pair.Value);
            }
        }

        public GameObject GetEffect(Effect effect, int icreasePoolIfEmpty = 0)
        {
            // The same number is the creation size if the pool has to be built and is also passed
            // on to GetFromPool.
            return GetPool(effect, icreasePoolIfEmpty).GetFromPool(icreasePoolIfEmpty);
        }

        public PooledObject GetPooledObject(Effect effect, int icreasePoolIfEmpty)
        {
            return GetPool(effect, icreasePoolIfEmpty).GetPooledObject(icreasePoolIfEmpty);
        }
        
        /// <summary>
        /// Returns the cached pool or builds one: the prefab is chosen by effect, and the new pool
        /// is created with poolSizeIfEmpty as its size and then cached, so later calls ignore the
        /// size argument.
        /// </summary>
        public PoolOne GetPool(Effect effect, int poolSizeIfEmpty)
        {
            PoolOne pool;
            if (_cache.ContainsKey(effect))
            {
                pool = _cache[effect];
            }
            else
            {
                // Only effects not yet cached reach this lookup; Undefined, and the icon effects
                // if their pools were missing, fall to the default branch and throw.
                PrefabBattleLinks battle = Share.PrefabLinks.BattleEffects;
                GameObject prefab;
                switch (effect)
                {
                    case Effect.IslansDustFalling:
                        prefab = battle.IslansDustFallingPrefab;
                        break;
                    case Effect.GoldCollecting:
                        prefab = battle.GetResourceCollectEffect(ResourceId.Gold);
                        break;
                    case Effect.SteamCollecting:
                        prefab = battle.GetResourceCollectEffect(ResourceId.Steam);
                        break;


                    case Effect.BulletTurret:
                        prefab = battle.BulletTurretPrefab;
                        break;
                    case Effect.BulletTurretMortar:
                        prefab = battle.BulletTurretMortarPrefab;
                        break;
                    case Effect.BulletTurretAir:
                        prefab = battle.BulletTurretAirPrefab;
                        break;
                    case Effect.BulletTurretSungun:
                        prefab = battle.BulletTurretSungunPrefab;
                        break;
                    case Effect.BulletTurretSniper:
                        prefab = battle.BulletTurretSniperPrefab;
                        break;
                    case Effect.BulletSniperHit:
                        prefab = battle.BulletHitSniperPrefab;
                        break;
                    case Effect.BulletUnitArcher:
                        prefab = battle.BulletUnitArcherPrefab;
                        break;
                    case Effect.BulletUnitThief:
                        prefab = battle.BulletUnitThiefPrefab;
                        break;
                    case Effect.BulletUnitAir:
                        prefab = battle.BulletUnitAirPrefab;
                        break;
                    case Effect.BulletUnitBazooka:
                        prefab = battle.BulletUnitBazookaPrefab;
                        break;
                    case Effect.BulletUnitHealer1:
                        // The three healer variants index the prefab array directly, so it must
                        // hold at least three entries.
                        prefab = battle.BulletUnitHealerPrefab[0];
                        break;
                    case Effect.BulletUnitHealer2:
                        prefab = battle.BulletUnitHealerPrefab[1];
                        break;
                    case Effect.BulletUnitHealer3:
                        prefab = battle.BulletUnitHealerPrefab[2];
                        break;
                    case Effect.BulletUnitDragon:
                        prefab = battle.BulletUnitDragonPrefab;
                        break;
                    case Effect.BulletHit:
                        prefab = battle.BulletHit;
                        break;
                    case Effect.Explosion:
                        prefab = battle.ExplosionPrefab;
                        break;
                    case Effect.ExplosionBarrel:
                        prefab = battle.ExplosionBarrelPrefab;
                        break;
                    case Effect.ExplosionUnitArcher:
                        prefab = battle.ExplosionArcherPrefab;
                        break;
                    case Effect.ExplosionUnitBazooka:
                        prefab = battle.ExplosionBazookaPrefab;
                        break;
                    case Effect.ExplosionSungun:
                        prefab = battle.ExplosionSungunPrefab;
                        break;

                    case Effect.TrapBombExplosion:
                        prefab = battle.TrapBombExplosionPrefab;
                        break;
                    case Effect.TrapBigBombExplosion:
                        prefab = battle.TrapBigBombExplosionPrefab;
                        break;
                    case Effect.TrapAirExplosion:
                        prefab = battle.TrapAirExplosionPrefab;
                        break;
                    case Effect.TrapAir3Explosion:
                        prefab = battle.TrapAir3ExplosionPrefab;
                        break;
                    case Effect.TrapAirDirectExplosion:
                        prefab = battle.TrapAirDirectExplosionPrefab;
                        break;
                    case Effect.TrapMomentoMoreExplosion:
                        prefab = battle.TrapMomentoMoreExplosionPrefab;
                        break;

                    case Effect.UnitTheftGold:
                        prefab = battle.UnitTheftGoldPrefab;
                        break;
                    case Effect.UnitTheftSteam:
                        prefab = battle.UnitTheftSteamPrefab;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("effect", effect, null);
                }
                // Uses the two-argument CreatePool, unlike the icon pools, which pass iconsLayer.
                pool = CreatePool(prefab, poolSizeIfEmpty);
                _cache[effect] = pool;
            }
            return pool;
        }

        private void AddEffect(Effect effect, int count)
        {
            int is1;
            // Adds to the existing total for the effect or starts a new one.
            if (_effectsInc.TryGetValue(effect, out is1))
            {
                _effectsInc[effect] = is1 + count;
            }
            else
            {
                _effectsInc.Add(effect, count);
            }
        }

        private void AddTrapEffectByBulletType(BulletType bulletType, int level)
        {
            switch (bulletType)
            {
                case BulletType.TrapBomb:
                    AddEffect(Effect.TrapBombExplosion, 1);
                    break;
                case BulletType.TrapBigBomb:
                    AddEffect(Effect.TrapBigBombExplosion, 1);
                    break;
                case BulletType.TrapAir:
                    // Air traps switch prefab at level 3: level 2 gives TrapAirExplosion, and
                    // level 3 and above give TrapAir3Explosion. Bullet types not listed add
                    // nothing.
                    AddEffect(level >= 3 ? Effect.TrapAir3Explosion : Effect.TrapAirExplosion, 1);
                    break;
                case BulletType.TrapAirDirect:
                    AddEffect(Effect.TrapAirDirectExplosion, 1);
                    break;
                case BulletType.TrapMomentoMore:
                    AddEffect(Effect.TrapMomentoMoreExplosion, 1);
                    break;
            }
        }

        private void SetPoolSize(Effect effect, int poolSize)
        {
            // GetPool creates a missing pool with this size before SetPoolSize applies it.
            PoolOne pool = GetPool(effect, poolSize);
            pool.SetPoolSize(poolSize);
        }
    }
}
