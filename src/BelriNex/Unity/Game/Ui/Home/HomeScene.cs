/*
 * Renders and drives the player's home base, with buildings, static obstacles, icons, effects and
 * selection. It rebuilds one component container per city object from Share.City and mirrors city
 * events onto those containers. Building containers sit in a list whose position equals
 * Building.Index, while static obstacles sit in a separate list that is searched linearly. Each
 * frame, Update drains game ticks, updates every container's updatable components, and compares
 * cached gold, steam and weapon capacities with the city. When one differs, it refreshes storage
 * fill levels and icons. Touch input is turned into states that select, move or place buildings
 * and obstacles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Components.Ui;
using BelriNex.Unity.Game.Islands;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using Common.Nexus;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class HomeScene : SceneBase, IUserHomeScene
	{
		/// <summary>
		/// Center fraction passed to MoveToEx when the tutorial is past its first quest and the
		/// camera is moved to the HQ in Init.
		/// </summary>
		public const float TutorialMovedCenter = 0.55f;

		/// <summary>
		/// Slot i holds the container of the building whose Index is i. AddBuilding appends to it,
		/// and BuildingRemoved moves the replacement slot into the removed one, so indexes stay in
		/// step with the city model.
		/// </summary>
		private readonly IList<Container<IComponent>> _buildingContainers;
		/// <summary>
		/// Only non-flying obstacles are kept here; flying ones are owned by _unitsAnimation. An
		/// entry is removed in Update once one of its IShowDeath components reports
		/// NeedDestroyContainer, or at once in ObstacleRemoved when it has no model.
		/// </summary>
		private readonly IList<Container<IComponent>> _obstacleContainers;
		/// <summary>
		/// Scratch lists are refilled by GetAllOf on each call, so the per-frame loops allocate no
		/// new lists.
		/// </summary>
		private readonly List<BelriNex.Unity.Game.Components.IShowDeath> _tmpDeath = new List<BelriNex.Unity.Game.Components.IShowDeath>();
		private readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>();
		private readonly List<IUpdatableIcon> _tmpUpdatableIcon = new List<IUpdatableIcon>();

		private readonly UnityEngine.GameObject _buildingsLayer;
		private readonly UnityEngine.GameObject _obstaclesLayer;
		private readonly UnityEngine.GameObject _islesLayer;

		private readonly SelectedBuilding _selected;
		private readonly UnitsHomeAnimation _unitsAnimation;
		private readonly PeopleAnimation _peopleAnimation;
		private readonly PoolManager.PoolOne _iconPoolProgressbar;
		private readonly PoolManager.PoolOne _iconPoolCollectGold;
		private readonly PoolManager.PoolOne _iconPoolSteam;
		private readonly PoolManager.PoolOne _iconPoolCrowded;
		private readonly PoolManager.PoolOne _iconPoolBarracks;
		private readonly PoolManager.PoolOne _iconPoolSpell;
		private readonly PoolManager.PoolOne _iconPoolLaboratory;
		private readonly PoolManager.PoolOne _iconPveShip;
		private readonly PoolManager.PoolOne _iconPoolAddResource ;
        
		private readonly NeighborsController _neighborsController;
		/// <summary>
		/// Cached values are written only by UpdateAllBuildingStorages and compared in Update to
		/// detect that storages or weapon capacity need a refresh.
		/// </summary>
		private int _lastResourceGold;
		private int _lastResourceSteam;
		private int _lastSpellCapacity;
		private int _lastUnitCapacity;
		/// <summary>
		/// Gold and steam crowded flags are true when capacity is filled to 1 or more. They are
		/// read by StorageBuildingCrowded while adding or removing crowded icons.
		/// </summary>
		private bool _lastGoldCrowded;
		private bool _lastSteamCrowded;
		private readonly HomeGridUnderBuildings _borderGrid;
		private readonly HomeSceneLayer _homeSceneLayer;
		private readonly PoolManager _effectsPool;
		/// <summary>
		/// This is non-null only while offline damage is being shown after SyncCity. Update
		/// advances it until it reports completion, and touches on buildings it is still restoring
		/// are ignored.
		/// </summary>
		private ShowDestroyedBuildingsAtBase _restoreBase;

		/// <summary>
		/// This is the city whose Buildings, Obstacles and Weapons events are currently subscribed,
		/// so the handlers can be detached when Share.City is replaced.
		/// </summary>
		private City _lastCity;

		/// <summary>
		/// Building that currently carries the tutorial arrow. TutorialArrow keeps at most one at a
		/// time.
		/// </summary>
		private Building _tutorialArrow;

		/// <summary>
		/// Guards PrerenderBuildings so it runs only on the first SyncCity.
		/// </summary>
		private bool _preInited;
		/// <summary>
		/// Passed to every BuildingModelComponent. In the editor, OnActivated rebuilds the city
		/// when Share.IsPveEditor no longer matches it.
		/// </summary>
		private bool _lastPveBase;
		/// <summary>
		/// Set by SetGoodTimeForRateMe and cleared by RateMeWaiter after its check, whatever the
		/// outcome.
		/// </summary>
		private bool _goodTimeForRateMe;

		/// <summary>
		/// Computed in Init from the building count and restored into CameraMover on every
		/// activation.
		/// </summary>
		private float _homeCameraDefaultHeight;

		/// <summary>
		/// Time of the last queued ArmyReady check. OnProducedRemoved queues at most one per
		/// second.
		/// </summary>
		private DateTime _lastProduced = DateTime.MinValue; 

		/// <summary>
		/// The obstacle and island layers are children of the buildings layer. Icons live on a
		/// separate UI layer with its own pool, and effects get a pool that is shared through
		/// Share.Pools.HomePool. Events are subscribed last, after every field they touch exists.
		/// </summary>
		public HomeScene() : base("Home", BackingSceneMode.Generate)
		{
			_homeSceneLayer = InstantiateLayer<HomeSceneLayer>(Share.UiLayerManager, LayerUiMode.Base);
            _homeSceneLayer.Init();
            
			_buildingsLayer = CreateSubGameObject("Buildings");
			_obstaclesLayer = CreateSubGameObject("Obstacles", _buildingsLayer);
			_islesLayer = CreateSubGameObject("Isles", _buildingsLayer);
			var effects = CreateSubGameObject("Effects");
			_effectsPool = new PoolManager(effects.transform);
			Share.Pools.HomePool = _effectsPool;
			var uiOverBuildings = Share.UiLayerManager.CreateEmptyLayer("HomeIconsOverBuildings", LayerUiMode.Background);
			RegisterLayer(uiOverBuildings);
			var iconPool = new PoolManager(uiOverBuildings.transform);
			_iconPoolProgressbar = iconPool.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.BuildProgressbar), 5);
			_iconPoolCollectGold = iconPool.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.CollectGold), 4);
			_iconPoolSteam = iconPool.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.CollectSteam), 4);
			_iconPoolCrowded = iconPool.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.Crowded), 8);
			_iconPoolSpell = iconPool.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.Spell), 1);
			_iconPoolBarracks = iconPool.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.Barracks), 2);
			_iconPoolLaboratory = iconPool.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.Laboratory), 1);
			_iconPveShip = iconPool.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.PveShip), 1);
			_iconPoolAddResource = iconPool.CreatePool(Share.PrefabLinks.GetIconPrefab(UiIconType.AddResource), 8);
            _buildingContainers = new List<Container<IComponent>>();
			_obstacleContainers = new List<Container<IComponent>>();
			_neighborsController = new NeighborsController();
			var unitsLayer = CreateSubGameObject("Units");
			_unitsAnimation = new UnitsHomeAnimation(unitsLayer.transform, this);

			var peopleLayer = CreateSubGameObject("People");
			_peopleAnimation = new PeopleAnimation(peopleLayer.transform, this);
			_borderGrid = new HomeGridUnderBuildings(Root.transform);
			var selectLayer = InstantiateLayer<SelectionLayer>(Share.UiLayerManager, LayerUiMode.Base);
			_selected = new SelectedBuilding(this, uiOverBuildings.transform, _borderGrid, selectLayer, _neighborsController);
			// Actions chosen on the selection layer are routed to the selected-building helper.
			selectLayer.OnBuildingAction += _selected.PerformAction;
			SetArmyOverviewButton();
			// Any user update rebuilds the whole scene through SyncCity.
			Share.Client.UserUpdated += SyncCity;
			Share.PrimaryScenes.ShopScene.Build += OnBeginBuild;
			Share.Client.Clan.HelpReceived += HelpReceived;
			// It bad time for GC in Update. Lets do now.
			GC.Collect();
		}

		public HomeSceneLayer Layer {
			get { return _homeSceneLayer; }
		}

		public CameraSaveState HomeCameraState { get; set; }

		public bool BorderGridVisible {
			get { return _borderGrid.Visible; }
			set { _borderGrid.Visible = value; }
		}

		public FVector? SelectedObjectPosition {
			get { return _selected.FirstSelectedObjectPosition; }
		}

		public ICityObject SelectedCityObject {
			get { return _selected.FirstSelected; }
		}

		/// <summary>
		/// Looks up the helping player's info asynchronously, then shows a warning with their name,
		/// the unit's display name and its level.
		/// </summary>
		private void HelpReceived(ObjectId from, UnitDescription unit, int level)
		{
			Share.Client.Info.User.Fetch(from, info =>
			{
				MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.Received", info.Name, ShareUtils.DisplayName(unit), level));
			});
		}

		public void SelectHq()
		{
			// Passing true centers the camera on the HQ after selecting it.
			SelectBuilding(Share.User.City.Buildings.Hq(), true);
		}

		public void UpdateSelected()
		{
			_selected.UpdateActions();
		}

		public bool SelectedNewBuilding()
		{
			return _selected.SelectedNewBuilding;
		}

		public void SelectNone()
		{
			_selected.SelectNone();
			_peopleAnimation.SelectBuilding(null);
		}

		public int SelectedCount()
		{
			return _selected.SelectedCount;
		}

		public int SelectedBuildingId()
		{
			// Returns 0 when nothing with a description is selected.
			return _selected.BuildingDescription != null ? _selected.BuildingDescription.Id : 0;
		}

		#region API

		public Container<IComponent> GetContainer(ICityObject obj)
		{
			// Anything that is not a Building is cast to Obstacle, so another ICityObject type
			// would throw InvalidCastException.
			return obj is Building ? GetBuildingContainer((Building) obj) : GetObstacleContainer((Obstacle) obj);
		}

		public Container<IComponent> GetBuildingContainer(Building building)
		{
			// Returns null for an Index outside the list instead of throwing.
			return building.Index >= 0 && building.Index < _buildingContainers.Count ? _buildingContainers[building.Index] : null;
		}

		public Container<IComponent> GetObstacleContainer(Obstacle obstacle)
		{
			// Searches static obstacles by model first, then falls back to the flying obstacles
			// held by the units animation.
			foreach (var container in _obstacleContainers)
			{
				var model = container.Get<ObstacleModelComponent>();
				if (model != null && model.Obstacle == obstacle)
				{
					return container;
				}
			}
			return GetFlyingObstacleContainer(obstacle);
		}

		public Container<IComponent> GetFlyingObstacleContainer(Obstacle obstacle)
		{
			return _unitsAnimation.GetObstacleContainer(obstacle);
		}

		public void ShowResourceCollectEffect(ResourceId resourceId, int count, FVector pos)
		{
			ShowResourceCollectEffect(resourceId, count, View.Model2View(pos));
		}

		public void ShowResourceCollectEffect(Cost value, FVector pos)
		{
			ShowResourceCollectEffect(value.Resource, value.Value, View.Model2View(pos));
		}

		public void ShowResourceCollectEffect(Cost value, UnityEngine.Vector3 unityPosition)
		{
			ShowResourceCollectEffect(value.Resource, value.Value, unityPosition);
		}

		/// <summary>
		/// Non-positive counts show nothing. For example, a ship unload yielding 0 steam draws no
		/// steam effect. The floating "+count" text, such as "+250", starts 1.5 units above the
		/// effect position.
		/// </summary>
		public void ShowResourceCollectEffect(ResourceId resourceId, int count, UnityEngine.Vector3 unityPosition)
		{
			if (count <= 0)
			{
				return;
			}
			var effectPrefab = Share.PrefabLinks.GetResourceCollectEffect(resourceId);
			if (effectPrefab != null)
			{
				var effect = _effectsPool.GetFromPool(effectPrefab);
				effect.transform.position = unityPosition;
			}

			var addResource = _iconPoolAddResource.GetPooledObject(8);
			var addResourcesIcon = addResource.Model.GetComponent<AddResources>();
			unityPosition.y += 1.5f;
			addResourcesIcon.StartAnimation(resourceId, "+" + count, unityPosition, addResource);
		}

		public void UpdateBuildingIcons(Building building)
		{
			// This is also handed to ShowDestroyedBuildingsAtBase as its callback for refreshing a
			// building's icons.
			var container = _buildingContainers[building.Index];
			if (container != null)
			{
				SyncProgress(container, building);
			}
		}

		public void DisableTutorialArrow()
		{
			if (_tutorialArrow != null)
			{
				TutorialArrow(_tutorialArrow, false);
			}
		}

		/// <summary>
		/// Keeps a single arrow. Showing it on one building first hides it on the previous one
		/// through a recursive call. Returns true only when an arrow model was created or an
		/// existing one was removed. When an arrow component already exists, it is only re-anchored
		/// to the model root and false is returned. A building without a container logs an error
		/// and returns false.
		/// </summary>
		public bool TutorialArrow(Building building, bool show = true)
		{
			if (show && _tutorialArrow != null)
			{
				TutorialArrow(_tutorialArrow, false);
			}
			// The field is cleared only when hiding the building that holds the arrow, so hiding
			// another building leaves the current arrow recorded.
			if (!show && _tutorialArrow == building)
			{
				_tutorialArrow = null;
			}
			var done = false;
			var container = GetBuildingContainer(building);
			if (container != null)
			{
				var modelAbove = container.Get<ModelAboveComponent>();
				if (show)
				{
					var model = container.Get<I3DModelComponent>();
					_tutorialArrow = building;
					if (modelAbove == null)
					{
						var tutorialGo = UnityEngine.Object.Instantiate(Share.PrefabLinks.TutorialArrowPrefab);
						tutorialGo.transform.SetParent(Root.transform);

						// The arrow follows the model root with an offset of 0.4 on the Y axis.
						modelAbove = new ModelAboveComponent(tutorialGo, model.Root.transform, new UnityEngine.Vector3(0, 0.4f));
						container.Add(modelAbove);
						done = true;
					}
					else
					{
						modelAbove.Owner = model.Root.transform;
					}
				}
				else
				{
					if (modelAbove != null)
					{
						done = true;
					}
					container.Remove(modelAbove, true);
				}
			}
			else
			{
				UnityEngine.Debug.LogError("TutorialArrow for unknown building=" + building);
			}
			return done;
		}

		#endregion

		/// <summary>
		/// Order matters: ticks advance before selection, building, unit, people and neighbor
		/// updates. Obstacles are updated and culled next, then resource changes are detected, and
		/// last the destroyed-base display advances.
		/// </summary>
		public override void Update()
		{
			base.Update();

			Share.Graphics.Fps.Frame(0);

			var tickProcessed = false;
			// Drains every pending tick, but the units animation is ticked once per frame however
			// many ticks passed.
			while (Share.Tick.UpdateCurentTick())
			{
				tickProcessed = true;
			}
			if (tickProcessed)
			{
				_unitsAnimation.Tick();
			}

			_selected.Update();

			for (var i = 0; i < _buildingContainers.Count; i++)
			{
				_buildingContainers[i].GetAllOf<IUpdatableComponent>(_tmpUpdatable);
				for (var j = 0; j < _tmpUpdatable.Count; j++)
				{
					_tmpUpdatable[j].Update();
				}
			}

			_unitsAnimation.Update();

			_peopleAnimation.Update();

			_neighborsController.Update();

			// Iterates backwards so that RemoveAt does not shift an unvisited container. The inner
			// break stops checking a container that has just been destroyed.
			var i1 = _obstacleContainers.Count;
			while (i1-- > 0)
			{
				var container = _obstacleContainers[i1];
				container.GetAllOf<IUpdatableComponent>(_tmpUpdatable);
				for (var j = 0; j < _tmpUpdatable.Count; j++)
				{
					_tmpUpdatable[j].Update();
				}
				container.GetAllOf(_tmpDeath);
				for (var j = 0; j < _tmpDeath.Count; j++)
				{
					if (_tmpDeath[j].NeedDestroyContainer)
					{
						container.DestroyAll();
						_obstacleContainers.RemoveAt(i1);
						break;
					}
				}
			}
			// This is skipped while no building containers exist. Otherwise, any difference in
			// gold, steam, spell capacity or unit capacity from the cached values triggers a full
			// storage and icon refresh.
			if (_buildingContainers.Count > 0 && (Share.City.Resources.Value.Gold != _lastResourceGold || Share.City.Resources.Value.Steam != _lastResourceSteam ||
				Share.City.Weapons.CapacityAvailable(WeaponType.Spell) != _lastSpellCapacity || Share.City.Weapons.CapacityAvailable(WeaponType.Unit) != _lastUnitCapacity))
			{
				ResourcesChanges();
			}
			if (_restoreBase != null && _restoreBase.Update())
			{
				_restoreBase = null;
			}
		}

		public void OnAchievementCollected()
		{
			_homeSceneLayer.AchievementsBlock.UpdateUnseen();
		}

		/// <summary>
		/// HomeCameraState is null until the first deactivation saves it, so the first activation
		/// keeps the camera that Init placed. After the robots-attack tutorial step, the camera
		/// goes to the HQ instead of the saved state.
		/// </summary>
		protected override void OnActivated()
		{
			base.OnActivated();
			CameraMover.CameraHeightStart = _homeCameraDefaultHeight;
			Share.PrimaryScenes.Chat.Attach(this);
			ResourcesChanges();
			_neighborsController.Refresh();
			Share.Graphics.SwitchBackgroundTo(Share.IsPveEditor ? BackgroundEnvironment.BackgroundType.PveMap : BackgroundEnvironment.BackgroundType.Base);
			if (HomeCameraState != null)
			{
				if (QuestsUtils.TutorialAfterRobotsAttackedUs())
				{
					CameraUtilsEx.ToDefault(Share.User.City.Buildings.Hq().Position);
				}
				else
				{
					Share.Graphics.Camera3D.SetCameraState(HomeCameraState);
				}
			}
			// Only in the editor: switching between the base and the PvE map rebuilds all models
			// with the new flag.
			if (Share.IsEditor && _lastPveBase != Share.IsPveEditor)
			{
				_lastPveBase = Share.IsPveEditor;
				SyncCity();
			}

			// A new waiter starts on every activation.
			Layer.StartCoroutine(RateMeWaiter());

			Share.SoundManager.PlayEnvironmentSounds(Share.PrefabLinks.AudioLinks.HomeScenePreset);
			Share.SoundManager.PauseAllSounds(Name, false);
		}

		/// <summary>
		/// After 5 seconds, the rate scene is pushed only if the scene is still active, the flag is
		/// set and both rating checks pass. The flag is cleared either way, so each
		/// SetGoodTimeForRateMe allows one attempt.
		/// </summary>
		private IEnumerator RateMeWaiter()
		{
			yield return new UnityEngine.WaitForSeconds(5);
			if (Active && _goodTimeForRateMe && RateMeUtils.CanRate() && RateMeUtils.TimeToRate(Share.Client.ServerToClientTime(Share.User.Registered)))
			{
				ShareUtils.Push(Share.PrimaryScenes.RateMeScene);
			}
			_goodTimeForRateMe = false;
		}

		/// <summary>
		/// 22 is the upper bound of the home height range from Init, used while other scenes are
		/// shown. The camera state is saved here for restoration in OnActivated.
		/// </summary>
		protected override void OnDeactivated()
		{
			CameraMover.CameraHeightStart = 22;
			Share.Graphics.Fps.Pause(0);
			Share.Graphics.Camera3D.StopMove();
			HomeCameraState = Share.Graphics.Camera3D.GetCameraState();
			Share.SoundManager.PauseAllSounds(Name, true);
			base.OnDeactivated();
		}

		/// <summary>
		/// Builds the city first, then sizes the camera. Mathf.Lerp clamps its factor to 0..1, so
		/// counting buildings other than walls and traps, 5 or fewer give 15, 30 or more give 22,
		/// and 15 give 15 + 0.4 × 7 = 17.8.
		/// </summary>
		protected override void Init()
		{
			SyncCity();
			var buildings = Share.City.Buildings;
			var countAll = buildings.Count;
			var countWall = buildings.CountOfDescription(Share.ConfigCity.Building[SpecialBuilding.Wall]);
			var countTrap = buildings.CountOfDescription(Share.ConfigCity.Building[SpecialBuilding.Trap]);
			_homeCameraDefaultHeight = UnityEngine.Mathf.Lerp(15, 22, (countAll - countWall - countTrap - 5)/25f);
			CameraMover.CameraHeightStart = _homeCameraDefaultHeight;
			if (QuestsUtils.InTutorial())
			{
				Share.Graphics.ResetCamera();
				if (QuestsUtils.TutorialFirstQuest())
				{
					Share.Graphics.Camera3D.StartTutorialMove();
				}
				else
				{
					Share.Graphics.Camera3D.MoveToEx(Share.User.City.Buildings.Hq().Position, TutorialMovedCenter);
				}
			}
			else
			{
				Share.Graphics.ResetCamera(Share.User.City.Buildings.MassCenter(), Share.ConfigCity.Building.CitySize);
			}
		}

		/// <summary>
		/// The army overview button shows only when the city has at least one ProducerBuilding.
		/// BuildingChanged turns it on later when a producer is constructed.
		/// </summary>
		private void SetArmyOverviewButton()
		{
			var hasProducers = false;
			foreach (var building in Share.City.Buildings)
			{
				if (building is ProducerBuilding)
				{
					hasProducers = true;
					break;
				}
			}
			_homeSceneLayer.ArmyOverviewButton.SetActive(hasProducers);
		}

		/// <summary>
		/// Moves every handler from the previous city to the new one. When the same city is passed
		/// again nothing changes, so repeated SyncCity calls never subscribe twice. The layer's
		/// OnReconnect runs only when an earlier city is being replaced.
		/// </summary>
		private void UpdateCityEvents(City newCity)
		{
			if (newCity != _lastCity)
			{
				if (_lastCity != null)
				{
					_lastCity.Buildings.Added -= BuildingAdded;
					_lastCity.Buildings.Changed -= BuildingChanged;
					_lastCity.Buildings.Removed -= BuildingRemoved;
					_lastCity.Obstacles.Added -= AddStaticObstacle;
					_lastCity.Obstacles.Changed -= ObstacleChanged;
					_lastCity.Obstacles.Removed -= ObstacleRemoved;
					_lastCity.Weapons.WeaponChanged -= OnProducedRemoved;
					FlurryUtils.Unsubscribe(_lastCity);
					_homeSceneLayer.OnReconnect();
				}
				_lastCity = newCity;
				newCity.Buildings.Added += BuildingAdded;
				newCity.Buildings.Changed += BuildingChanged;
				newCity.Buildings.Removed += BuildingRemoved;
				newCity.Obstacles.Added += AddStaticObstacle;
				newCity.Obstacles.Changed += ObstacleChanged;
				newCity.Obstacles.Removed += ObstacleRemoved;
				newCity.Weapons.WeaponChanged += OnProducedRemoved;
				FlurryUtils.Subscribe(newCity);
			}
		}

		/// <summary>
		/// Fires only for a positive unit count with a producer, when all unit producers have
		/// stopped and at least one second has passed since the last check. ArmyReady then runs a
		/// second later and re-checks that production is still stopped before warning.
		/// </summary>
		private void OnProducedRemoved(WeaponType type, int descId, int count, ProducerBuilding producer)
		{
			if (type == WeaponType.Unit && count > 0 && producer != null && ProducerViewScript.AllStopped(WeaponType.Unit) && DateTime.UtcNow - _lastProduced > TimeSpan.FromSeconds(1))
			{
				_lastProduced = DateTime.UtcNow;
				Share.ClientContext.Enqueue(ArmyReady, TimeSpan.FromMilliseconds(1000));
			}
		}

		private void ArmyReady()
		{
			if (ProducerViewScript.AllStopped(WeaponType.Unit))
			{
				MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ArmyReady"));
			}
		}

		/// <summary>
		/// Full rebuild. Handlers are moved to the current city, the selection is cleared and all
		/// containers are destroyed. Storage caches are refreshed before AddBuilding, so crowded
		/// icons read current flags. Obstacles are batched only after every static obstacle exists.
		/// </summary>
		private void SyncCity()
		{
			UpdateCityEvents(Share.City);
			SelectNone();
			_buildingContainers.DestroyAll();
			_buildingContainers.Clear();
			_obstacleContainers.DestroyAll();
			_obstacleContainers.Clear();
			_neighborsController.Clear();
			_restoreBase = null;
			UpdateAllBuildingStorages();
			if (!_preInited)
			{
				_preInited = true;
				PrerenderBuildings(Share.City.Buildings, Share.City.Obstacles);
			}
			foreach (var building in Share.City.Buildings)
			{
				AddBuilding(building);
			}
			foreach (var obstacle in Share.City.Obstacles)
			{
				AddStaticObstacle(obstacle);
			}
			var offlineEvents = Share.User.OfflineEvents;
			// Offline events are cleared without display during the tutorial. Otherwise destroyed
			// buildings are replayed and the greeting is shown.
			if (offlineEvents.Count > 0)
			{
				if (QuestsUtils.InTutorial())
				{
					AttackedGreetingsLayer.ClearOfflineActions();
				}
				else
				{
					ShowDestroyedBuildings(offlineEvents.Damages);
					AttackedGreetingsLayer.Show(offlineEvents);
				}
			}
			_unitsAnimation.City = Share.City;
			_peopleAnimation.Init(Share.City);
			ObstaclesBatcher.BatchObstacles();
		}

		/// <summary>
		/// Updates the caches. When any fill level or crowded flag changed, every building model
		/// and its icons are resynced. Every icon is then told to update immediately, whether or
		/// not models changed.
		/// </summary>
		private void ResourcesChanges()
		{
			if (UpdateAllBuildingStorages())
			{
				UpdateBuildingsModel();
			}
			for (var i = 0; i < _buildingContainers.Count; i++)
			{
				_buildingContainers[i].GetAllOf<IUpdatableIcon>(_tmpUpdatableIcon);
				for (var j = 0; j < _tmpUpdatableIcon.Count; j++)
				{
					_tmpUpdatableIcon[j].UpdateNow();
				}
			}
		}

		/// <summary>
		/// Also refreshes the cached values that Update compares against. Returns true when a
		/// crowded flag flipped or any storage, producer or camp fill changed. All four fill
		/// updates always run, because they are evaluated before being combined.
		/// </summary>
		private bool UpdateAllBuildingStorages()
		{
			_lastResourceGold = (int) Share.City.Resources.Value.Gold;
			_lastResourceSteam = (int) Share.City.Resources.Value.Steam;
			_lastSpellCapacity = Share.City.Weapons.CapacityAvailable(WeaponType.Spell);
			_lastUnitCapacity = Share.City.Weapons.CapacityAvailable(WeaponType.Unit);
			var goldCrowded = Share.City.ResourceCapacityFilled(ResourceId.Gold) >= 1;
			var steamCrowded = Share.City.ResourceCapacityFilled(ResourceId.Steam) >= 1;
			var icoChanged = goldCrowded != _lastGoldCrowded || steamCrowded != _lastSteamCrowded;
			_lastGoldCrowded = goldCrowded;
			_lastSteamCrowded = steamCrowded;
			var modelsGoldChanged = UpdateBuildingFill(ResourceId.Gold);
			var modelsSteamChanged = UpdateBuildingFill(ResourceId.Steam);
			var modelsSpellChanged = UpdateWeaponsFill(WeaponType.Spell);
			var modelsUnitChanged = UpdateWeaponsFill(WeaponType.Unit);
			var modelsChanged = modelsGoldChanged || modelsSteamChanged || modelsSpellChanged || modelsUnitChanged;
			return modelsChanged || icoChanged;
		}

		private bool UpdateBuildingFill(ResourceId resource)
		{
			var modelsChanged = false;
			// FillStorages yields pairs of building index and fill value. Each index is cast to
			// StorageBuilding, so it must refer to a storage.
			var fillStorages = BuildingUtils.FillStorages(Share.City, resource);
			foreach (var building in fillStorages)
			{
				var storage = (StorageBuilding) Share.City.Buildings[building.Key];
				if (storage.UpdateStorageCount(resource, building.Value))
				{
					modelsChanged = true;
				}
			}
			return modelsChanged;
		}

		private bool UpdateWeaponsFill(WeaponType weaponType)
		{
			var modelsChanged = false;
			var capacity = Share.City.Buildings.WeaponCapacity(weaponType);
			var produced = Share.City.Weapons.ProducedWeight(weaponType);
			// With no capacity the fill is Empty. For example, 30 produced against a capacity of
			// 40 passes 0.75 to PercentToFill.
			var fillEnum = capacity > 0 ? BuildingUtils.PercentToFill(produced * 1.0f / capacity * 1.0f) : BuildingFill.Empty;
			foreach (var building in Share.City.Buildings)
			{
				// && binds tighter than ||, so the test reads as producers of this weapon type, or
				// camps when the type is Unit.
				if (building is ProducerBuilding && ((ProducerBuilding) building).ProduceType == weaponType || building is CampBuilding && weaponType == WeaponType.Unit)
				{
					if (building.Fill != fillEnum)
					{
						modelsChanged = true;
						building.Fill = fillEnum;
					}
				}
			}
			return modelsChanged;
		}

		/// <summary>
		/// Called by the ship's expedition component. Zero amounts in the unloaded hold draw
		/// nothing, because the effect method skips non-positive counts.
		/// </summary>
		private void DoUnloadPveShip(UnityEngine.Vector3 pos)
		{
			var dropped = PveUtils.DoUnloadHold();
			if (dropped != null)
			{
				ShowResourceCollectEffect(ResourceId.Gold, (int) dropped.Value.Gold, pos);
				ShowResourceCollectEffect(ResourceId.Steam, (int) dropped.Value.Steam, pos);
			}
		}

		#region City events

		/// <summary>
		/// The container is added before ResourcesChanges, so the new building's fill and icons are
		/// included.
		/// </summary>
		private void BuildingAdded(Building building)
		{
			AddBuilding(building);
			ResourcesChanges();
			_unitsAnimation.OnBuildingAdded(building);
		}

		/// <summary>
		/// Construction completion plays a size-based effect and, in the tutorial, sends a
		/// statistic. A building whose Index has no container only refreshes the selection.
		/// Otherwise its model and icons are resynced, the neighbors are updated unless it is
		/// selected, and a finished producer reveals the army button.
		/// </summary>
		private void BuildingChanged(Building building, BuildingChangeReason reason)
		{
			if (reason == BuildingChangeReason.Constructed)
			{
				if (QuestsUtils.InTutorial())
				{
					Share.Statistic.SendEvent(String.Format("tutorial_build_{0}_finish", building.Description.Name), "accelerate", _selected.UsedImmediate ? "1" : "0", false);
				}
				ShowConstructionDone(building.Position, building.Description.Width.ToInt());
			}
			if (reason == BuildingChangeReason.ConstructionStarted || reason == BuildingChangeReason.ConstructionCancelled || reason == BuildingChangeReason.Constructed)
			{
				_homeSceneLayer.UpdateShopButtonNotifier();
			}
			if (building.Index < 0 || building.Index >= _buildingContainers.Count)
			{
				if (_selected.BuildingSelected(building))
				{
					_selected.SelectedBuildingChanged();
				}
				return;
			}
			var container = _buildingContainers[building.Index];
			var componentForCityObject = container.Get<IComponentForCityObject>();
			if (componentForCityObject != null)
			{
				componentForCityObject.UpdateModel();
			}
			SyncProgress(container, building);
			if (_selected.BuildingSelected(building))
			{
				_selected.SelectedBuildingChanged();
			}
			else
			{
				_neighborsController.BuildingChanged(building);
			}
			ResourcesChanges();
			if (reason == BuildingChangeReason.Constructed && building is ProducerBuilding)
			{
				if (!_homeSceneLayer.ArmyOverviewButton.activeSelf)
				{
					_homeSceneLayer.ArmyOverviewButton.SetActive(true);
				}
			}
		}

		/// <summary>
		/// The replacement index mirrors the model's swap-remove. With 5 containers, removing index
		/// 1 with replacement 4 destroys slot 1, moves container 4 into slot 1 and drops the last
		/// slot, leaving 4. When replacement equals the index, the slot is simply removed.
		/// </summary>
		private void BuildingRemoved(Building building, int replacement)
		{
			var index = building.Index;
			_buildingContainers[index].DestroyAll();
			_buildingContainers[index] = _buildingContainers[replacement];
			_buildingContainers.RemoveAt(replacement);
			if (_selected.BuildingSelected(building))
			{
				SelectNone();
			}
			_neighborsController.RemoveBuilding(building);
			_unitsAnimation.OnBuildingRemoved(building);
			ResourcesChanges();
		}

		private void ObstacleChanged(Obstacle obstacle)
		{
			var container = GetObstacleContainer(obstacle);
			if (container == null)
			{
				UnityEngine.Debug.LogError("ObstacleChanged but container not found. obstacle=" + obstacle);
			}
			else
			{
				SyncProgress(container, obstacle);
			}
			if (_selected.ObstacleSelected(obstacle))
			{
				_selected.SelectObstacle(obstacle, false);
			}
		}

		/// <summary>
		/// The reward effect starts at the model's position when one exists, otherwise at the
		/// obstacle's model position. A container with a model is marked Death and loses its flying
		/// motion component. One without a model is destroyed and removed at once.
		/// </summary>
		private void ObstacleRemoved(Obstacle obstacle, DateTime when, Cost reward)
		{
			if (_selected.ObstacleSelected(obstacle))
			{
				SelectNone();
			}
			var container = GetObstacleContainer(obstacle);
			if (container != null)
			{
				var modelComponent = container.Get<ObstacleModelComponent>();
				if (reward.Value > 0)
				{
					if (modelComponent != null)
					{
						ShowResourceCollectEffect(reward, modelComponent.Model.transform.position);
					}
					else
					{
						ShowResourceCollectEffect(reward, obstacle.Position);
					}
				}
				if (modelComponent != null)
				{
					modelComponent.Death = true;
					container.RemoveAllOf<FlyingObstaclePositionAndRotationComponent>(true);
				}
				else
				{
					_obstacleContainers.Remove(container);
					container.DestroyAll();
				}
			}
		}

		/// <summary>
		/// Linear scan by model instance. Returns null when no container matches or the matched
		/// object is not a Building.
		/// </summary>
		private Building FindBuildingByModel(UnityEngine.GameObject obj)
		{
			foreach (var container in _buildingContainers)
			{
				var model = container.Get<BuildingModelComponent>();
				if (model != null && model.Model == obj)
				{
					return model.OriginalBuilding as Building;
				}
			}
			return null;
		}

		private Obstacle FindObstacleByModel(UnityEngine.GameObject obj)
		{
			foreach (var container in _obstacleContainers)
			{
				var model = container.Get<ObstacleModelComponent>();
				if (model != null && model.Model == obj)
				{
					return model.Obstacle;
				}
			}
			// Static obstacles are checked first, then flying ones owned by the units animation.
			return _unitsAnimation.FindObstacleByModel(obj);
		}

		#endregion

		/// <summary>
		/// Towers also get a turret component, and an island model is parented to the isles layer
		/// when one is created. SyncProgress runs before the container is appended. The count check
		/// logs when the appended slot does not equal building.Index.
		/// </summary>
		private void AddBuilding(Building building)
		{
			var container = new Container<IComponent>();
			var submodel = (BuildingModelComponent) container.Add(new BuildingModelComponent(building, false, _lastPveBase));
			submodel.Root.transform.SetParent(_buildingsLayer.transform, false);
			if (building is TowerBuilding)
			{
				container.Add(new HomeTurretComponent(building, submodel));
			}
			var islands = container.CheckedAdd(IslandModelComponent.Create(building));
			if (islands != null)
			{
				islands.Root.transform.SetParent(_islesLayer.transform, false);
			}
			SyncProgress(container, building);
			_buildingContainers.Add(container);
			if (_buildingContainers.Count != building.Index + 1)
			{
				UnityEngine.Debug.LogErrorFormat("Count buildingContainers({0}) != new building.Index({1})", _buildingContainers.Count, building.Index);
			}
			_neighborsController.AddBuilding(building, container);
		}

		private void AddStaticObstacle(Obstacle obstacle)
		{
			// Flying obstacles are handled by the units animation and get no container here.
			if (ObstacleUtils.IsFlyingObstacle(obstacle))
			{
				return;
			}
			var container = new Container<IComponent>();
			var submodel = (ObstacleModelComponent) container.Add(new ObstacleModelComponent(obstacle));
			submodel.Root.transform.SetParent(_obstaclesLayer.transform, false);
			_obstacleContainers.Add(container);
			SyncProgress(container, obstacle);
			_neighborsController.AddStaticObstacle(obstacle.Rect);
		}

		private void UpdateBuildingsModel()
		{
			// Buildings whose Index falls outside the container list are logged and skipped.
			var count = _buildingContainers.Count;
			foreach (var building in Share.City.Buildings)
			{
				if (building.Index < 0 || building.Index >= count)
				{
					UnityEngine.Debug.LogError("Wrong building.Index=" + building.Index + " at " + building);
					continue;
				}
				var container = _buildingContainers[building.Index];
				var changable = container.Get<IComponentForCityObject>();
				if (changable != null)
				{
					changable.UpdateModel();
				}
				SyncProgress(container, building);
			}
		}

		/// <summary>
		/// Adds or removes the progress bar so that its presence always matches InCollectProgress.
		/// </summary>
		public void SyncProgress(Container<IComponent> container, Obstacle obstacle)
		{
			var progress = container.Get<ProgressComponent>();
			var reqProgress = ObstacleUtils.InCollectProgress(obstacle);
			if (reqProgress != (progress != null))
			{
				if (reqProgress)
				{
					container.Add(new ProgressComponent(container.Get<I3DModelComponent>().Root, obstacle, _iconPoolProgressbar.GetPooledObject()));
				}
				else
				{
					container.Remove(progress, true);
				}
			}

		}

		/// <summary>
		/// A progress bar is kept while the building is under construction. After that, each icon
		/// component is added once, since every add first checks for an existing component. Storage
		/// crowded icons are toggled both ways from the cached flags. Camps get a crowded icon when
		/// full.
		/// </summary>
		private void SyncProgress(Container<IComponent> container, Building building)
		{
			var progress = container.Get<ProgressComponent>();
			var reqProgress = building.UnderConstruction;
			if (reqProgress != (progress != null))
			{
				if (reqProgress)
				{
					container.Add(new ProgressComponent(container.Get<I3DModelComponent>().Root, building, _iconPoolProgressbar.GetPooledObject()));
				}
				else
				{
					container.Remove(progress, true);
				}
			}
			
			if (!reqProgress)
			{
				// mine
				if (building is MineBuilding && container.Get<MineBuildingCollectIconComponent>() == null)
				{
					container.Add(new MineBuildingCollectIconComponent((MineBuilding) building, _selected.ActionCollect,
						container.Get<I3DModelComponent>().Root, CreateUiCollectIcon(((MineBuilding) building).MineLevel.ProductionResource)));
				}
				if (building is StorageBuilding)
				{
					var crowded = StorageBuildingCrowded((StorageBuilding) building);
					var crowdedComponent = container.Get<CrowdedComponent>();
					if (crowded != (crowdedComponent != null))
					{
						if (crowded)
						{
							container.Add(new CrowdedComponent(container.Get<I3DModelComponent>().Root, building, _iconPoolCrowded.GetPooledObject()));
						}
						else
						{
							container.Remove(crowdedComponent, true);
						}
					}
				}
				if (building is CampBuilding && building.Fill == BuildingFill.Filled && container.Get<CrowdedComponent>() == null)
				{
					container.Add(new CrowdedComponent(container.Get<I3DModelComponent>().Root, building, _iconPoolCrowded.GetPooledObject()));
				}
				if (building is LaboratoryBuilding && container.Get<LaboratoryComponent>() == null)
				{
					container.Add(new LaboratoryComponent(container.Get<I3DModelComponent>().Root, (LaboratoryBuilding) building, _iconPoolLaboratory.GetPooledObject()));
				}
				var producer = building as ProducerBuilding;
				if (producer != null && container.Get<ProducerComponent>() == null)
				{
					container.Add(new ProducerComponent(container.Get<I3DModelComponent>().Root, producer, producer.ProduceType == WeaponType.Spell ? _iconPoolSpell.GetPooledObject(1) : _iconPoolBarracks.GetPooledObject(1)));
				}
				// Walls and traps never get an upgrade icon. Other buildings get one only when
				// BuildingCanBeUpgrade passes.
				if (building.Description.SpecialType != SpecialBuilding.Trap
					&& building.Description.SpecialType != SpecialBuilding.Wall
					&& container.Get<BuildingUpgradeIconComponent>() == null && BuildingCanBeUpgrade(building))
				{
					container.Add(new BuildingUpgradeIconComponent(
						Share.CityService,
						container.Get<BuildingModelComponent>(),
						building.Index));
				}
				var pveShip = building as ShipBuilding;
				if (pveShip != null && container.Get<ExpeditionProgressComponent>() == null)
				{
					container.Add(new ExpeditionProgressComponent(DoUnloadPveShip, container.Get<I3DModelComponent>().Root, pveShip, _iconPveShip.GetPooledObject()));
				}
				var pveBuilding = building as IBoostable;
				// The boost effect is added while the boost end time is still after the building's
				// current time.
				if (pveBuilding != null && pveBuilding.BoostStop > building.Now && container.Get<BuildingBoostEffectComponent>() == null)
				{
					container.Add(new BuildingBoostEffectComponent(building, container.Get<I3DModelComponent>().Root, _buildingsLayer.transform, Share.PrefabLinks.Buildings.BoostEffect));
				}
			}
		}

		/// <summary>
		/// Only storages with exactly one capacity entry of gold or steam can be crowded. The
		/// answer comes from the flags cached by UpdateAllBuildingStorages, so that must run first.
		/// </summary>
		private bool StorageBuildingCrowded(StorageBuilding building)
		{
			if (building.StorageLevelDescription.Capacities.Length == 1)
			{
				switch (building.StorageLevelDescription.Capacities[0].Resource)
				{
					case ResourceId.Gold:
						return _lastGoldCrowded;
					case ResourceId.Steam:
						return _lastSteamCrowded;
				}
			}
			return false;
		}

		private PoolManager.PooledObject CreateUiCollectIcon(ResourceId resource)
		{
			switch (resource)
			{
				case ResourceId.Gold:
					return _iconPoolCollectGold.GetPooledObject(4);
				case ResourceId.Steam:
					return _iconPoolSteam.GetPooledObject(4);
				default:
					// Mines producing anything other than gold or steam throw here.
					throw new Exception("Undefined mine resource=" + resource);
			}
		}

		/// <summary>
		/// Requires UpgradeAvailable, then asks the city service with false as the second argument.
		/// Any reply flag other than LowHq blocks the icon, so a reply of only LowHq still shows
		/// it.
		/// </summary>
		private bool BuildingCanBeUpgrade(Building building)
		{
			if (building.UpgradeAvailable)
			{
				var reply = Share.CityService.Upgrade(building.Index, false);
				return (reply & ~ChangeCityReply.LowHq) == 0;
			}
			return false;
		}

		public void OnBeginBuild(ICityObjectDescription description)
		{
			_selected.SelectNewBuilding(description);
		}

		public override void Scroll(float scroll)
		{
			Share.Graphics.Scroll(scroll);
		}

		/// <summary>
		/// Returns null while the tutorial camera move runs. A mouse event with a non-zero finger
		/// skips all hit testing. Unit touches win first. Otherwise the selected building's
		/// collider is tested before a general raycast, and the collider's parent is the model
		/// looked up. Without a collider, the grid position finds an obstacle, then a building.
		/// </summary>
		protected override IInputState CreateInputState(IList<Touch> touches)
		{
			if (Share.Graphics.Camera3D.TutorialMoving)
			{
				return null;
			}
			var item = touches[0];
			if (item.Phase != UnityEngine.TouchPhase.Ended)
			{
				Share.Graphics.Camera3D.StopMove();
			}
			var modelFinger = Share.Graphics.Camera3D.ScreenToModel(item.Position);
			Building clickToBuilding = null;
			Obstacle clickToObstacle = null;
			var animation = item.ItsMouse && item.Finger > 0;
			if (!animation)
			{
				var unitPressed = _unitsAnimation.CreateInputState(item);
				if (unitPressed != null)
				{
					return unitPressed;
				}

				var collider = _selected.ScreenToSelectedBuildingCollider(item.Position) ?? Share.Graphics.Camera3D.ScreenToCollider(item.Position);
				if (collider != null)
				{
					var click = collider.transform.parent.gameObject;
					clickToBuilding = FindBuildingByModel(click);
					if (clickToBuilding == null)
					{
						clickToObstacle = FindObstacleByModel(click);
						if (clickToObstacle == null && !_selected.SelectedNewBuilding)
						{
							UnityEngine.Debug.LogWarning("Collider=" + collider.gameObject.FullName() + " without building", click);
						}
					}
				}
				else
				{
					// workaround: if building model is not collider or building not render
					clickToObstacle = Share.City.Obstacles.At(modelFinger);
					if (clickToObstacle == null)
					{
						clickToBuilding = _selected.GetSelectedBuildingNearPosition(modelFinger) ?? Share.City.Buildings.At(modelFinger);
					}
				}
			}
			// Buildings still shown as restoring after offline damage cannot be clicked.
			if (_restoreBase != null && clickToBuilding != null && _restoreBase.IsBuildingRestoring(clickToBuilding))
			{
				clickToBuilding = null;
			}
			// Touching the current selection starts a move state if one is available. While a new
			// building is being placed, the touch moves it. Otherwise a switcher selects on tap or
			// moves the camera, and a null building there clears the selection.
			if ((clickToBuilding != null && _selected.BuildingSelected(clickToBuilding)) || (clickToObstacle != null && _selected.ObstacleSelected(clickToObstacle)))
			{
				var rotatingState = _selected.CreateMovingInputState();
				if (rotatingState != null)
				{
					return rotatingState;
				}
			}
			else if (_selected.SelectedNewBuilding)
			{
				return _selected.CreateMovingNewBuildingInputState(modelFinger);
			}
			if (clickToObstacle != null)
			{
				return new InputStateSwitcher(this, p => SelectObstacle(clickToObstacle), Share.Graphics.MakeCameraMover(QuestsUtils.InTutorial()));
			}
			return new InputStateSwitcher(this, p => SelectBuilding(clickToBuilding, false), Share.Graphics.MakeCameraMover(QuestsUtils.InTutorial()));
		}

		/// <summary>
		/// In the tutorial, when no selection is needed, only buildings under construction can be
		/// selected. Control-click in the editor starts building a copy at the same level. A
		/// building whose resources can be collected is collected instead of selected.
		/// </summary>
		private void SelectBuilding(Building building, bool focusOnBuild)
		{
			if (QuestsUtils.InTutorial() && !QuestsUtils.TutoriaNeedSelection())
			{
				if (building == null || !building.UnderConstruction)
				{
					SelectNone();
					return;
				}
			}
			if (Share.IsEditor && building != null)
			{
				if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftControl) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightControl))
				{
					OnBeginBuild(building.Description);
					_selected.BldLevel = building.Level;
					return;
				}
			}
			if (_selected.CollectIfCan(building))
			{
				SelectNone();
				return;
			}
			_selected.SelectBuilding(building);
			if (focusOnBuild)
			{
				_selected.CenterCameraToSelected(1);
			}
			_peopleAnimation.SelectBuilding(building);
		}

		/// <summary>
		/// Control-click in the editor starts building the obstacle's description. An obstacle with
		/// DescriptionId 1 triggers DoRemoveAllGraves instead of selection. The people animation is
		/// always deselected.
		/// </summary>
		private void SelectObstacle(Obstacle obstacle)
		{
			if (Share.IsEditor)
			{
				if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftControl) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightControl))
				{
					OnBeginBuild(obstacle.Description);
					return;
				}
			}
			if (obstacle.DescriptionId == 1)
			{
				DoRemoveAllGraves();
			}
			else
			{
				_selected.SelectObstacle(obstacle, true);
			}
			_peopleAnimation.SelectBuilding(null);
		}

		/// <summary>
		/// Walks backwards through the static obstacle containers. Each grave model is marked Death
		/// and shows its first reward entry at its position. One CollectGraves call then applies
		/// the change, and any reply other than Ok is logged.
		/// </summary>
		private void DoRemoveAllGraves()
		{
			var index = _obstacleContainers.Count;
			while (index-- > 0)
			{
				var container = _obstacleContainers[index];
				var obstacle = container.Get<ObstacleModelComponent>();
				if (obstacle != null && obstacle.IsGrave)
				{
					obstacle.Death = true;
					var obs = obstacle.Obstacle;
					ShowResourceCollectEffect(obs.Description.RewardResource, obs.Description.Rewards[0].Count, obs.Position);
				}
			}

			var reply = Share.CityService.CollectGraves(true);
			if (reply != ChangeCityReply.Ok)
			{
				UnityEngine.Debug.LogError("Error collect graves " + reply);
			}
		}

		protected override void BackButtonPressed()
		{
			MessageBoxLayer.TryQuit();
		}

		/// <summary>
		/// Selects and jumps to the barracks only when this scene is active. The army view opens
		/// either way when a barracks exists.
		/// </summary>
		public void EnterBarracks()
		{
			var barracks = BuildingsUtils.FindBarracks(Share.City.Buildings);
			if (barracks != null)
			{
				if (Active)
				{
					SelectBuilding(barracks, false);
					Share.Graphics.Camera3D.MoveFast(barracks.Position);
				}
				Share.PrimaryScenes.ShowArmy(barracks);
			}
		}

		private void ShowDestroyedBuildings(int[] damages)
		{
			_restoreBase = new ShowDestroyedBuildingsAtBase(true, Share.City.Buildings, damages, _iconPoolProgressbar, GetBuildingContainer, UpdateBuildingIcons);
		}

		/// <summary>
		/// Width selects the effect: width 3 uses ConstructDoneEffects[2]. Widths outside 1..Length
		/// log an error and play no effect or sound.
		/// </summary>
		private void ShowConstructionDone(FVector position, int size)
		{
			if (size < 1 || size > Share.PrefabLinks.Buildings.ConstructDoneEffects.Length)
			{
				UnityEngine.Debug.LogError("Undefined building size=" + size);
				return;
			}
			var effectPrefab = Share.PrefabLinks.Buildings.ConstructDoneEffects[size - 1];
			if (effectPrefab != null)
			{
				var effect = _effectsPool.GetFromPool(effectPrefab);
				effect.transform.position = View.Model2View(position);
			}
			AudioSoundExt.Play(AudioSounds.BldDone);
		}

		/// <summary>
		/// Queues the first size-3 island prefab, then one prefab per distinct building
		/// description, at the level of the first building seen with it, and one per distinct
		/// obstacle description. Everything is rendered in a single pass.
		/// </summary>
		private void PrerenderBuildings(Buildings buildings, Obstacles obstacles)
		{
			if (Share.PrefabLinks == null)
			{
				// tests
				return;
			}
			PreRenderEffects.Clear();
			var islandPrefabs = Share.PrefabLinks.GetIslandsBySize(3);
			if (islandPrefabs != null && islandPrefabs.Length > 0)
			{
				PreRenderEffects.AddPrefab(islandPrefabs[0]);
			}
			var used = new HashSet<int>();
			foreach (var building in buildings)
			{
				if (used.Add(building.DescriptionId))
	            {
	                PreRenderEffects.AddPrefab(Share.PrefabLinks.Buildings.GetBuildingPrefab(building.Description, building.Level, BuildingDestination.Home));
	            }
			}
            // The set is reused for obstacles, since their description ids are tracked separately
            // from building ids.
            used.Clear();
			foreach (var obstacle in obstacles)
			{
				if (used.Add(obstacle.DescriptionId))
				{
                    var prefab = Share.PrefabLinks.Buildings.GetObstaclePrefab(obstacle.Description.Name, obstacle.Description.Width.ToInt());
					PreRenderEffects.AddPrefab(prefab);
				}
			}
			PreRenderEffects.Render();
		}

		/// <summary>
		/// Allows a single rate prompt on the next activation's delayed check.
		/// </summary>
		public void SetGoodTimeForRateMe()
		{
			_goodTimeForRateMe = true;
		}
	}
}
