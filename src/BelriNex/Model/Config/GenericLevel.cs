/*
 * A building level with no extra data; Accept routes it to the visitor's GenericLevel overload.
 */
namespace BelriNex.Model.Config
{
	public class GenericLevel : BuildingLevel
	{
		public override void Accept(IBuildingLevelVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
