/*
 * One overload for each PvE event payload: fight result, picked treasure, completed work, quest
 * complete, quest taken.
 */
namespace BelriNex.Model.Pve
{
	public interface IPveEventContentVisitor
	{
		void Visit(PveFightResult evt);
		void Visit(PvePickedTreasure evt);
		void Visit(PveWorkComplete evt);
		void Visit(QuestComplete evt);
		void Visit(QuestTaken evt);
	}
}
