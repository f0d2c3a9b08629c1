/*
 * What ship path handling needs from the PvE world: cell lookup, the ship, revealed and explored
 * checks, marking cells explored, and path finding that fills a caller's list and returns success.
 * It also holds treasure, work and fight handlers that receive an event and an event list.
 */
using System.Collections;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using Vector=Common.Geometry.Vector;

namespace BelriNex.Model.Pve
{
	public interface IPvePathContext
	{
		MapCell this[Vector c] { get; }
		PveShip Ship { get; }

		bool Revealed(Vector c);
		bool Explored(Vector c);

		void SetExplored(Vector vector);
		bool FindPath(IList<Vector> result, Vector position, Vector hq);

		void ResetWork(int work);

		void Pickup(PveTreasure treasure, PveEvent evt, IList<PveEvent> events);
		void CompleteWork(int work, PveEvent evt, IList<PveEvent> events);
		void Fight(PveFight fight, PveEvent evt, IList<PveEvent> events);
	}
}
