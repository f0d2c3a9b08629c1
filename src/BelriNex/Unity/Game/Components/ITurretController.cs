/*
 * Aims a turret at a fixed initial point or at a position read from a Func, with speed scaling.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public interface ITurretController
	{
		void InitTarget(Vector3 targetPos);
		void SetTarget(Func<Vector3> targetCoordinate);
		void OnTargetChanged();
		
		void ScaleSpeed(float scale);
		bool Rotating { get; }
	}
}
