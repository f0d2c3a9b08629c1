/*
 * A mostly read-only view of a battle unit: its description and level, previous and current
 * position, target point, and a waypoint list with an integer current index.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
	public interface IUnit
	{
		UnitDescription Description { get; }
		int Level { get; }

		// Not copying
		FVector PrevPosition { get; }
		FVector Position { get; set; }
		FVector TargetPoint { get; }
		List<FVector> WayPoints { get; }
		int CurrentWayPoint { get; }
		bool NearTarget { get; }
	}
}
