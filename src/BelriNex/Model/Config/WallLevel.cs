/*
 * Building level with no extra data; Accept dispatches to the visitor's WallLevel overload.
 */
namespace BelriNex.Model.Config {
    public class WallLevel : BuildingLevel
    {
  public override void Accept(IBuildingLevelVisitor visitor)
  {
    visitor.Visit(this);
  }
    }
}
