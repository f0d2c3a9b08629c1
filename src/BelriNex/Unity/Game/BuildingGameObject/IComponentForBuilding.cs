/*
 * Component contracts: a base that refreshes from the model, and a building variant that holds its
 * IBuilding and neighbour info.
 */
using Common.Geometry;
using BelriNex.Model.User;
using Unity.Utils;

namespace BelriNex.Unity.Game.BuildingGameObject
{
	public interface IComponentForCityObject : IComponent
	{
		void UpdateModel();
	}

	public interface IComponentForBuilding : IComponentForCityObject
	{
		IBuilding Building { get; set; }
		NeighborInfo Neighbors { get; set; }
	}
}
