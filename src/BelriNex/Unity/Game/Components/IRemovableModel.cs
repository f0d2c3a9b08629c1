/*
 * Starts removal with DoRemove; RemoveDone reports when it has finished.
 */
using System;
using Common.Geometry;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Components
{
	public interface IRemovableModel
	{
		void DoRemove();
		bool RemoveDone { get; }
	}
}
