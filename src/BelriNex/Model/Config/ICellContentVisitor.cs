/*
 * A visitor with one overload for each PvE cell content kind: campaign, fight, mine, treasure,
 * work and NPC.
 */
namespace BelriNex.Model.Config
{
	public interface ICellContentVisitor
	{
		void Visit(PveCampaign campaign);
		void Visit(PveFight fight);
		void Visit(PveMine mine);
		void Visit(PveTreasure treasure);
		void Visit(PveWork work);
		void Visit(PveNpc npc);
	}
}
