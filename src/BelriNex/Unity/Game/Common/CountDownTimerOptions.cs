/*
 * Formats for a countdown timer, with MinSec at zero.
 */
namespace BelriNex.Unity.Game.Common
{
	public enum CountDownTimerOptions
	{
		MinSec = 0,
		TwoLeading = 1,
		Detailed = 2
	}
}
