/*
 * Extension methods on unit configs choose which battle objects a unit aims at, reading
 * PrimaryTarget as a bitmask indexed by object type. When the pack holds none of the primary
 * types, fixed fallback masks are iterated instead. Damage targets depend on side: healers get
 * their own side's units, others the opposing side.
 */
using System.Collections.Generic;
using BelriNex.Model.Config;
using System.Linq;

namespace BelriNex.Model.Battle
{
    public static class UnitBehaviourUtils
    {
        public static bool IsTarget(this UnitDescription unit, BattleObject b)
        {
            // Bit n of PrimaryTarget marks type n; for example, Type 3 tests bit value 8.
            return ((1 << (int)b.Type) & unit.PrimaryTarget) != 0;
        }

        // determine preferable targets
        public static IEnumerable<BattleObject> TargetBuildings(this UnitDescription unit, Battle battle)
        {
            BattleObjectsPack pack = battle.Objs;
            const int buldings = 112;
            // Falls back to the fixed mask only when no primary-type object exists.
            if (pack.HasAny(unit.PrimaryTarget))
            {
                return pack.IterateTypes(unit.PrimaryTarget);
            }

            return pack.IterateTypes(buldings);
        }

        public static IEnumerable<LiveBattleObject> DamageTargets(this UnitDescription unit, Battle battle,
                                                                  BattleSide side)
        {
            if (side == BattleSide.Attacker)
            {
                if (unit.IsHealer())
                {
                    return battle.Objs.IterateAttackerUnits().Cast<LiveBattleObject>();
                }
                return battle.Objs.IterateDefenders();
            }
            if (unit.IsHealer())
            {
                return battle.Objs.IterateDefenderUnits().Cast<LiveBattleObject>();
            }
            return battle.Objs.IterateAttackerUnits().Cast<LiveBattleObject>();
        }

        public static IEnumerable<IBattleCityObject> Walls(this UnitDescription unit, Battle battle)
        {
            // Air units get an empty sequence, so nothing blocks them.
            if (unit.IsAir())
            {
                return Enumerable.Empty<IBattleCityObject>();
            }
            BattleObjectsPack pack = battle.Objs;
			const int buildingTargetMask = 632;

			const int targetBuilding = 520;
			if (pack.HasAny(unit.PrimaryTarget))
			{
                // (P ^ M) & M equals M & ~P, keeping the mask's types that the unit does not
                // already target.
                return pack.IterateTypes((unit.PrimaryTarget ^ buildingTargetMask) & buildingTargetMask).Cast<IBattleCityObject>();
			}

            return pack.IterateTypes(targetBuilding).Cast<IBattleCityObject>();
        }
    }
}
