/*
 * A visitor with one overload for each of the 23 quest condition and action types, so a caller
 * handles each kind by overload resolution instead of casts. Action types such as
 * PutTreasureAction or GiveShieldAction sit beside the conditions, so every implementer must
 * handle both. A new type needs an overload here, and every existing implementer then fails to
 * compile until it adds one.
 */
namespace BelriNex.Model.Config
{
	public interface IQuestConditionVisitor
	{
		void Visit(CompleteQuestCondition condition);
		void Visit(CompleteCampaignLevelCondition condition);
		void Visit(PutTreasureAction condition);
		void Visit(TakeTreasureCondition condition);
		void Visit(SpawnMonsterAction condition);
		void Visit(KillMonsterCondition condition);
		void Visit(TapCloseCondition condition);
		void Visit(StayCondition condition);
		void Visit(KillCountCondition condition);
		void Visit(QuestTakenCondition condition);
		void Visit(WorkCondition condition);
		void Visit(MakeArmyCondition condition);
		void Visit(BuildCondition condition);
		void Visit(SetNameCondition condition);
		void Visit(GiveUnitsAction condition);
		void Visit(RevealCondition condition);
		void Visit(GiveShieldAction condition);
		void Visit(PvpAttackCondition condition);
		void Visit(RemoveFlyerCondition condition);
		void Visit(GenerateFlyerAction condition);
		void Visit(SinkUnitsCondition condition);
		void Visit(SailingCondition condition);
		void Visit(NeverCondition condition);
	}
}
