/*
 * An internal component ticked without a tick number, unlike IBattleBehaviour.
 */
using Unity.Utils;

namespace BelriNex.Unity.Game.Components
{
	internal interface ITickComponent : IComponent
	{
		void Tick();
	}
}
