/*
 * Adds a destruction percent and a drop-down of neighbours by side to the death display.
 */
using UnityEngine;
using Unity.Utils;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Components
{
	public interface IShowDestroyed: IShowDeath
	{
		void SetDestroyedPercent(int percent);
		void NeighborDropDown(NeighbourSide side);
	}
}
