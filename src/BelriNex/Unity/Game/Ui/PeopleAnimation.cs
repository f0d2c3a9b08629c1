/*
 * Keeps a pool of human figures whose size follows a city's building count, and grows or trims it
 * as that count changes. RebuildPeople computes the target size, destroys and drops surplus
 * containers or creates new ones, then resets every human and refills _people from the containers
 * in order. Each container holds a prefab object parented under the layer and a HumanComponent
 * given that object, this instance and a shared radius. SelectBuilding rebuilds the navigation map
 * only when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;
using Unity.GameEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui
{
	public class PeopleAnimation
	{
		/// <summary>
		/// Multiplier on the non-wall building count; for example, 10 buildings give (int)(10 *
		/// 1.3) = 13 people.
		/// </summary>
		private const float PopulationCoef = 1.3f;

		private readonly FInt _peopleRadius = (FInt)0.05f;

		private readonly Transform _parentLayer;

		private readonly List<Container<IComponent>> _peopleContainers = new List<Container<IComponent>>();

		private readonly List<HumanComponent> _people = new List<HumanComponent>();

		/// <summary>
		/// Scratch list that GetAllOf fills for each surplus container so its components can be
		/// destroyed.
		/// </summary>
		private readonly List<IDestroyableComponent> _tmpDestroyable = new List<IDestroyableComponent>();

		private City _city;

		private int _defenderBuildingsNum;
		
		public PeopleAnimation(Transform layer, SceneBase scene)
		{
			NavigationMap = null;
			_parentLayer = null;
			Scene = null;
			_city = null;
			_defenderBuildingsNum = 0;
		}

		internal SceneBase Scene { get; private set; }

		public CityNavigationMap NavigationMap { get; private set; }

		private static BuildingConfig BuildingConfig
		{
			get { return Share.ConfigCity.Building; }
		}

		public void Init(City city)
		{
		}

		public void Init(BelriNex.Model.Battle.Battle battle)
		{
		}

		private void RebuildPeople(bool initOnTownhallCluster)
		{
			// With no city the target is _defenderBuildingsNum as is, with no coefficient applied.
			var needCount = _city != null ? (int) (_city.Buildings.Count(b => b.Description.SpecialType != SpecialBuilding.Wall)* PopulationCoef) : _defenderBuildingsNum;

			if (needCount < _peopleContainers.Count)
			{
				for (var i = needCount; i < _peopleContainers.Count; i++)
				{
					_peopleContainers[i].GetAllOf(_tmpDestroyable);
					for (var j = 0; j < _tmpDestroyable.Count; j++)
					{
						_tmpDestroyable[j].Destroy();
					}
				}
				// Surplus entries leave the list only after their components are destroyed, so the
				// loop's indexes from needCount on stay valid.
				_peopleContainers.RemoveRange(needCount, _peopleContainers.Count - needCount);
				ReinitAllPeople();
			}
			else
			{
				// Newly added containers are reset later along with the old ones when _people is
				// rebuilt.
				ReinitAllPeople();
				while (_peopleContainers.Count < needCount)
				{
					_peopleContainers.Add(CreateContainer(initOnTownhallCluster));
				}
			}

			_people.Clear();
			foreach (var human in _peopleContainers)
			{
				var h = human.Get<HumanComponent>();
				h.Reset();
				_people.Add(h);
			}
		}

		private void ReinitAllPeople()
		{
			foreach (var human in _people)
				if (human != null) human.Reset();
		}

		private Container<IComponent> CreateContainer(bool initOnTownhallCluster)
		{
			var humanPrefab = Share.PrefabLinks.Creatures.GetHumanPrefab();

			var container = new Container<IComponent>();
			var human = container.Add(new ObjectComponent("Human", humanPrefab));
			// Passing false keeps the prefab's local transform under the layer instead of its
			// world position.
			human.Root.transform.SetParent(_parentLayer, false);

			container.Add(new HumanComponent(human.Root, this, _peopleRadius, initOnTownhallCluster));

			return container;
		}

		#region Public

		public void Update()
		{
		}

		public void SelectBuilding(Building building)
		{
			if (NavigationMap != null)
				NavigationMap.BuildMap();
		}

		public void StartFlighting()
		{
		}
		#endregion Public
	}
}
