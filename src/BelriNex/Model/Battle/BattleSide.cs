/*
 * Says which side of a battle an object is on; None is zero.
 */
namespace BelriNex.Model.Battle
{
	public enum BattleSide
	{
		None = 0,
		Defender,
		Attacker
	}
}
