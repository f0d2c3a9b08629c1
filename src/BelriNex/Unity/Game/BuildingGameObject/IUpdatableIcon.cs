/*
 * An icon component that can be refreshed on demand.
 */
using Unity.Utils;

namespace BelriNex.Unity.Game.BuildingGameObject
{
	public interface IUpdatableIcon : IComponent
	{
		void UpdateNow();
	}
}
