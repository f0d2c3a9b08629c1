/*
 * A visitor over building level types, with one Visit overload for each of the twelve concrete
 * level classes, so a caller picks the handler by overload resolution instead of type checks. A
 * new level class needs an overload here and in every implementer.
 */
namespace BelriNex.Model.Config
{
	public interface IBuildingLevelVisitor
	{
		void Visit(GenericLevel level);
		void Visit(TowerLevel level);
		void Visit(ProducerLevel level);
		void Visit(StorageLevel level);
		void Visit(MineLevel level);
		void Visit(TrapLevel level);
		void Visit(WallLevel level);
		void Visit(BuilderLevel level);
		void Visit(LaboratoryLevel level);
		void Visit(CampLevel level);
		void Visit(ClanBunkerLevel level);
		void Visit(ShipLevel level);
	}
}
