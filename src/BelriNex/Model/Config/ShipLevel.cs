/*
 * Building level with Hold, Room and ClanRoom values; Accept dispatches to the visitor's ShipLevel
 * overload.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public class ShipLevel : BuildingLevel
    {
        public int Hold;
        public int Room;
        public int ClanRoom;

  public override void Accept(IBuildingLevelVisitor visitor)
  {
    visitor.Visit(this);
  }
    }
}
