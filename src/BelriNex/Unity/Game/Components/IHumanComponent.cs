/*
 * A component that takes a model Building to select, and a StartFlighting command.
 */
using Common.Geometry;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public interface IHumanComponent : IComponent
	{
		void SelectBuilding(BelriNex.Model.User.Building building);
		void StartFlighting();
	}
}
