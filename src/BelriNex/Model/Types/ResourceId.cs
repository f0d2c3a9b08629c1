/*
 * Resource kinds: Gems is zero, followed by Gold, Steam and Spice.
 */
namespace BelriNex.Model.Types
{
	public enum ResourceId
	{
		Gems = 0,
		Gold,
		Steam,
		Spice,
	}
}
