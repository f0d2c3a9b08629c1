using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    /// <summary>
    /// The dock of the PvE ship; its level gives the ship's hold and rooms.
    /// </summary>
    public class ShipBuilding : Building
    {
        public ShipBuilding()
        {
        }

        public new ShipLevel LevelDescription
        {
            get { return (ShipLevel)base.LevelDescription; }
        }

        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
