/*
 * Building kind whose visitor dispatch calls the visitor's overload taking a BuilderBuilding.
 */
namespace BelriNex.Model.User
{
	public class BuilderBuilding : Building
	{
		public override void Accept(IBuildingVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
