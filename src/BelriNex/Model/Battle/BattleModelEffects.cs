/*
 * Flags enum of battle effects, where zero means no effect is set.
 */
namespace BelriNex.Model.Battle
{
    using System;

    [Flags]
    public enum BattleModelEffects
    {
        BabyDragonRage = 1,
    }
}
