/*
 * The contract for battle logic, driven by calls that carry an integer tick number.
 */
namespace BelriNex.Model.Battle
{
	public interface IBattleBehaviour
	{
		void Tick(int tick);
	}
}
