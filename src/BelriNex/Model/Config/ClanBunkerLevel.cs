/*
 * Clan bunker level that holds a unit capacity and per-resource capacities and is visited through
 * Accept.
 */
namespace BelriNex.Model.Config
{
    public class ClanBunkerLevel : BuildingLevel
    {
        public int UnitCapacity;
        public ResourceCapacity[] Capacities;

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
