/*
 * Holds a battle's time, summary and damage as one [Dto] value. Cancel builds a value whose
 * Summary is null and whose Damage is left at its default.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net
{
    [Dto]
    public struct BattleResult
    {
        public DateTime When;
        public BattleSummary Summary;
        public BattleDamage Damage;

        public static BattleResult Cancel()
        {
            // The parameterless form uses DateTime.MinValue as the time.
            return Cancel(DateTime.MinValue);
        }

        public static BattleResult Cancel(DateTime when)
        {
            var self = new BattleResult();
            self.Summary = null;
            self.When = when;
            return self;
        }

        public override string ToString()
        {
            return string.Format("{{When: {0}, Summary: {1}, Damage: {2}}}",
                When,
                Summary,
                Damage);
        }
    }
}
