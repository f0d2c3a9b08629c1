/*
 * Computes a progress figure, Max and Current, for a quest's complete condition by visiting it.
 * Set records the quest id and lets the condition dispatch to its Visit overload. Count-style
 * conditions (kill count, army, build, PvP attacks, flyers removed) fill in the target and the
 * current count from the quest context, and every other condition resets both to zero. The values
 * stay until the next visit, so one instance can be reused for quest after quest.
 */
using System.Diagnostics.CodeAnalysis;

using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class ProgressConditionVisitor : IQuestConditionVisitor {
		readonly IQuestContext _context;
		int _quest;

		public ProgressConditionVisitor(IQuestContext context) {
			_context = context;
		}

		public int Max { get; private set; }
		public int Current { get; private set; }

		/// <summary>
		/// The quest id must be stored before Accept, because the kill-count overload reads
		/// per-quest state by that id; returning this allows reads such as visitor.Set(q).Current.
		/// </summary>
		public ProgressConditionVisitor Set(Quest quest) {
			_quest = quest.Id;
			quest.CompleteCondition.Accept(this);
			return this;
		}

		void Zero() {
			Max = 0;
			Current = 0;
		}

		public void Visit(CompleteQuestCondition condition) {
			Zero();
		}

		public void Visit(CompleteCampaignLevelCondition condition) {
			Zero();
		}

		public void Visit(PutTreasureAction condition) {
			Zero();
		}

		public void Visit(TakeTreasureCondition condition) {
			Zero();
		}

		public void Visit(SpawnMonsterAction condition) {
			Zero();
		}

		public void Visit(KillMonsterCondition condition) {
			Zero();
		}

		public void Visit(TapCloseCondition condition) {
			Zero();
		}

		public void Visit(StayCondition condition) {
			Zero();
		}

		/// <summary>
		/// The current kill count comes from the state the context keeps for this quest id, not
		/// from a global counter.
		/// </summary>
		public void Visit(KillCountCondition condition) {
			Max = condition.Count;
			Current = _context.State(_quest);
		}

		public void Visit(QuestTakenCondition condition) {
			Zero();
		}

		public void Visit(WorkCondition condition) {
			Zero();
		}

		/// <summary>
		/// Army progress is measured against the condition's Weight, with CountArmy(false)
		/// supplying the current figure.
		/// </summary>
		public void Visit(MakeArmyCondition condition) {
			Max = condition.Weight;
			Current = _context.PveContext.CountArmy(false);
		}

		/// <summary>
		/// Counts only buildings that match the condition's descriptions at its level.
		/// </summary>
		public void Visit(BuildCondition condition) {
			Max = condition.Count;
			Current = _context.PveContext.CountBuilding(condition.Descriptions, condition.Level);
		}

		public void Visit(SetNameCondition condition) {
			Zero();
		}

		public void Visit(GiveUnitsAction condition) {
			Zero();
		}

		public void Visit(RevealCondition condition) {
			Zero();
		}

		public void Visit(GiveShieldAction condition) {
			Zero();
		}

		public void Visit(PvpAttackCondition condition) {
			Max = condition.Count;
			Current = _context.PveContext.PvpAttacks;
		}

		public void Visit(RemoveFlyerCondition condition) {
			Max = condition.Count;
			Current = _context.PveContext.FlyersRemoved(false);
		}

		public void Visit(GenerateFlyerAction condition) {
			Zero();
		}

		public void Visit(SinkUnitsCondition condition) {
			Zero();
		}

		public void Visit(SailingCondition condition) {
			Zero();
		}

		public void Visit(NeverCondition condition) {
			Zero();
		}
	}
}
