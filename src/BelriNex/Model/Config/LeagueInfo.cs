/*
 * Plain data for a league: a name, Min and Max bounds and a reward, with a readable ToString.
 */
namespace BelriNex.Model.Config
{
	public struct LeagueInfo
	{
		public string Name;
		public int Min;
		public int Max;
		public int Reward;

		public override string ToString()
		{
			return string.Format("{{Name: {0}, Min: {1}, Max: {2}, Reward: {3}}}", Name, Min, Max, Reward);
		}
	}
}
