/*
 * Runs the PvE map screen. Each frame Update compares the ship path's status, point counts,
 * position and Seen hash with the last copy; any change redraws icons, path and buttons. It also
 * refreshes the fog of war and drives the camera. Touches go through CreateInputState to a
 * PveInputState, whose callbacks draw the path or pass a click to the path view, the map objects
 * or a cell action. Server actions call a Service method with false first and repeat it with true
 * only when the reply is Ok. UpdateTutorialStuff recomputes _tutorialUnblocked every frame, and
 * IsUnblocked checks it before path drawing, reveals and campaign starts.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Common.Geometry;
using Common.Nexus;
using BelriNex.Client.Net;
using Unity.Utils;
using Unity.GameEngine;
using Unity.Localization;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components.Pve;
using BelriNex.Unity.Game.Ui.Home;

using Resources = BelriNex.Model.Types.Resources;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Ui.Pve
{
    /// <summary>
    /// Owns every layer, the path view, the fog and the map objects for the PvE screen. They are
    /// all created once in the constructor and reused across activations.
    /// </summary>
    public class PveScene : SceneBase
    {
        /// <summary>
        /// Passed to UpdateMaxSize when the scene activates; centering for the select layer uses 1
        /// instead.
        /// </summary>
        private const float CameraMaxDistanceScale = 0.6f;
        /// <summary>
        /// Horizontal distance the camera stops short of a campaign target in DoStartCampaign.
        /// </summary>
        private const float CampaignCameraDist = 10;
        /// <summary>
        /// Fixed camera height for the campaign close-up.
        /// </summary>
        private const float CampaignCameraY = 6;
        /// <summary>
        /// Pitch for the campaign close-up, also written back to CameraMover.CameraRotateXMin when
        /// the scene deactivates.
        /// </summary>
        private const float CampaignCameraRotateX = 20;
        /// <summary>
        /// Speed passed to Camera3D.MoveTo when zooming into a campaign and back out of it.
        /// </summary>
        private const float CampaignCameraSpeedMul = 6; // Magic

        /// <summary>
        /// Peak automove speed factor; CameraUpdate ramps up to it quadratically over 0.8 seconds.
        /// </summary>
        private const float AutomoveCameraSpeedMul = 8; // Magic
        /// <summary>
        /// Seconds that must pass after the last touch ends before the camera may start following
        /// the ship.
        /// </summary>
        private const float AutomoveWaitAfterUserTouch = 3; // Magic
        /// <summary>
        /// Automove starts only when the ship is closer than this horizontal distance to the screen
        /// center; the check compares squared values, so against 100.
        /// </summary>
        private const float AutomoveMinDictanceCameraToShip = 10; // Magic

        /// <summary>
        /// Draws the ship path and handles clicks on its points; its DoShowWarning callback comes
        /// from _objectsAndIcons.
        /// </summary>
        private readonly PvePathView _pathView;
        /// <summary>
        /// Fog of war; its Update returns the time of the next needed refresh.
        /// </summary>
        private readonly PveFogWar _fogwar;
        /// <summary>
        /// Ship, cell objects and their icons; it calls back into this scene for reveals,
        /// campaigns, work, quests, monsters and treasures.
        /// </summary>
        private readonly PveObjectsAndIcons _objectsAndIcons;

        private readonly PveSceneLayer _pveSceneLayer;
        private readonly PveSelectLayer _pveSelectLayer;
        private readonly PveMonsterInfoLayer _monsterInfoLayer;
        private readonly PveTreasureInfoLayer _treasureInfoLayer;
        /// <summary>
        /// Background UI layer for the map icons, shown only while the select layer is hidden.
        /// </summary>
        private readonly GameObject _iconsLayer;
        private readonly PveWorkInfoLayer _workInfoLayer;
        private readonly PveTutorialFingerLayer _tutorialFingerLayer;

        /// <summary>
        /// Camera state saved on deactivation or before a campaign zoom; each restore clears it, so
        /// it is used once.
        /// </summary>
        private CameraSaveState _saveCameraState;

        /// <summary>
        /// -1 never equals a real Count, so the next Update treats the path as changed;
        /// NeedFullUpdate sets it back to -1.
        /// </summary>
        private int _lastPointsCount = -1;
        private int _lastReturnCount;
        private PveStatus _lastState;
        private Vector _lastShipPosition;
        /// <summary>
        /// Stores the hash of path.Seen, not the object, so a change is noticed only when the hash
        /// changes.
        /// </summary>
        private int _lastSeen;
        /// <summary>
        /// Campaign waiting for the camera move to finish before its layer opens.
        /// </summary>
        private Campaign _openCampaignAfterCameraStop;
        /// <summary>
        /// Set after every camera move started in code; while the camera still moves,
        /// CreateInputState refuses new input.
        /// </summary>
        private bool _waitCameraMoving;
        /// <summary>
        /// True while CameraUpdate is easing the camera toward the moving ship.
        /// </summary>
        private bool _automoveCameraToShip;
        private float _automoveCameraStartTime;
        /// <summary>
        /// Last value of whether an input state existed, used to notice the moment a touch ends.
        /// </summary>
        private bool _lastHaveInputState;
        /// <summary>
        /// Time.time when the last touch ended; ApplyPath sets it to 0 so following can start at
        /// once.
        /// </summary>
        private float _lastMovingStopTime;
        /// <summary>
        /// Fog refresh deadline in UTC, taken from PveFogWar.Update.
        /// </summary>
        private System.DateTime _nextExploredTime;
        /// <summary>
        /// Cell whose reveal succeeded but whose effect waits until the map reports it revealed.
        /// </summary>
        private Vector? _lastRevealedPos;
        /// <summary>
        /// True after one pass of UpdateTutorialStuff with no tutorial quest.
        /// </summary>
        private bool _lastTimeWasNoTutorial;


        /// <summary>
        /// Action the tutorial allows right now; Any means no limit.
        /// </summary>
        private UnblockedAction _tutorialUnblocked;

        // Для случаев, когда указывается место назначения
        private Vector _tutorialUnblockedPos;

        /// <summary>
        /// Last path end point passed to the fog; a move of it forces a fog refresh.
        /// </summary>
        private Vector _lastEndPosition;

        public PveScene()
            : base("Pve", BackingSceneMode.Generate)
        {
            // The base layer's buttons map to home, start, stop and immediate completion, in that
            // order.
            this._pveSceneLayer = this.InstantiateLayer<PveSceneLayer>(Share.UiLayerManager, LayerUiMode.Base);
            this._pveSceneLayer.Init(this.OnGoHomeButton, this.OnStartButton, this.OnStopButton, OnImmediateButton);

            this._pveSelectLayer = this.InstantiateLayer<PveSelectLayer>(Share.UiLayerManager, LayerUiMode.Base);
            // The select layer offers a PvP battle, the PvE map, or going home.
            this._pveSelectLayer.Init(StartPvp.StartPvpBattle, this.OnChoisePve, this.OnGoHomeButton);

            // Root transform, used as parent for the 3D map objects, the path and the fog.
            var gameObject = Root.transform;

            this._iconsLayer = Share.UiLayerManager.CreateEmptyLayer("PveIcons", LayerUiMode.Background);
            // Registering ties the icons layer to this scene like the layers from
            // InstantiateLayer.
            this.RegisterLayer(this._iconsLayer);

            this._monsterInfoLayer = this.InstantiateLayer<PveMonsterInfoLayer>(Share.UiLayerManager, LayerUiMode.Popup);
            this._treasureInfoLayer = this.InstantiateLayer<PveTreasureInfoLayer>(Share.UiLayerManager, LayerUiMode.Popup);
            this._workInfoLayer = this.InstantiateLayer<PveWorkInfoLayer>(Share.UiLayerManager, LayerUiMode.Popup);
            this.FightResultLayer = this.InstantiateLayer<PveFightResultLayer>(Share.UiLayerManager, LayerUiMode.Popup);
            this._tutorialFingerLayer = this.InstantiateLayer<PveTutorialFingerLayer>(Share.UiLayerManager, LayerUiMode.Popup);
            this.CampaignLayer = this.InstantiateLayer<PveCampaignLayer>(Share.UiLayerManager, LayerUiMode.Base);

            var effectsLayer = CreateSubGameObject("Effects", null);
            // The shared PvE pool is replaced with one parented under this scene's Effects object.
            Share.Pools.PvePool = new PoolManager(effectsLayer.transform);

            // Click handlers for map objects are scene methods, so every object action passes
            // through the same tutorial checks as direct cell taps.
            this._objectsAndIcons = new PveObjectsAndIcons(
                parent: gameObject,
                iconsLayer: this._iconsLayer.transform,
                doReveal: this.DoReveal,
                doStartCampaign: this.DoStartCampaign,
                doStartWork: this.DoStartWork,
                doStartNpc: this.DoStartNpc,
                doQuestPoint: this.DoQuestPoint,
                doUnloadHold: this.DoUnloadHold,
                doMonsterClick: this.DoMonsterClick,
                doTreasureClick: this.DoTreasureClick
                );

            // Must come after _objectsAndIcons, whose DoShowWarning it takes.
            this._pathView = new PvePathView(
                parent: gameObject,
                doShowWarning: this._objectsAndIcons.DoShowWarning
                );

            // All fog materials and the outside cell count come from the shared prefab links.
            this._fogwar = new PveFogWar(
                parent: gameObject,
                pveFogMaterial: Share.PrefabLinks.PveLinks.PveFogMaterial,
                pveFogToExploreMaterial: Share.PrefabLinks.PveLinks.PveFogToExploreMaterial,
                pveFogExploredMaterial: Share.PrefabLinks.PveLinks.PveFogExploredMaterial,
                fog2x2: Share.PrefabLinks.PveLinks.PveFog2x2,
                pveBorderFogMaterial: Share.PrefabLinks.PveLinks.PveBorderFogMaterial,
                pveOutsideFogMaterial: Share.PrefabLinks.PveLinks.PveOutsideFogMaterial,
                outsideSize: Share.PrefabLinks.PveLinks.OutsideCellsCount
                );
        }

        /// <summary>
        /// Read once in OnEnterSceneStack to skip the select layer, then reset to false there.
        /// </summary>
        public bool SkipChoiseBattle { get; set; }

        /// <summary>
        /// False while the select layer does not yet exist during construction.
        /// </summary>
        public bool ActiveSelectLayer { get { return this._pveSelectLayer != null && this._pveSelectLayer.Active; } }

        /// <summary>
        /// Map, configs and service are read through Share on every access, never cached.
        /// </summary>
        public PveMap Map { get { return Share.User.Pve.Map; } }

        public PveConfig Config { get { return Share.User.Config.Pve; } }

        public CampaignConfig CampaignConfig { get { return Share.User.Config.Campaign; } }

        public PveService Service { get { return Share.Client.Pve; } }

        public PveFightResultLayer FightResultLayer { get; private set; }

        public PveCampaignLayer CampaignLayer { get; private set; }

        /// <summary>
        /// Returns the level description of the constructed ShipBuilding found with argument 1, or
        /// null when none is built; OnChoisePve uses null to ask the player to build one.
        /// </summary>
        public static ShipLevel GetMyShipConfig()
        {
            var ship = BuildingsUtils.ConstructedBuilding<ShipBuilding>(Share.City.Buildings, 1);
            return ship == null ? null : (ShipLevel)ship.LevelDescription;
        }

        /// <summary>
        /// Order per frame: tutorial gating, change detection and redraw, object update, path ship
        /// marker, fog, then camera. The camera is left alone while the select layer covers the
        /// screen.
        /// </summary>
        public override void Update()
        {
            base.Update();
            Share.Graphics.Fps.Frame((int)FpsSceneId.Pve);
            UpdateTutorialStuff();

            if (this._pveSceneLayer.Active)
            {
                this._pveSceneLayer.UpdateImmediateCost();
            }

            var path = this.Map.Path;

            var pointscount = path.Points.Count;
            var returncount = path.Return.Count;
            // Any of five values differing from the last copy counts as a change; for example, a
            // ship moving one cell alters path.Position and triggers a full redraw.
            var changed = this._lastState != path.Status || this._lastPointsCount != pointscount
                          || this._lastReturnCount != returncount || this._lastShipPosition != path.Position
                          || this._lastSeen != path.Seen.GetHashCode();
            if (changed)
            {
                this._lastState = path.Status;
                this._lastPointsCount = pointscount;
                this._lastReturnCount = returncount;
                this._lastShipPosition = path.Position;
                this._lastSeen = path.Seen.GetHashCode();
                this._objectsAndIcons.Redraw();
                // The reveal effect waits until the map marks the cell revealed, so it plays on
                // the first redraw after the server result reaches the map.
                if (this._lastRevealedPos.HasValue && this.Map.Revealed(this._lastRevealedPos.Value))
                {
                    this._objectsAndIcons.PlayRevealedEffect(this._lastRevealedPos.Value);
                    this._lastRevealedPos = null;
                }

                // The path redraw follows the objects redraw, and the buttons are updated last
                // because UpdateButtons reads _pathView.HasNewPath.
                this._pathView.Redraw();
                this.UpdateButtons();
            }

            this._objectsAndIcons.Update();
            this._pathView.SetVisible(!this.ActiveSelectLayer);
            // The path view follows the animated ship position, not the logical one from the map.
            this._pathView.UpdateShipPosition(this._objectsAndIcons.ShipPosition);
            // The fog refreshes on any path change, when its own deadline passes, or when the
            // drawn path's end moves.
            if (changed || this._nextExploredTime < System.DateTime.UtcNow || this._lastEndPosition != this._pathView.LastPosition)
            {
                this._lastEndPosition = this._pathView.LastPosition;
                this._nextExploredTime = this._fogwar.Update(this.Map, this._lastEndPosition);
            }

            if (!this.ActiveSelectLayer)
            {
                this.CameraUpdate();
            }
        }

        /// <summary>
        /// Checks the pending campaign open first, then the wait for a camera move, then a running
        /// automove, then whether to start one. Only the first matching branch runs each frame.
        /// </summary>
        private void CameraUpdate()
        {
            // Движемся к кораблю?
            var haveInputState = this.InputState != null;
            // Detects the frame on which touch input ends by comparing with the previous frame's
            // state.
            if (this._lastHaveInputState != haveInputState)
            {
                this._lastHaveInputState = haveInputState;
                if (!haveInputState)
                {
                    this._lastMovingStopTime = Time.time; // маркер отмашки отступления
                }
            }

            if (this._openCampaignAfterCameraStop != null)
            {
                // The campaign layer opens only once the zoom move has stopped, then the pending
                // campaign is cleared.
                if (!Share.Graphics.Camera3D.Moving)
                {
                    this.CampaignLayer.Set(this._openCampaignAfterCameraStop, this.OnCloseCampaign);
                    this.SetVisibleCampaignLayer(open: true);
                    this._openCampaignAfterCameraStop = null;
                }
            }
            else if (this._waitCameraMoving)
            {
                // A running automove is dropped while a code-driven camera move finishes.
                this._automoveCameraToShip = false;
                if (!Share.Graphics.Camera3D.Moving)
                {
                    this._waitCameraMoving = false;
                }
            }
            else if (this._automoveCameraToShip)
            {
                if (Share.Graphics.Camera3D.Moving || !Share.PveAnimator.InAnimation)
                {
                    this._automoveCameraToShip = false; // отмена, идет выстрел программы или юзер потвкал
                }
                else
                {
                    // Speed ramps as the square of time over 0.8 s; at 0.4 s t = 0.5, so speedMul
                    // = 8 × 0.25 = 2, and at 60 fps a frame moves at most about 0.033 units.
                    var exitTime = Mathf.Clamp01((Time.time - this._automoveCameraStartTime) / 0.8f);
                    var speedMul = AutomoveCameraSpeedMul * exitTime * exitTime;
                    var maxSpeed = speedMul * Time.deltaTime;
                    // Clamping the step to the remaining offset keeps the camera from passing the
                    // ship.
                    var deltaPosition = Vector3.ClampMagnitude(this.DictanceCameraToShip, maxSpeed);
                    // Only the x and z offsets are used, so the camera pans over the ground
                    // without changing height or rotation.
                    Share.Graphics.Camera3D.UserMoveCamera(deltaPosition.x, deltaPosition.z, 0, 0, 0);
                }
            }
                // движемся к кораблю?
            else if (!haveInputState
                     && Time.time - this._lastMovingStopTime > AutomoveWaitAfterUserTouch
                     && Share.PveAnimator.InAnimation
                     && !Share.PveAnimator.AtLastPoint())
            {
                // если пришло его время, дадим программе немного пошевелиться...
                if (this.DictanceCameraToShip.sqrMagnitude < AutomoveMinDictanceCameraToShip * AutomoveMinDictanceCameraToShip)
                {
                    this._automoveCameraToShip = true;
                    this._automoveCameraStartTime = Time.time;
                }
            }
        }

        /// <summary>
        /// Horizontal offset from the ground point under the screen center to the animated ship; y
        /// is zeroed so height does not count toward the distance.
        /// </summary>
        private Vector3 DictanceCameraToShip
        {
            get
            {
                var cameraCenter = CameraUtils.ProjectViewportToPlane(Share.Graphics.Camera3D.CameraRaw, 0.5f, 0.5f);
                var shipMiddle = this._objectsAndIcons.ShipPosition - cameraCenter;
                shipMiddle.y = 0;
                return shipMiddle;
            }
        }

        /// <summary>
        /// Any allows every action; otherwise only the named action passes, so None blocks every
        /// action the scene checks.
        /// </summary>
        private bool IsUnblocked(UnblockedAction action)
        {
            return this._tutorialUnblocked == UnblockedAction.Any || this._tutorialUnblocked == action;
        }

        /// <summary>
        /// Also requires the exact cell: with Reveal unblocked at (3,4), a reveal at (3,5) is
        /// refused.
        /// </summary>
        private bool IsUnblocked(UnblockedAction action, Vector atPos)
        {
            return this._tutorialUnblocked == UnblockedAction.Any
                   || (this._tutorialUnblocked == action && this._tutorialUnblockedPos == atPos);
        }

        private void UpdateTutorialStuff()
        {
            var tutorialQuest = QuestsUtils.TutorialQuest();
            // With no tutorial quest, this runs one more time to reset the block to Any and hide
            // the finger. After that it returns early until a tutorial quest or OnActivated clears
            // _lastTimeWasNoTutorial.
            if (tutorialQuest == 0 && this._lastTimeWasNoTutorial)
            {
                return;
            }
            // Set only after the early-return check, so the first frame without a tutorial quest
            // still runs the reset below.
            this._lastTimeWasNoTutorial = tutorialQuest == 0;

            // Starts from Any each frame and narrows it only in the branches below, so leaving
            // every branch removes all limits.
            this._tutorialUnblocked = UnblockedAction.Any;
            var quest = Share.ConfigCity.Quest[tutorialQuest];
            var dialogOpend = QuestsUtils.InDialog();
            var pathCorrect = false;
            var pathVisible = false;
            var correctFinger = true;
            // Guidance runs only when no dialog, ship animation, select layer or fight result is
            // in the way.
            if (tutorialQuest != 0
                && !dialogOpend
                && !Share.PveAnimator.InAnimation
                && !this._pveSelectLayer.Active
                && !this.FightResultLayer.Active)
            {
                if (!QuestsUtils.IsPve(quest))
                {
                    // The Home limit allows only the action checked as Home, which this scene
                    // never checks.
                    pathVisible = true; // рисуем Go to neavy под иконкой дома
                    this._tutorialUnblocked = UnblockedAction.Home; // дома завершаем
                }
                else
                {
                    // The argument is whether the campaign layer is closed. A returned cell limits
                    // the player to revealing it, or to starting its campaign once it is revealed.
                    var revealPos = this._objectsAndIcons.ShowTutorialCellNearShip(!this.CampaignLayer.Active);
                    if (revealPos != null)
                    {
                        this._tutorialUnblockedPos = revealPos.Value;
                        this._tutorialUnblocked = this.Map.Revealed(this._tutorialUnblockedPos) ? UnblockedAction.Campaign : UnblockedAction.Reveal;
                    }
                    else
                    {
                        if (this.Map.Path.Status == PveStatus.Explore)
                        {
                            // Вылет в разведку. Все блокируем игроку, надо подождать 
                            this._tutorialUnblocked = UnblockedAction.None;
                        }
                        else
                        {
                            var pathTo = QuestsUtils.PathTo(quest);
                            // Path guidance needs a quest target, the map view, and a ship that is
                            // not sailing.
                            if (pathTo != null && !this.ActiveSelectLayer && !Share.User.Pve.Map.Path.Sailing)
                            {
                                this._tutorialUnblocked = UnblockedAction.MakePath;
                                // When the drawn path matches the target, the finger is hidden and
                                // pathCorrect is passed on; otherwise the finger shows the route.
                                if (this.IsTutorialCorrectPath())
                                {
                                    pathCorrect = true;
                                }
                                else
                                {
                                    correctFinger = false;
                                    this.ShowTutorialPath(pathTo.Value);
                                }
                            }
                        }
                    }
                }
            }

            if (Share.User.Pve.Map.Path.Sailing && tutorialQuest == 100168) // это вылет на первое испытание, квест по своему умолчанию закрыт
            {
                pathCorrect = true;
            }

            // Every outcome except a wrong path hides the finger.
            if (correctFinger)
            {
                this.HideTutorialPath();
            }

            this._pveSceneLayer.UpdateTutorialVisibility(quest, pathCorrect, pathVisible);
        }

        public void ShowTutorialPath(Vector pathTo)
        {
            // The finger is re-shown only when hidden or aimed elsewhere, so its display is not
            // restarted every frame.
            if (!this._tutorialFingerLayer.Active || this._tutorialFingerLayer.PathTo != pathTo)
            {
                this._tutorialFingerLayer.ShowPath(pathTo);
            }
        }

        public void HideTutorialPath()
        {
            this._tutorialFingerLayer.Active = false;
        }

        public bool IsTutorialCorrectPath()
        {
            // Compares the path currently drawn in the path view with the route the finger shows.
            return this._tutorialFingerLayer.IsCorrectPath(this._pathView.Path);
        }

        private void NeedFullUpdate()
        {
            this._lastPointsCount = -1;
        }

        protected override void Init()
        {
            // Sets the starting camera height before the reset that uses it.
            CameraMover.CameraHeightStart = 22;
            Share.Graphics.ResetCamera();
        }

        private void UpdateButtons()
        {
            var path = this.Map.Path;
            // Stop is offered only while sailing outside the tutorial.
            var showStop = path.Status == PveStatus.Sail && !QuestsUtils.InTutorial();
            // Start shows at home or once a new path is drawn; for example, at sea with no new
            // path, start hides and fast shows.
            var showStart = path.AtHome || this._pathView.HasNewPath;
            // The fast button is shown exactly when the start button is hidden.
            var showFast = !showStart;
            // Units are added only at home with no ship animation running.
            var showUnits = !Share.PveAnimator.InAnimation && path.AtHome;
            this._pveSceneLayer.UpdateInfo(showStart, showStop, showFast, showUnits);
        }

        /// <summary>
        /// SkipChoiseBattle selects which layer opens first; it is cleared afterward, so the next
        /// entry shows the select layer unless it is set again.
        /// </summary>
        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();
            if (this.SkipChoiseBattle)
            {
                this._pveSelectLayer.Active = false;
                this._pveSceneLayer.Active = true;
            }
            else
            {
                this._pveSelectLayer.Active = true;
                this._pveSceneLayer.Active = false;
            }

            this.SkipChoiseBattle = false;

            if (!QuestsUtils.InTutorial())
            {
                var chat = Share.PrimaryScenes.Chat;
                // Outside the tutorial the chat is collapsed and moved to the top of its siblings
                // so it draws above this scene.
                if (chat.Opener.isOn)
                {
                    chat.Opener.isOn = false;
                }

                chat.transform.SetAsLastSibling();
            }

            this.HideTutorialPath();
            // Logs ship events still pending when the ship has already reached its last point.
            this.CheckShipStatus();
        }

        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();
            // Map objects, fog and sounds are released when the scene leaves the stack, not on
            // each deactivation.
            this._objectsAndIcons.Exit();
            this._fogwar.Exit();
            Share.SoundManager.StopAllSounds();
        }

        /// <summary>
        /// Converts the map's column and row counts to view space and back to model units, giving
        /// the camera's size limit.
        /// </summary>
        private FSize BaseSize()
        {
            var vector = View.View2Model(ViewPve.Model2View(Config.Map.Cols, Config.Map.Rows));
            return new FSize(vector.X, vector.Y);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Activation sets the minimum pitch to 40; deactivation sets it to
            // CampaignCameraRotateX.
            CameraMover.CameraRotateXMin = 40; // Magic
            if (!QuestsUtils.InTutorial() && !this._pveSelectLayer.Active)
            {
                Share.PrimaryScenes.Chat.Attach(this);
            }

            // Forces a full redraw next frame and lets UpdateTutorialStuff run again after a
            // stretch with no tutorial.
            this.NeedFullUpdate();
            this._lastTimeWasNoTutorial = false;
            this._tutorialFingerLayer.Active = false;

            // Icons and the map layer show only when the player is past the select layer.
            this._iconsLayer.SetActive(!this._pveSelectLayer.Active);
            if (!this._pveSelectLayer.Active)
            {
                this._pveSceneLayer.Active = true;
            }

            Share.Graphics.SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.PveMap);
            Share.Graphics.Camera3D.UpdateMaxSize(this.BaseSize(), CameraMaxDistanceScale);
            if (this._saveCameraState != null)
            {
                // float.MaxValue speed restores the saved camera at once, and the state is cleared
                // after one use.
                Share.Graphics.Camera3D.MoveTo(this._saveCameraState.Position, this._saveCameraState.Rotation, float.MaxValue);
                this._saveCameraState = null;
            }

            // Centering on the ship is requested right after the restore, on the right half of the
            // screen when the select layer is open.
            this.CenterCameraOnMyShip(this._pveSelectLayer.Active, true);

            Share.SoundManager.PauseAllSounds(this.Name, false);
        }

        protected override void OnDeactivated()
        {
            // Отключаемся. Запомним камеру
            if (this._saveCameraState == null)
            {
                // An existing saved state, such as the one taken before a campaign zoom, is kept
                // rather than overwritten.
                this._saveCameraState = Share.Graphics.Camera3D.GetCameraState();
            }

            // The camera is stopped and automove cancelled so nothing keeps moving while the scene
            // is inactive.
            Share.Graphics.Camera3D.StopMove();
            this._automoveCameraToShip = false;
            CameraMover.CameraRotateXMin = CampaignCameraRotateX;
            Share.Graphics.Fps.Pause((int)FpsSceneId.Pve);

            Share.SoundManager.PauseAllSounds(this.Name, true);
            base.OnDeactivated();
        }

        protected override IInputState CreateInputState(IList<Touch> touches)
        {
            // While a code-driven move runs, touches are ignored. Once it ends the flag is cleared
            // here, so the first touch is handled normally.
            if (this._waitCameraMoving)
            {
                if (Share.Graphics.Camera3D.Moving)
                {
                    return null;
                }

                this._waitCameraMoving = false;
            }

            // Expects at least one touch; any new touch cancels automove.
            var first = touches[0];
            this._automoveCameraToShip = false; // отмена, если юзер потрогал

            // A mouse with Finger above 0 only drives the camera, with no path drawing or clicks.
            if (first.ItsMouse && first.Finger > 0)
            {
                return Share.Graphics.MakeCameraMover( QuestsUtils.InTutorial(), false);
            }

            // Other touches may draw the path, click, or fall back to camera movement through
            // PveInputState.
            return new PveInputState(
                scene: this,
                checkInputStartDraw: this.CheckInputStartDraw,
                inputDraw: this.InputDraw,
                inputStateMove: Share.Graphics.MakeCameraMover(QuestsUtils.InTutorial(), true),
                onCLick: this.OnInputClick
                );
        }

        public override void Scroll(float scroll)
        {
            // Zoom by scroll is ignored while the select layer is open.
            if (!this.ActiveSelectLayer)
            {
                Share.Graphics.Scroll(scroll);
            }
        }

        /// <summary>
        /// A hit collider goes first to the path view and then to the map objects. Without a
        /// collider the tap maps to a cell: explored cells are revealed, and revealed ones show
        /// their content info.
        /// </summary>
        private void OnInputClick(Touch touch)
        {
            var collider = Share.Graphics.Camera3D.ScreenToCollider(touch.Position);
            if (collider != null)
            {
                // MakePath must be unblocked for a path click to change the path; a handled click
                // refreshes the buttons.
                if (this._pathView.ApplyClick(collider, this.IsUnblocked(UnblockedAction.MakePath)))
                {
                    this.UpdateButtons();
                }
                else if (!this._objectsAndIcons.ApplyClick(collider, this.IsUnblocked(UnblockedAction.Campaign)))
                {
                    Debug.LogWarning("Undefined click collider " + collider.gameObject.FullName(), collider.gameObject);
                }
            }
            else
            {
                var pos = ScreenToModel(touch.Position);
                // Explored is checked before Revealed, so a cell that is both starts a reveal.
                if (this.Map.Explored(pos))
                {
                    this.DoReveal(pos);
                }
                else if (this.Map.Revealed(pos))
                {
                    this.DoOnClick(this.Map[pos].Content, pos);
                }
            }
        }

        /// <summary>
        /// Only fights and treasures open info popups; other contents are ignored.
        /// </summary>
        private void DoOnClick(ICellContent cellContent, Vector pos)
        {
            if (cellContent is PveFight)
	        {
		        this.DoMonsterClick(((PveFight)cellContent).FirstMonsterId, pos);
	        }
	        else if (cellContent is PveTreasure)
	        {
		        this.DoTreasureClick(((PveTreasure)cellContent).Resources, pos);
	        }
        }

        private bool CheckInputStartDraw(Touch touch)
        {
            // Drawing needs the animator's edit mode and, during the tutorial, MakePath unblocked.
            if (!Share.PveAnimator.EditMode || !this.IsUnblocked(UnblockedAction.MakePath))
            {
                return false;
            }

            var pos = ScreenToModel(touch.Position);

            // Начать рисовать можно только в начале пути, с корабля, если элемент видимый, или с конечной точки, если элемент открылся
            return pos == this._lastShipPosition
                   || ((this.Map.Revealed(pos) && !this.Map[pos].Isle) && (this._pathView.CursorPosition - pos).SMagnitude <= 1)
                   || this._pathView.Path.Contains(pos);
        }

        private void InputDraw(Touch touch)
        {
            var pos = ScreenToModel(touch.Position);

            // AddPoint returns true when the path changed, and only then are the buttons
            // refreshed.
            if (this.IsUnblocked(UnblockedAction.MakePath) && this._pathView.AddPoint(pos))
            {
                this.UpdateButtons();
            }
        }

        /// <summary>
        /// Moves the camera so the animated ship sits at the screen center, or at the right center
        /// for the select layer; fast uses float.MaxValue speed. The wait flag then blocks input
        /// until the move ends.
        /// </summary>
        private void CenterCameraOnMyShip(bool atRightScreen, bool fast)
        {
            Vector3 position;
            var camera = Share.Graphics.Camera3D;
            if (atRightScreen)
            {
                Share.Graphics.ResetCamera();
                camera.UpdateMaxSize(this.BaseSize(), 1);
                // The right-center point is found after resetting the camera and setting the size
                // limit to 1, so it uses the reset camera's view.
                position = CameraUtils.ProjectViewportToPlane(camera.CameraRaw, new Vector2(3.0f / 4, 1.0f / 2)); // right center
            }
            else
            {
                position = CameraUtils.ProjectCenterToPlane(camera.CameraRaw); // center
            }

            // The ship position is the animator's current cell, not the path's logical position.
            var shipPosition = ViewPve.CellCenter2View(Share.PveAnimator.GetPosition());
            camera.MoveDelta(shipPosition - position, fast ? float.MaxValue : 1);

            this._waitCameraMoving = true;
        }

        /// <summary>
        /// Move camera in the direction specified by pos to the center of the screen.
        /// </summary>
        public void MoveCamera(Vector pos)
        {
            var camera = Share.Graphics.Camera3D;
            // The offset from the point under the screen center to the cell center is applied at
            // speed 1, and input waits until it finishes.
            camera.MoveDelta(ViewPve.CellCenter2View(pos) - CameraUtils.ProjectCenterToPlane(camera.CameraRaw), 1);
            this._waitCameraMoving = true;
        }

        private void StartBuildShip()
        {
            // The scene closes before the shop opens its army category.
            this.Close();
            Share.PrimaryScenes.ShopScene.ShowArmyCategory();
        }

        private void OnChoisePve()
        {
            // Without a built ship the map is not shown, and the error's action button goes to the
            // shop.
            if (GetMyShipConfig() == null)
            {
                MessageBoxLayer.ShowError(LangUtils.Lang("Pve.NeedShip"), this.StartBuildShip, LangUtils.Lang("Pve.NeedShip.Action"));
                return;
            }

            if (!QuestsUtils.InTutorial())
            {
                Share.PrimaryScenes.Chat.Attach(this);
            }

            this._pveSelectLayer.Active = false;
            this._pveSceneLayer.Active = true;
            this._iconsLayer.SetActive(true);

            // Centering here is not fast, so the camera glides to the ship.
            this.CenterCameraOnMyShip(false, false);
        }

        private void OnGoHomeButton()
        {
            FlurryUtils.HomeFromWorld();
            this.Close();
        }

        private void OnStartButton()
        {
            // Passing false lets ApplyPath ask for confirmation when exploring.
            this.ApplyPath(false);
        }

        private void OnStopButton()
        {
            // DoStop runs only after the player confirms.
            MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("Pve.ExpeditionStopAsc"), this.DoStop);
        }

        private void OnImmediateButton()
        {
            this.DoImmediate();
        }

        private void DoImmediate()
        {
            // Forces a redraw whatever the outcome.
            this.NeedFullUpdate();

            var repl = this.Service.ImmediateSail(true, false);
            if (repl == PveReply.Ok)
            {
                this.Service.ImmediateSail(true, true);
            }
            else if (repl == PveReply.NoResources)
            {
                Cost cost = this.Map.Path.ImmediateCompleteCost(true);
                MessageBoxLayer.ShowNotEnough(cost, this.DoImmediate, null);
            }
            else if (repl != PveReply.NotAvailable)
            {
                Debug.LogError("Error do immediate " + repl);
            }
        }

        private void DoStop()
        {
            // Stopping has no effect at home or while exploring.
            if (this.Map.Path.AtHome || this.Map.Path.Status == PveStatus.Explore)
            {
                return;
            }

            this.Service.ResetPath(true);

            // After the reset, exploring starts only if the ship is already at home.
            this.AutoStartExploring();
        }

        /// <summary>
        /// At home, checks the in-map neighbors of the ship's cell. If any is neither revealed nor
        /// explored, it submits an empty path using the check-then-apply call pair.
        /// </summary>
        private void AutoStartExploring()
        {
            if (this.Map.Path.AtHome)
            {
                var pos = this.Map.Path.Position;

                // Remain some unexplored closes
                var unexploredFar = false;
                for (var neigh = 0; neigh != PveMapConfig.Neighbors.Length; ++neigh)
                {
                    var moved = pos + PveMapConfig.Neighbors[neigh];
                    if (this.Config.Map.InMap(moved) && !this.Map.Revealed(moved) && !this.Map.Explored(moved))
                    {
                        unexploredFar = true;
                        break;
                    }
                }

                if (unexploredFar)
                {
                    var path = new List<Vector>();
                    var repl = this.Service.SetPath(path, false);
                    if (repl == PveReply.Ok)
                    {
                        this.Service.SetPath(path, true);
                    }
                    else
                    {
                        Debug.LogError("Error auto start exploring=" + repl);
                    }
                }
            }
        }

        private void DoReveal(Vector position)
        {
            // The tutorial may limit reveals to a single cell.
            if (!this.IsUnblocked(UnblockedAction.Reveal, position))
            {
                return;
            }

            // Cleared first so a failed reveal leaves no pending effect from an earlier one.
            this._lastRevealedPos = null;
            var repl = this.Service.Reveal(position, false);
            if (repl == PveReply.Ok)
            {
                this._lastRevealedPos = position;
                this.Service.Reveal(position, true);
                FlurryUtils.Reveal(position);

                // Кешируем результат открытия чтобы потом нарисовать эффект открытия
                this.NeedFullUpdate();
            }
            else if (repl == PveReply.NotExplored && this.IsCellClosed(position))
            {
                // Если эта клетка имеет таймер откытия, то игрок не успел
                MessageBoxLayer.Warning(LangUtils.Lang("Pve.Closed"), true);
            }
            else
            {
                Debug.LogError("DoReveal at " + position + " repl=" + repl);
            }
        }

        private bool IsCellClosed(Vector position)
        {
            var relativeExploreTime = this.Config.Map.GetCell(position).ExploreTime;
            // No TimeSpan exceeds MaxValue, so this is true only for cells whose explore time is
            // exactly MaxValue.
            return relativeExploreTime >= System.TimeSpan.MaxValue;
        }

        /// <summary>
        /// Flies the camera to a close-up of the target and opens the campaign when the move stops.
        /// The camera stays on its current bearing, 10 units back, 6 up, pitched 20 degrees.
        /// </summary>
        private void DoStartCampaign(string campaignName, Vector3 worldPosition)
        {
            const float speedMultipler = CampaignCameraSpeedMul;
            // A second tap while a campaign is pending is ignored, as is a tap on a cell the
            // tutorial blocks.
            if (this._openCampaignAfterCameraStop != null || !this.IsUnblocked(UnblockedAction.Campaign, ViewPve.View2Model(worldPosition)))
            {
                return;
            }

            // Saved so OnCloseCampaign can fly back to the current view.
            this._saveCameraState = Share.Graphics.Camera3D.GetCameraState();

            var wT = Share.Graphics.Camera3D.CameraRaw.transform;
            var direction = (worldPosition - wT.position);
            direction.y = 0;
            direction = direction.normalized;
            // For example, camera at (0,y,0) and target (20,0,0): direction (1,0,0), needPos
            // (10,6,0), and the look direction (10,0,0) gives a 90-degree yaw, with pitch then set
            // to 20.
            var needPos = worldPosition - direction * CampaignCameraDist;
            needPos.y = CampaignCameraY;
            direction = worldPosition - needPos;
            direction.y = 0;
            var euler = Quaternion.LookRotation(direction).eulerAngles;
            euler.x = CampaignCameraRotateX;

            Share.Graphics.Camera3D.MoveTo(needPos, Quaternion.Euler(euler), speedMultipler);

            // The layer opens from CameraUpdate once Camera3D.Moving turns false.
            this._openCampaignAfterCameraStop = DescriptionsUtils.DescriptionByName<Campaign>(this.CampaignConfig, campaignName, true);
            this._waitCameraMoving = true;
        }

        private void SetVisibleCampaignLayer(bool open)
        {
            // The campaign layer and the map layer are never shown together; chat is hidden too
            // outside the tutorial.
            this._pveSceneLayer.Active = !open;
            if (!QuestsUtils.InTutorial())
            {
                Share.PrimaryScenes.Chat.Active = !open;
            }

            this.CampaignLayer.Active = open;
            // Moved to the last sibling so it draws above the other UI layers.
            this.CampaignLayer.RectTransform().SetAsLastSibling();
        }

        private void OnCloseCampaign()
        {
            // Flies back to the view saved before the zoom, then keeps input blocked until the
            // return move ends.
            if (this._saveCameraState != null)
            {
                var s = this._saveCameraState;
                Share.Graphics.Camera3D.MoveTo(s.Position, s.Rotation, CampaignCameraSpeedMul);
                this._saveCameraState = null;
            }

            this._openCampaignAfterCameraStop = null;
            this._waitCameraMoving = true;

            this.SetVisibleCampaignLayer(false);
        }

        private void DoStartNpc(string name, Vector3 worldPosition)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            Debug.LogWarning("DoStartNpc. name=" + name);
            Todo();
        }

        private void DoQuestPoint(Vector position, Vector3 screencoords)
        {
            // Only quests closed by a tap react; other quest points are ignored.
            var quest = QuestsUtils.QuestForPoint(position);
            if (quest != null && quest.CompleteCondition is TapCloseCondition)
            {
                var repl = Share.Client.Pve.TapClose(quest.Id, false);
                string warningLang = null;
                if (repl == PveReply.Ok)
                {
                    Share.Client.Pve.TapClose(quest.Id, true);
                }
                else if (repl == PveReply.TooFar)
                {
                    // TooFar and Sailing get warnings, and any other failed reply stays silent.
                    warningLang = "Pve.ErrorToFar";
                }
                else if (repl == PveReply.Sailing)
                {
                    warningLang = "Pve.ErrorSailing";
                }

                if (warningLang != null)
                {
                    MessageBoxLayer.Warning(LangUtils.Lang(warningLang), true);
                }
            }
        }

        private void DoUnloadHold()
        {
            // Redraws and plays a collect effect at the ship's cell for each resource above zero
            // that was unloaded.
            var loot = PveUtils.DoUnloadHold();
            if (loot.HasValue)
            {
                this.NeedFullUpdate();

                // The gold and steam amounts are stored in CryptoInt and cast to int only when
                // passed to the effect.
                CryptoInt gold = loot.Value.Gold;
                CryptoInt steam = loot.Value.Steam;

                if (gold > 0)
                {
                    this._objectsAndIcons.ShowResourceCollectEffect(ResourceId.Gold, (int)gold, this.Map.Path.Position);
                }

                if (steam > 0)
                {
                    this._objectsAndIcons.ShowResourceCollectEffect(ResourceId.Steam, (int)steam, this.Map.Path.Position);
                }
            }
        }

        private void DoStartWork(Vector workpoint)
        {
            // No work popup opens while the ship is already working.
            if (this.Map.Path.Status == PveStatus.Work)
            {
                return;
            }

            // The popup's confirm button calls StartWorkConfirmed with the same cell.
            this.ShowPveWorkInfo(workpoint, ModelToScreen(workpoint));
        }

        private void DoTreasureClick(Resources reward, Vector cell)
        {
            this.ShowPveTreasureInfo(reward, ModelToScreen(cell));
        }

        private void DoMonsterClick(int id, Vector cell)
        {
            PveMonster monster = this.Config.Monsters[id];
            if (monster != null)
            {
                this.ShowPveMonsterInfo(monster, ModelToScreen(cell));
            }
            else
            {
                Debug.LogError("Wrong monster id=" + id);
            }
        }

        /// <summary>
        /// Each info popup is filled, shown, and placed at the cell's screen point with z set to 0
        /// so only screen x and y count.
        /// </summary>
        private void ShowPveMonsterInfo(PveMonster monster, Vector3 screenCoord)
        {
            this._monsterInfoLayer.Set(monster);
            this._monsterInfoLayer.Active = true;
            screenCoord.z = 0;
            this._monsterInfoLayer.RectTransform().position = screenCoord;
        }

        private void ShowPveTreasureInfo(Resources reward, Vector3 screenCoord)
        {
            this._treasureInfoLayer.Set(reward);
            this._treasureInfoLayer.Active = true;
            screenCoord.z = 0;
            this._treasureInfoLayer.RectTransform().position = screenCoord;
        }

        private void ShowPveWorkInfo(Vector workpoint, Vector3 screenCoord)
        {
            this._workInfoLayer.Set(workpoint, this.StartWorkConfirmed);
            this._workInfoLayer.Active = true;
            screenCoord.z = 0;
            this._workInfoLayer.RectTransform().position = screenCoord;
        }

        internal void ShowPveFightResult(Vector eventPosition, PveFightResult result)
        {
            // Reports the result through FlurryUtils, then shows it in the result layer.
            FlurryUtils.PveFightResult(eventPosition, result);
            this.FightResultLayer.Set(result);
            this.FightResultLayer.Active = true;
        }

        private void StartWorkConfirmed(Vector workPoint)
        {
            // Only the apply form of Work is called; the popup is the only check before it.
            this.Service.Work(workPoint, true);
            this.NeedFullUpdate();
        }

        /// <summary>
        /// Submits the drawn path. An exploring ship needs confirmation first, a full hold offers
        /// to unload, missing units open the army picker, and other failures warn. On success the
        /// drawn path is cleared and a redraw forced.
        /// </summary>
        private void ApplyPath(bool skipExploring)
        {
            string warning = null;
            // Without a new path only the warning and a button refresh happen.
            if (!this._pathView.HasNewPath)
            {
                warning = LangUtils.Lang("Pve.ErrorNeedPath");
            }
            else
            {
                if (!skipExploring && this.Map.Path.Status == PveStatus.Explore)
                {
                    MessageBoxLayer.ShowConfirmationDialog(
                        LangUtils.Lang("MessageBox.PveSkipExploring.Header"),
                        LangUtils.Lang("MessageBox.PveSkipExploring.Message"),
                        LangUtils.Lang("Pve.ExpeditionStartButton"),
                        this.ApplyPathSkipExploring);
                    return;
                }

                var repl = this.Service.SetPath(this._pathView.Path, false);
                if (repl == PveReply.Ok)
                {
                    if (this.Map.Path.AtHome)
                    {
                        // The fly-out event is recorded only when the ship leaves from home; both
                        // events use the path's last point.
                        FlurryUtils.FlyOut(this._pathView.Path[this._pathView.Path.Count - 1]);
                    }

                    FlurryUtils.SkyGoto(this.Map.Path.Position, this._pathView.Path[this._pathView.Path.Count - 1]);

                    this.Service.SetPath(this._pathView.Path, true);
                    this._pathView.Reset();
                    this.NeedFullUpdate();
                    // Zero lets automove begin as soon as the ship moves, without the usual wait
                    // after a touch.
                    this._lastMovingStopTime = 0;
                }
                else
                {
                    Debug.LogWarning("Pve.SetPath reply=" + repl);
                    if (repl == PveReply.StorageFilled)
                    {
                        MessageBoxLayer.ShowError(
                            LangUtils.Lang("MessageBox.PveStorageFilled"),
                            this.DoUnloadHold,
                            LangUtils.Lang("MessageBox.PveStorageFilledButton"));
                    }
                    else if (repl == PveReply.NoUnits)
                    {
                        // After units are picked, the path is applied again without the exploring
                        // prompt.
                        Share.PrimaryScenes.ShowPveArmyPickerScene(this.ApplyPathSkipExploring);
                    }
                    else
                    {
                        warning = LangUtils.Lang("Pve.ErrorWrongPath");
                    }
                }
            }

            if (warning != null)
            {
                MessageBoxLayer.Warning(warning, true);
            }

            this.UpdateButtons();
        }

        private void ApplyPathSkipExploring()
        {
            this.ApplyPath(true);
        }

        private static void Todo()
        {
            MessageBoxLayer.Warning(LangUtils.Lang("Pve.Todo"), true);
        }

        /// <summary>
        /// Projects a screen point onto the ground plane and converts it to a map cell.
        /// </summary>
        private static Vector ScreenToModel(Vector2 screenPos)
        {
            Vector3 result;
            CameraUtils.ScreenToPlane(Share.Graphics.Camera3D.CameraRaw, screenPos, out result);
            return ViewPve.View2Model(result);
        }

        /// <summary>
        /// Screen position of a cell's center, used to place info popups.
        /// </summary>
        private static Vector3 ModelToScreen(Vector pos)
        {
            return Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(ViewPve.CellCenter2View(pos));
        }

        public void UpdateQuests()
        {
            this._pveSceneLayer.UpdateQuests();
        }

        protected override void BackButtonPressed()
        {
            // In the tutorial Back asks to quit; an open campaign closes first; otherwise the base
            // handling runs.
            if (QuestsUtils.InTutorial())
            {
                MessageBoxLayer.TryQuit();
            }
            else if (this.CampaignLayer.Active)
            {
                this.CampaignLayer.OnClose();
            }
            else
            {
                base.BackButtonPressed();
            }
        }

        /// <summary>
        /// When the ship has reached its last point yet pending events remain, logs those not at
        /// the ship's cell and clears all events. Events lying on the ship's cell do not cause
        /// clearing by themselves.
        /// </summary>
        private void CheckShipStatus()
        {
            StringBuilder error = null;
            if (Share.PveAnimator.InAnimation && Share.PveAnimator.AtLastPoint() && Share.PveAnimator.HasNewEvents())
            {
                // Вопиющая ошибка, Корабль долетел до конца, а НЕ все анимации проиграны
                Vector shipPos = Share.PveAnimator.GetPosition();
                bool errorStarted = false;
                foreach (PveEvent e in Share.PveAnimator.GetNewEventsAll())
                {
                    if (e.Position != shipPos)
                    {
                        if (error == null)
                        {
                            error = new StringBuilder();
                        }

                        if (!errorStarted)
                        {
                            errorStarted = true;
                            error.AppendLine("[Pve] Ship at last point, but has unfinished events.")
                                .AppendFormat("Ship pos={0}, Seen={1}, Events count={2}", shipPos, this.Map.Path.Seen, this.Map.Path.Events.Count)
                                .AppendLine()
                                .AppendLine("Unfinished events:");
                        }

                        error.AppendLine(e.ToString());
                    }
                }

                if (errorStarted)
                {
                    Share.PveAnimator.ClearEvents();
                }
            }

            if (error != null)
            {
                Debug.LogError(error);
            }
        }
    }
}
