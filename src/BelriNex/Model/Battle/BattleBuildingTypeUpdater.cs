/*
 * Maps each building-level class to the battle object type it acts as, using the visitor pattern:
 * BattleBuilding calls Accept on its level and reads Result afterwards. Storages and mines become
 * resource buildings, towers, traps and walls get their own types, and every other level counts as
 * generic.
 */
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
  class BattleBuildingTypeUpdater : IBuildingLevelVisitor
  {
    public BattleObjectType Result;

    public void Visit(GenericLevel level) {Result = BattleObjectType.BldGeneric;}
    public void Visit(TowerLevel level) {Result = BattleObjectType.BldTower;}
    public void Visit(ProducerLevel level) {Result = BattleObjectType.BldGeneric;}
    public void Visit(StorageLevel level) {Result = BattleObjectType.BldResource;}
    public void Visit(MineLevel level) {Result = BattleObjectType.BldResource;}
    public void Visit(TrapLevel level) {Result = BattleObjectType.BldTrap;}
    public void Visit(WallLevel level) {Result = BattleObjectType.BldWall;}
    public void Visit(BuilderLevel level) {Result = BattleObjectType.BldGeneric;}
    public void Visit(LaboratoryLevel level) {Result = BattleObjectType.BldGeneric;}
    public void Visit(CampLevel level) {Result = BattleObjectType.BldGeneric;}
    public void Visit(ClanBunkerLevel level) {Result = BattleObjectType.BldGeneric;}
    public void Visit(ShipLevel level) {Result = BattleObjectType.BldGeneric;}
  }
}
