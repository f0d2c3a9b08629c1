/*
 * Scales either the listed Targets or its own transform uniformly so a mesh authored for
 * DefaultRadius matches the requested outer radius. The first SetRadius call records each
 * transform's starting X scale as the baseline. Every call multiplies that baseline by radiusOuter
 * / DefaultRadius; the inner radius is ignored.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class DamageRadiusScaleMesh : MonoBehaviour, IRadiusEffect
	{
		public Transform[] Targets;
		public float DefaultRadius = 1.0f;
		private float[] _defScales;

		public void SetRadius(float radiusOuter, float radiusInner)
		{
			if (_defScales == null)
			{
				if (Targets == null || Targets.Length == 0)
				{
					_defScales = new[] { gameObject.transform.localScale.x };
				}
				else
				{
					int n = Targets.Length;
					_defScales = new float[n];
					for (int i = 0; i < n; i++)
					{
						_defScales[i] = Targets[i].localScale.x;
					}
				}
			}

			// Example: a baseline of 2, DefaultRadius 1 and outer radius 3 give a scale of 6. A
			// ratio of zero or below leaves the scales unchanged.
			float s = radiusOuter / DefaultRadius;
			if (s > 0f)
			{
				if (Targets == null || Targets.Length == 0)
				{
					float sc = _defScales[0] * s;
					gameObject.transform.localScale = new Vector3(sc, sc, sc);
				}
				else
				{
					for (int i = 0; i < Targets.Length; i++)
					{
						float sc = _defScales[i] * s;
						Targets[i].localScale = new Vector3(sc, sc, sc);
					}
				}
			}
		}
	}
}
