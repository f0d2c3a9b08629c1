/*
 * Sets a particle system's shape radius from the outer radius and ignores the inner one. With a
 * positive DefaultRadius it scales the shape radius captured on the first call; otherwise it uses
 * the outer radius directly.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class DamageRadiusScaleShapeRadius : MonoBehaviour
	{
		public float DefaultRadius;
		public ParticleSystem TargetParticleSystem;
		private float _startRadius;

		public void SetRadius(float radiusOuter, float radiusInner)
		{
			float radius;
			if (DefaultRadius > 0f)
			{
				if (_startRadius <= 0f)
					_startRadius = TargetParticleSystem.shape.radius;

				// Example: a start radius of 0.5, DefaultRadius 2 and outer radius 6 give 1.5.
				radius = _startRadius * radiusOuter / DefaultRadius;
			}
			else
			{
				radius = radiusOuter;
			}
			// ShapeModule is a struct that points at the live system, so setting radius on this
			// copy changes the particle system.
			ParticleSystem.ShapeModule m = TargetParticleSystem.shape;
			m.radius = radius;
		}
	}
}
