/*
 * Casts one spell repeatedly on tower rectangles. It keeps a map from each target rectangle to the
 * hit points still to be dealt there. Each successful cast takes the spell's damage off the
 * current rectangle, and when that reaches zero the rectangle is dropped and another is picked.
 * The map is rebuilt from the towers once it empties, and when no target can be found Left is set
 * to 0, so the spawner reports Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Model.BattleBots.Spawners
{
    internal class SpellSpawner : Spawner
    {
        private static readonly List<SpecialBuilding> TargetPrioritiesHasAir = new List<SpecialBuilding>{
            SpecialBuilding.TurretAir,
            SpecialBuilding.TurretSniper,
            SpecialBuilding.TurretSungun,
            SpecialBuilding.TurretMortar,
        };
        private static readonly List<SpecialBuilding> TargetPrioritiesHasNoAir = new List<SpecialBuilding>{
            SpecialBuilding.TurretSungun,
            SpecialBuilding.TurretMortar,
            SpecialBuilding.TurretSniper,
        };


        private readonly SpellInfo _spell;
        /// <summary>
        /// Target rectangles mapped to the hit points still to be dealt there, seeded from each
        /// tower's HitPoints.
        /// </summary>
        private Dictionary<FRect, int> _spawnRects;
        private FRect _spawnRect;

        internal SpellSpawner(FightInfo fightInfo, SpawnController spawnController, SpellInfo spellInfo, int left)
            : base(fightInfo, spawnController, left)
        {
            _spell = spellInfo;
            PickSpawnRect();
        }

        /// <summary>
        /// Rebuilds the map only when it is missing or empty. Otherwise it takes whichever key the
        /// dictionary enumerates first as the next target.
        /// </summary>
        private void PickSpawnRect()
        {
            if (_spawnRects == null || _spawnRects.Count == 0)
            {
                var towers = new List<IBuildingInfo>(FightInfo.Towers.Buildings);
                _spawnRects = FirstPriorityTargets(towers, FightInfo.TotalSpellDamage);
                DebugLog.Log.Info("priorityTargets: {0}", _spawnRects.Select(e => e.Key.ToString()).ToArray());
            }

            if (_spawnRects.Count == 0)
            {
                // Having no tower to target ends the spawner.
                Left = 0;
            }
            else
            {
                _spawnRect = _spawnRects.First().Key;
            }
        }

        private Dictionary<FRect, int> FirstPriorityTargets(List<IBuildingInfo> towers, int totalSpellDamage)
        {
            var firstPriorityLeaderBuilding = SpecialBuilding.Hq;
            int firstPriorityLeaderIndex = -1;
            bool alreadyFoundKilled = false;

            List<SpecialBuilding> targetPriorities = FightInfo.AtackerHasAir
                ? TargetPrioritiesHasAir
                : TargetPrioritiesHasNoAir;

            for (int i = 0; i < towers.Count; i++)
            {
                SpecialBuilding cur = towers[i].Building;
                int index = targetPriorities.IndexOf(cur);
                bool killed = towers[i].HitPoints <= totalSpellDamage;
                if (firstPriorityLeaderBuilding == SpecialBuilding.Hq ||
                    (index >= 0 && index < firstPriorityLeaderIndex && (killed || !alreadyFoundKilled)))
                {
                    firstPriorityLeaderBuilding = cur;
                    firstPriorityLeaderIndex = index;
                    alreadyFoundKilled = killed;
                }
            }

            // The three dictionaries act as priority tiers, and the first non-empty tier is
            // returned. With an air attacker the tiers are air turrets the total spell damage can
            // kill, then killable snipers, then any tower that deals air damage.
            var airTop = new Dictionary<FRect, int>();
            var atckTop = new Dictionary<FRect, int>();
            var other = new Dictionary<FRect, int>();

            if (FightInfo.AtackerHasAir)
            {
                foreach (IBuildingInfo t in towers)
                {
                    // Every building in Towers must be a TowerInfo, or the cast throws
                    // InvalidCastException.
                    var tower = (TowerInfo) t;
                    if (tower.Building == SpecialBuilding.TurretAir && tower.HitPoints <= totalSpellDamage)
                        airTop[tower.Rect] = tower.HitPoints;
                    else if (tower.Building == SpecialBuilding.TurretSniper && tower.HitPoints <= totalSpellDamage)
                        atckTop[tower.Rect] = tower.HitPoints;
                    else if ((tower.DamageBits & DamageBits.Air) != 0)
                        other[tower.Rect] = tower.HitPoints;
                }

                if (airTop.Count > 0)
                    return airTop;
                if (atckTop.Count > 0)
                    return atckTop;
                if (other.Count > 0)
                    return other;
            }

            // Reached with all three tiers still empty: either the attacker has no air or no tower
            // matched above. The tiers here are killable sunguns, then killable mortars, then
            // every remaining tower.
            foreach (IBuildingInfo t in towers)
            {
                var tower = (TowerInfo) t;
                if (tower.Building == SpecialBuilding.TurretSungun && tower.HitPoints <= totalSpellDamage)
                    airTop[tower.Rect] = tower.HitPoints;
                else if (tower.Building == SpecialBuilding.TurretMortar && tower.HitPoints <= totalSpellDamage)
                    atckTop[tower.Rect] = tower.HitPoints;
                else
                    other[tower.Rect] = tower.HitPoints;
            }
            if (airTop.Count > 0)
                return airTop;
            if (atckTop.Count > 0)
                return atckTop;
            return other;
        }

        private void OptimizeSpawnRects(Dictionary<FRect, int> rects, List<TowerInfo> towers)
        {
        }

        /// <summary>
        /// Picks a random point inside the current rectangle, working on raw fixed-point values for
        /// each axis.
        /// </summary>
        private FVector SpawnPoint()
        {
            var x = FInt.FromRaw(RandomUtils.Next(FightInfo.Random, _spawnRect.X1.RawValue, _spawnRect.X2.RawValue));
            var y = FInt.FromRaw(RandomUtils.Next(FightInfo.Random, _spawnRect.Y1.RawValue, _spawnRect.Y2.RawValue));
            return new FVector(x, y);
        }

        protected override bool Spawn()
        {
            FVector pos = SpawnPoint();
            DebugLog.Log.Info("rect {0}, minSize {1}, spellRad {2}, point {3}",
                _spawnRect.ToString(),
                _spawnRect.Size.Min()/2,
                _spell.Radius,
                pos);

            var res = _spell.Spawn(pos);
            if (res == BattleActionResult.Ok)
            {
                --Left;

                SpawnController.OnSpawnSpell(pos, _spell);

                // For example, a 300 HP rectangle hit for 120 per cast drops to 180, then 60, then
                // -60, and is removed after the third cast.
                _spawnRects[_spawnRect] -= _spell.Damage;
                if (_spawnRects[_spawnRect] <= 0)
                {
                    _spawnRects.Remove(_spawnRect);
                    PickSpawnRect();
                }

                return true;
            }

            DebugLog.Log.Debug("spawn spell {0} failed, code {1}", _spell.DescId, res);
            return false;
        }

        /// <summary>
        /// Casts at most one spell per call, whenever the controller allows a spell.
        /// </summary>
        public override void Update()
        {
            if (SpawnController.CanSpawnSpell)
            {
                Spawn();
            }
        }

        /// <summary>
        /// A spell attack is needed whenever at least one tower exists.
        /// </summary>
        public static bool AttackSpellRequired(FightInfo fightInfo)
        {
            return fightInfo.Towers.BuildingsNum > 0;
        }
    }
}
