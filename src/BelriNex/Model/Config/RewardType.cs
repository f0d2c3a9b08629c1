/*
 * Reward categories, with Ship at zero and Delayed at three.
 */
namespace BelriNex.Model.Config
{
	public enum RewardType
	{
		Ship,
		Base,
		Fake,
		Delayed
	}
}
