/*
 * Internal struct of three int arrays, each null until it is assigned.
 */
namespace BelriNex.Model.BattleBots
{
    internal struct UnitPriorities
    {
        public int[] AllUnits;
        public int[] DefenceAttackersPriority;
        public int[] ResourceAttackersPriority;
    }
}
