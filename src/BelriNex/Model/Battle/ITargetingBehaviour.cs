/*
 * Exposes the live battle object that a behaviour targets.
 */
namespace BelriNex.Model.Battle
{
	public interface ITargetingBehaviour
	{
		LiveBattleObject Target { get; }
	}
}
