/*
 * A quest-facing context: the PvE map and state, queries on quest and campaign level progress, and
 * artifact granting.
 */
namespace BelriNex.Model.Config
{
	public interface IQuestContext
	{
		IPveMap Map { get; }
		IPveContextBase PveContext { get; }

		bool IsComplete(int id);
		bool IsTaken(int id);
		bool IsCampaignLevelComplete(int id, int level);
		int State(int id);

		void AddArtifact(int artifact);
	}
}
