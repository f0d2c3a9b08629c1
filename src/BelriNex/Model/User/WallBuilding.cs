/*
 * A building whose Fill always reads as empty and throws NotSupportedException when set, and which
 * passes itself to the visitor as a WallBuilding.
 */
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public class WallBuilding : Building
    {
        public WallBuilding()
        {
        }

        public override BuildingFill Fill
        {
            get { return BuildingFill.Empty; }
            set { throw new System.NotSupportedException(); }
        }

        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
