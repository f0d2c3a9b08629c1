/*
 * Receives a building's new BuildingFill stage.
 */
using UnityEngine;
using Common.Geometry;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject
{
	public interface IBuildingChangeFill
	{
		void SetFill(BuildingFill fill);
	}
}
