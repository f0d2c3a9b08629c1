/*
 * Keeps a pool of villager containers under one transform layer, built from the human prefab or,
 * in PvE, the robot prefab. Init counts the non-wall buildings and calls RebuildPeople, which
 * works out the population, trims or grows the container list, and refills the cached
 * HumanComponent list. Update, SelectBuilding and StartFlighting all act on that cached list. An
 * HD change rebuilds with the flags from the last rebuild unless flighting has started.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;
using System.Linq;
using Unity.Utils;

namespace BelriNex.Unity.Game.UserScenes
{
	public class PeopleAnimation
	{
		public static readonly Vector2  DelayRange          = new Vector2(-2f, 3f);
		public static readonly Vector2  DelayInBuildingRange = new Vector2(2f, 10f);
		public static readonly Vector2  SpeedRange          = new Vector2(0.35f, 0.45f);  
		public static readonly Vector2  FlightingSpeedRange = new Vector2(2.4f, 2.6f);
		public readonly FInt            PeopleRadius = 0.15f;

		private readonly Transform                    _parentLayer;

		private readonly List<Container<IComponent>>  _peopleContainers = new List<Container<IComponent>>();
		private readonly List<HumanComponent>         _people           = new List<HumanComponent>();
		private readonly List<IDestroyableComponent>  _tmpDestroyable   = new List<IDestroyableComponent>();
		
		internal IUserScene                           Scene { get; private set; }

		private static BuildingConfig BuildingConfig { get { return Share.ConfigCity.Building; } }

		public bool                                   Flighting { get; private set; }
		public bool                                   CanFlight { get; private set; }
		public float                                  PeopleNumCoef { get; private set; }

		//-----------------------------------------------------------------------------------

		private const float            PopulationCoef = 0.8f;
		public const float             MoveInsideBuildingProbability = 0.8f;
		public const float             PathWithJumpsProbability = 0.2f;
		public const float             MaxHeightOverWallCoef = 1.25f;
		public const float             HumanY = 0.1f;

		private int                    _buildingsNum;
		private bool                   _prevScenePve;

		public float                   LastSmokeAnimStartTime;
		//-----------------------------------------------------------------------------------

		private bool                  _initedOnTownhallCluster;

//-----------------------------------------------------------------------------------

		public PeopleAnimation(Transform layer, IUserScene scene)
		{
			_parentLayer   = layer;
			Scene          = scene;

			// The handler reuses the flags stored by the last RebuildPeople, so an HD toggle
			// before any Init rebuilds with both flags false.
			HdManager.HdChanged += OnHdChanged;
		}

		private void OnHdChanged(bool hd, bool manual)
		{
			// Once flighting has started, the pool is left untouched so the flying humans are not
			// reset. Only the next RebuildPeople clears the flag.
			if (Flighting)
				return;

			RebuildPeople(_initedOnTownhallCluster, _prevScenePve);
		}
		
	    public void Init(City city)
		{
			// Walls are excluded from the count that GetPopulation scales.
			_buildingsNum = city.Buildings.Count(b => b.Description.SpecialType != SpecialBuilding.Wall);
			RebuildPeople(false, false);
		}

	    public void Init (Battle battle)
	    {
			_buildingsNum = battle.Defender.Buildings.Count (b => BuildingConfig [b.DescriptionId].SpecialType != SpecialBuilding.Wall);
			RebuildPeople(true, battle.Pve);
	    }

		public void Clear()
		{
			for (var i = 0; i < _peopleContainers.Count; i++)
			{
				_peopleContainers[i].GetAllOf(_tmpDestroyable);
				for (var j = 0; j < _tmpDestroyable.Count; j++)
				{
					_tmpDestroyable[j].Destroy();
				}
			}
			_peopleContainers.Clear();
	        _people.Clear();
		}

	    private int GetPopulation(bool initOnTownhallCluster)
	    {
		    int population;
		    // In cluster mode the headquarters cluster size from the scene's navigation map gives
		    // the population. Without a scene it falls back to the building count.
		    if (initOnTownhallCluster && Scene != null)
		    {
			    population = Scene.NavigationMap.HqClusterSize();
		    }
		    else
		    {
			    // For example, 12 non-wall buildings give (int)(12 * 0.8) = 9. That stays 9 with
			    // HD and drops to 5 without it.
			    population = (int) (_buildingsNum*PopulationCoef);
		    }
		    population = Mathf.Min(population, HdManager.Hd ? 20 : 5);
		    return population;
	    }

	    internal void RebuildPeople(bool initOnTownhallCluster, bool pve)
	    {
			var population = GetPopulation(initOnTownhallCluster);

			Flighting    = false;
			CanFlight    = initOnTownhallCluster;

		    HumanComponent.ResetIds();
            
		    // The PvE flag decides between the human and robot prefabs, so a change destroys every
		    // container and the pool is regrown from empty.
		    if (_prevScenePve != pve)
		    {
			    Clear();
				ReinitAllPeople();
		    }

			// When shrinking, containers from index population onward are destroyed. For example,
			// 8 containers and a population of 5 destroy indices 5 to 7 and RemoveRange(5, 3).
			if (population < _peopleContainers.Count)
			{
				for (var i = population; i < _peopleContainers.Count; i++)
				{
					_peopleContainers[i].GetAllOf(_tmpDestroyable);
					for (var j = 0; j < _tmpDestroyable.Count; j++)
					{
						_tmpDestroyable[j].Destroy();
					}
				}
				_peopleContainers.RemoveRange(population, _peopleContainers.Count - population);
                ReinitAllPeople();
			}
			else {
				// Reset reaches only humans already in the cached list, before any new containers
				// are created.
				ReinitAllPeople();
				// Growth stops at the first missing prefab, so the pool can end up smaller than
				// the population.
				while (_peopleContainers.Count < population)
				{
					var container = CreateContainer(initOnTownhallCluster, pve);
					if (container != null)
						_peopleContainers.Add(container);
					else
						break;
				}
			}

		    // The cached list is rebuilt from the containers so it matches after trimming or
		    // growth. Containers without a HumanComponent are skipped.
		    _people.Clear();
		    foreach (var container in _peopleContainers)
		    {
			    var human = container.Get<HumanComponent>();
			    if (human != null)
			    {
				    _people.Add(human);
			    }
		    }
		    _prevScenePve               = pve;
		    LastSmokeAnimStartTime      = 0f;
		    
			// The natural log of count + 1 gives 0 for no people, about 1.79 for 5 and about 3.04
			// for 20.
			PeopleNumCoef = Mathf.Log (_people.Count + 1);
		    _initedOnTownhallCluster = initOnTownhallCluster;
	    }

	    private void ReinitAllPeople ()
	    {
		    foreach (var human in _people) {
			    if (human != null)
				    human.Reset (false);
            }
	    }

	    Container<IComponent> CreateContainer(bool initOnTownhallCluster, bool pve)
	    {
		    var viewPrefab = !pve ? Share.PrefabLinks.Creatures.GetHumanPrefab() : Share.PrefabLinks.Creatures.GetRobotPrefab();
		    if (viewPrefab == null)
		    {
			    Debug.LogWarningFormat("Villager prefab was not found, is pve {0}", pve);
			    return null;
		    }

			var container = new Container<IComponent>(2);
			var objectComponent = container.Add(new ObjectComponent("Villager", viewPrefab));
		    // Passing false keeps the root's local position, rotation and scale relative to the
		    // layer.
		    objectComponent.Root.transform.SetParent(_parentLayer, false);

		    // The human is given this instance and the cluster flag, which is also what CanFlight
		    // is set from.
		    container.Add(new HumanComponent(objectComponent.Root, this, initOnTownhallCluster, true));

		    return container;
	    }

	    public void Update()
		{
			for (var i = 0; i < _people.Count; i++)
			{
			    _people[i].Update();
			}
		}

		public void SelectBuilding(Building building)
		{
			foreach (var human in _people)
			{
				human.SelectBuilding(building);
			}
		}

		/// <summary>
		/// Setting the flag first blocks HD rebuilds while the humans switch to flying.
		/// </summary>
		public void StartFlighting()
		{
			Flighting = true;
			foreach (var human in _people)
			{
				human.StartFlighting();
			}
		}
	}
}
