/*
 * Data for one achievement level: a Value, plus Gems and Exp amounts.
 */
namespace BelriNex.Model.Config
{
	public struct AchievementLevel
	{
		public int Value;
		public int Gems;
		public int Exp;
	}
}
