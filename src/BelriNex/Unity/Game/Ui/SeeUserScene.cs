/*
 * Shows another user's base for viewing only. Setting UserId requests the profile from the server,
 * and its callback SetUser rebuilds one component container per building and per obstacle through
 * SyncCity, then centers the camera on the base. Update then advances game ticks and updates those
 * containers and the animations each frame, while touch input either selects a building or moves
 * the camera, with only the Info action available. Entering the scene stack closes the chat
 * opener; leaving restores it, resets UserId to ObjectId.Bad and stops sounds.
 */
namespace BelriNex.Unity.Game.Ui
{
    using System.Collections.Generic;

    using UnityEngine;

    using global::Common.Geometry;
    using global::Common.Nexus;

    using BelriNex.Model.User;

    using global::Unity.GameEngine;
    using Unity.Game.BuildingGameObject;
    using Unity.Game.Components;
    using Unity.Game.Components.Home;
    using Unity.Game.Ui.Battle;
    using Unity.Game.Ui.Home;
    using Unity.Game.Islands;
    using global::Unity.Utils;

    public class SeeUserScene : SceneBase, IUserHomeScene
    {
        /// <summary>
        /// AddBuilding appends one container per city building in enumeration order, and
        /// GetBuildingContainer reads this list by building.Index, which relies on that index
        /// matching the order of appending.
        /// </summary>
        private readonly List<Container<IComponent>> _buildingContainers;
        private readonly List<Container<IComponent>> _obstacleContainers;
        private readonly GameObject _buildingsLayer;
        private readonly GameObject _obstaclesLayer;
        private readonly UnitsHomeAnimation _unitsAnimation;
        private readonly PeopleAnimation _peopleAnimation;
        private readonly NeighborsController _neighborsController;
        private readonly BattleGridUnderBuildings _borderGrid;
        private readonly SelectedBuildingSimple _selectedBuilding;
        private readonly SelectedBuildingNameIcon _selectedBuildingNameIcon;

        /// <summary>
        /// Reused buffer for collecting each container's updatable components in Update.
        /// </summary>
        private readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>();

        /// <summary>
        /// Active replay of offline damage; dropped once its Update reports true.
        /// </summary>
        private ShowDestroyedBuildingsAtBase _restoreBase;

        private ObjectId _userId;
        private User _userProfile;

        private readonly SeeUserLayer _layer;
        /// <summary>
        /// Chat opener state saved on entering the scene stack and restored on leaving it.
        /// </summary>
        private bool _chatOpenerPreviousValue;

        public SeeUserScene()
            : base("SeeUser", BackingSceneMode.Generate)
        {
            _buildingContainers = new List<Container<IComponent>>();
            _obstacleContainers = new List<Container<IComponent>>();
            _buildingsLayer = CreateSubGameObject("Buildings");
            _obstaclesLayer = CreateSubGameObject("Obstacles");
            _neighborsController = new NeighborsController();
            _unitsAnimation = new UnitsHomeAnimation(CreateSubGameObject("Units").transform, this);
            _peopleAnimation = new PeopleAnimation(CreateSubGameObject("People").transform, this);
            _borderGrid = new BattleGridUnderBuildings(Root.transform);

            // Icons over buildings get their own background-mode layer registered with this scene,
            // and the selection helper uses GetBuildingContainer to map a selected building to its
            // models.
            var iconsOverBuildings = Share.UiLayerManager.CreateEmptyLayer("SeeUserIconsOverBuildings", LayerUiMode.Background);
            RegisterLayer(iconsOverBuildings);
            _selectedBuildingNameIcon = new SelectedBuildingNameIcon(iconsOverBuildings.transform);

            var selectionLayer = this.InstantiateLayer<SelectionLayer>(Share.UiLayerManager, LayerUiMode.Base);

            _selectedBuilding = new SelectedBuildingSimple(_selectedBuildingNameIcon, selectionLayer, GetBuildingContainer, Root.transform);
            selectionLayer.OnBuildingAction += OnBuildingAction;

            _layer = this.InstantiateLayer<SeeUserLayer>(Share.UiLayerManager, LayerUiMode.Base);
        }

        public User UserProfile
        {
            get
            {
                return _userProfile;
            }
        }

        public City UserCity
        {
            get
            {
                return _userProfile != null ? _userProfile.City : null;
            }
        }

        public ObjectId UserId
        {
            get
            {
                return _userId;
            }

            set
            {
                // Only a real change of id does anything; a valid id shows the preloader until the
                // asynchronous profile request calls SetUser.
                if (_userId != value)
                {
                    _userId = value;
                    Debug.Log("New user id=" + value);
                    if (_userId != ObjectId.Bad)
                    {
                        _layer.Preloader.SetActive(true);
                        Share.Client.Info.RequestUserProfile(_userId, SetUser);
                    }
                    else
                    {
                        SetUser(null);
                    }
                }
            }
        }

        public bool BorderGridVisible
        {
            get
            {
                return _borderGrid.Visible;
            }

            set
            {
                _borderGrid.Visible = value;
            }
        }

        /// <summary>
        /// When false, the damage from offline attacks is not shown on the buildings.
        /// </summary>
        public bool WithDamages { get; set; } = true;

        public void SetUserProfile(ObjectId userId, User userProfile)
        {
            // Takes an already loaded profile without a server request; with an ObjectId.Bad id,
            // SetUser returns early.
            if (_userId != userId)
            {
                _userId = userId;
                SetUser(_userId != ObjectId.Bad ? userProfile : null);
            }
        }

        public Container<IComponent> GetBuildingContainer(Building building)
        {
            // Returns null for an index past the list end, e.g. when no city is loaded and the
            // list is empty.
            return building.Index >= _buildingContainers.Count ? null : _buildingContainers[building.Index];
        }

        public Container<IComponent> GetObstacleContainer(Obstacle obstacle)
        {
            foreach (var c in _obstacleContainers)
            {
                var o = c.Get<ObstacleModelComponent>();
                if (o != null && o.Obstacle == obstacle)
                {
                    return c;
                }
            }

            // Obstacles not found among the static containers are looked up in the units
            // animation.
            return _unitsAnimation.GetObstacleContainer(obstacle);
        }

        public override void Update()
        {
            base.Update();

            if (_userProfile == null)
            {
                return;
            }

            bool unitsUpdate = false;
            // Drains every pending tick, but the units animation advances only once per frame,
            // however many ticks passed.
            while (Share.Tick.UpdateCurentTick())
            {
                unitsUpdate = true;
            }

            if (unitsUpdate)
            {
                _unitsAnimation.Tick();
            }

            for (var i = 0; i < _buildingContainers.Count; i++)
            {
                _buildingContainers[i].GetAllOf(_tmpUpdatable);
                foreach (var u in _tmpUpdatable)
                {
                    u.Update();
                }
            }

            for (var i = 0; i < _obstacleContainers.Count; i++)
            {
                _obstacleContainers[i].GetAllOf(_tmpUpdatable);
                foreach (var u in _tmpUpdatable)
                {
                    u.Update();
                }
            }

            _unitsAnimation.Update();
            _peopleAnimation.Update();
            _neighborsController.Update();
            _selectedBuildingNameIcon.Update();

            if (_restoreBase != null && _restoreBase.Update())
            {
                _restoreBase = null;
            }
        }

        private void SetUser(User userProfile)
        {
            // A profile arriving after the id was reset to ObjectId.Bad, for instance after
            // leaving the scene, is ignored.
            if (_userId == ObjectId.Bad)
            {
                return;
            }

            _selectedBuilding.SelectNone();

            _userProfile = userProfile;
            if (userProfile != null)
            {
                _layer.SetUserId(UserId);
            }

            // SyncCity runs even for a null profile, clearing the previous user's base.
            SyncCity();

            _layer.Preloader.SetActive(false);

            if (UserCity == null)
            {
                return;
            }

            var hq = UserCity.Buildings.Hq();
            // The camera centers on the HQ when the base has one, otherwise on the buildings' mass
            // center.
            FVector base_center = hq != null ? hq.Position : UserCity.Buildings.MassCenter();
            Share.Graphics.ResetCamera(base_center, UserCity.Config.Building.CitySize);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            Share.PrimaryScenes.Chat.Attach(this);

            Share.Graphics.SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.Base);
            Share.SoundManager.PlayEnvironmentSounds(Share.PrefabLinks.AudioLinks.HomeScenePreset);
            // Sounds are paused under this scene's name on deactivation and resumed here.
            Share.SoundManager.PauseAllSounds(Name, false);
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            Share.SoundManager.PauseAllSounds(Name, true);
        }

        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            var chat = Share.PrimaryScenes.Chat;
            _chatOpenerPreviousValue = chat.Opener.isOn;
            // Moves the chat to the last sibling position, drawing it above its siblings, and
            // closes the opener.
            chat.transform.SetAsLastSibling();
            chat.Opener.isOn = false;
        }

        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();

            // Resetting the id makes SetUser ignore any profile response still pending.
            UserId = ObjectId.Bad;
            Share.PrimaryScenes.Chat.Opener.isOn = _chatOpenerPreviousValue;

            Share.SoundManager.StopAllSounds();
        }

        protected override void Init()
        {
        }

        protected override IInputState CreateInputState(IList<global::Unity.GameEngine.Touch> touches)
        {
            // Without a loaded profile, no input state is created.
            if (_userProfile == null)
            {
                return null;
            }

            var point = touches[0];

            // Any touch that is not ending stops the camera's motion.
            if (point.Phase != TouchPhase.Ended)
            {
                Share.Graphics.Camera3D.StopMove();
            }

            // Touches always try to pick a building; a mouse does so only for Finger 0.
            bool clickBuilding = !point.ItsMouse || point.Finger == 0;
            Building clickToBuilding = null;
            if (clickBuilding)
            {
                var col = Share.Graphics.Camera3D.ScreenToCollider(point.Position);
                if (col != null)
                {
                    // The hit collider's parent is matched against building models; if that fails,
                    // the building occupying the touched ground position is used.
                    clickToBuilding = FindBuildingByModel(col.transform.parent.gameObject);
                }

                if (clickToBuilding == null)
                {
                    var modelPos = Share.Graphics.Camera3D.ScreenToModel(point.Position);
                    clickToBuilding = UserCity.Buildings.At(modelPos);
                }
            }

            var clickState = clickBuilding ?
                new System.Action<Vector2>((p) => { SelectBuilding(clickToBuilding, false); }) : null;

            var cameraMover = Share.Graphics.MakeCameraMover(false);

            return new InputStateSwitcher(this, clickState, cameraMover, null);
        }

        public override void Scroll(float scroll)
        {
            Share.Graphics.Scroll(scroll);
        }

        private Building FindBuildingByModel(GameObject obj)
        {
            foreach (var c in _buildingContainers)
            {
                var h = c.Get<BuildingModelComponent>();
                if (h != null && h.Model == obj)
                {
                    return h.OriginalBuilding as Building;
                }
            }

            return null;
        }
        
        private void SyncCity()
        {
            // Every container is destroyed and cleared first, so a null profile leaves an empty
            // scene.
            _buildingContainers.DestroyAll();
            _buildingContainers.Clear();
            _obstacleContainers.DestroyAll();
            _obstacleContainers.Clear();
            _neighborsController.Clear();
            _restoreBase = null;

            if (_userProfile == null)
            {
                return;
            }

            foreach (var building in UserCity.Buildings)
            {
                AddBuilding(building);
            }

            foreach (var obstacle in UserCity.Obstacles)
            {
                AddObstacle(obstacle);
            }

            // The border grid covers the rectangles of all non-trap buildings.
            _borderGrid.RecreateFullBase(UserCity.Config.Building.CitySize, RectsAllBuildings);

            var events = _userProfile.OfflineEvents;
            // Offline damage is replayed only when WithDamages is on and the profile has at least
            // one offline event.
            if (WithDamages && events != null && events.Count > 0)
            {
                ShowDestroyedBuildings(events.Damages);
            }

            _unitsAnimation.City = UserCity;
            _peopleAnimation.Init(UserCity);

            // Obstacles are batched after all of them have been added.
            ObstaclesBatcher.BatchObstacles();
        }

        private void AddBuilding(Building building)
        {
            var container = new Container<IComponent>();
            _buildingContainers.Add(container);

            // A trap still gets an empty container, keeping the list aligned with building
            // indexes, but no model, turret or neighbor entry.
            if (building is TrapBuilding)
            {
                return;
            }

            var buildingModel = container.Add(new BuildingModelComponent(building, false, false));
            buildingModel.Root.transform.SetParent(_buildingsLayer.transform, false);

            if (building is TowerBuilding)
            {
                container.Add(new HomeTurretComponent(building, buildingModel));
            }

            // The island model is optional; it is parented only when CheckedAdd returns one.
            var islandModel = container.CheckedAdd(IslandModelComponent.Create(building));
            if (islandModel != null)
            {
                islandModel.Root.transform.SetParent(_buildingsLayer.transform, false);
            }

            _neighborsController.AddBuilding(building, container);
        }

        private void AddObstacle(Obstacle obstacle)
        {
            // Flying obstacles get no container and are not registered as static obstacles with
            // the neighbors controller.
            if (ObstacleUtils.IsFlyingObstacle(obstacle))
            {
                return;
            }

            Container<IComponent> container = new Container<IComponent>();

            var obstacleModel = container.Add(new ObstacleModelComponent(obstacle, false, false));
            obstacleModel.Root.transform.SetParent(_obstaclesLayer.transform, false);

            _obstacleContainers.Add(container);

            _neighborsController.AddStaticObstacle(obstacle.Rect);
        }

        /// <summary>
        /// Does nothing in this scene.
        /// </summary>
        public void SyncProgress(Container<IComponent> container, Obstacle obstacle)
        {
        }

        private void ShowDestroyedBuildings(int[] damages)
        {
            _restoreBase = new ShowDestroyedBuildingsAtBase(false, UserCity.Buildings, damages, null, GetBuildingContainer, null);
        }

        private IEnumerable<FRect> RectsAllBuildings
        {
            // Yields the rectangle of each building except traps, computed anew on each
            // enumeration.
            get
            {
                foreach (var b in UserCity.Buildings)
                {
                    if (!(b is TrapBuilding))
                    {
                        yield return b.Rect();
                    }
                }
            }
        }

        private void OnBuildingAction(BuildingActionType action)
        {
            // Info opens the building info with this user's city; any other action is logged as an
            // error.
            if (action == BuildingActionType.Info)
            {
                Share.PrimaryScenes.ShowBuildingInfo(_selectedBuilding.SelectedBuilding, UserCity);
            }
            else
            {
                Debug.LogError("Wrong building action=" + action + " at see user=" + UserId);
            }
        }

        private void SelectBuilding(Building building, bool focusOnBuild)
        {
            _selectedBuilding.SelectBuilding(building);

            // The camera centers on the selection only when focusOnBuild is set; the input handler
            // passes false.
            if (focusOnBuild)
            {
                _selectedBuilding.CenterCameraToSelected();
            }
        }
    }
}
