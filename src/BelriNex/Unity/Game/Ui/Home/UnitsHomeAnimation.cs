/*
 * Animates the living parts of a city's home scene: army units with their camp parking slots,
 * flying obstacles that wander near the HQ, builders sent to current work, and a few birds.
 * Setting City subscribes to the city's weapon, obstacle, worker and building events and rebuilds
 * every group. After that, those events add or remove single entries. Each entry is a
 * Container<IComponent>, and the scene drives its components through Tick and Update. Update also
 * releases queued units from producers at a fixed pace, drops flying obstacles whose death
 * animation has finished, and reassigns builders after worker changes. The nested UnitsInCamps and
 * OneArmyCamp classes give each unit a camp in rotation and a local slot inside that camp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using UnityEngine;
using Unity.GameEngine;
using Unity.Utils;
using Rect = UnityEngine.Rect;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class UnitsHomeAnimation
	{
		/// <summary>
		/// Seconds between dequeue rounds in Update. Each round takes one unit from every non-empty
		/// production queue.
		/// </summary>
		private const float UnitProductionDelay = 0.4f;

		private readonly Transform _parentLayer;
		/// <summary>
		/// Visible unit containers, grouped by unit description id. A group is created on first
		/// need and is only dropped by RemoveAllUnits.
		/// </summary>
		private readonly List<UnitContainers> _unitContainers = new List<UnitContainers>();
		/// <summary>
		/// Flying obstacle entries. An entry stays here through its death animation until Update
		/// finds an IShowDeath component reporting NeedDestroyContainer.
		/// </summary>
		private readonly List<ObstacleContainers> _obstacleContainers = new List<ObstacleContainers>();
		private readonly List<BuilderContainers> _allBuilderContainers = new List<BuilderContainers>();
		/// <summary>
		/// Units already produced but not yet shown, one queue per producer. They are assigned to a
		/// camp as soon as they are queued, but get no container until Update dequeues them.
		/// </summary>
		private readonly List<UnitsProductionQueue> _unitsProductionQueues = new List<UnitsProductionQueue>();
		private readonly List<Container<IComponent>> _birdsContainers = new List<Container<IComponent>>();

		/// <summary>
		/// Scratch lists refilled by GetAllOf. Tick, Update and RebuildBirds share them, so their
		/// contents hold only until the next call that fills them.
		/// </summary>
		private readonly List<IShowDeath> _tmpDeath = new List<IShowDeath>();
		private readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>();
		private readonly List<IDestroyableComponent> _tmpDestroyable = new List<IDestroyableComponent>();
		private readonly List<ITickComponent> _tmpTick = new List<ITickComponent>();

		/// <summary>
		/// Scratch storage for removal indices and for diffing obstacles and builders against the
		/// city. It is cleared at the start of each use.
		/// </summary>
		private readonly List<int> _tempRemove = new List<int>();
		private readonly Dictionary<Obstacle, int> _tempObstacles = new Dictionary<Obstacle, int>();
		private readonly Dictionary<IWorker, int> _tempBuilders = new Dictionary<IWorker, int>();

		private City _city;
		/// <summary>
		/// Set by OnWorkersChanged and consumed once by the next Update, so several worker changes
		/// in one frame cause a single reassignment.
		/// </summary>
		private bool _needUpdateBuilders;

		private readonly IUserHomeScene _homeScene;
		/// <summary>
		/// City bounds grown by Expand(3). These bounds limit obstacle movement and are the area
		/// where birds and unit spawn points are picked.
		/// </summary>
		private FRect _expandedCityRect;

		private readonly UnitsInCamps _unitsInCamps;
		/// <summary>
		/// Time.time after which the next dequeue round may run. It starts at 0, so the first round
		/// runs on the first Update.
		/// </summary>
		private float _nextUnitProductionTime;

		/// <summary>
		/// Creates the animator without a city. Nothing is built until City is assigned.
		/// </summary>
		public UnitsHomeAnimation(Transform layer, IUserHomeScene scene)
		{
			_parentLayer = layer;
			_homeScene = scene;
			_unitsInCamps = new UnitsInCamps();
		}

		public UnitsHomeAnimation(City city, Transform layer, IUserHomeScene scene)
			: this(layer, scene)
		{
			City = city;
		}

		/// <summary>
		/// Assigning the same instance does nothing. A new city gets its handlers only after the
		/// old city's handlers are detached, so events from a replaced city stop reaching this
		/// object. Setting null keeps the last _expandedCityRect.
		/// </summary>
		public City City
		{
			get { return _city; }

			set
			{
				if (_city != value)
				{
					if (_city != null)
					{
						_city.Weapons.WeaponChanged -= UnitsOnProducedRemoved;
						_city.Obstacles.Added -= ObstaclesOnAdded;
						_city.Obstacles.Removed -= ObstaclesOnRemoved;
						_city.Workers.OnChanged -= OnWorkersChanged;
						_city.Buildings.Changed -= OnBuildingChange;
					}

					_city = value;

					if (_city != null)
					{
						_city.Weapons.WeaponChanged += UnitsOnProducedRemoved;
						_city.Obstacles.Added += ObstaclesOnAdded;
						_city.Obstacles.Removed += ObstaclesOnRemoved;
						_city.Workers.OnChanged += OnWorkersChanged;
						_city.Buildings.Changed += OnBuildingChange;

						// Example: a 40x40 city gives a rectangle grown by Expand(3) from the
						// corners (0,0) and (40,40).
						_expandedCityRect = FRect.FromCorners(0, 0, _city.Config.Building.CitySize.Width, _city.Config.Building.CitySize.Height).Expand(3);
					}

					// RebuildUnits calls RemoveAllUnits, which also destroys obstacle and builder
					// containers. The three rebuilds after it must follow so those groups are
					// recreated. Birds are not cleared, only resized and reinitialised.
					RebuildUnits();
					RebuildObstacles();
					RebuildBuilders();
					RebuildBirds();
				}
			}
		}

		/// <summary>
		/// Forwards Tick to the ITickComponent parts of unit and obstacle containers. Builders and
		/// birds receive no Tick.
		/// </summary>
		public void Tick()
		{
			for (var i = 0; i < _unitContainers.Count; i++)
			{
				var cl = _unitContainers[i].UnitsContainer;

				for (var j = 0; j < cl.Count; j++)
				{
					cl[j].GetAllOf(_tmpTick);

					for (var k = 0; k < _tmpTick.Count; k++)
					{
						_tmpTick[k].Tick();
					}
				}
			}

			for (var i = 0; i < _obstacleContainers.Count; i++)
			{
				_obstacleContainers[i].ObstacleContainer.GetAllOf(_tmpTick);

				for (var j = 0; j < _tmpTick.Count; j++)
				{
					_tmpTick[j].Tick();
				}
			}
		}

		/// <summary>
		/// Runs in a fixed order: birds, the production dequeue, camps, units, obstacles (including
		/// removal of finished deaths), and finally the builder reassignment followed by builder
		/// updates.
		/// </summary>
		public void Update()
		{
			for (var cont = 0; cont < _birdsContainers.Count; cont++)
			{
				_birdsContainers[cont].GetAllOf(_tmpUpdatable);

				for (var j = 0; j < _tmpUpdatable.Count; j++)
				{
					_tmpUpdatable[j].Update();
				}
			}

			if (_nextUnitProductionTime <= Time.time)
			{
				bool dequeued = false;

				for (var i = 0; i < _unitsProductionQueues.Count; i++)
				{
					var queue = _unitsProductionQueues[i].Units;
					var queueCount = queue.Count;

					if (queueCount > 0)
					{
						// Takes the last queued unit. CreateUnits appends, so the unit queued most
						// recently appears first.
						var unit = queue[queueCount - 1];
						queue.RemoveAt(queueCount - 1);
						AddDequeuedUnitToContainer(unit);

						dequeued = true;
					}
				}

				// The timer restarts only after something was dequeued. After an idle period, the
				// next queued unit appears on the very next Update.
				if (dequeued)
				{
					_nextUnitProductionTime = Time.time + UnitProductionDelay;
				}
			}

			_unitsInCamps.Update();

			for (var i = 0; i < _unitContainers.Count; i++)
			{
				var cl = _unitContainers[i].UnitsContainer;

				for (var j = 0; j < cl.Count; j++)
				{
					cl[j].GetAllOf(_tmpUpdatable);

					for (var k = 0; k < _tmpUpdatable.Count; k++)
					{
						_tmpUpdatable[k].Update();
					}
				}
			}

			// Indices of obstacles whose death finished are collected in ascending order. At most
			// one index is collected per obstacle because of the break.
			_tempRemove.Clear();

			for (var i = 0; i < _obstacleContainers.Count; i++)
			{
				var obst = _obstacleContainers[i];

				obst.ObstacleContainer.GetAllOf(_tmpUpdatable);

				for (var j = 0; j < _tmpUpdatable.Count; j++)
				{
					_tmpUpdatable[j].Update();
				}

				obst.ObstacleContainer.GetAllOf(_tmpDeath);

				for (var j = 0; j < _tmpDeath.Count; j++)
				{
					if (_tmpDeath[j].NeedDestroyContainer)
					{
						_tempRemove.Add(i);
						break;
					}
				}
			}

			var rest = _tempRemove.Count;

			// Walking the indices from the back means each RemoveAt shifts only entries that have
			// already been handled.
			while (rest-- > 0)
			{
				var index = _tempRemove[rest];
				var obst = _obstacleContainers[index];

				// (+) remove death objects

				obst.ObstacleContainer.DestroyAll();
				_obstacleContainers.RemoveAt(index);
			}

			// Builders are retargeted before their components update, so this frame's movement
			// already uses the new targets.
			if (_needUpdateBuilders)
			{
				UpdateBuildersTargets();
				_needUpdateBuilders = false;
			}

			for (var i = 0; i < _allBuilderContainers.Count; i++)
			{
				_allBuilderContainers[i].BuilderContainer.GetAllOf(_tmpUpdatable);

				for (var j = 0; j < _tmpUpdatable.Count; j++)
				{
					_tmpUpdatable[j].Update();
				}
			}
		}

		/// <summary>
		/// Looks up the scene's container for a building or an obstacle. It returns null for other
		/// object kinds or when the scene has no container. An error is logged only when a
		/// container exists but lacks an I3DModelComponent.
		/// </summary>
		public GameObject Get3DObjectModel(ICityObject target)
		{
			var cont = target is Building
				? _homeScene.GetBuildingContainer((Building)target)
				: target is Obstacle
					? _homeScene.GetObstacleContainer((Obstacle)target)
					: null;

			if (cont == null)
			{
				return null;
			}

			var comp = cont.Get<I3DModelComponent>();
			if (comp == null)
			{
				Debug.LogError("No I3DModelComponent for building");
				return null;
			}

			return comp.Root;
		}

		/// <summary>
		/// Diffs the tracked flying obstacles against the city. Existing entries map obstacle to
		/// index. Each flying obstacle still in the city is struck from that map, and untracked
		/// ones are added. Whatever remains in the map is no longer in the city and flies away.
		/// </summary>
		public void RebuildObstacles()
		{
			_tempObstacles.Clear();

			for (var i = 0; i < _obstacleContainers.Count; i++)
			{
				// Keys are unique because ObstaclesOnAdded never adds an obstacle that
				// FindObstacleIndex already finds.
				_tempObstacles.Add(_obstacleContainers[i].Obstacle, i);
			}

			if (City != null)
			{
				foreach (var o in City.Obstacles)
				{
					if (o.IsFlyingObstacle())
					{
						if (_tempObstacles.ContainsKey(o))
						{
							_tempObstacles.Remove(o);
						}
						else
						{
							// Adding appends to _obstacleContainers, so the indices already stored
							// in _tempObstacles still point at the same entries.
							ObstaclesOnAdded(o);
						}
					}

				}
			}

			foreach (var i in _tempObstacles.Values)
			{
				FlyAwayObstacle(_obstacleContainers[i].Obstacle);
			}
		}

		/// <summary>
		/// Clears every group, registers each constructed camp, and then creates the city's
		/// produced units directly at camp, bypassing the production queues.
		/// </summary>
		public void RebuildUnits()
		{
			RemoveAllUnits();

			if (City != null)
			{
				foreach (var obj in City.Buildings.ConstructedBuildings<CampBuilding>())
				{
					_unitsInCamps.AddCamp(obj);
				}

				foreach (var produced in City.Weapons[WeaponType.Unit])
				{
					// With instantlyToCamp set, each unit gets its container now with AtCamp true,
					// so OneArmyCamp assigns its slot immediately.
					CreateUnits(produced.DescriptionId, produced.Count, true);
				}
			}
		}

		/// <summary>
		/// Returns null when the obstacle has no flying entry.
		/// </summary>
		public Container<IComponent> GetObstacleContainer(Obstacle obstacle)
		{
			var index = FindObstacleIndex(obstacle);
			return index < 0 ? null : _obstacleContainers[index].ObstacleContainer;
		}

		/// <summary>
		/// Obstacles in their death animation are skipped, so a model that is flying away never
		/// resolves to its obstacle.
		/// </summary>
		public Obstacle FindObstacleByModel(GameObject obj)
		{
			for (var i = 0; i < _obstacleContainers.Count; i++)
			{
				var container = _obstacleContainers[i];
				var modelComponent = container.ObstacleContainer.Get<ObstacleModelComponent>();
				if (modelComponent != null && !modelComponent.Death && modelComponent.Model == obj)
				{
					return modelComponent.Obstacle;
				}
			}

			return null;
		}

		public FVector GetCityCenter()
		{
			return _expandedCityRect.Center;
		}

		public FVector GetHqCenter()
		{
			// Requires City to be set and to contain an HQ.
			return City.Buildings.Hq().Position;
		}

		private Container<IComponent> CreateContainerObstacleUnit(Obstacle obstacle)
		{
			var unitConfig = ConfigGraphics.GetUnitConfig(obstacle.Description.Name, 1); //Ignore level, set level 1.

			var unitObstacle = new UnitObstacleAtHome(obstacle, unitConfig.UnitMoveSpeed, unitConfig.UnitRadius);
			SetRandomObstaclePosition(unitObstacle);

			var container = new Container<IComponent>();

			var modelComponent = container.Add(new ObstacleModelComponent(obstacle, false, false));
			modelComponent.Root.transform.SetParent(_parentLayer, false);

			container.Add(new ObstacleHomeControllerComponent(unitObstacle, this));
			container.Add(new FlyingObstaclePositionAndRotationComponent(modelComponent.Root, unitObstacle, unitConfig));

			return container;
		}

		/// <summary>
		/// Searches square rings around the HQ centre. Half-size starts at 5 and grows by 2 per
		/// attempt, up to 25. A random point is picked on the ring's edge and rejected if it
		/// overlaps another flying obstacle, lies inside a building rectangle grown by 1, or lies
		/// inside a ground obstacle. Despite its name, needToTryAgain is true once a point is
		/// accepted.
		/// </summary>
		private void SetRandomObstaclePosition(UnitObstacleAtHome unit)
		{
			var needToTryAgain = false;
			var offTarget = 5;
			var tries = 2;

			var hqCenter = GetHqCenter();
			var xBase = hqCenter.XInt;
			var ybase = hqCenter.YInt;
			var targetPos = FVector.Zero;

			while (!needToTryAgain && offTarget <= 25)
			{
				int x;
				int y;

				// A coin flip chooses a vertical or a horizontal ring edge, and a second flip
				// chooses which side. The integer Random.Range excludes its maximum, so the far
				// corner is never produced.
				if (UnityEngine.Random.value > 0.5f)
				{
					x = UnityEngine.Random.value > 0.5f ? xBase + offTarget : xBase - offTarget;
					y = UnityEngine.Random.Range(ybase - offTarget, ybase + offTarget);
				}
				else
				{
					x = UnityEngine.Random.Range(xBase - offTarget, xBase + offTarget);
					y = UnityEngine.Random.value > 0.5f ? ybase + offTarget : ybase - offTarget;
				}

				targetPos.X = x;
				targetPos.Y = y;
				needToTryAgain = true;

				for (var i = 0; i < _obstacleContainers.Count; i++)
				{
					var homeInstance = _obstacleContainers[i].ObstacleContainer.Get<ObstacleHomeControllerComponent>();
					if (homeInstance == null || homeInstance.Unit == unit) continue; // it's us or not home container

					// check the distance from target position to unit
					var radiusSum = homeInstance.Unit.Radius + unit.Radius;

					// Squared distance is compared with the squared radius sum. Example: radii 1
					// and 1 reject any point whose truncated squared distance is 4 or less.
					if ((homeInstance.Unit.Position - targetPos).SMagnitude.IntValue <= radiusSum * radiusSum)
					{
						needToTryAgain = false;
						break;
					}
				}

				for (var i = 0; i < _city.Buildings.Count; i++)
				{
					var building = _city.Buildings[i];
					if (building.Rect().Expand(1).Contains(targetPos))
						needToTryAgain = false;
				}

				// same thing for obstacles
				for (var i = 0; i < _city.Obstacles.Count; i++)
				{
					var obstacle = _city.Obstacles[i];
					if (obstacle.IsFlyingObstacle())
						continue;

					if (obstacle.Rect.Contains(targetPos))
						needToTryAgain = false;
				}

				offTarget += 2;

				// A point accepted on ring 13 or larger is discarded and the search restarts at
				// ring 5, at most twice. The third acceptance is kept. If no ring is free, the
				// last tried ring-25 point is used.
				if (needToTryAgain && offTarget >= 15)
				{
					if (tries-- > 0)
					{
						needToTryAgain = false;
						offTarget = 5;
					}
				}
			}

			unit.Position = targetPos;
		}

		/// <summary>
		/// Only flying obstacles get an entry, and only once each. The new container is passed to
		/// the scene's SyncProgress along with its obstacle.
		/// </summary>
		private void ObstaclesOnAdded(Obstacle obstacle)
		{
			if (!obstacle.IsFlyingObstacle() || FindObstacleIndex(obstacle) >= 0)
				return;

			var obj = CreateContainerObstacleUnit(obstacle);
			_obstacleContainers.Add(new ObstacleContainers { Obstacle = obstacle, ObstacleContainer = obj });
			_homeScene.SyncProgress(obj, obstacle);
		}

		/// <summary>
		/// The removal time and the reward are ignored. Every removal starts the fly-away.
		/// </summary>
		private void ObstaclesOnRemoved(Obstacle obstacle, DateTime when, Cost reward)
		{
			FlyAwayObstacle(obstacle);
		}

		private int FindObstacleIndex(Obstacle obstacle)
		{
			for (var i = 0; i < _obstacleContainers.Count; i++)
			{
				if (_obstacleContainers[i].Obstacle == obstacle)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Removing the home controller takes the entry out of SetRandomObstaclePosition's overlap
		/// checks. With a model, the entry is only marked Death and stays listed until Update
		/// removes it. Without a model, it is destroyed and removed at once.
		/// </summary>
		private void FlyAwayObstacle(Obstacle obstacle)
		{
			var index = FindObstacleIndex(obstacle);
			if (index < 0)
			{
				return;
			}

			var obj = _obstacleContainers[index].ObstacleContainer;
			obj.RemoveAllOf<ObstacleHomeControllerComponent>(false);

			var modelComponent = obj.Get<ObstacleModelComponent>();
			if (modelComponent != null)
			{
				modelComponent.Death = true;
			}
			else //In this case we want to destroy without animation.
			{
				obj.DestroyAll();
				_obstacleContainers.RemoveAt(index);
			}
		}

		/// <summary>
		/// Checks run in order: city border, then buildings, then ground obstacles, then flying
		/// obstacles. The first hit returns true. CityBorder is reset on every call. Side is
		/// written only on a hit with a known direction, so otherwise it keeps whatever the caller
		/// passed in.
		/// </summary>
		public bool DoesObstacleCollide(Obstacle obstacle, FVector targetPoint, FVector position, FInt radius, ref ObstacleCollidionData collisionData)
		{
			var targetPos = targetPoint;
			var vecToTarget = targetPoint - position;

			collisionData.CityBorder = false;

			if (!_expandedCityRect.Contains(targetPos))
			{
				collisionData.CityBorder = true;
				return true;
			}

			for (var i = 0; i < _city.Buildings.Count; i++)
			{
				var building = _city.Buildings[i];
				var vecFromCenter = building.Position - position;
				var specialType = building.Description.SpecialType;

				// Walls and traps never block.
				if (specialType == SpecialBuilding.Wall || specialType == SpecialBuilding.Trap)
				{
					continue;
				}

				if (building.Position.SDistanceTo(targetPoint) > 4)
				{
					continue;
				}

				// Only objects ahead of the mover count. Example: moving along (1,0) with a
				// building at (-2,0) gives a dot product of -2, so the building is skipped and the
				// mover can leave it behind.
				if (vecToTarget.Dot(vecFromCenter) <= 0)
				{
					continue;
				}

				if (!building.Rect().Expand(1).Contains(targetPos))
				{
					continue;
				}

				collisionData.Side = vecToTarget.VectorOrientation(vecFromCenter);
				return true;
			}

			// Flying obstacles are hit-tested in view space, so the target is converted once for
			// every AtPoint call.
			var pos = View.Model2View(targetPos);

			for (var i = 0; i < _city.Obstacles.Count; i++)
			{
				var otherObstacle = _city.Obstacles[i];

				if (otherObstacle == obstacle)
				{
					continue;
				}

				if (!otherObstacle.IsFlyingObstacle())
				{
					var vecFromCenter = otherObstacle.Position - position;

					if (otherObstacle.Position.SDistanceTo(targetPoint) > 4)
					{
						continue;
					}

					if (vecToTarget.Dot(vecFromCenter) <= 0)
					{
						continue;
					}

					if (!otherObstacle.Rect.Contains(targetPos))
					{
						continue;
					}

					collisionData.Side = vecToTarget.VectorOrientation(vecFromCenter);
					return true;
				}
				else
				{
					// This branch looks for any other tracked flying obstacle at the target,
					// independent of which city obstacle led here.
					for (var j = 0; j < _obstacleContainers.Count; j++)
					{
						var flyingObstacle = _obstacleContainers[j];

						if (flyingObstacle.Obstacle == obstacle)
						{
							continue;
						}

						if (!flyingObstacle.AtPoint(pos))
						{
							continue;
						}

						var otherUnitPos = flyingObstacle.UnitPosition();
						// UnitPosition returns FVector.Zero when there is no unit, so in that case
						// Side is left unchanged.
						if (otherUnitPos != FVector.Zero)
						{
							collisionData.Side = vecToTarget.VectorOrientation(otherUnitPos - position);
						}
						
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Buildings take priority over obstacles at the same model point.
		/// </summary>
		public ICityObject GetCityObjectOverPoint(Vector3 point)
		{
			var fvector = View.View2Model(point);
			ICityObject nextIcityObject = _city.Buildings.At(fvector);
			if (nextIcityObject != null)
				return nextIcityObject;

			nextIcityObject = _city.Obstacles.At(fvector);
			return nextIcityObject;
		}

		private class UnitContainers
		{
			public int DescriptionId;
			public List<Container<IComponent>> UnitsContainer;
		}

		/// <summary>
		/// Pairs an obstacle with its container. AtPoint returns false and UnitPosition returns
		/// FVector.Zero when the container has no FlyingObstaclePositionAndRotationComponent.
		/// </summary>
		private class ObstacleContainers
		{
			public Obstacle Obstacle;
			public Container<IComponent> ObstacleContainer;

			public bool AtPoint(Vector3 pos)
			{
				var posAndRot = ObstacleContainer.Get<FlyingObstaclePositionAndRotationComponent>();

				if (posAndRot != null && posAndRot.AtPoint(pos))
				{
					return true;
				}

				return false;
			}

			public FVector UnitPosition()
			{
				var posAndRot = ObstacleContainer.Get<FlyingObstaclePositionAndRotationComponent>();

				if (posAndRot != null && posAndRot.Unit != null)
				{
					return posAndRot.Unit.Position;
				}

				return FVector.Zero;	
			}
		}

		/// <summary>
		/// Unit level comes from the city's research at creation time. Units from a producer,
		/// unless sent straight to camp, wait in that producer's queue, which is created on demand,
		/// and appear later through Update. All others get containers now. In both paths each unit
		/// joins a camp immediately. A count of zero or less creates nothing.
		/// </summary>
		private void CreateUnits(int descriptionId, int count, bool instantlyToCamp = false, ProducerBuilding producer = null)
		{
			var config = City.Config;

			var desc = config.Unit[descriptionId];
			var level = City.Research.UnitLevel(desc);

			if (producer != null && !instantlyToCamp)
			{
				var queue = _unitsProductionQueues.Find(q => q.Producer == producer);

				if (queue == null)
				{
					queue = new UnitsProductionQueue { Producer = producer, Units = new List<UnitAtHome>() };
					_unitsProductionQueues.Add(queue);
				}

				while (count-- > 0)
				{
					var unit = new UnitAtHome(desc, level, producer);
					_unitsInCamps.AddUnit(unit);
					queue.Units.Add(unit);
				}
			}
			else
			{
				var container = _unitContainers.Find(c => c.DescriptionId == descriptionId);

				if (container == null)
				{
					container = new UnitContainers { DescriptionId = descriptionId, UnitsContainer = new List<Container<IComponent>>() };
					_unitContainers.Add(container);
				}

				while (count-- > 0)
				{
					var unit = new UnitAtHome(desc, level, producer) { AtCamp = instantlyToCamp };
					_unitsInCamps.AddUnit(unit);
					container.UnitsContainer.Add(CreateContainerHomeUnit(unit));
				}
			}
		}

		/// <summary>
		/// The unit already has its camp from CreateUnits. This only creates its container, within
		/// the group for its description id.
		/// </summary>
		private void AddDequeuedUnitToContainer(UnitAtHome unit)
		{
			var container = _unitContainers.Find(c => c.DescriptionId == unit.Description.Id);

			if (container == null)
			{
				container = new UnitContainers { DescriptionId = unit.Description.Id, UnitsContainer = new List<Container<IComponent>>() };
				_unitContainers.Add(container);
			}

			container.UnitsContainer.Add(CreateContainerHomeUnit(unit));
		}

		/// <summary>
		/// Removes up to count units of one description id. Queued units, which are not yet
		/// visible, go first: each queue is scanned from the back. Then visible units go,
		/// preferring those whose model is not visible and otherwise taking the last one. The
		/// default count removes every unit of that id.
		/// </summary>
		private void RemoveUnits(int descriptionId, int count = int.MaxValue)
		{
			if (count <= 0) return;

			for (var i = 0; i < _unitsProductionQueues.Count; i++)
			{
				var units = _unitsProductionQueues[i].Units;
				var j = units.Count;

				while (j-- > 0)
				{
					var u = units[j];

					if (u.Description.Id == descriptionId)
					{
						count--;
						units.RemoveAt(j);
						_unitsInCamps.RemoveUnit(u);

						if (count <= 0) return;
					}
				}
			}

			var cont = _unitContainers.Find(c => c.DescriptionId == descriptionId);

			if (cont == null)
			{
				return;
			}

			var unitsContainer = cont.UnitsContainer;

			while (count-- > 0 && unitsContainer.Count > 0)
			{
				var index = FindInvisibleUnitIndex(unitsContainer);

				var unit = unitsContainer[index];
				// CreateContainerHomeUnit adds the UnitAtHome itself as a component, which is how
				// its camp registration is found here.
				var posAndRot = unit.Get<UnitAtHome>();

				if (posAndRot != null)
				{
					_unitsInCamps.RemoveUnit(posAndRot);
				}

				unit.DestroyAll();
				unitsContainer.RemoveAt(index);
			}
		}

		/// <summary>
		/// A positive count means units were produced and a negative count means they were removed.
		/// Example: -3 removes three units of that id. Other weapon types and a count of zero are
		/// ignored.
		/// </summary>
		private void UnitsOnProducedRemoved(WeaponType type, int descriptionId, int count, ProducerBuilding producer)
		{
			if (type != WeaponType.Unit || count == 0) return;

			if (count > 0)
			{
				CreateUnits(descriptionId, count, false, producer);
			}
			else
			{
				RemoveUnits(descriptionId, -count);
			}
		}

		/// <summary>
		/// Despite its name, this also destroys builder and obstacle containers, drops the
		/// production queues and clears all camps. Birds are untouched.
		/// </summary>
		private void RemoveAllUnits()
		{
			for (var i = 0; i < _unitContainers.Count; i++)
			{
				_unitContainers[i].UnitsContainer.DestroyAll();
			}
			
			_unitContainers.Clear();

			for (var i = 0; i < _allBuilderContainers.Count; i++)
			{
				_allBuilderContainers[i].BuilderContainer.DestroyAll();
			}

			_allBuilderContainers.Clear();

			for (var i = 0; i < _obstacleContainers.Count; i++)
			{
				_obstacleContainers[i].ObstacleContainer.DestroyAll();
			}

			_obstacleContainers.Clear();

			_unitsProductionQueues.Clear();
			_unitsInCamps.Clear();
		}

		/// <summary>
		/// Returns the first container whose model exists but is hidden, otherwise the last index.
		/// On an empty list it would return -1, which RemoveUnits avoids by checking Count first.
		/// </summary>
		private int FindInvisibleUnitIndex(List<Container<IComponent>> list)
		{
			var count = list.Count;

			for (var i = 0; i < count; i++)
			{
				var model = list[i].Get<I3DModelComponent>();

				if (model != null && !model.ModelVisible())
				{
					return i;
				}
			}

			return count - 1;
		}

		private Container<IComponent> CreateContainerHomeUnit(UnitAtHome unit)
		{
			var prefab = Share.PrefabLinks.UnitLinks.GetUnit(unit.Description.Id, unit.Level);

			var container = new Container<IComponent>();

			var modelComponent = container.Add(new ObjectComponent(unit.ToString(), prefab));
			modelComponent.Root.transform.SetParent(_parentLayer, false);

			container.Add(new HomeUnitPositionAndRotationComponent(modelComponent.Root, unit, this));
			container.Add(unit);

			return container;
		}

		/// <summary>
		/// x is random within 4 of the midpoint between X1 and Y2, and z is fixed at Y1.
		/// </summary>
		public Vector3 GetUnitFreeSpawnPosition()
		{
			var left = _expandedCityRect.X1.ToFloat();
			var mapWidth = left + (_expandedCityRect.Y2.ToFloat() - left) * 0.5f;

			return new Vector3(UnityEngine.Random.Range(mapWidth - 4, mapWidth + 4), 0f, _expandedCityRect.Y1.ToFloat());
		}

		/// <summary>
		/// Returns an input state only when a bird is under the touch, and null otherwise.
		/// </summary>
		public IInputState CreateInputState(global::Unity.GameEngine.Touch touch)
		{
			var birdContainer = GetBirdAtPosition(touch.Position);

			if (birdContainer != null)
			{
				// The switcher hurts the touched bird on click and also carries a camera mover
				// built with the current tutorial flag.
				return new InputStateSwitcher(_homeScene as SceneBase, p => BirdOnClick(birdContainer), Share.Graphics.MakeCameraMover(QuestsUtils.InTutorial()));
			}

			return null;
		}

		private void BirdOnClick(Container<IComponent> birdContainer)
		{
			var bird = birdContainer.Get<BirdHomeComponent>();
			if (bird != null)
			{
				bird.Hurt();
			}
		}

		/// <summary>
		/// Casts a camera ray through the screen point against every collider under each bird
		/// model. The first bird hit, in list order, wins. Birds without a model or root are
		/// skipped.
		/// </summary>
		public Container<IComponent> GetBirdAtPosition(Vector2 screenPos)
		{
			if (_birdsContainers.Count > 0)
			{
				var ray = Share.Graphics.Camera3D.CameraRaw.ScreenPointToRay(screenPos);
				foreach (var bird in _birdsContainers)
				{
					var model = bird.Get<I3DModelComponent>();
					if (model == null) continue;
					var go = model.Root;

					if (go == null)
					{
						continue;
					}

					var colliders = go.GetComponentsInChildren<Collider>();
					foreach (var collider in colliders)
					{
						RaycastHit hit;
						if (collider.Raycast(ray, out hit, float.MaxValue))
						{
							return bird;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// The integer Random.Range gives 1 to 3 birds. Surplus birds are destroyed through their
		/// IDestroyableComponent parts and removed. The remaining birds are reinitialised, and when
		/// growing, the existing ones are reinitialised before new ones are added.
		/// </summary>
		private void RebuildBirds()
		{
			var birdsCount = UnityEngine.Random.Range(1, 4);

			if (birdsCount < _birdsContainers.Count)
			{
				for (var i = birdsCount; i < _birdsContainers.Count; i++)
				{
					_birdsContainers[i].GetAllOf(_tmpDestroyable);
					for (var d = 0; d < _tmpDestroyable.Count; d++)
					{
						_tmpDestroyable[d].Destroy();
					}
				}

				_birdsContainers.RemoveRange(birdsCount, _birdsContainers.Count - birdsCount);

				ReinitAllBirds();
			}
			else
			{
				ReinitAllBirds();

				while (_birdsContainers.Count < birdsCount)
				{
					_birdsContainers.Add(CreateContainerBird());
				}
			}
		}

		/// <summary>
		/// Uniform point inside the expanded city rectangle on the y = 0 plane.
		/// </summary>
		public Vector3 GetCityRandomPosition()
		{
			var left = _expandedCityRect.X1.ToFloat();
			var right = _expandedCityRect.X2.ToFloat();
			var bottom = _expandedCityRect.Y1.ToFloat();
			var top = _expandedCityRect.Y2.ToFloat();

			return new Vector3(UnityEngine.Random.Range(left, right), 0f, UnityEngine.Random.Range(bottom, top));
		}

		/// <summary>
		/// Draws up to 11 random points and stops at the first one at least distance away. If none
		/// qualifies, it returns the last draw anyway.
		/// </summary>
		public Vector3 GetNextPositionForBird(Vector3 currentPosition, float distance)
		{
			Vector3 pos;
			Vector3 posDiff;
			var infinityStopper = 0;
			do
			{
				pos = GetCityRandomPosition();
				infinityStopper++;

				posDiff = currentPosition - pos;
			} while (posDiff.sqrMagnitude < distance * distance && infinityStopper < 11);
			return pos;
		}

		private void ReinitAllBirds()
		{
			for (var i = 0; i < _birdsContainers.Count; i++)
			{
				var bird = _birdsContainers[i].Get<BirdHomeComponent>();
				if (bird != null)
				{
					bird.Init();
				}
			}
		}

		private Container<IComponent> CreateContainerBird()
		{
			var prefab = Share.PrefabLinks.Creatures.GetBirdPrefab();

			var container = new Container<IComponent>();
			var modelComponent = container.Add(new ObjectComponent("Bird", prefab));
			modelComponent.Root.transform.SetParent(_parentLayer, false);

			container.Add(new BirdHomeComponent(modelComponent.Root, this));

			return container;
		}

		/// <summary>
		/// Adds a builder for each BuilderBuilding that lacks one. It then assigns work with
		/// teleporting, so builders start at their targets instead of walking there.
		/// </summary>
		public void RebuildBuilders()
		{
			if (City != null)
			{
				foreach (var building in City.Buildings)
				{
					if (building is BuilderBuilding)
					{
						AddBuilder(building);
					}
				}

				UpdateBuildersTargets(true);
			}
		}

		/// <summary>
		/// A builder container holds only its controller, whose root is parented to the layer.
		/// </summary>
		private Container<IComponent> CreateContainerBuilder(Building building)
		{
			var container = new Container<IComponent>();

			var comp = container.Add(
				new BuilderHomeControllerComponent("builder", Share.PrefabLinks.UnitLinks.UnitBuilderPrefab, building, this)
			);
			comp.Root.transform.SetParent(_parentLayer, false);

			return container;
		}

		private int FindBuilderIndex(Building building)
		{
			for (var i = 0; i < _allBuilderContainers.Count; i++)
			{
				if (_allBuilderContainers[i].HomeBuilding == building)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Each building gets at most one builder.
		/// </summary>
		private void AddBuilder(Building building)
		{
			if (FindBuilderIndex(building) < 0)
			{
				var obj = CreateContainerBuilder(building);
				_allBuilderContainers.Add(new BuilderContainers { BuilderContainer = obj, HomeBuilding = building });
			}
		}

		private void RemoveBuilder(Building building)
		{
			var index = FindBuilderIndex(building);

			if (index >= 0)
			{
				_allBuilderContainers[index].BuilderContainer.DestroyAll();
				_allBuilderContainers.RemoveAt(index);
			}
		}

		/// <summary>
		/// Only flags the change. The reassignment happens in the next Update.
		/// </summary>
		private void OnWorkersChanged()
		{
			_needUpdateBuilders = true;
		}

		/// <summary>
		/// Returns null when the scene has no container or model for the building.
		/// </summary>
		public Transform GetBuilderHomeTransform(Building building)
		{
			var buildingHome = _homeScene.GetBuildingContainer(building);

			if (buildingHome != null)
			{
				var go = buildingHome.Get<I3DModelComponent>();
				if (go != null && go.Root != null)
				{
					return go.Root.transform;
				}
			}

			return null;
		}

		/// <summary>
		/// Works in three passes. First, builders whose worker left the city are freed, and the
		/// others are mapped from worker to builder index. Next, each city worker already mapped is
		/// struck from the map, and each new worker gets the first idle builder. Finally, any
		/// builder still mapped is freed.
		/// </summary>
		public void UpdateBuildersTargets(bool teleportToTarget = false)
		{
			_tempBuilders.Clear();

			for (var i = 0; i < _allBuilderContainers.Count; i++)
			{
				var instance = _allBuilderContainers[i];

				if (instance.Working != null)
				{
					if (!City.Workers.Contains(instance.Working))
					{
						instance.Working = null;
						instance.SetTarget(null, teleportToTarget);
					}
					else
					{
						_tempBuilders.Add(instance.Working, i);
					}
				}
			}

			foreach (var worker in City.Workers)
			{
				if (_tempBuilders.ContainsKey(worker))
				{
					_tempBuilders.Remove(worker);
				}
				else if ((worker.FinishTime - worker.StartTime).TotalSeconds > 1) // hammerless
				{
					foreach (var instance in _allBuilderContainers)
					{
						if (instance.Working != null)
						{
							continue;
						}

						instance.Working = worker;
						// When every builder is busy, the worker stays unassigned until a later
						// pass finds an idle builder.
						instance.SetTarget(GetWorkerTargetObject(worker), teleportToTarget);
						break;
					}
				}
			}

			foreach (var restIndex in _tempBuilders.Values)
			{
				var instance = _allBuilderContainers[restIndex];
				instance.Working = null;
				instance.SetTarget(null, teleportToTarget);
			}
		}

		/// <summary>
		/// Other worker kinds yield null, which sends the builder nowhere.
		/// </summary>
		private ICityObject GetWorkerTargetObject(IWorker worker)
		{
			return worker is WorkerBuilding 
				? ((WorkerBuilding) worker).Building 
				: worker is WorkerObstacle 
					? ((WorkerObstacle)worker).Obstacle
					: (ICityObject) null;
		}

		/// <summary>
		/// Links a builder container to its home building and current worker. The controller is
		/// fetched lazily on the first SetTarget and then cached.
		/// </summary>
		private class BuilderContainers
		{
			public Building HomeBuilding;
			public IWorker Working;
			public Container<IComponent> BuilderContainer;
			private BuilderHomeControllerComponent _cont;

			public void SetTarget(ICityObject target, bool instantTeleport = false)
			{
				if (_cont == null)
				{
					_cont = BuilderContainer.Get<BuilderHomeControllerComponent>();
				}

				_cont.SetTarget(target, instantTeleport);
			}
		}

		/// <summary>
		/// Called from outside. The City setter subscribes only to Buildings.Changed, which this
		/// class uses for camps.
		/// </summary>
		public void OnBuildingAdded(Building building)
		{
			if (building is BuilderBuilding)
			{
				AddBuilder(building);
			}
		}

		/// <summary>
		/// Reacts only to a camp finishing construction. Adding a camp redistributes every unit so
		/// the new camp is filled too.
		/// </summary>
		private void OnBuildingChange(Building building, BuildingChangeReason changeReason)
		{
			if (building is CampBuilding && changeReason == BuildingChangeReason.Constructed)
			{
				var camp = (CampBuilding) building;
				
				if (!_unitsInCamps.Contains(camp))
				{
					_unitsInCamps.AddCamp(camp);
					_unitsInCamps.RearrangeAllUnits();
				}
			}
		}

		public void OnBuildingRemoved(Building building)
		{
			if (building is BuilderBuilding)
			{
				RemoveBuilder(building);
			}
		}

		public class UnitsProductionQueue
		{
			public ProducerBuilding Producer;
			public List<UnitAtHome> Units;
		}

		/// <summary>
		/// Out data for DoesObstacleCollide. CityBorder is reset on every call, and Side is set
		/// only on a hit.
		/// </summary>
		public struct ObstacleCollidionData
		{
			public bool CityBorder;
			public int Side;
		}

		/// <summary>
		/// Distributes units over camps in turn. _campRoll is static, so every instance shares one
		/// rotation, and Clear resets it for all of them.
		/// </summary>
		public class UnitsInCamps
		{
			private List<OneArmyCamp> _camps;
			private static int _campRoll;

			public UnitsInCamps()
			{

			}

			public void AddCamp(CampBuilding camp)
			{
				if (_camps == null)
				{
					_camps = new List<OneArmyCamp>();
				}

				for (var i = 0; i < _camps.Count; i++)
				{
					if (_camps[i].Camp == camp)
					{
						return;
					}
				}

				_camps.Add(new OneArmyCamp(camp));
			}

			public void Update()
			{
				if (_camps == null)
				{
					return;
				}

				for (var i = 0; i < _camps.Count; i++)
				{
					_camps[i].Update();
				}
			}

			/// <summary>
			/// AllUnits runs inside this loop, before RemoveAllUnits. The inner lists it returns
			/// are kept by reference, and clearing the camps' dictionaries does not empty those
			/// lists, so all units are re-added afterwards. The rotation continues from its current
			/// value.
			/// </summary>
			public void RearrangeAllUnits()
			{
				if (_camps == null)
				{
					return;
				}

				var allUnits = Enumerable.Empty<List<UnitAtHome>>();

				for (var i = 0; i < _camps.Count; i++)
				{
					allUnits = allUnits.Concat(_camps[i].AllUnits());
				}

				RemoveAllUnits();

				foreach (var cl in allUnits)
				{
					foreach (var unit in cl)
					{
						AddUnit(unit);
					}	
				}
			}

			public void Clear()
			{
				if (_camps == null)
				{
					return;
				}

				_camps.Clear();
				_campRoll = 0;
			}

			public void AddUnit(UnitAtHome unit)
			{
				if (_camps == null || _camps.Count == 0)
				{
					return;
				}

				// Example: with 3 camps and _campRoll at 4, the unit goes to camp 1 and the roll
				// becomes 5.
				var camp = _camps[_campRoll++ % _camps.Count];
				camp.AddUnit(unit);
			}

			/// <summary>
			/// Matches by the unit's Camp. Units that never got a camp are ignored, and the unit's
			/// Camp is not reset.
			/// </summary>
			public void RemoveUnit(UnitAtHome unit)
			{
				if (_camps == null || _camps.Count == 0 || unit.Camp == null)
				{
					return;
				}

				for (var i = 0; i < _camps.Count; i++)
				{
					var camp = _camps[i];
					if (camp.Camp == unit.Camp)
					{
						camp.RemoveUnit(unit);
					}
				}
			}

			public void RemoveAllUnits()
			{
				if (_camps == null)
				{
					return;
				}

				for (var i = 0; i < _camps.Count; i++)
				{
					_camps[i].RemoveAllUnits();
				}
			}

			public bool Contains(CampBuilding camp)
			{
				return _camps != null && _camps.Any(oneCamp => oneCamp.Camp == camp);
			}
		}

		/// <summary>
		/// Keeps one list per parking type, sorted by description id. Each type fills its own
		/// corner of the camp rectangle column by column, with a cursor stored in
		/// _nextEmptyPositions. Changed types are re-laid out in Update, and every 5 to 14 seconds
		/// two units of the same id may swap slots.
		/// </summary>
		public class OneArmyCamp
		{
			private readonly Dictionary<ConfigGraphics.UnitParkingType, Vector3> _nextEmptyPositions = new Dictionary<ConfigGraphics.UnitParkingType, Vector3>();
			private readonly Dictionary<ConfigGraphics.UnitParkingType, List<UnitAtHome>> _units = new Dictionary<ConfigGraphics.UnitParkingType, List<UnitAtHome>>();
			private readonly HashSet<ConfigGraphics.UnitParkingType> _toReposition = new HashSet<ConfigGraphics.UnitParkingType>();
			private float _nextTimeToSwapUnits;

			public OneArmyCamp(CampBuilding camp)
			{
				Camp = camp;
				SetNextTimeToSwapUnits();
			}

			/// <summary>
			/// In camp-local coordinates, infantry uses x from -1.85 to 0.61 and z from -2.5 to
			/// 2.15. Air units use x from -2.2 to 1.8 and z from -2 to 3.
			/// </summary>
			private static readonly Rect CampRect = new Rect(-1.85f, -2.5f, 2.46f, 4.65f);
			private static readonly Rect CampRectAirUnit = new Rect(-2.2f, -2f, 4f, 5f);

			public CampBuilding Camp { get; private set; }

			public void AddUnit(UnitAtHome unit)
			{
				var parkingType = unit.ParkingType;
				List<UnitAtHome> unitsInSlot;
				if (!_units.TryGetValue(parkingType, out unitsInSlot))
				{
					unitsInSlot = new List<UnitAtHome>();
					_units.Add(parkingType, unitsInSlot);
				}

				unitsInSlot.Add(unit);
				// Sorting keeps units of the same id next to each other, which SwapTwoUnitsInList
				// depends on.
				unitsInSlot.Sort((u1, u2) => u1.Description.Id - u2.Description.Id);
				unit.Camp = Camp;

				// A unit arriving (not AtCamp) into a shared list triggers a full re-layout of its
				// type on the next Update, because sorting may have moved it. Otherwise it simply
				// takes the next cursor slot.
				if (unitsInSlot.Count > 1 && !unit.AtCamp)
				{
					_toReposition.Add(unit.ParkingType);
				}
				else
				{
					unit.CampLocalPosition = FindPositionForUnit(unit);
				}
			}

			public void Update()
			{
				if (_toReposition.Count > 0)
				{
					foreach (var parkingType in _toReposition)
					{
						List<UnitAtHome> parkingTypeUnits;
						if (!_units.TryGetValue(parkingType, out parkingTypeUnits))
						{
							continue;
						}

						// Dropping the cursor restarts the layout at the type's corner, so slots
						// are dealt out again in sorted order.
						_nextEmptyPositions.Remove(parkingType);

						for (var i = 0; i < parkingTypeUnits.Count; i++)
						{
							var unit = parkingTypeUnits[i];
							unit.CampLocalPosition = FindPositionForUnit(unit);
						}
					}

					_toReposition.Clear();
				}

				// Units swap places only once the camp is no longer under construction.
				if (!Camp.UnderConstruction)
				{
					if (Time.time > _nextTimeToSwapUnits)
					{
						SwapUnits();
						SetNextTimeToSwapUnits();
					}
				}
			}

			public void RemoveUnit(UnitAtHome unit)
			{
				var parkingType = unit.ParkingType;
				var removed = false;
				List<UnitAtHome> unitsInSlot;
				if (!_units.TryGetValue(parkingType, out unitsInSlot))
				{
					return;
				}

				for (var i = 0; i < unitsInSlot.Count; i++)
				{
					if (unitsInSlot[i] == unit)
					{
						unitsInSlot.RemoveAt(i);
						removed = true;
						break;
					}
				}

				if (removed && unitsInSlot.Count > 0)
				{
					_toReposition.Add(parkingType);
				}
			}

			public void RemoveAllUnits()
			{
				_units.Clear();
				_nextEmptyPositions.Clear();
				_toReposition.Clear();
			}

			public List<List<UnitAtHome>> AllUnits()
			{
				return _units.Values.ToList();
			}

			/// <summary>
			/// Casts the values 0 through 3 to parking types and tries one swap in each list that
			/// exists.
			/// </summary>
			private void SwapUnits()
			{
				if (_units.Count > 0)
				{

					for (var i = 0; i < 4; i++)
					{
						var parkingType = (ConfigGraphics.UnitParkingType)i;

						List<UnitAtHome> unitList = null;

						if (_units.TryGetValue(parkingType, out unitList))
						{
							SwapTwoUnitsInList(unitList);
						}
					}
				}
			}

			/// <summary>
			/// Picks a random unit, then walks forward over units with the same id and takes each
			/// with a 70% chance, stopping at the first id change. Example: with ids [A,A,B],
			/// picking index 0 gives a 70% swap with index 1, while picking index 1 never swaps.
			/// </summary>
			private void SwapTwoUnitsInList(List<UnitAtHome> unitList)
			{
				if (unitList == null || unitList.Count < 2)
				{
					return;
				}

				var rand = UnityEngine.Random.Range(0, unitList.Count);
				var unitOne = unitList[rand];

				UnitAtHome unitTwo = null;

				var d = unitOne.Description.Id;

				while (++rand < unitList.Count && unitList[rand].Description.Id == d)
				{
					if (UnityEngine.Random.value > 0.3f)
					{
						unitTwo = unitList[rand];
						break;
					}
				}

				if (unitTwo != null)
				{
					var tempPosition = unitOne.CampLocalPosition;
					unitOne.CampLocalPosition = unitTwo.CampLocalPosition;
					unitTwo.CampLocalPosition = tempPosition;
				}
			}

			private void SetNextTimeToSwapUnits()
			{
				// The integer Random.Range makes the delay a whole number of seconds from 5 to 14.
				_nextTimeToSwapUnits = Time.time + UnityEngine.Random.Range(5, 15);
			}

			/// <summary>
			/// Parking types outside the four handled cases are placed at the camp origin.
			/// </summary>
			private Vector3 FindPositionForUnit(UnitAtHome unit)
			{
				switch (unit.ParkingType)
				{
					case ConfigGraphics.UnitParkingType.InfantrySmall:
						return PlaceSmallUnit(unit.ParkingRadius);
					case ConfigGraphics.UnitParkingType.InfantryBig:
						return PlaceBigUnit(unit.ParkingRadius);
					case ConfigGraphics.UnitParkingType.AirSmall:
						return PlaceFlyingUnit(unit.ParkingRadius);
					case ConfigGraphics.UnitParkingType.AirBig:
						return PlaceDragonUnit(unit.ParkingRadius);
					default:
						return Vector3.zero;
				}
			}

			/// <summary>
			/// Starts at the bottom-right of the air rectangle and advances +z by 2r, then shifts a
			/// column left. Example with r = 1: (1.8,-2), (1.8,0), (1.8,2), then the cursor z of 4
			/// exceeds 3, giving (-0.2,-2). Passing xMin wraps back to xMax and reuses the first
			/// column.
			/// </summary>
			private Vector3 PlaceDragonUnit(float radius)
			{
				Vector3 nextPos;

				if (!_nextEmptyPositions.TryGetValue(ConfigGraphics.UnitParkingType.AirBig, out nextPos))
				{
					nextPos = new Vector3(CampRectAirUnit.xMax, 0, CampRectAirUnit.yMin);
				}

				if (nextPos.z + radius > CampRectAirUnit.yMax)
				{
					nextPos.z = CampRectAirUnit.yMin;
					nextPos.x -= radius*2;
				}

				if (nextPos.x < CampRectAirUnit.xMin)
				{
					nextPos.x = CampRectAirUnit.xMax;
				}

				var ret = nextPos;
				nextPos.z += radius * 2;
				_nextEmptyPositions[ConfigGraphics.UnitParkingType.AirBig] = nextPos;
				return ret;
			}

			/// <summary>
			/// Starts at the bottom-left of the air rectangle and advances +z. Full columns shift
			/// right by 2r plus a 0.2 gap, wrapping to xMin past xMax.
			/// </summary>
			private Vector3 PlaceFlyingUnit(float radius)
			{
				Vector3 nextPos;

				if (!_nextEmptyPositions.TryGetValue(ConfigGraphics.UnitParkingType.AirSmall, out nextPos))
				{
					nextPos = new Vector3(CampRectAirUnit.xMin, 0, CampRectAirUnit.yMin);
				}

				if (nextPos.z + radius > CampRectAirUnit.yMax)
				{
					nextPos.z = CampRectAirUnit.yMin;
					nextPos.x += radius*2 + 0.2f;
				}

				if (nextPos.x > CampRectAirUnit.xMax)
				{
					nextPos.x = CampRectAirUnit.xMin;
				}

				var ret = nextPos;
				nextPos.z += radius * 2;
				_nextEmptyPositions[ConfigGraphics.UnitParkingType.AirSmall] = nextPos;
				return ret;
			}

			/// <summary>
			/// Starts at the top-left of the infantry rectangle and advances -z. Full columns shift
			/// right by 2r, wrapping to xMin past xMax.
			/// </summary>
			private Vector3 PlaceBigUnit(float radius)
			{
				Vector3 nextPos;

				if (!_nextEmptyPositions.TryGetValue(ConfigGraphics.UnitParkingType.InfantryBig, out nextPos))
				{
					nextPos = new Vector3(CampRect.xMin, 0, CampRect.yMax);
				}

				if (nextPos.z - radius < CampRect.yMin)
				{
					nextPos.z = CampRect.yMax;
					nextPos.x += radius*2;
				}

				if (nextPos.x > CampRect.xMax)
				{
					nextPos.x = CampRect.xMin;
				}

				var ret = nextPos;
				nextPos.z -= radius * 2;
				_nextEmptyPositions[ConfigGraphics.UnitParkingType.InfantryBig] = nextPos;
				return ret;
			}

			/// <summary>
			/// Starts at the top-right of the infantry rectangle and advances -z, shifting columns
			/// left. Example with r = 0.5: z runs 2.15, 1.15, 0.15, -0.85, -1.85. The next cursor
			/// value of -2.85 minus 0.5 is below -2.5, so the sixth unit goes to (-0.39, 2.15).
			/// </summary>
			private Vector3 PlaceSmallUnit(float radius)
			{
				Vector3 nextPos;

				if (!_nextEmptyPositions.TryGetValue(ConfigGraphics.UnitParkingType.InfantrySmall, out nextPos))
				{
					nextPos = new Vector3(CampRect.xMax, 0, CampRect.yMax);
				}

				if (nextPos.z - radius < CampRect.yMin)
				{
					nextPos.z = CampRect.yMax;
					nextPos.x -= radius*2;
				}

				if (nextPos.x < CampRect.xMin)
				{
					nextPos.x = CampRect.xMax;
				}

				var ret = nextPos;
				nextPos.z -= radius * 2;
				_nextEmptyPositions[ConfigGraphics.UnitParkingType.InfantrySmall] = nextPos;
				return ret;
			}
		}
	}
}
