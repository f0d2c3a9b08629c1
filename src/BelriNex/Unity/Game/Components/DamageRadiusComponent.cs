/*
 * Shows a tower's inner and outer damage ranges as ring prefabs under a "DamageRadius" GameObject
 * placed at the building's view position. Create returns a component only when the building's
 * current level is a TowerLevel. The constructor builds the root and calls UpdateModel, which
 * takes square roots of the level's range values. It recreates the rings only when either radius
 * moves by 0.1 or more. The inner ring uses one fixed prefab, while the outer ring uses the
 * configured prefab whose native radius is closest, scaled to fit.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Islands;
using Unity.Utils;
using UnityEngine;
using TowerLevel = BelriNex.Model.Config.TowerLevel;

namespace BelriNex.Unity.Game.Components
{
	public class DamageRadiusComponent : IComponentForCityObject
	{
		public DamageRadiusComponent(IBuilding building, Transform parent)
		{
			Building = building;
			Root = new GameObject("DamageRadius");
			Root.transform.SetParent(parent, false);

			UpdateModel();
		}
		#region IComponentForbuilding

		public IBuilding Building { get; set; }
		public NeighborInfo Neighbors { get; set; }

		public static DamageRadiusComponent Create(IBuilding building, Transform parent)
		{
			if (building != null && building.Description != null)
			{
				BuildingLevel level = building.Description.Level(building.Level);
				if (level is TowerLevel)
				{
					return new DamageRadiusComponent(building, parent);
				}
			}
			return null;
		}

		public void UpdateModel()
		{
			if (Building == null || Root == null)
				return;

			Root.transform.position = View.Model2View(Building.Position);

			float radiusInner = 0f, radiusOuter = 0f;
			BuildingLevel level = Building.Description.Level(Building.Level);
			if (level is TowerLevel)
			{
				// Example: a ModelSRange of 25 gives an outer radius of 5.
				radiusInner = Mathf.Sqrt(((TowerLevel)level).ModelSMinRange.ToFloat());
				radiusOuter = Mathf.Sqrt(((TowerLevel)level).ModelSRange.ToFloat());
			}
			// Non-tower levels or a zero outer range return here and leave any existing rings
			// untouched.
			if (radiusOuter <= 0f)
				return;

			// The last radii start at 0, so radii both under 0.1 on the first call create no
			// rings.
			if (Mathf.Abs(_lastRadiusInner - radiusInner) < 0.1f
				&& Mathf.Abs(_lastRadiusOuter - radiusOuter) < 0.1f)
			{
				return;
			}
			_lastRadiusInner = radiusInner;
			_lastRadiusOuter = radiusOuter;

			if (_modelInner != null)
			{
				Object.Destroy(_modelInner);
				_modelInner = null;
			}
			if (radiusInner > 0f)
			{
				BuildingLinks.DamageRadius r = Share.PrefabLinks.Buildings.DamageRadiusInner;
				_modelInner = CreateModel(r, radiusInner);
			}

			if (_modelOuter != null)
			{
				Object.Destroy(_modelOuter);
				_modelOuter = null;
			}
			if (radiusOuter > 0f)
			{
				BuildingLinks.DamageRadius r = FindNearestPrefab(radiusOuter);
				_modelOuter = CreateModel(r, radiusOuter);
			}
		}

		public void Destroy()
		{
			Object.Destroy(Root);
		}

		#endregion

		private GameObject CreateModel(BuildingLinks.DamageRadius r, float radiusInner)
		{
			const float DefYPos = 0.1f;

			// Example: a target radius of 6 with a prefab built for 4 gives a uniform scale of
			// 1.5.
			float scale = radiusInner / r.Radius;
			GameObject go = Object.Instantiate(r.Prefab);
			go.transform.SetParent(Root.transform, false);
			go.transform.localPosition = new Vector3(0f, DefYPos, 0f);
			go.transform.localScale = new Vector3(scale, scale, scale);
			return go;
		}

		/// <summary>
		/// Linear search for the smallest absolute difference; on ties the earliest entry wins.
		/// </summary>
		private BuildingLinks.DamageRadius FindNearestPrefab(float radius)
		{
			float minDiff = float.MaxValue;
			BuildingLinks.DamageRadius min = null;
			foreach (BuildingLinks.DamageRadius t in Share.PrefabLinks.Buildings.DamageRadiusOuter)
			{
				float diff = Mathf.Abs(t.Radius - radius);
				if (diff < minDiff)
				{
					minDiff = diff;
					min = t;
				}
			}
			return min;
		}

		private float _lastRadiusInner;
		private float _lastRadiusOuter;

		public readonly GameObject Root;
		private GameObject _modelInner;
		private GameObject _modelOuter;
	}
}
