/*
 * Moves a ship transform; Update may change the speed through ref and reports completion through
 * done.
 */
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
	internal interface IShipMover
	{
		void Start(Transform ship, float speed);
		bool Update(Transform ship, ref float speed, out bool done);
		void _DrawGizmos(Transform ship);
	}
}
