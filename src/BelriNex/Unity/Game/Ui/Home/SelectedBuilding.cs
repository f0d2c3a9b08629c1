/*
 * Tracks what the player has selected on the home island: existing buildings and obstacles taken
 * from the city, or a preview of an object not yet built, and turns the chosen actions into city
 * service calls. Each selection entry keeps its own position and rotation. A proxy building made
 * from the entry is handed to model components and the neighbour controller, so the scene follows
 * moves that are not yet committed. Moves go through Move and UpdatePosition, which check
 * locations against the city, recolour the selection and, when asked to commit, write positions
 * back through AplyPosition. Many actions call a service with false and call it again with true
 * only after a Success reply. SelectNone has to run before a new selection is built, so that
 * components get their real building back and preview models are destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Client.Net;
using BelriNex.Model;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Home;
using BelriNex.Unity.Game.Islands;
using UnityEngine;
using UnityEngine.Events;
using Common.Nexus;
using Object = UnityEngine.Object;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Home
{
    public partial class SelectedBuilding
    {
        /// <summary>
        /// True while the selection holds objects that already exist in the city. False for a
        /// new-object preview or an empty selection. It decides whether moves are committed, which
        /// location rule UpdatePosition applies and which actions do anything.
        /// </summary>
        private bool _isRealBuilding;
        /// <summary>
        /// Set once any Move call gets a non-zero delta. On commit it chooses the move-done sound
        /// over the cancel sound, and it is passed along when a new building is built.
        /// </summary>
        private bool _moved;

        /// <summary>
        /// Editor-only level given to a freshly built building when it is above zero.
        /// SelectNewBuilding resets it to 0 each time a preview starts.
        /// </summary>
        public int BldLevel = 0;

        /// <summary>
        /// Description of the preview being placed. It is non-null only while a new object is
        /// selected, and ActionBuild returns at once without it.
        /// </summary>
        private ICityObjectDescription _newBuildingDescription;
        /// <summary>
        /// The last real building that was deselected, or the wall that was just built.
        /// FindGoodPlaceForNextWall compares it with the newest wall to keep a line going in the
        /// same direction.
        /// </summary>
        private IBuilding _predBuilding;

        private readonly HomeScene _scene;
        private readonly HomeGridUnderBuildings _borderGrid;
        private readonly SelectionLayer _actionButtons;
        private readonly NeighborsController _neighborsController;
        private readonly BuildingActionUpdater _buildingDefaultActionUpdater;
        private readonly SelectedBuildingNameIcon _selectedBuildingNameIcon;

        /// <summary>
        /// Created the first time UpdateArrow runs, from the arrow prefab.
        /// </summary>
        private SelectedBuildingArrowAnimator _arrows;
        /// <summary>
        /// Key of the previous arrow state, compared in UpdateArrow to detect a changed selection.
        /// </summary>
        private int _lastArrowKey;
        private bool _lastSelectionWrongPos;
        private float _lastMoveTime;
        /// <summary>
        /// Raised by CollectLineBuildings when a same-level walk was stopped by a wall of another
        /// level. ActionSelectLine reads it to retry without the level filter.
        /// </summary>
        private bool _nextSelectMultiLevel;

        /// <summary>
        /// Selection in order. The first entry drives the description, the actions, the camera and
        /// the arrow centre. Only ActionSelectLine adds more than one entry.
        /// </summary>
        private readonly List<SelectedOneBuilding> _selectedBuildings = new List<SelectedOneBuilding>();
        /// <summary>
        /// Containers whose IslandMovingComponent was disabled on deselect. Update removes the
        /// component once its animation has ended.
        /// </summary>
        private readonly List<Container<IComponent>> _deleteMovingIslandWhenDoneAnimation = new List<Container<IComponent>>();

        /// <summary>
        /// Keeps the collaborators and creates the helpers that update the action buttons and the
        /// name icon. Several grid methods skip their work when borderGrid is null.
        /// </summary>
        public SelectedBuilding(HomeScene scene, Transform iconsLayer, HomeGridUnderBuildings borderGrid, SelectionLayer actionButtons, NeighborsController neighborsController)
        {
            _scene = scene;
            _borderGrid = borderGrid;
            _actionButtons = actionButtons;
            _neighborsController = neighborsController;
            _buildingDefaultActionUpdater = new BuildingActionUpdater(actionButtons);
            _selectedBuildingNameIcon = new SelectedBuildingNameIcon(iconsLayer);
        }

        public ICityObjectDescription Description
        {
            // Read from the first entry only, so with a whole wall line selected this is the first
            // wall's description.
            get { return First == null ? null : First.Description; }
        }

        public int SelectedCount
        {
            get { return _selectedBuildings.Count; }
        }

        public int SelectedRealCount
        {
            // Counts entries that wrap a Building. Obstacle and preview entries are left out, so
            // the selection sound plays only while this count is at most one.
            get { return _selectedBuildings.Count(o => o.Building != null); }
        }

        public BuildingDescription BuildingDescription
        {
            get { return Description as BuildingDescription; }
        }

        public bool SelectedNewBuilding
        {
            // True while a preview of an unbuilt object is selected.
            get { return First != null && !_isRealBuilding; }
        }

        private Building FirstBuilding
        {
            get { return First == null ? null : First.Building; }
        }

        private IWorker FirstWorker
        {
            // Worker of the first entry: the building's worker or the obstacle's worker through
            // the utils classes. It is null for previews and for an empty selection. The immediate
            // and cancel actions act on it.
            get
            {
                if (First != null)
                {
                    if (First.Building != null)
                        return BuildingUtils.Worker(First.Building);
                    if (First.Obstacle != null)
                        return ObstacleUtils.Worker(First.Obstacle);
                }
                return null;
            }
        }

        /// <summary>
        /// Set true by DoActionImmediate, and false after a successful build or upgrade.
        /// </summary>
        internal bool UsedImmediate { get; private set; }

        private SelectedOneBuilding First
        {
            get { return _selectedBuildings.FirstOrDefault(); }
        }

        public ICityObject FirstSelected { get { return First == null ? null : First.CityObject; } }

        /// <summary>
        /// Returns the entry's own position, which during a drag can differ from the position
        /// stored in the city object.
        /// </summary>
        public FVector? FirstSelectedObjectPosition { get { return First == null ? null : (FVector?)First.Position; } }

        public void SelectNone()
        {
            // Runs the cleanup only when something is selected. The field resets below run every
            // time.
            if (First != null)
            {
                // Each entry's components are pointed back at the real building before the list is
                // cleared. Without this, models would keep following the proxy of a selection that
                // no longer exists.
                _selectedBuildings.ForEach(RemoveSelectionFromContainer);

                // A real selection is remembered for wall continuation. A preview has no city
                // object, so its models are destroyed and it is taken out of the neighbour
                // controller.
                if (_isRealBuilding)
                    _predBuilding = FirstBuilding;
                else
                {
                    First.Container.DestroyAll();
                    _neighborsController.RemoveBuilding(First.AsIBuilding);
                }

                _selectedBuildings.Clear();
            }

            _newBuildingDescription = null;
            _isRealBuilding = false;
            _nextSelectMultiLevel = false;

            _lastSelectionWrongPos = false;
            _moved = false;
            // Turns the placement grid off; UpdateBorderGrid then redraws it for the cleared
            // selection.
            SetMovingMode(false);

            UpdateBorderGrid();
            UpdateActions();
        }

        public void SelectBuilding(ICityObject obj)
        {
            // A null object while something is selected means the selection is being dropped, so
            // the cancel sound plays before clearing.
            if (obj == null && SelectedCount > 0)
                AudioSoundExt.Play(AudioSounds.BuildingSelectionCanceled);

            SelectNone();
            if (obj != null)
            {
                var container = _scene.GetContainer(obj);
                // An object with no scene container stays unselected, but the grid and the actions
                // are still refreshed below.
                if (container != null)
                {
                    if (obj is Building)
                    {
                        // Tutorial bookkeeping: removes the arrow from this building and sends a
                        // statistic event when the tutorial step matches the tapped building.
                        _scene.TutorialArrow((Building)obj, false);
                        if (QuestsUtils.InTutorial() && QuestsUtils.TutorialNeedProduce())
                            if (((Building)obj).Description.SpecialType == SpecialBuilding.Factory)
                                Share.Statistic.SendEvent("1st_make_tap");
                        if (QuestsUtils.InTutorial() && QuestsUtils.TutorialNeedUpgradeHighlight((Building)obj))
                            Share.Statistic.SendEvent("1st_town_hall_tap");
                    }

                    // Only a found container marks the selection as real; a missing one leaves the
                    // flag false from SelectNone.
                    _isRealBuilding = true;

                    var one = new SelectedOneBuilding(obj, container);
                    _selectedBuildings.Clear();
                    _selectedBuildings.Add(one);
                    AddSelectionComponentToContainer(one);
                }
            }
            UpdateBorderGrid();
            UpdateActions();
        }

        private void FindPlaceForNewBuilding(ICityObjectDescription description, out FVector? pos, out Rotation rot)
        {
            // pos stays null if every search fails, and rot is always R0 here.
            pos = null;
            rot = Rotation.R0;
            var hToMove = _selectedBuildings.Count > 0 && _isRealBuilding ? FirstBuilding : null;
            // When the selected real building has the same description, the copy is searched for
            // next to it, with a wall flag for walls, so repeated builds cluster.
            if (hToMove != null && hToMove.Description.Id == description.DescriptionId)
            {
                pos = BuildingsUtils.FindNearFreePlace(Share.City, description, rot, hToMove.Position, hToMove.Description.SpecialType == SpecialBuilding.Wall, true);
            }
            else
            {
                // Otherwise the anchor is the HQ during the tutorial, or the point on the ground
                // plane at the centre of the camera view.
                var posToBuild = FVector.Zero;
                if (QuestsUtils.InTutorial())
                {
                    posToBuild = BuildingsUtils.Hq(Share.City.Buildings).Position;
                }
                else if (Share.Graphics.Camera3D != null)
                {
                    var camPos = Share.Graphics.Camera3D.CameraRaw.ProjectCenterToPlane();
                    if (camPos != Vector3.zero)
                    {
                        posToBuild = View.View2Model(camPos).Round();
                        // Odd widths shift the rounded centre by FVector.Half. A footprint of odd
                        // width centred on a whole point would start halfway through a cell.
                        if ((description.Width.ToInt() & 1) != 0)
                            posToBuild -= FVector.Half;
                    }
                }

                // Zero means no camera, a projection that returned zero, or a rounded point at the
                // origin; each of these falls back to the HQ position.
                if (posToBuild == FVector.Zero)
                    posToBuild = BuildingsUtils.Hq(Share.City.Buildings).Position;

                pos = BuildingsUtils.FindNearFreePlace(Share.City, description, rot, posToBuild, false, true);
                // With no free cell near the anchor, a random free place is tried. It can also
                // fail, and the caller then selects nothing.
                if (pos == null)
                    pos = BuildingsUtils.FindRandomFreePlace(Share.City, description, rot);
            }
        }

        public void SelectNewBuilding(ICityObjectDescription description, float cameraSpeed = 1f)
        {
            FVector? pos;
            Rotation rot;
            FindPlaceForNewBuilding(description, out pos, out rot);

            // When no place was found the current selection is left untouched.
            if (pos != null)
                SelectNewBuilding(description, pos.Value, rot, cameraSpeed);
        }

        public void SelectNewBuilding(ICityObjectDescription description, FVector position, Rotation rotation, float cameraSpeed = 1f)
        {
            // Clears any old selection first, so its preview is destroyed before the new container
            // is created.
            SelectNone();
            _isRealBuilding = false;

            _newBuildingDescription = description;
            _moved = false;
            BldLevel = 0;

            // The preview's container is created and owned here; SelectNone destroys it.
            var container = new Container<IComponent>();
            var one = new SelectedOneBuilding(description, container);
            one.Position = position;
            one.Rotation = rotation;

            // Model components receive the proxy, not a city object, so they redraw from the
            // entry's changing position.
            var bmc = container.Add<BuildingModelComponent>(new BuildingModelComponent(one.AsIBuilding));
            bmc.Root.transform.SetParent(_scene.Root.transform);

            // Building previews also get an island model and are registered with the neighbour
            // controller. Obstacle previews get an obstacle model instead.
            if (description is BuildingDescription)
            {
                var imc = container.Add<IslandModelComponent>(new IslandModelComponent(one.AsIBuilding));
                imc.Root.transform.SetParent(_scene.Root.transform);
                _neighborsController.AddBuilding(one.AsIBuilding, container);
            }

            if (description is ObstacleDescription)
            {
                var omc = container.Add<ObstacleModelComponent>(new ObstacleModelComponent((ICityObject)one.AsIBuilding, (ObstacleDescription)description));
                omc.Root.transform.SetParent(_scene.Root.transform);
            }

            _selectedBuildings.Clear();
            _selectedBuildings.Add(one);
            AddSelectionComponentToContainer(one);

            // Checks the location without committing. The preview turns New or Bad, and nothing
            // reaches the city until ActionBuild.
            UpdatePosition(false);
            // Preview placement always starts in moving mode, with the grid of free cells visible.
            SetMovingMode(true);
            UpdateSelectedGrid(false);
            UpdateActions();
            CenterCameraToSelected(cameraSpeed);
        }

        public void SelectObstacle(Obstacle obstacle, bool deselectIfThisYetSelected)
        {
            // Tapping the obstacle that is already selected deselects it when
            // deselectIfThisYetSelected is set. Otherwise the selection is kept, and only the
            // editor moving mode and the refresh below run.
            if (SelectedCount == 1 && First.Obstacle != null && First.Obstacle == obstacle)
            {
                if (deselectIfThisYetSelected)
                {
                    SelectNone();
                    return;
                }
            }
            else
            {
                SelectNone();

                // A null obstacle just clears the selection, and the grid and actions are not
                // refreshed afterwards.
                if (obstacle == null)
                    return;

                _isRealBuilding = true;
                var one = new SelectedOneBuilding(obstacle, _scene.GetObstacleContainer(obstacle));
                _selectedBuildings.Clear();
                _selectedBuildings.Add(one);
                AddSelectionComponentToContainer(one);
            }


			// In the editor, obstacles can be dragged as soon as they are selected.
			if (Share.IsEditor)
				SetMovingMode(true);
				
            UpdateBorderGrid();
            UpdateActions();
        }

        public bool BuildingSelected(Building building)
        {
            // Reference comparison over every entry; preview entries have a null Building, so they
            // never match a real building.
            for (int i = 0; i < _selectedBuildings.Count; ++i)
                if (_selectedBuildings[i].Building == building)
                    return true;

            return false;
        }

        public bool ObstacleSelected(Obstacle obstacle)
        {
            return obstacle != null && First != null && First.Obstacle == obstacle;
        }

        /// <summary>
        /// Hit-tests only building entries. It returns the first collider hit in selection order
        /// and child order, not the nearest one.
        /// </summary>
        public Collider ScreenToSelectedBuildingCollider(Vector2 screenPos)
        {
            if (_selectedBuildings.Count > 0)
            {
                Ray ray = Share.Graphics.Camera3D.CameraRaw.ScreenPointToRay(screenPos);
                foreach (var selectedBuilding in _selectedBuildings)
                {
                    if (selectedBuilding.Building != null)
                    {
                        GameObject model = selectedBuilding.RootModel;
                        if (model != null)
                        {
                            foreach (var collider in model.GetComponentsInChildren<Collider>())
                            {
                                RaycastHit hitInfo;
                                if (collider.Raycast(ray, out hitInfo, float.MaxValue))
                                    return collider;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public bool MoveToFreePlace()
        {
            if (First == null)
                return false;

            FVector? freePos = null;

            // The search is centred on the selection's current position, not the stored city
            // position.
            var curPos = First.Position;
            var desc = Description;
            // Each spiral point is shifted by -10 on both axes and added to the current centre; a
            // point (10,10) gives the current position itself. The counter stops the search after
            // 400 points.
            int i = 400;
            foreach (var test in Vector.IterateSpiral(10, 10, 20, 20))
            {
                var newPos = new FVector(test.X - 10, test.Y - 10) + curPos;
                // Passes null as the objects to ignore, so the selected object's own stored
                // footprint can block candidates.
                if (Share.City.CheckLocation(desc, newPos, First.Rotation, null, BaseBuildBorder()) == ChangeCityReply.Success)
                {
                    freePos = newPos;
                    break;
                }
                if (--i <= 0)
                    break;
            }
            // With no free spot in the window, a random free place in the user's city is tried.
            if (freePos == null)
            {
                freePos = BuildingsUtils.FindRandomFreePlace(Share.User.City, desc, First.Rotation);
            }

            if (freePos != null)
            {
                // Moves without a second check, and commits for real selections through the
                // default commit flag. It then leaves moving mode on with the selection grid
                // redrawn.
                Move(freePos.Value - curPos, false);
                SetMovingMode(true);
                UpdateSelectedGrid(true);
                CenterCameraToSelected();
            }
            // Returns true whenever something is selected, even when no free place was found and
            // nothing moved.
            return true;
        }

        public void CenterCameraToSelected(float speed = 1f)
        {
            // During the tutorial the camera uses MoveToEx with an extra factor; otherwise it uses
            // a plain MoveTo on the first entry's position.
            if (QuestsUtils.CenterCameraRespectingNpc())
                Share.Graphics.Camera3D.MoveToEx(First.Position, 0.55f, speed);
            else
                Share.Graphics.Camera3D.MoveTo(First.Position, speed);
        }

        public void SelectedBuildingChanged()
        {
            // Each entry is reported through its proxy, so neighbour-dependent models use the
            // position being dragged.
            foreach (var b in _selectedBuildings)
                _neighborsController.BuildingChanged(b.AsIBuilding);
            UpdateActions();
        }

        public IInputState CreateMovingInputState()
        {
            // The drag is anchored at the left-bottom corner of the first entry and reports new
            // corners to MoveTo. A tap goes to ClickOnSelectedBuilding. It returns null when the
            // first entry cannot move, for example an obstacle outside the editor.
            if (First != null && First.CanMove)
                return new MoveBuildingState(First.Rect().LeftBottomCorner, MoveTo, ClickOnSelectedBuilding, Share.Graphics.Camera3D.CameraRaw).WrapSingleFinger();
            return null;
        }

        public Building GetSelectedBuildingNearPosition(FVector pos)
        {
            foreach (var one in _selectedBuildings)
            {
                if (one.Building != null)
                {
                    // A position counts as on a selected building when it lies inside the
                    // building's rect grown by Expand(1), so touches just outside the edge still
                    // match.
                    var rect = one.Rect();
                    var expRect = rect.Expand(1);
                    if (expRect.Contains(pos))
                        return one.Building;
                }
            }
            return null;
        }

        private void ClickOnSelectedBuilding()
        {
            // A tap on the selected building collects from a mine when it can. Any other tap makes
            // the scene clear the selection.
            if (First != null && First.Building != null && CollectIfCan(First.Building))
                return;

            _scene.SelectNone();
        }

        public IInputState CreateMovingNewBuildingInputState(FVector position)
        {
            // A drag starts only when the touch lies inside the first entry's rect. Any other
            // touch gets a camera mover, built with the tutorial flag. No click handler is passed
            // here.
            if (First != null && First.CanMove)
            {
                var rect = First.Rect();
                if (rect.Contains(position))
                {
                    var firstRect = First.Rect();
                    return new MoveBuildingState(firstRect.LeftBottomCorner, MoveTo, null, Share.Graphics.Camera3D.CameraRaw).WrapSingleFinger();
                }
            }
            return Share.Graphics.MakeCameraMover(QuestsUtils.InTutorial());
        }

        public bool CollectIfCan(Building building)
        {
            var mine = building as MineBuilding;
            // Checks the collect reply here; ActionCollect repeats the check and then commits.
            if (mine != null && mine.CanBeCollected && Share.CityService.Collect(building.Index, false) == ChangeCityReply.Success)
            {
                ActionCollect(mine);
                return true;
            }
            return false;
        }

        public void ActionCollect(MineBuilding mine)
        {
            ChangeCityReply res = Share.CityService.Collect(mine.Index, false);
            if (res == ChangeCityReply.Success)
            {
                // The amount shown is clamped to free storage: a mine holding 500 with room for
                // 300 shows an effect of 300.
                int countResource = mine.ResourceAvailable();
                var capacityLimit = BuildingsUtils.ResourceCapacityAvailable(Share.City.Buildings, mine.MineLevel.ProductionResource);
                if (capacityLimit < countResource)
                {
                    countResource = capacityLimit;
                }

                // Committed only after the check above returned Success.
                Share.CityService.Collect(mine.Index, true);

                // When this mine is the selected building, the effect starts from the selection's
                // position, where its model is drawn.
                var fromPosition = FirstBuilding == mine ? First.Position : mine.Position;
                _scene.ShowResourceCollectEffect(mine.MineLevel.ProductionResource, countResource, fromPosition);
            }
            else if (res == ChangeCityReply.StorageFilled)
            {
                // Full storage gets a localized warning; any other failure is only logged.
                MessageBoxLayer.Warning(LangUtils.Lang("Warning.StorageFilled"), true);
            }
            else
            {
                Debug.LogWarningFormat("Failed to collect: {0}", res);
            }
            // Refreshes the buttons on every path, since the mine's state may have changed.
            UpdateActions();
        }

        public void PerformAction(BuildingActionType action)
        {
            // Maps each button to its handler. Only the two boost actions refresh the buttons here
            // after running. Any value not listed throws ArgumentOutOfRangeException.
            switch (action)
            {
                case BuildingActionType.Cancel:
                    ActionCancel();
                    break;
                case BuildingActionType.Build:
                    ActionBuild();
                    break;
                case BuildingActionType.Info:
                    ActionInfo();
                    break;
                case BuildingActionType.SelectLine:
                    ActionSelectLine();
                    break;
                case BuildingActionType.RotateLine:
                    ActionRotate();
                    break;
                case BuildingActionType.Immediate:
                    ActionImmediate();
                    break;
                case BuildingActionType.Upgrade:
                    ActionUpgrade();
                    break;
                case BuildingActionType.Downgrade:
                    ActionDowngrade();
                    break;
                case BuildingActionType.Collect:
                    ActionCollect();
                    break;
                case BuildingActionType.Produce:
                    ActionProduce();
                    break;
                case BuildingActionType.Research:
                    ActionResearch();
                    break;
                case BuildingActionType.RemoveObstacle:
                case BuildingActionType.RemoveFlyingObstacle:
                    ActionRemoveObstacle();
                    break;
                case BuildingActionType.GotoPve:
                    ActionGotoPve();
                    break;
                case BuildingActionType.Boost:
                    ActionBoost();
                    UpdateActions();
                    break;
                case BuildingActionType.BoostAll:
                    ActionBoostAll();
                    UpdateActions();
                    break;
                case BuildingActionType.Reload:
                    ActionReload();
                    break;
                case BuildingActionType.ReloadAll:
                    ActionReloadAll();
                    break;
                case BuildingActionType.MyClan:
                    ActionMyClan();
                    break;
                case BuildingActionType.RequestTroops:
                    ActionRequestTroops();
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException("action", action, null);
            }
        }

        public void Update()
        {
            // Runs every frame: animates the grid and the name icon and finishes island animations
            // queued on deselect.
            if (_borderGrid != null)
                _borderGrid.Update();

            _selectedBuildingNameIcon.Update();

            if (_deleteMovingIslandWhenDoneAnimation.Count > 0)
            {
                // Walks backwards so RemoveAt keeps the indexes of the entries still to visit
                // valid.
                int i = _deleteMovingIslandWhenDoneAnimation.Count;
                while (--i >= 0)
                {
                    var rcont = _deleteMovingIslandWhenDoneAnimation[i];
                    var mover = rcont.Get<IslandMovingComponent>();
                    // The mover is removed only once it has stopped animating. The queue entry is
                    // dropped when no mover is left, including one removed somewhere else.
                    if (mover != null && !mover.Animating)
                    {
                        rcont.Remove(mover, true);
                        mover = null;
                    }
                    if (mover == null)
                    {
                        _deleteMovingIslandWhenDoneAnimation.RemoveAt(i);
                    }
                }
            }
        }

        private IEnumerable<ICityObject> SelectedObjects()
        {
            // Yields lazily and skips previews. It is passed to CheckLocation as the objects to
            // ignore, so selected buildings moving together do not block each other.
            foreach (var one in _selectedBuildings)
            {
                var obj = one.CityObject;
                if (obj != null)
                    yield return obj;
            }
        }

        private bool Move(FVector delta, bool moveOnlyIfPosible, bool commit = true)
        {
            var deltaNotZero = delta != FVector.Zero;
            // Sticky: a later zero delta does not clear it, only SelectNone and SelectNewBuilding
            // do.
            _moved |= deltaNotZero;
            // With moveOnlyIfPosible, one failing entry rejects the whole move, and nothing
            // shifts.
            if (moveOnlyIfPosible)
            {
                if (_isRealBuilding)
                {
                    for (int i = 0; i < _selectedBuildings.Count; ++i)
                    {
                        var one = _selectedBuildings[i];
                        if (Share.City.CheckLocation(one.Description, one.Position + delta, one.Rotation, SelectedObjects(), BaseBuildBorder()) != ChangeCityReply.Success)
                            return false;
                    }
                }
                else
                {
                    // A preview is checked alone and ignores no city objects.
                    if (Share.City.CheckLocation(Description, First.Position + delta, First.Rotation, null, BaseBuildBorder()) != ChangeCityReply.Success)
                        return false;
                }
            }

            // All entries shift by the same delta, so a selected line keeps its shape.
            foreach (var one in _selectedBuildings)
                one.Position = one.Position + delta;

            // _lastMoveTime is updated on every call, so during a drag with calls each frame the
            // sound plays only after a pause longer than 0.1 s. Calls at 1.00, 1.05 and 1.30 s
            // sound at 1.30, and at 1.00 only if the previous call came before 0.90.
            if (deltaNotZero && Time.time - _lastMoveTime > 0.1f)
            {
                AudioSoundExt.Play(AudioSounds.BuildingMoving);
            }
            _lastMoveTime = Time.time;

            // The result is UpdatePosition's verdict, which also commits real selections when
            // commit is true.
            return UpdatePosition(commit);
        }

        private void UpdateArrow()
        {
            if (_arrows == null)
                _arrows = CreateArrows();

            bool visible = false;
            var center = Vector3.zero;
            var topRight = Vector3.zero;
            var bottomLeft = Vector3.zero;

            // Arrows show only when the first entry can move. Hidden arrows keep zero positions.
            if (First != null && First.CanMove)
            {
                visible = true;
                var firstRect = First.Rect();
                // Grows a copy of the first rect to the union of all entries: rects spanning x
                // 0..1 and 1..2 give 0..2. The arrows frame the whole selection, while the centre
                // stays on the first entry.
                foreach (var item in _selectedBuildings)
                {
                    var rect = item.Rect();
                    if (rect.X1 < firstRect.X1) firstRect.X1 = rect.X1;
                    if (rect.X2 > firstRect.X2) firstRect.X2 = rect.X2;
                    if (rect.Y1 < firstRect.Y1) firstRect.Y1 = rect.Y1;
                    if (rect.Y2 > firstRect.Y2) firstRect.Y2 = rect.Y2;
                }
                center = View.Model2View(First.Position);
                bottomLeft = View.Model2View(firstRect.X1, firstRect.Y1);
                topRight = View.Model2View(firstRect.X2, firstRect.Y2);
            }

            _arrows.Disabled = !visible;

            // Key built from visibility XOR each entry's BuildingId. A different key tells the
            // animator that the selection or the visibility changed.
            int hash = visible.GetHashCode();
            foreach (var one in _selectedBuildings)
                hash ^= one.BuildingId;
            _arrows.UpdatePosition(center, bottomLeft, topRight, _lastArrowKey != hash);
            _lastArrowKey = hash;
        }

        private SelectedBuildingArrowAnimator CreateArrows()
        {
            var objArrows = Object.Instantiate(Share.PrefabLinks.Buildings.ArrowPrefab);
            objArrows.transform.SetParent(_scene.Root.transform, false);
            // Parented to the scene root without keeping world position, and lifted slightly above
            // it.
            objArrows.transform.localPosition = new Vector3(0, 0.3f, 0);
            return objArrows.GetComponent<SelectedBuildingArrowAnimator>();
        }

        private bool MakeUpgradeList(List<Building> list, out Cost cost)
        {
            // Defaults to zero gold, and that is what callers see on every false return.
            cost.Value = 0;
            cost.Resource = ResourceId.Gold;
            Cost cost0 = new Cost();

            int count = 0;
            int oldLevel = 0;
            if (list != null)
                list.Clear();

            // Previews can never be upgraded.
            if (!_isRealBuilding)
                return false;

            for (int i = 0; i < _selectedBuildings.Count; ++i)
            {
                var one = _selectedBuildings[i];
                var building = one.Building;
                // Any selected building under construction cancels the whole batch.
                if (building.UnderConstruction)
                    return false;
                if (!building.UpgradeAvailable)
                    continue;
                // Keeps only the lowest level among upgradeable buildings. Levels 3, 2, 2, 4 reset
                // the list at 3, reset again at 2, add the second 2 and skip 4, giving two
                // buildings. The cost is the next-level cost for level 2 times 2.
                if (oldLevel == 0 || oldLevel > building.Level)
                {
                    if (list != null)
                        list.Clear();
                    count = 0;
                    oldLevel = building.Level;
                    cost0 = Share.User.City.Buildings.Cost(building.Description, building.Level + 1);
                }
                if (oldLevel == building.Level)
                {
                    if (list != null)
                        list.Add(building);
                    ++count;
                }
            }
            // Cost holds the next-level price of one building times the count. The list may be
            // null when only the cost and the verdict are needed.
            cost = cost0 * count;
            return count > 0;
        }

        private bool CanDowngradeAllSelectedBuildings()
        {
            // True only for a non-empty real selection where no building is under construction and
            // every building has the level of the first.
            if (_selectedBuildings.Count == 0 || !_isRealBuilding)
                return false;

            int oldLevel = 0;

            foreach (var one in _selectedBuildings)
            {
                var building = one.Building;
                if (building.UnderConstruction)
                    return false;
                if (oldLevel == 0)
                    oldLevel = building.Level;
                else if (oldLevel != building.Level)
                    return false;
            }
            return true;
        }

        private int BaseBuildBorder()
        {
            // Border value passed to every CheckLocation in this class: 12 during the tutorial
            // tower step, otherwise 2.
            if (QuestsUtils.InTutorial() && QuestsUtils.IsTutorialBuildTower())
                return 12;
            return 2;
        }

        private bool UpdatePosition(bool commit)
        {
            SelectionState selState;
            bool posOK;
            if (_isRealBuilding)
            {
                var res = ChangeCityReply.Success;
                // The replies of all entries are OR-combined into res, which starts at Success.
                for (int i = 0; i < _selectedBuildings.Count; ++i)
                {
                    var one = _selectedBuildings[i];
                    res |= Share.City.CheckLocation(one.Description, one.Position, one.Rotation, SelectedObjects(), BaseBuildBorder());
                }
                // Writes to the city only when committing and the combined reply is Success.
                if (commit && res == ChangeCityReply.Success)
                {
                    AplyPosition();
                }
                // Unmodified also counts as a valid position, so a selection released where it
                // started shows Ok.
                posOK = res == ChangeCityReply.Success || res == ChangeCityReply.Unmodified;
                selState = posOK ? SelectionState.Ok : SelectionState.Bad;
            }
            else
            {
                // A preview is valid only on Success, and then shows the New state rather than Ok.
                posOK = Share.City.CheckLocation(_newBuildingDescription, First.Position, First.Rotation, null, BaseBuildBorder()) == ChangeCityReply.Success;
                selState = posOK ? SelectionState.New : SelectionState.Bad;
            }
            _lastSelectionWrongPos = selState == SelectionState.Bad;
            foreach (var one in _selectedBuildings)
            {
                UpdateSelectionComponent(one.Container, selState);
                // The island follower is switched off once a valid position is committed, and kept
                // or created otherwise.
                UpdateMovingIsland(one, commit && posOK);
            }
            // Neighbours are updated after a valid commit. While a wall is selected they are
            // updated on every call, so wall joins follow the drag.
            if ((posOK && commit) || BuildingDescription != null && BuildingDescription.SpecialType == SpecialBuilding.Wall)
            {
                foreach (var one in _selectedBuildings)
                    _neighborsController.BuildingChanged(one.AsIBuilding);
            }

            // A valid commit sounds move-done if the selection ever moved. If it never moved, the
            // cancel sound plays.
            if (commit && posOK)
            {
                if (_moved)
                    AudioSoundExt.Play(AudioSounds.BuildingMoveDone);
                else
                    AudioSoundExt.Play(AudioSounds.BuildingSelectionCanceled);
            }

            UpdateActions();

            return posOK;
        }

        private void AplyPosition()
        {
            // Works on a copy, so the selection list itself is not changed while entries are
            // written out.
            var toSet = new List<SelectedOneBuilding>(_selectedBuildings);
            bool hasMoved = true;
            // Repeats passes while at least one entry was placed in the last pass. An entry
            // blocked by another selected entry that has not moved yet can succeed in a later
            // pass. Entries that still fail when a pass places nothing keep their old stored
            // position.
            while (hasMoved)
            {
                hasMoved = false;
                int i = toSet.Count;
                while (--i >= 0)
                {
                    var one = toSet[i];
                    // Buildings go through the city service and obstacles through the editor
                    // service. Both take an index, position, rotation and flag.
                    Func<int, FVector, Rotation, bool, ChangeCityReply> func;
                    int index;
                    if (one.Building != null)
                    {
                        func = Share.CityService.Move;
                        index = one.Building.Index;
                    }
                    else if (one.Obstacle != null)
                    {
                        func = Share.Client.Editor.MoveObstacle;
                        index = one.Obstacle.Index;
                    }
                    else
                    {
                        throw new InvalidCastException("unknown selected object");
                    }

                    var reply = func(index, one.Position, one.Rotation, false);
                    // Success and Unmodified both take the entry off the list, but only Success is
                    // committed with the second call.
                    if (reply == ChangeCityReply.Success || reply == ChangeCityReply.Unmodified)
                    {
                        hasMoved = true;
                        toSet.RemoveAt(i);
                        if (reply == ChangeCityReply.Success)
                            func(index, one.Position, one.Rotation, true);
                    }
                }
            }
        }

        private static void UpdateSelectionComponent(Container<IComponent> container, SelectionState state)
        {
            // A null container is ignored.
            if (container == null)
                return;

            // Sets the colour state, then has every city-object component rebuild its model.
            container.Get<SelectionComponent>().State = state;
            foreach (var c in container.AllOf<IComponentForCityObject>())
            {
                c.UpdateModel();
            }
        }

        private void MoveTo(FVector newLeftBottomCornerPos, bool commit)
        {
            if (First == null)
                return;

            // The delta is measured from the first entry's current left-bottom corner, and Move
            // applies it to every entry.
            var moved = Move(newLeftBottomCornerPos - First.Rect().LeftBottomCorner, false, commit);
            // Moving mode stays on during a drag and always for previews. Once a real selection is
            // committed, the grid hides.
            var moveMode = !commit || !_isRealBuilding;
            SetMovingMode(moveMode);
            // Wrong cells are marked only when the move was rejected.
            if (moveMode)
                UpdateSelectedGrid(!moved);
        }

        private void AddSelectionComponentToContainer(SelectedOneBuilding sel)
        {
            if (sel == null || sel.Container == null)
                return;

            // CheckedAdd is used for both components, so re-adding to a container that already has
            // them is handled there.
            sel.Container.CheckedAdd(SelectionComponent.Create(sel.Container));
            sel.Container.CheckedAdd(DamageRadiusComponent.Create(sel.AsIBuilding, _scene.Root.transform));

            // Components of a real building are pointed at the proxy, and the neighbour controller
            // swaps the building for the proxy, so both follow the drag.
            if (sel.Building != null)
            {
                foreach (var c in sel.Container.AllOf<IComponentForBuilding>())
                {
                    c.Building = sel.AsIBuilding;
                }
                if (_neighborsController != null)
                    _neighborsController.ChangeBuildingForMoving(sel.Building, sel.AsIBuilding);
            }

            // Plays at most for the first real entry, so growing a wall line stays silent. Fixed
            // obstacles, movable obstacles and everything else, previews included, each get their
            // own sound.
            if (SelectedRealCount <= 1)
            {
                if (sel.Obstacle != null && sel.Obstacle.Description.FixedPosition)
                    AudioSoundExt.Play(AudioSounds.SelectObstacle);
                else if (sel.Obstacle != null && !sel.Obstacle.Description.FixedPosition)
                    AudioSoundExt.Play(AudioSounds.ShipBell);
                else
                    AudioSoundExt.Play(AudioSounds.BuildingSelected);
            }
        }

        private void RemoveSelectionFromContainer(SelectedOneBuilding sel)
        {
            if (sel == null || sel.Container == null)
                return;

            // Undoes AddSelectionComponentToContainer: removes the selection and damage-radius
            // components from the container.
            sel.Container.RemoveAllOf<SelectionComponent>();
            sel.Container.RemoveAllOf<DamageRadiusComponent>();

            // The island follower is disabled rather than removed, so its animation can finish;
            // Update removes it later.
            var ricComp = sel.Container.Get<IslandMovingComponent>();
            if (ricComp != null)
            {
                ricComp.Enabled = false;
                _deleteMovingIslandWhenDoneAnimation.Add(sel.Container);
            }

            if (sel.Building != null)
            {
                // Components get the real building back and rebuild their models, and the
                // neighbour controller swaps the proxy out. This is the reverse of the swap made
                // on selection.
                foreach (var c in sel.Container.AllOf<IComponentForBuilding>())
                {
                    c.Building = sel.Building;
                    c.UpdateModel();
                }
                if (_neighborsController != null)
                    _neighborsController.ChangeBuildingForMoving(sel.AsIBuilding, sel.Building);
            }
        }

        private int GetImmediateCost()
        {
            // Zero for previews and for objects without a worker. Otherwise it is the value of the
            // worker's immediate-completion cost.
            if (!_isRealBuilding)
                return 0;

            var worker = FirstWorker;
            return worker == null ? 0 : WorkerUtils.ImmediateCompleteCost(worker).Value;
        }

        private void ActionBuild()
        {
            if (_newBuildingDescription == null)
                return;

            // Position and rotation come from the preview entry, which may have been dragged since
            // it was placed.
            var p = First.Position;
            var r = First.Rotation;
            var building = _newBuildingDescription as BuildingDescription;
            var obstacle = _newBuildingDescription as ObstacleDescription;
            if (building != null)
            {
                // The building path goes through the city service. The obstacle path, used for
                // obstacle descriptions, goes through the editor service.
                var res = Share.CityService.Build(building, p, r, false);
                if (res == ChangeCityReply.Success)
                {
                    Share.CityService.Build(building, p, r, true);

                    var buildings = Share.City.Buildings;
                    UsedImmediate = false;
                    FlurryUtils.Build(building, _moved);

                    var availableCount = building.AvailableCount(BuildingsUtils.HqLevel(buildings));
                    var countByType = BuildingsUtils.CountType(buildings, building);
                    // The new building is taken as the last entry of the city's building list
                    // after the commit.
                    var newBuildingObj = buildings[buildings.Count - 1];
                    if (Share.IsEditor && BldLevel > 0)
                    {
                        Share.Client.Editor.ChangeLevel(newBuildingObj.Index, BldLevel, true);
                    }

                    // Walls and traps chain. While the count of this type is below the number
                    // allowed at the current HQ level, a new preview of the same type starts at
                    // once with a slow camera.
                    if (building.Level(1) is WallLevel || building.Level(1) is TrapLevel)
                    {
                        if (countByType < availableCount)
                        {
                            // _predBuilding is set to the new wall, so the next build can again
                            // continue the same direction.
                            var wallOK = FindGoodPlaceForNextWall(newBuildingObj, out p);

                            _predBuilding = newBuildingObj;

                            if (wallOK)
                                SelectNewBuilding(building, p, r, 0.2f);
                            else
                                SelectNewBuilding(building, 0.2f);
                        }
                        else
                        {
                            SelectBuilding(newBuildingObj);
                        }
                    }
                    else
                    {
                        SelectBuilding(newBuildingObj);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("Build failed: {0}", res);
                    // A failed build logs the reply and opens a dialog that can retry this method.
                    MessageBoxLayer.ShowCantBuild(this, p, r, ActionBuild);
                }
            }
            else
            {
                var res = Share.Client.Editor.AddObstacle(obstacle, p, r, false);
                if (res == ChangeCityReply.Success)
                {
                    Share.Client.Editor.AddObstacle(obstacle, p, r, true);
                    // The new obstacle is taken as the last one in the city's obstacle list.
                    SelectBuilding(Share.City.Obstacles[Share.City.Obstacles.Count - 1]);
                }
            }
        }

        private bool FindGoodPlaceForNextWall(Building newBuilding, out FVector pos)
        {
            bool posOK = false;
            // Without a usable direction, pos stays the default vector and is compared below as it
            // is.
            pos = new FVector();

            var desc = newBuilding.Description;
            var newBuildingSize = desc.Size(Rotation.R0);

            if (_predBuilding != null && _predBuilding.Description.Id == desc.Id)
            {
                var posDelta = newBuilding.Position - _predBuilding.Position;
                // Continues only straight runs. For a previous wall at (10,10) and a new one at
                // (11,10) with width 1, the delta (1,0) keeps its sign, takes the wall's width,
                // and gives (12,10).
                if (posDelta.X * posDelta.Y == 0) // Or by Y or by X
                {
                    if (posDelta.X != 0)
                        posDelta.X = posDelta.X < 0 ? newBuildingSize.Width * -1 : newBuildingSize.Width;
                    if (posDelta.Y != 0)
                        posDelta.Y = posDelta.Y < 0 ? newBuildingSize.Height * -1 : newBuildingSize.Height;
                    pos = newBuilding.Position + posDelta;

                    posOK = Share.City.CheckLocation(desc, pos, Rotation.R0, null, BaseBuildBorder()) == ChangeCityReply.Success;
                }
            }
            // When the candidate lies farther from existing buildings than the new wall does, by
            // DistanceToBuilding, the eight neighbour cells of the new wall are tried instead.
            var distantTogher = Share.City.Buildings.DistanceToBuilding(newBuilding.Position.ToVector(), true);
            if (Share.City.Buildings.DistanceToBuilding(pos.ToVector(), true) > distantTogher)
            {
                // Neighbor
                for (int i = 0; i < 8; ++i)
                {
                    var neigborPos = newBuilding.Position;
                    neigborPos.X += Vector.OffsetX[i];
                    neigborPos.Y += Vector.OffsetY[i];
                    var disToNeigbor = Share.City.Buildings.DistanceToBuilding(neigborPos.ToVector(), true);
                    // A neighbour is accepted when its distance is above zero and not above the
                    // new wall's, and its location passes CheckLocation.
                    if (disToNeigbor > 0 && disToNeigbor <= distantTogher)
                    {
                        if (Share.City.CheckLocation(desc, neigborPos, Rotation.R0, null, BaseBuildBorder()) == ChangeCityReply.Success)
                        {
                            pos = neigborPos;
                            return true;
                        }
                    }
                }
            }
            return posOK;
        }

        private void ActionImmediate()
        {
            if (!_isRealBuilding)
                return;

            var worker = FirstWorker;
            // Does nothing unless the worker offers immediate completion.
            if (worker != null && worker.ImmediateCompleteAvailable)
            {
                // A free completion runs at once. A paid one asks first and passes
                // GetImmediateCost as a delegate, so the dialog can read the cost again.
                if (GetImmediateCost() == 0)
                    DoActionImmediate();
                else
                {
                    if (First.Building != null)
                        MessageBoxLayer.ShowConfirmImmediate(FirstBuilding.Description, GetImmediateCost, DoActionImmediate);
                    else if (First.Obstacle != null)
                        MessageBoxLayer.ShowConfirmImmediate(First.Obstacle.Description, GetImmediateCost, DoActionImmediate);
                }
            }
        }

        private void DoActionImmediate()
        {
            if (!_isRealBuilding || First == null)
                return;

            UsedImmediate = true;

            // The worker's Owner resolves the object to the index the service expects, for a
            // building or an obstacle alike.
            if (First.Building != null)
                Share.CityService.ImmediateBuild(BuildingUtils.Worker(First.Building).Owner.FindIndex(First.Building), true);
            else if (First.Obstacle != null)
                Share.CityService.ImmediateBuild(ObstacleUtils.Worker(First.Obstacle).Owner.FindIndex(First.Obstacle), true);
        }

        private void ActionUpgrade()
        {
            if (!_isRealBuilding || FirstBuilding == null)
                return;

            if (QuestsUtils.InTutorial())
                Share.Statistic.SendEvent("1st_improve_town_hall");

            // The list is filled only for its first building and its count, which are shown in the
            // upgrade screen. Confirming runs DoActionUpgrade, which builds the list again.
            var list = new List<Building>();
            Cost cost;
            MakeUpgradeList(list, out cost);
            var first = list[0];
            Share.PrimaryScenes.ShowBuildingUpgrade(first, DoActionUpgrade, list.Count);
        }

        private void DoActionUpgrade()
        {
            if (_selectedBuildings.Count == 0 || !_isRealBuilding)
                return;

            var list = new List<Building>();
            Cost cost;
            MakeUpgradeList(list, out cost);
            int buildingCount = list.Count;

            var reply = ChangeCityReply.Success;
            // Checks each building in turn and stops at the first reply that is not Success.
            foreach (var building in list)
            {
                reply = Share.CityService.Upgrade(building.Index, false);
                if (reply != ChangeCityReply.Success)
                    break;

                // A disarmed trap that passes the check shows a warning and ends the whole
                // upgrade, with nothing committed.
                if(building is TrapBuilding && (building as TrapBuilding).Disarmed)
                {
                    MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.UpgradeDisarmedTrap"), true);
                    return;
                }
            }

            // For several buildings, the total price is checked as well. Three upgrades at 100
            // gold each with 250 gold in stock add NoResources to the reply.
            if (buildingCount > 1)
            {
                var nextCost = list[0].NextLevelDescription.Cost;
                if (Share.City.Resources.Value[nextCost.Resource] < nextCost.Value * buildingCount)
                    reply |= ChangeCityReply.NoResources;
            }
            

            if (reply == ChangeCityReply.Success)
            {
                UsedImmediate = false;
                // Commits every building only when all checks passed.
                foreach (var building in list)
                {
                    FlurryUtils.Upgrade(building);
                    Share.CityService.Upgrade(building.Index, true);
                }
            }
            else if ((reply & ChangeCityReply.LowHq) == ChangeCityReply.LowHq)
            {
                MessageBoxLayer.ShowLowHq(list[0], _scene.SelectHq);
            }
            else
            {
                MessageBoxLayer.ShowCantUpgrade(list[0], DoActionUpgrade, buildingCount);
            }
        }

        private void ActionDowngrade()
        {
            if (!_isRealBuilding || FirstBuilding == null)
                return;

            // Runs at once, with no confirmation dialog.
            DoActionDowngrade();
        }

        private void DoActionDowngrade()
        {
            if (_selectedBuildings.Count == 0 || !_isRealBuilding)
                return;

            var res = ChangeCityReply.Success;
            int oldLevel = 0;
            // Levels change through the editor service: each building is checked at its level
            // minus one before any is committed.
            EditorService srv = Share.Client.Editor;
            foreach (var one in _selectedBuildings)
            {
                var building = one.Building;
                // A non-building entry ends the method at once, without a message.
                if (building == null)
                    return;
                // oldLevel records the first building's level for the message shown after the
                // commit.
                if (oldLevel == 0)
                    oldLevel = building.Level;
                res = srv.ChangeLevel(building.Index, building.Level - 1, false);
                if (res != ChangeCityReply.Success)
                    break;
            }
            if (res == ChangeCityReply.Success)
            {
                // Commits over an array copy of the selection.
                foreach (var one in _selectedBuildings.ToArray())
                    srv.ChangeLevel(one.Building.Index, one.Building.Level - 1, true);

                // Leaving level 1 shows the line-removed message; other levels show old and new
                // level.
                if (oldLevel == 1)
                    MessageBoxLayer.Warning("The line has been removed", true);
                else
                    MessageBoxLayer.Warning("The line has been downgraded from " + oldLevel + " to " + (oldLevel - 1), true);
            }
            else
            {
                Debug.LogFormat("Failed to downgrade the line: {0}", res);
                MessageBoxLayer.Warning("Failed to downgrade the line: " + res, true);
            }
        }

        private void ActionCollect()
        {
            // Does nothing unless the first selected building is a mine.
            var building = FirstBuilding;
            var collectable = building as MineBuilding;
            if (collectable != null)
                ActionCollect(collectable);
        }

        private void ActionCancel()
        {
            if (_isRealBuilding && FirstBuilding != null)
            {
                var name = ShareUtils.DisplayName(FirstBuilding.Description);
                // Started buildings ask for confirmation, and the question differs for upgrading
                // (Level above 0) and first construction.
                var question = FirstBuilding.Level > 0
                                   ? LangUtils.Lang<string>("MessageBox.CancelUpgrading.Question", name)
                                   : LangUtils.Lang<string>("MessageBox.CancelBuilding.Question", name);

                MessageBoxLayer.ShowCancelBuildingConfirmation(FirstBuilding, question, DoActionCancel);
            }
            else
            {
                // Previews cancel without asking; during the tutorial a statistic event naming the
                // building is sent first.
                if (QuestsUtils.InTutorial() && First != null)
                    Share.Statistic.SendRepeatingEvent(string.Format("tutorial_build_{0}_cancel", ((BuildingDescription)First.Description).Name));
                DoActionCancel();
            }
        }

        private void ActionReload()
        {
            var trap = this.FirstBuilding as TrapBuilding;
            if (trap != null)
            {
                Cost nedded;
                // Checks the reload; NoResources opens a dialog with the missing cost and a retry
                // of this method.
                var reply = Share.CityService.ReloadTrap(trap.Index, out nedded, false);
                if (reply == ChangeCityReply.NoResources)
                {
                    MessageBoxLayer.ShowNotEnough(nedded, ActionReload);
                } 
                else if (reply == ChangeCityReply.Success)
                {
                    Share.CityService.ReloadTrap(trap.Index, out nedded, true);
                }
                else
                {
                    Debug.LogWarning("Error ActionReload=" + reply);
                }
            }
        }

		private void ActionReloadAll()
        {
            Cost nedded;
            // Same flow as ActionReload, but passes -1 as the index.
            var reply = Share.CityService.ReloadTrap(-1, out nedded, false);
            if (reply == ChangeCityReply.NoResources)
            {
                MessageBoxLayer.ShowNotEnough(nedded, ActionReloadAll);
            }
            else if (reply == ChangeCityReply.Success)
            {
                Share.CityService.ReloadTrap(-1, out nedded, true);
            }
            else
            {
                Debug.LogWarning("Error ActionReloadAll=" + reply);
            }
        }

        private void ActionMyClan()
        {
            if (Share.User.Clan.Empty)
                Share.PrimaryScenes.ShowSearchClan();
            else
                Share.PrimaryScenes.ShowClanInfo(Share.User.Clan);
        }

        private void ActionRequestTroops()
        {
            ArmyOverviewPanel.RequestTroopsDialog(DoRequest);
        }

        private void DoRequest(string txt)
        {
            // now is true while NextRequest is still later than the city's current time, and is
            // passed to both request calls.
            bool now = Share.City.Weapons.ClanUnits.NextRequest > Share.City.Now;
            var reply = Share.Client.Clan.RequestHelp(txt, now, RequestHelpCallback, false);
            if (reply == ClanReply.Success)
            {
                Share.Client.Clan.RequestHelp(txt, now, RequestHelpCallback, true);
            }
            else if (reply == ClanReply.NoResources)
            {
                // NoResources shows the immediate request cost without a retry. The buttons
                // refresh on every path.
                MessageBoxLayer.ShowNotEnough(Share.City.Weapons.ImmediateRequestHelpCost(), null);
            }
            UpdateActions();
        }

        private void RequestHelpCallback(ClanReply reply)
        {
            // Called with the server reply to the request; shows it and refreshes the buttons.
            MessageBoxLayer.ShowRequestHelpReply(reply);
            UpdateActions();
        }

        private void DoActionCancel()
        {
            var worker = FirstWorker;
            if (worker != null)
            {
                // Commits the cancel directly, with no preceding check. A failure is only logged.
                var index = Share.City.Workers.IndexOf(worker);
                var res = Share.CityService.Cancel(index, true);
                if (res != ChangeCityReply.Success)
                {
                    Debug.LogFormat("Failed cancel worker: {0}, index={1}", worker, index);
                }
            }
            else
            {
                // With no worker, for example on a preview, cancelling just drops the selection.
                SelectNone();
            }
        }

        private void ActionRemoveObstacle()
        {
            if (First != null && First.Obstacle != null)
            {
                // Checked first; on failure a dialog offers a retry of this method.
                var res = Share.CityService.RemoveObstacle(First.Obstacle.Index, false);
                if (res == ChangeCityReply.Success)
                {
                    Share.CityService.RemoveObstacle(First.Obstacle.Index, true);
                    UpdateActions();
                }
                else
                {
                    MessageBoxLayer.ShowCantRemoveObstacle(First.Obstacle, ActionRemoveObstacle);
                }
            }
        }

        private void ActionResearch()
        {
            // Opens the laboratory only when the first building is one; other selections do
            // nothing.
            var research = FirstBuilding as LaboratoryBuilding;
            if (research != null)
            {
                Share.PrimaryScenes.ShowLaboratory(research);
            }
        }

        private void ActionProduce()
        {
            // Sends the tutorial statistic even when the first building is not a producer.
            if (QuestsUtils.InTutorial())
                Share.Statistic.SendEvent("1st_make_process");

            var production = FirstBuilding as ProducerBuilding;
            if (production != null)
            {
                Share.PrimaryScenes.ShowArmy(production);
            }
        }

        private void ActionInfo()
        {
            if (FirstBuilding != null)
            {
                // During the tutorial, a repeating statistic event naming the building is sent
                // before the info screen opens.
                if (QuestsUtils.InTutorial())
                    Share.Statistic.SendRepeatingEvent(string.Format("tutorial_{0}_info", FirstBuilding.Description.Name));
                Share.PrimaryScenes.ShowBuildingInfo(FirstBuilding);
            }
        }

        private void ActionGotoPve()
        {
            // Clears the selection before switching scenes.
            SelectNone();
            Share.PrimaryScenes.ShowPveScene(true);
        }

        private void ActionBoost()
        {
            if (FirstBuilding != null)
            {
                // Checked, then committed, passing BoostableUtils.Reuse of the building. Any other
                // reply opens a dialog with that reply.
                var result = Share.Client.City.Boost(FirstBuilding.Index, BoostableUtils.Reuse((IBoostable)FirstBuilding), false);
                if (result == ChangeCityReply.Success)
                {
                    Share.Client.City.Boost(FirstBuilding.Index, BoostableUtils.Reuse((IBoostable)FirstBuilding), true);
                }
                else
                {
                    MessageBoxLayer.ShowCantBoost(FirstBuilding, result);
                }
            }
        }

        private void ActionBoostAll()
        {
            if (FirstBuilding != null)
            {
                Cost nedded;
                // Boosts every building of the first building's description. Only NoResources is
                // reported; other failures are silent.
                var reply = Share.Client.City.BoostAll(FirstBuilding.Description, out nedded, false);
                if (reply == ChangeCityReply.Success)
                {
                    Share.Client.City.BoostAll(FirstBuilding.Description, out nedded, true);
                }
                else if (reply == ChangeCityReply.NoResources)
                {
                    MessageBoxLayer.ShowNotEnough(nedded, null);
                }
            }
        }

        private void ActionRotate()
        {
            if (_selectedBuildings.Count == 0)
                return;

            // A single entry is reset to rotation R0 rather than turned.
            if (_selectedBuildings.Count == 1)
            {
                First.Rotation = Rotation.R0;
            }
            else
            {
                // Several entries turn a quarter around the first one: (x,y) relative to it
                // becomes (-y,x). A wall 2 cells east, (2,0), ends 2 cells north, (0,2). Entry
                // rotations do not change.
                var center = First.Position;
                for (int i = 1; i < _selectedBuildings.Count; ++i)
                {
                    var one = _selectedBuildings[i];
                    var relPos = one.Position - center;

                    var tmp = relPos.X;
                    relPos.X = relPos.Y * -1;
                    relPos.Y = tmp;

                    one.Position = relPos + center;
                }
            }

            // Committed at once, so a rotated line that fits is written to the city.
            UpdatePosition(true);
        }

        private void ActionSelectLine()
        {
            if (!_isRealBuilding || FirstBuilding == null)
                return;

            var allBuildings = new List<Building>();
            Building newToSelect1 = null;
            var fbId = ((BuildingDescription)First.Description).Id;
            var firstPos = First.Position;
            // Collects every other building of the same description. A neighbour whose position
            // difference has SMagnitude 1 sets the line direction.
            foreach (var bld in Share.City.Buildings)
            {
                if (bld.DescriptionId == fbId && FirstBuilding != bld)
                {
                    allBuildings.Add(bld);
                    if ((bld.Position - firstPos).SMagnitude == 1)
                        newToSelect1 = bld;
                }
            }
            if (newToSelect1 == null)
                return;

            var oldCount = _selectedBuildings.Count;
            var relativ = newToSelect1.Position - firstPos;

            var newToSelect = new List<Building>();
            // On the first extension, with no pending retry and more than one candidate, only
            // walls of the first wall's level are taken. Example: levels 2,2,2,3,3 from x=0 take
            // x=1 and x=2 and raise the flag. The next use has more than one entry selected, so it
            // adds x=3 and x=4.
            bool showMultiLevel = oldCount <= 1 && !_nextSelectMultiLevel && allBuildings.Count > 1;
            _nextSelectMultiLevel = false;
            CollectLineBuildings(FirstBuilding, relativ, allBuildings, showMultiLevel, ref newToSelect);
            CollectLineBuildings(FirstBuilding, relativ * -1, allBuildings, showMultiLevel, ref newToSelect);
            // If the level filter found nothing new but stopped at another level, the walk is
            // repeated without the filter.
            if (newToSelect.Count == 0 && showMultiLevel && _nextSelectMultiLevel)
            {
                _nextSelectMultiLevel = false;
                CollectLineBuildings(FirstBuilding, relativ, allBuildings, false, ref newToSelect);
                CollectLineBuildings(FirstBuilding, relativ * -1, allBuildings, false, ref newToSelect);
            }

            if (newToSelect.Count > 0)
            {
                // The old entries keep their places, so the first entry, and with it the
                // description and actions, stays the same.
                var arr = new SelectedOneBuilding[oldCount + newToSelect.Count];
                int topIndex = 0;
                for (; topIndex < oldCount; ++topIndex)
                    arr[topIndex] = _selectedBuildings[topIndex];
                foreach (var one in newToSelect)
                {
                    var cont = _scene.GetBuildingContainer(one);
                    var obj = new SelectedOneBuilding(one, cont);
                    arr[topIndex++] = obj;
                    AddSelectionComponentToContainer(obj);
                }
                _selectedBuildings.Clear();
                _selectedBuildings.AddRange(arr);
            }

            UpdateActions();
        }

        private void CollectLineBuildings(Building startBuilding, FVector delta, List<Building> allBuildings, bool selectOnlyOneLevel, ref List<Building> outputLineBuildings)
        {
            // firstLevel is used only with selectOnlyOneLevel.
            int firstLevel = 0;
            if (selectOnlyOneLevel)
            {
                firstLevel = startBuilding.Level;
            }

            // Steps by delta from the start while a building stands exactly on the next position.
            // Already selected buildings are walked through but not added again.
            while (startBuilding != null)
            {
                var nextPos = startBuilding.Position + delta;
                startBuilding = null;
                foreach (var bld in allBuildings)
                {
                    if (bld.Position == nextPos)
                    {
                        // A wall of another level ends the walk and raises _nextSelectMultiLevel.
                        if (selectOnlyOneLevel && bld.Level != firstLevel)
                        {
                            _nextSelectMultiLevel = true;
                            // do not next extend
                        }
                        else
                        {
                            startBuilding = bld;
                            if (!BuildingSelected(bld))
                                outputLineBuildings.Add(startBuilding);
                        }
                        break;
                    }
                }
            }
        }

        private bool CanSelectLine()
        {
            // Only walls qualify. It is true when a wall of the same description at SMagnitude 1
            // from the first entry is not selected yet.
            if (FirstBuilding == null || FirstBuilding.Description.SpecialType != SpecialBuilding.Wall)
                return false;

            var fbId = FirstBuilding.DescriptionId;
            var firstPos = First.Position;
            foreach (var bld in Share.City.Buildings)
            {
                if (bld.DescriptionId == fbId)
                {
                    var delta = bld.Position - firstPos;
                    if (delta.SMagnitude == 1 && !BuildingSelected(bld))
                        return true;
                }
            }
            return false;
        }

        private void UpdateMovingIsland(SelectedOneBuilding oneObject, bool turnOff)
        {
            if (oneObject == null || oneObject.Container == null)
                return;

            // An existing follower is only enabled or disabled. A new one is created only when it
            // is to be on and an island model exists.
            var ricComp = oneObject.Container.Get<IslandMovingComponent>();
            if (ricComp != null)
            {
                ricComp.Enabled = !turnOff;
            }
            else if (!turnOff)
            {
                var imc = oneObject.Container.Get<IslandModelComponent>();
                if (imc != null)
                {
                    var ric = oneObject.Container.Add<IslandMovingComponent>(new IslandMovingComponent(oneObject.AsIBuilding, imc.Root));
                    ric.Root.transform.SetParent(_scene.Root.transform);
                }
            }
        }

        private void SetMovingMode(bool movingOn)
        {
            if (_borderGrid == null)
                return;
            // The base grid is rebuilt only when visibility changes. In moving mode the selected
            // buildings are left out of the occupied rects, so their old spots show as free.
            if (_borderGrid.SelectionVisible != movingOn)
            {
                _borderGrid.RecreateFullBase(Share.ConfigCity.Building.CitySize, movingOn ? this.RectsExcludeSelectedBuildings : this.RectsAllBuildings, this.RectsObstacles);
            }
            _borderGrid.SelectionVisible = movingOn;
            // Switching off fades the grid out over 5 units of AnimatedHide.
            if (movingOn)
                _borderGrid.AnimatedShow();
            else
                _borderGrid.AnimatedHide(5f);
        }

        private void UpdateSelectedGrid(bool hasWrongPosition)
        {
            // Wrong cells are computed only when asked for; otherwise null is passed.
            _borderGrid.RecreateSelected(RectsSelected, hasWrongPosition ? GetWrongPositions : null);
        }

        private void UpdateBorderGrid()
        {
            if (_borderGrid == null)
                return;
            // Flying obstacles hide the grid at once. Other obstacles draw with null buildings and
            // the selected rects in the obstacle slot. Buildings draw all buildings and obstacles.
            var hasSelect = SelectedCount > 0;
            var isObst = First != null && First.Obstacle != null;
            var isFlyingObstacle = isObst && ObstacleUtils.IsFlyingObstacle(First.Obstacle);
            if (hasSelect && !isFlyingObstacle)
            {
                if (isObst)
                    _borderGrid.RecreateFullBase(Share.ConfigCity.Building.CitySize, null, this.RectsSelected);
                else
                    _borderGrid.RecreateFullBase(Share.ConfigCity.Building.CitySize, this.RectsAllBuildings, this.RectsObstacles);
                // Shows the grid briefly, then lets it fade over 5.
                _borderGrid.AnimatedShow();
                _borderGrid.AnimatedHide(5f);
            }
            else
            {
                _borderGrid.AnimatedHide(0f);
            }
        }

        public IEnumerable<FRect> GetWrongPositions
        {
            get
            {
                var city = Share.City;
                // Splits each entry's rect into unit cells and yields each cell that fails
                // CheckLocation, ignoring the selected objects. A 2 by 2 footprint is checked as 4
                // cells.
                for (int i = 0; i < _selectedBuildings.Count; ++i)
                {
                    var buildingRect = _selectedBuildings[i].Rect();
                    var pos = buildingRect.LeftBottomCorner;
                    var size = buildingRect.Size;
                    int posX = pos.XInt;
                    int posY = pos.YInt;
                    int sizeX = size.WidthInt;
                    int sizeY = size.HeightInt;

                    for (int y = posY; y < posY + sizeY; ++y)
                    {
                        for (int x = posX; x < posX + sizeX; ++x)
                        {
                            var rect = FRect.FromCorners(x, y, x + 1, y + 1);
                            var res = city.CheckLocation(rect, SelectedObjects(), BaseBuildBorder());
                            if (res != ChangeCityReply.Success)
                                yield return rect;
                        }
                    }
                }
            }
        }

        public IEnumerable<FRect> RectsAllBuildings
        {
            get
            {
                // Unselected buildings come from the city's stored positions. The selected ones
                // are added at their current, possibly dragged, positions. Only objects inside the
                // city bounds are included.
                foreach (var b in Share.City.Buildings)
                    if (!BuildingSelected(b) && b.InCityBounds())
                        yield return b.Rect();

                foreach (var b in _selectedBuildings)
                    if (b.CityObject.InCityBounds())
                        yield return b.Rect();
            }
        }

        public IEnumerable<FRect> RectsExcludeSelectedBuildings
        {
            get
            {
                // Same as RectsAllBuildings without the selected entries; used while moving.
                foreach (var b in Share.City.Buildings)
                    if (!BuildingSelected(b) && b.InCityBounds())
                        yield return b.Rect();
            }
        }

        public IEnumerable<FRect> RectsObstacles
        {
            get
            {
                var o = Share.City.Obstacles;
                for (int i = 0; i < o.Count; ++i)
                {
                    var b = o[i];
                    // Every obstacle is included, with no bounds check.
                    yield return b.Rect;
                }
            }
        }

        public IEnumerable<FRect> RectsSelected
        {
            get
            {
                // Lazy projection, so each enumeration reads the entries' current positions.
                return _selectedBuildings.Select(b => b.Rect());
            }
        }

        /// <summary>
        /// Read-only proxy that exposes a selection entry as a building. Every read goes to the
        /// entry, so models and neighbours see the uncommitted position. OriginalCityObject gives
        /// the wrapped object, which is null for previews.
        /// </summary>
        private class SelectedFakeBuilding : IBuilding, ICityObject, IFakeCityObject
        {
            private readonly SelectedOneBuilding _obj;

            internal SelectedFakeBuilding(SelectedOneBuilding obj)
            {
                _obj = obj;
            }

            public FVector Position { get { return _obj.Position; } }
            public Rotation Rotation { get { return _obj.Rotation; } }
            public FSize Size { get { return _obj.Size; } }
            public BuildingDescription Description { get { return _obj.Description as BuildingDescription; } }
            public int Level { get { return _obj.Level; } }
            public BuildingFill Fill { get { return _obj.Fill; } }
            public bool UnderConstruction { get { return _obj.UnderConstruction; } }
            public ICityObject OriginalCityObject { get { return _obj.CityObject; } }
        }

        private class SelectedOneBuilding
        {
            /// <summary>
            /// Scene container of the object's models. For previews it is created and owned by the
            /// selection.
            /// </summary>
            public readonly Container<IComponent> Container;
            private readonly ICityObjectDescription _description;
            private GameObject _rootModel;
            private SelectedFakeBuilding _ibld;

            /// <summary>
            /// Preview entry: no city object, so Position and Rotation must be set by the caller.
            /// </summary>
            public SelectedOneBuilding(ICityObjectDescription description, Container<IComponent> container)
                : this((ICityObject)null, container)
            {
                _description = description;
            }

            /// <summary>
            /// Copies position and rotation from the object once. Later edits stay on the entry
            /// until AplyPosition writes them.
            /// </summary>
            public SelectedOneBuilding(ICityObject obj, Container<IComponent> container)
            {
                CityObject = obj;
                Container = container;
                if (obj != null)
                {
                    Position = obj.Position;
                    Rotation = obj.Rotation;
                }
            }

            public FVector Position { get; set; }
            public Rotation Rotation { get; set; }
            public ICityObject CityObject { get; private set; }
            public FSize Size
            {
                get
                {
                    // Previews take their size from the description. Real objects rotate their
                    // stored size by the entry's rotation.
                    if (_description != null)
                        return CityObjectDescriptionUtils.Size(_description, Rotation);
                    return CityObject.Size.Rotate(Rotation);
                }
            }

            public int BuildingId {
                get
                {
                    // Offsets keep kinds apart in arrow keys: a building with Index 5 gives 15, an
                    // obstacle with Index 5 gives 1005, and a preview uses 2000 plus its
                    // description id.
                    if (Building != null)
                        return 10 + Building.Index;
                    if (Obstacle != null)
                        return 1000 + Obstacle.Index;
                    if (_description != null)
                        return 2000 + _description.DescriptionId;
                    return 0;
                }
            }
            public Building Building { get { return CityObject as Building; } }
            public Obstacle Obstacle { get { return CityObject as Obstacle; } }
            /// <summary>
            /// The proxy is made on first use and reused. Components and the neighbour controller
            /// compare against this single instance.
            /// </summary>
            public IBuilding AsIBuilding { get { return _ibld ?? (_ibld = new SelectedFakeBuilding(this)); } }
            public ICityObjectDescription Description
            {
                get
                {
                    if (_description != null)
                        return _description;
                    if (Building != null)
                        return Building.Description;
                    if (Obstacle != null)
                        return Obstacle.Description;
                    return null;
                }
            }
            /// <summary>
            /// Previews and obstacles report level 0. Buildings report their display level.
            /// </summary>
            public int Level { get { return Building == null ? 0 : BuildingUtils.DisplayLevel(Building); } }
            public BuildingFill Fill { get { return Building == null ? BuildingFill.Empty : Building.Fill; } }
            public bool UnderConstruction { get { return Building != null && Building.UnderConstruction; } }
            public GameObject RootModel
            {
                get
                {
                    // Caches the model root once found. It stays null until the container has a 3D
                    // model component.
                    if (_rootModel == null && Container != null)
                    {
                        var model = Container.Get<I3DModelComponent>();
                        if (model != null)
                            _rootModel = model.Root;
                    }
                    return _rootModel;
                }
            }
            public bool CanMove
            {
                get
                {
                    // In the editor, anything can be moved. Elsewhere only buildings can, except a
                    // ClanBunker at level 0; obstacles and obstacle previews cannot.
                    if (Share.IsEditor)
                        return true; // if editor we can move any object
                    var bd = Description as BuildingDescription;
                    return bd != null && (bd.SpecialType != SpecialBuilding.ClanBunker || Level > 0);
                }
            }

            internal FRect Rect()
            {
                // The rect is centred on the entry's position. This is why MoveTo works from
                // LeftBottomCorner rather than from Position.
                if (CityObject != null)
                    return FRect.FromCenterAndSize(Position, CityObject.Size.Rotate(Rotation));
                return FRect.FromCenterAndSize(Position, CityObjectDescriptionUtils.Size(_description, Rotation));
            }
        }
    }
}
