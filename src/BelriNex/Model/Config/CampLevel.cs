/*
 * Camp level that adds a capacity and dispatches itself to visitors through Accept.
 */
namespace BelriNex.Model.Config
{
    public class CampLevel : BuildingLevel
    {
        public int Capacity;

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
