/*
 * Targeting logic for a building that holds clan defenders. The constructor totals the clan
 * defenders and merges the damage kinds of every non-healer type with a positive count. Aiming
 * then considers only attacker units whose received-damage bits overlap those kinds, while damage
 * applies to all attacker units. Range is a fixed squared-distance check, and the behaviour does
 * nothing per tick.
 */
namespace BelriNex.Model.Battle
{
    using System.Collections.Generic;
    using System.Linq;
    using global::Common.Geometry;
    using Model.Config;
    using Model.Types;

    internal class ClanBunkerBehaviour : TargetingBehaviour
    {
        private readonly BattleBuilding _building;
        private int _clanDefendersLeft;
        private int _last;
        private DamageBits _damageBits;

        public ClanBunkerBehaviour(BattleBuilding building) : base(building, default(ShooterDescription))
        {
            _building = building;
            // Total count summed across all clan defender entries.
            _clanDefendersLeft = _building.Battle.ClanDefenders.Sum(w => w.Count);
            UpdateDamageBits();
        }
        
        private void UpdateDamageBits()
        {
            var battle = _building.Battle;
            var config = battle.Config;
            var clanDefenders = battle.ClanDefenders;
            for(var i = 0; i < clanDefenders.Length; ++i)
            {
                var desc = config.Unit[clanDefenders[i].DescriptionId];
                if (clanDefenders[i].Count > 0 && !desc.IsHealer())
                {
                    // Uses each type's level-1 shooter description, so the defenders' own level
                    // does not change which targets are eligible.
                    _damageBits |= desc.Level(1).ShooterDesc.DamageBits;
                }
            }
        }

        protected override int PickupDistance(LiveBattleObject victim, FInt sdist)
        {
            // Candidates are ranked by sdist's raw value alone, with no other weighting.
            return sdist.RawValue;
        }

        public override IEnumerable<LiveBattleObject> AimTargets()
        {
            foreach(var unit in _building.Battle.Objs.IterateAttackerUnits())
            {
                if ((_damageBits & unit.Description.ReceiveDamageBits) != 0)
                {
                    yield return unit;
                }
            }
        }

        public override IEnumerable<LiveBattleObject> DamageTargets()
        {
            return _building.Battle.Objs.IterateAttackerUnits().Cast<LiveBattleObject>();
        }

        public override bool TargetInRange(LiveBattleObject target)
        {
            var dd = target.Position.SDistanceTo256(_building.Position);
            return dd <= 9437184;
        }

        protected override FInt PickupRange()
        {
            return new FInt(12);
        }

        public override void Tick(int tick)
        {
        }
    }
}
