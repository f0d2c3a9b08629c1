/*
 * Updates a city object's surroundings; neighbour info is optional and defaults to null.
 */
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject
{
	public interface IBuildingEnvironment
	{
		void UpdateEnvironment(ICityObject building, NeighborInfo neighbors = null);
	}
}
