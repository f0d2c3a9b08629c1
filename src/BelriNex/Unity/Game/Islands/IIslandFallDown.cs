/*
 * Island edge effects for each neighbour side: showing and counting falling parts, toggling a
 * death material, and moving four tree groups.
 */
using UnityEngine;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Islands
{
	public interface IIslandFallDown
	{
		void ShowFallDown(NeighbourSide side, bool full);
		int CountFallDown(NeighbourSide side);
		void SetDeathMaterial(bool toDeath);
		void MoveTrees(Transform treesLeft, Transform treesRight, Transform treesUp, Transform treesDown);
	}
}
