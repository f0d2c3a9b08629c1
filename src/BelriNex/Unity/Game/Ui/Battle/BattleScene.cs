/*
 * Drives the on-screen side of a live battle, a replay or the tutorial's staged replay. It listens
 * to BattleService events (victim found, attack failed, replay received, battle stopped) and
 * pushes or pops the searching, loading and complete layers in response. InitBattle makes the
 * scene the battle's listener and builds one component container per battle object in _objects,
 * keyed by object id. Update drains the fixed tick clock, ticks the service while fighting, runs
 * the components and drops containers whose death effects have finished. A fight needs Clean, then
 * InitBattle, then StartFight, and Clean runs again when the scene leaves the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using static Common.Nexus.DebugLog;
using BelriNex.Client.Net;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Events;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Ui.Battle {
	public class BattleScene : SceneBase, IBattleListener {

		/// <summary>
		/// Overlay scenes are built once in the constructor and reused for every battle, and only
		/// pushed or popped afterwards.
		/// </summary>
		private readonly LayeredScene<SearchingVictimLayer> _searchingVictimLayer;

		private readonly LayeredScene<BattleCompleteLayer> _battleCompleteLayer;

		private readonly LayeredScene<LoadingReplayLayer> _loadingReplayLayer;
		
		private readonly LayeredScene<ReplayBattleCompleteLayer> _replayBattleCompleteLayer;

		private readonly NeighborsController _neighborsController;
		private readonly BattleGridUnderBuildings _battleGridUnderBuildings;

		private readonly BattleLayer _battleLayer;
		private readonly ReplayLayer _replayLayer;

		private readonly BattleModelObjectFactory _battleModelObjectFactory;

		/// <summary>
		/// Made lazily by AddRobotsTransporterShip and destroyed by Clean; Unity's overloaded null
		/// check treats the destroyed object as null, so it is instantiated again next time.
		/// </summary>
		private GameObject _robotsTransporterShip;
		

		private readonly PeopleAnimation _peopleAnimation;

		/// <summary>
		/// Set by InitBattle: for PvE, true when the PvE victory statistic is exactly 2; otherwise
		/// true when the user has no PvP victories or losses.
		/// </summary>
		public bool First { get; private set; }

		/// <summary>
		/// Refreshed in InitBattle and appended to statistic event names such as finish_battle_ and
		/// wnd_victory_open.
		/// </summary>
		public int BattleTutorialLevel { get; private set; }

		/// <summary>
		/// Collects ids of finished containers during Update, because _objects cannot be changed
		/// while it is being enumerated.
		/// </summary>
		private readonly List<int> _tempList = new List<int>();

		/// <summary>
		/// Scratch lists refilled by Container.GetAllOf, so the per-frame loops do not allocate new
		/// lists.
		/// </summary>
		private readonly List<ITickComponent> _tmpTick = new List<ITickComponent>();
		private readonly List<IShowDeath> _tmpDeath = new List<IShowDeath>();
		private readonly List<IUpdatableComponent> _tmpUpdatable = new List<IUpdatableComponent>();
		private readonly List<BuildingModelComponent> _tmpBuilding = new List<BuildingModelComponent>();
		
		protected BattleService Service {
			get { return Share.BattleService; }
		}

		public Model.Battle.Battle Battle {
			get { return Service.Battle; }
		}

		/// <summary>
		/// Reads Battle.Mode, so a battle must already be set on the service.
		/// </summary>
		public BattleLayerBase MainLayer => Battle.Mode == BattleMode.Battle ? (BattleLayerBase) _battleLayer : _replayLayer;

		public BattleCompleteLayerBase CompleteLayer => Battle.Mode == BattleMode.Battle
			? _battleCompleteLayer.Layer
			: (BattleCompleteLayerBase) _replayBattleCompleteLayer.Layer;

		/// <summary>
		/// Kept inverted in _borderGridHide so the default false means visible; InitBattle applies
		/// it again after rebuilding the grid.
		/// </summary>
		public bool BorderGridVisible {
			get { return !_borderGridHide; }
			set {
				_borderGridHide = !value;
				_battleGridUnderBuildings.Visible = value;
			}
		}

		public BattleScene() : base("Battle", BackingSceneMode.Generate) {
			_replayLayer = InstantiateLayer<ReplayLayer>(Share.UiLayerManager, LayerUiMode.Base);
			_replayLayer.EndBattle += OnEndBattle;

			_battleLayer = InstantiateLayer<BattleLayer>(Share.UiLayerManager, LayerUiMode.Base);
			_battleLayer.NextVictimClicked += OnNextVictim;
			_battleLayer.EndBattle += OnEndBattle;
			_battleLayer.UnitActivated += ActivateUnit;

			_searchingVictimLayer = new LayeredScene<SearchingVictimLayer>(Share.UiLayerManager, "SearchingVictim", BackingSceneMode.Transparent, LayerUiMode.Base);
			// Cancel on the searching layer and on the loading layer both go to OnCancel.
			_searchingVictimLayer.Layer.CancelButton.onClick.AddListener(OnCancel);

			_battleCompleteLayer = new LayeredScene<BattleCompleteLayer>(Share.UiLayerManager, "BattleComplete",  BackingSceneMode.Transparent, LayerUiMode.Base);

			_loadingReplayLayer = new LayeredScene<LoadingReplayLayer>(Share.UiLayerManager, "LoadingReplay", BackingSceneMode.Transparent,
																				LayerUiMode.Base);
			_loadingReplayLayer.Layer.CancelButton.onClick.AddListener(OnCancel);

			_replayBattleCompleteLayer = new LayeredScene<ReplayBattleCompleteLayer>(Share.UiLayerManager, "ReplayBattleComplete",  BackingSceneMode.Transparent, LayerUiMode.Base);
									
			// These handlers push or pop this scene themselves, depending on whether it is already
			// on the scene stack.
			Service.VictimFound += VictimFound;
			Service.AttackFailed += AttackFailed;
			Service.ReplayReceived += BattleController_ReplayReceived;
			Service.BattleStopped += OnBattleStopped;

			// Background-mode layer that the object factory uses for battle icons.
			var backgroundIcons = Share.UiLayerManager.CreateEmptyLayer("BattleIcons", LayerUiMode.Background);
			RegisterLayer(backgroundIcons);

			_neighborsController = new NeighborsController();
			_battleGridUnderBuildings = new BattleGridUnderBuildings(Root.transform);
			_battleModelObjectFactory = new BattleModelObjectFactory(this, backgroundIcons, _neighborsController);

			_peopleAnimation = new PeopleAnimation(CreateSubGameObject("People").transform, this);
		}

		/// <summary>
		/// The staged battle comes back through ReplayReceived with battle.Fake set. The returned
		/// start position is kept for the camera steps in Update.
		/// </summary>
		public void FakeReplay() {
			Share.Statistic.SendEvent("1st_robots_appear", true);
			Clean();
			_fakeStartPos = Share.Client.Battle.FakeReplay();
		}

		public FVector GetTutorialTurretPosition() {
			return Share.Client.Battle.GetTutorialTurretPosition();
		}

		public FVector GetTutorialRobotsPosition() {
			return Share.Client.Battle.GetTutorialRobotsPosition();
		}

		/// <summary>
		/// BattleController_ReplayReceived pops the loading layer once the replay arrives.
		/// </summary>
		public void Replay(ObjectId battleId) {
			Clean();
			Service.Replay(battleId);
			ShareUtils.Push(_loadingReplayLayer);
		}

		public void FindEnemy() {
			DoFindEnemy();
		}

		/// <summary>
		/// On success nothing more happens here and VictimFound carries on. On failure, freezer
		/// level 1 is released here, which is the level VictimFound and AttackFailed check.
		/// </summary>
		public void Revenge(ObjectId victimId, long messageId) {
			Clean();
			var res = Service.Attack(true, victimId, messageId);
			if (res == AttackResult.Success) {
			} else {
				Share.UiEngine.Freezer.Unfreeze(1);
				MessageBoxLayer.ShowCantAttack(res);
			}
		}

		public CampaignLevel PveLevel { get; private set; }

		/// <summary>
		/// The level is stored for MainLayer.Init in InitBattle; null is passed through as-is.
		/// </summary>
		public void PrepareForPve(CampaignLevel level = null) {
			PveLevel = level;
			Clean();
			ShareUtils.Push(_searchingVictimLayer);
		}

		/// <summary>
		/// Pops the scenes above this one and replays the same battle from its start.
		/// </summary>
		public void RestartReplay() {
			Clean();
			Share.Scenes.PopTill(this, false);
			InitBattle();
			StartFight();
		}

		/// <summary>
		/// Ignored while a fight is running, so a victim is only skipped before any unit is placed.
		/// </summary>
		private void OnNextVictim() {
			if (!this.Service.Fighting)
				this.DoFindEnemy();
		}

		/// <summary>
		/// When the UI is frozen and the scene is off the stack, the attack began elsewhere, so
		/// only a warning is shown and the freeze is released. Otherwise the scene must be showing
		/// the searching layer, which is popped before the scene closes.
		/// </summary>
		private void AttackFailed(AttackResult reason) {
			DebugLog.Log.Info("Attack failed {0}", reason);
			if (Share.UiEngine.Freezer.Freezed(1) && !OnStack) {
				MessageBoxLayer.Warning(Lang.Instance.GetOrDefaultKey("AttackFailed", reason.ToString(), "Failed"), true);
				Share.UiEngine.Freezer.Unfreeze(1);
			} else {
				if (!OnStack) {
					Debug.LogError("somehow attack failed while !OnStack");
					return;
				}

				Share.Scenes.Pop(_searchingVictimLayer);
				Close();
				MessageBoxLayer.Warning(Lang.Instance.GetOrDefaultKey("AttackFailed", reason.ToString(), "Failed"), true);
			}
		}

		/// <summary>
		/// Uses the same two paths as AttackFailed, but the frozen path pushes this scene. A null
		/// battle closes the scene. Victim selection (next-victim) mode is enabled only for
		/// non-revenge PvP battles.
		/// </summary>
		private void VictimFound(Model.Battle.Battle battle, bool revenge) {
			Debug.Log($"{nameof(VictimFound)}({battle})");
			if (Share.UiEngine.Freezer.Freezed(1) && !OnStack) {
				Share.UiEngine.Freezer.Unfreeze(1);
				ShareUtils.Push(this);
			} else {
				if (!OnStack) {
					Debug.LogError("somehow victim found while !OnStack");
					return;
				}

				Share.Scenes.Pop(_searchingVictimLayer);
			}

			if (battle == null) {
				Close();
			} else {
				_battleLayer.SelectVictimMode(!revenge && !battle.Pve);
				InitBattle();
			}
		}

		/// <summary>
		/// The call with false is used as a check. Only on Success does the scene clear, push the
		/// searching layer and repeat the call with true; otherwise the reason is shown.
		/// </summary>
		private void DoFindEnemy() {
			var result = Service.Attack(false, ObjectId.None, null);
			if (result == AttackResult.Success) {
				Clean();
				ShareUtils.Push(_searchingVictimLayer);
				Service.Attack(true, ObjectId.None, null);
			} else {
				MessageBoxLayer.ShowCantAttack(result);
			}
		}

		/// <summary>
		/// A live, unfinished battle is stopped instead of closed, and the BattleStopped event then
		/// shows the complete layer through OnBattleStopped.
		/// </summary>
		private void OnEndBattle() {
			if (Battle == null || Battle.Stopped || Battle.Mode == BattleMode.Replay) {
				Close();
			} else {
				Service.Stop();
			}
		}

		/// <summary>
		/// Tutorial camera step: 0 is off, 1 waits until the camera may move, 2 is moving to the
		/// turret, 3 is moving back; Clean resets it to 0.
		/// </summary>
		private int _inFakeReplay = 0;
		private FVector _fakeStartPos;

		/// <summary>
		/// Restores the home camera state before placing the transporter ship and panning between
		/// the turret and the robots over 0.5.
		/// </summary>
		private void InitFakeRelay() {
			_inFakeReplay = 1;
			Share.PrimaryScenes.ShowDialog(QuestEventType.Taken, QuestsUtils.TutorialQuest());
			Share.Graphics.Camera3D.SetCameraState(Share.PrimaryScenes.HomeScene.HomeCameraState);

			var turretPos = View.Model2View(GetTutorialTurretPosition());
			var robotsPos = View.Model2View(GetTutorialRobotsPosition());
			AddRobotsTransporterShip(turretPos, robotsPos);

			Share.Graphics.Camera3D.MoveToTutorialRobots(turretPos, robotsPos, 0.5f);
		}

		/// <summary>
		/// Puts the ship 4 units beyond the robots on the side away from the turret, facing the
		/// turret direction turned 45 degrees about up. Example: turret at (10,0,0) and robots at
		/// (0,0,0) give v = (1,0,0) and the ship at (-4,0,0).
		/// </summary>
		private void AddRobotsTransporterShip(Vector3 turretPos, Vector3 robotsPos) {
			if (_robotsTransporterShip == null) {
				_robotsTransporterShip = UnityEngine.Object.Instantiate(Share.PrefabLinks.TutorialEnemyTransporterShip);
			}

			var v = turretPos - robotsPos;
			v.Normalize();

			var tstransform = _robotsTransporterShip.transform;
			tstransform.position = robotsPos - v*4;
			tstransform.localRotation = Quaternion.LookRotation(Quaternion.AngleAxis(45, Vector3.up)*v);

			// Parenting to Root ties the ship to the scene hierarchy; Clean detaches it before
			// destroying it.
			tstransform.parent = Root.transform;
		}

		/// <summary>
		/// A fake replay can arrive while the scene is off the stack, so it pushes itself first;
		/// any other replay must find the scene already on the stack.
		/// </summary>
		private void BattleController_ReplayReceived(Model.Battle.Battle battle) {
			if (battle != null && battle.Fake) {
				if (!OnStack)
					ShareUtils.Push(this);
				InitFakeRelay();
			}
			if (!OnStack) {
				Debug.LogError("Somehow here when not on stack");
				return;
			}
			if (_loadingReplayLayer.OnStack) {
				Share.Scenes.Pop(_loadingReplayLayer);
			}
			if (battle == null) {
				Close();
			} else {
				InitBattle();
				StartFight();
				// The tutorial robot attack runs without the border grid.
				if (QuestsUtils.InTutorial() && QuestsUtils.IsTutorialRobotsAttackUs()) {
					_battleGridUnderBuildings.Visible = false;
				}
			}
		}

		/// <summary>
		/// Clean runs first, but Battle still comes from the service, so the statistics below can
		/// still read it.
		/// </summary>
		protected void OnBattleStopped() {
			Clean();
			if (QuestsUtils.IsTutorialRobotsAttackUs()) {
				Share.Client.Pve.TapClose(QuestsUtils.TutorialQuest(), true);
				Share.Scenes.Pop(this);
			} else {
				if (QuestsUtils.InTutorial()) {
					var param = new Dictionary<string, string>();
					// One tick is 50 ms, so seconds are ticks times 0.05; for example, 1200 ticks
					// gives t_sec 60.
					param.Add("t_sec", ((int) (Battle.CurrentTick*0.05f)).ToString());

					// Units of the first weapon deployed are the attacker's starting count minus
					// what is left; units killed are those deployed minus the attackers still
					// alive.
					var deseant_units = this.Battle.Attacker.Weapons[0].Count - this.Battle.Weapons[0].Count;
					param.Add("n_desant", deseant_units.ToString());
					param.Add("n_killed", (deseant_units - this.Battle.Objs.CountAttackers()).ToString());

					Share.Statistic.SendEvent("finish_battle_" + BattleTutorialLevel, param, false);

				}

				if (this.Battle.Mode == BattleMode.Battle)
					FlurryUtils.BattleEnd(this.Battle);

				var layer = CompleteLayer;
				layer.Setup(Battle);
				ShareUtils.Push(layer.Scene);

				if (QuestsUtils.InTutorial()) {
					Share.Statistic.SendEvent("wnd_victory_open" + BattleTutorialLevel, true);
				}
			}
		}

		public void OnStar() {
		}

		/// <summary>
		/// Left empty so the back button does nothing during a battle.
		/// </summary>
		protected override void BackButtonPressed() {
		}

		/// <summary>
		/// Returns false only during the robots-attack tutorial while its quest dialog is open.
		/// </summary>
		public bool CanMoveFakeReplayCamera() {
			if (!QuestsUtils.IsTutorialRobotsAttackUs()) {
				return true;
			}
			if (Share.PrimaryScenes.QuestDialog.Active) {
				return false;
			}
			return true;
		}

		public override void Update() {
			base.Update();
			Share.Graphics.Fps.Frame(1);

			// After 30 ticks of the robots-attack tutorial, the clock is held while the quest
			// dialog is open.
			Share.Tick.Pause = Service.Battle.CurrentTick > 30 && QuestsUtils.IsTutorialRobotsAttackUs() &&
							   Share.PrimaryScenes.QuestDialog.Active;

			var hasUpdates = false;
			// Runs the service once for each elapsed tick, but the component Tick below runs only
			// once per frame, however many ticks passed.
			while (Share.Tick.UpdateCurentTick()) {
				if (Service.Fighting) {
					Service.Tick();
				}
				hasUpdates = true;
			}

			if (hasUpdates) {
				foreach (var kv in _objects) {
					var container = kv.Value;
					container.GetAllOf(_tmpTick);
					for (var i = 0; i < _tmpTick.Count; i++) {
						_tmpTick[i].Tick();
					}
				}
			}

			// Ticks keep advancing while another scene covers this one; only the visual updates
			// stop.
			if (!OnStack) {
				return;
			}

			if (Service.Fighting) {
				MainLayer.TimeLeft.UpdateTime(TimeTillEnd());
			}

			_tempList.Clear();
			foreach (var kv in _objects) {
				var container = kv.Value;
				container.GetAllOf(_tmpUpdatable);
				for (var i = 0; i < _tmpUpdatable.Count; i++) {
					_tmpUpdatable[i].Update();
				}

				// A container is removed only when it has at least one death component and every
				// one reports NeedDestroyContainer; containers without death components are never
				// removed here.
				var hasDeath = false;
				var allReadyForDestroy = true;
				
				container.GetAllOf(_tmpDeath);
				hasDeath = _tmpDeath.Count > 0;
				for (var i = 0; i < _tmpDeath.Count; i++) {
					if (!_tmpDeath[i].NeedDestroyContainer) {
						allReadyForDestroy = false;
						break;
					}
				}
				if (hasDeath && allReadyForDestroy) {
					_tempList.Add(kv.Key);
				}
			}

			for (var i = 0; i < _tempList.Count; i++) {
				var id = _tempList[i];
				_objects[id].DestroyAll();
				_objects.Remove(id);
			}

			_battleGridUnderBuildings.Update();
			_neighborsController.Update();

			_peopleAnimation.Update();

			// Tutorial camera: at step 1 it pans to the turret cannon once panning is allowed, and
			// at step 2, after that move ends, it pans back. Each step waits until the turret
			// exists.
			if (_inFakeReplay != 0 && this.Battle != null) {
				if (_inFakeReplay == 1 && CanMoveFakeReplayCamera()) {
					var p = FindDefenderBuildingPos(SpecialBuilding.TurretCannon);
					if (p != null) {
						_inFakeReplay = 2;
						Share.Graphics.Camera3D.MoveToTutorialRobots(View.Model2View(p.Value), View.Model2View(_fakeStartPos), 1f);
					}
				} else if (_inFakeReplay == 2 && !Share.Graphics.Camera3D.Moving) {
					var p = FindDefenderBuildingPos(SpecialBuilding.TurretCannon);
					if (p != null) {
						_inFakeReplay = 3;
						Share.Graphics.Camera3D.MoveFromTutorialRobots(View.Model2View(p.Value), View.Model2View(_fakeStartPos), 0.7f);
					}
				}
			}
		}

		/// <summary>
		/// Uses 50 ms per tick, matching RestartTicks(50); for example, 600 ticks left is 30
		/// seconds.
		/// </summary>
		private TimeSpan TimeTillEnd() {
			return TimeSpan.FromMilliseconds(Battle.TicksLeft * 50);
		}

		protected override void Init() {
		}

		/// <summary>
		/// Cancel is ignored once the fight has started.
		/// </summary>
		protected void OnCancel() {
			if (!Service.Fighting) {
				Share.Scenes.PopTill(this, true);
			}
		}

		protected override void OnActivated() {
			base.OnActivated();
			Share.Graphics.SwitchBackgroundTo(Battle != null && Battle.Pve ? BackgroundEnvironment.BackgroundType.PveBattle : BackgroundEnvironment.BackgroundType.Base);
			Share.Graphics.ResetCamera();
			Share.SoundManager.PlayEnvironmentSounds(Share.PrefabLinks.AudioLinks.BattleScenePreset);
			Share.SoundManager.PauseAllSounds(Name, false);
		}

		protected override void OnDeactivated() {
			Share.Graphics.Fps.Pause(1);
			Share.SoundManager.PauseAllSounds(Name, true);
			base.OnDeactivated();
		}

		/// <summary>
		/// After a tutorial replay, the home scene takes over the current camera state. Then all
		/// visuals are cleared and the service is closed.
		/// </summary>
		protected override void OnExitSceneStack() {
			base.OnExitSceneStack();
			if (_inFakeReplay != 0) {
				Share.PrimaryScenes.HomeScene.HomeCameraState = Share.Graphics.Camera3D.GetCameraState();
			}
			Share.SoundManager.StopAllSounds();
			Clean();
			Service.Close();
		}

		/// <summary>
		/// Negative ids hold the death containers that OnBattleObjectRemoved creates.
		/// </summary>
		public Container<IComponent> FindObject(int id) => _objects.FindOrDefault(id);

		/// <summary>
		/// A duplicate id is logged and skipped, and a null container means the object gets no
		/// visuals. New components are updated once here so they show before the next frame.
		/// </summary>
		private void MakeContainerForObject(BattleObject obj) {
			if (_objects.ContainsKey(obj.Id)) {
				Debug.LogError($"BattleScene already have BattleObject id={obj.Id} {obj}");
				return;
			}
			var container = _battleModelObjectFactory.CreateContainer(obj);
			if (container != null) {
				_objects.Add(obj.Id, container);
				container.GetAllOf(_tmpUpdatable);
				for (var i = 0; i < _tmpUpdatable.Count; i++)
					_tmpUpdatable[i].Update();
			}
		}

		/// <summary>
		/// Only the three trap bomb types shake the camera.
		/// </summary>
		public void OnExplosion(ShooterDescription desc, FVector position) {
			var buletType = desc.BulletType;
			_battleModelObjectFactory.AddExplosion(buletType, position, desc.ModelSplashRange);
			if (buletType == BulletType.TrapBomb || buletType == BulletType.TrapBigBomb ||
				buletType == BulletType.TrapMomentoMore) {
				Share.Graphics.Camera3D.Shake();
			}
		}

		public void OnBattleObjectAdded(BattleObject obj) {
			MakeContainerForObject(obj);
			MainLayer.UpdateUnitCounts();
		}

		/// <summary>
		/// Throttles the collect effect for each object and resource to one per
		/// ResourceGiveEffectDeltaTime of real time.
		/// </summary>
		public void OnGiveResource(BattleObject from, ResourceId res) {
			if (Share.Pools == null || Share.Pools.BattlePool == null)
				return;

			if (res != ResourceId.Gold && res != ResourceId.Steam)
				return;

			var effect = res == ResourceId.Gold
							 ? BattlePoolManager.Effect.GoldCollecting
							 : BattlePoolManager.Effect.SteamCollecting;

			float currTime = Time.realtimeSinceStartup;
			float lasttime;
			// Puts the resource in the top byte; for example, id 5 with resource value 2 gives 5 |
			// (2 << 24) = 33554437. Keys stay distinct only while ids fit in 24 bits.
			int key = from.Id | ((int) res<<24);

			// A missing key leaves lasttime at 0, so the first effect shows as soon as real time
			// exceeds the delta.
			_lastGiveResourceEffectTimes.TryGetValue(key, out lasttime);

			if (currTime - lasttime > ConfigGraphics.ResourceGiveEffectDeltaTime) {
				GameObject go = Share.Pools.BattlePool.GetEffect(effect);
				go.transform.position = View.Model2View(from.Position);

				_lastGiveResourceEffectTimes[key] = currTime;
			}
		}

		/// <summary>
		/// Death components move into a new container under the negative id, so their animation can
		/// play while the rest of the object is destroyed; Update later removes that container.
		/// </summary>
		public void OnBattleObjectRemoved(int id) {
			Container<IComponent> container;
			if (_objects.TryGetValue(id, out container)) {
				container.GetAllOf(_tmpDeath);
				if (_tmpDeath.Count > 0) {
					for (var i = 0; i < _tmpDeath.Count; i++)
						_tmpDeath[i].Death = true; // make sure that it callback called.
					var deathContainer = new Container<IComponent>();
					for (var i = 0; i < _tmpDeath.Count; i++) {
						var comp = _tmpDeath[i];
						container.Remove(comp, destroy: false);
						deathContainer.Add(comp);
					}
					_objects.Add(-id, deathContainer);
				}
				container.DestroyAll();
				_objects.Remove(id);
			} else {
				Debug.LogError($"[Tick={Battle.CurrentTick}] Unknown object removed, id={id}");
			}
		}

		/// <summary>
		/// Clears only the visual state; the Battle object and the service are left as they are.
		/// </summary>
		protected void Clean() {
			foreach (var kv in _objects) {
				kv.Value.DestroyAll();
			}
			_inFakeReplay = 0;
			_objects.Clear();
			_battleLayer.Active = false;
			_replayLayer.Active = false;
			_neighborsController.Clear();
			_battleGridUnderBuildings.Visible = false;
			_battleModelObjectFactory.Clear();
			if (_robotsTransporterShip != null) {
				_robotsTransporterShip.transform.parent = null;
				UnityEngine.Object.Destroy(_robotsTransporterShip);
			}
		}

		protected void InitBattle() {
			// The listener is detached during Init, so objects created there do not reach the
			// scene one by one; containers are then built from IterateAll.
			Battle.Listener = null;
			Battle.Init();
			if (Battle.Pve) {
				First = (Share.User.Statistics[StatisticId.PveAttackVictories] == 2);
			} else {
				First = (Share.User.Statistics[StatisticId.AttackVictories] + Share.User.Statistics[StatisticId.AttackLooses]) ==
						0;
			}

			Battle.Listener = this;
			_activeUnit = 0;
			MainLayer.Active = true;
			MainLayer.Init(Battle, PveLevel);
			_battleGridUnderBuildings.RecreateFullBase(Battle.Config.Building.CitySize, RectsAllBuildings(Battle.Objs.Objs));
			_battleGridUnderBuildings.Visible = !_borderGridHide;
			_battleModelObjectFactory.PreparePool(Battle);
			foreach (var obj in Battle.Objs.IterateAll()) {
				MakeContainerForObject(obj);
			}

			ObstaclesBatcher.BatchObstacles();
			BattleTutorialLevel = QuestsUtils.TutorialBattleLevel();

			// A fake replay skips this camera setup because InitFakeRelay and Update drive the
			// camera.
			if (_inFakeReplay == 0) {
				var level = QuestsUtils.TutorialBattleLevel();
				if (level != 0) {
					// tutorial
					var hand = ConfigTutorial.TutorialBattleHand[level - 1];
					// Moves the tutorial hand point 6 left and 2 up before centring, then zooms by
					// one hundredth of the screen height.
					hand.X -= 6;
					hand.Y += 2;
					Share.Graphics.ResetCamera(hand, Share.ConfigCity.Building.CitySize);
                    Share.Graphics.Camera3D.UserMoveCamera(0f, 0f, -Screen.height * 0.01f, 0f, 0f);
                    if (level == 1) {
						Share.Statistic.SendEvent($"start_battle_{level}", true);
					} else {
						var param = new Dictionary<string, string>();
						param.Add("n_army", Battle.Weapons.Length.ToString());
						param.Add("n_fighter_total", Battle.Weapons.Sum(w => w.Count).ToString());
						Share.Statistic.SendEvent($"start_battle_{level}", param, true);
                    }
				} else {
					var centerOfMass = DefenderUtils.MassCenter(Battle.Defender.Buildings, Battle.Config);
					Share.Graphics.ResetCamera(centerOfMass, Battle.Config.Building.CitySize);
				}
			}
			_peopleAnimation.Init(Battle);
		}

		/// <summary>
		/// The factory starts first, then the tick clock restarts at 50 ms and the service begins
		/// ticking. The timer turns red in the last 30 seconds.
		/// </summary>
		internal void StartFight() {
			MainLayer.FightMode();
			_battleModelObjectFactory.StartBattle(Battle, _objects.Values.ToArray());
			Share.Tick.RestartTicks(50);
			Service.Start();
			MainLayer.TimeLeftTitle.text = LangUtils.Lang("Battle.EndsIn");
			MainLayer.TimeLeft.InitTime(TimeTillEnd()).RedSeconds(30);
			FlurryUtils.BattleStart();

			_peopleAnimation.StartFlighting();
		}

		protected override IInputState CreateInputState(IList<Touch> touches) {
			// Returning null turns input off while the tutorial replay moves the camera.
			if (_inFakeReplay != 0) {
				return null;
			}
			Share.Graphics.Camera3D.StopMove();
			// Taps count only for a single touch that is a finger, or the first mouse button, and
			// only with a valid active unit index.
			var clickSupported = touches.Count == 1 && (!touches[0].ItsMouse || touches[0].Finger == 0) &&
								 _activeUnit >= 0 && _activeUnit < Battle.Weapons.Length;
			var fireHandler = new FireWeapon(_activeUnit, Battle.Weapons[_activeUnit].Type, UseWeapon);
			return new InputStateSwitcher(this, fireHandler.Fire, Share.Graphics.MakeCameraMover(QuestsUtils.InTutorial()),
				clickSupported ? SingleFingerInputUtils.WrapSingleFinger(fireHandler) : null, .15f);
		}

		/// <summary>
		/// While set, the next UseWeapon call only clears the flag and returns false.
		/// </summary>
		internal void StopSpawn(bool v) {
			_stopSpawn = v;
		}

		public override void Scroll(float scroll) {
			Share.Graphics.Scroll(scroll);
		}

		/// <summary>
		/// An out-of-range index is logged but still stored; CreateInputState then turns off tap
		/// placement.
		/// </summary>
		private void ActivateUnit(int index) {
			if (index >= Battle.Weapons.Length) {
				Debug.LogError($"Wrong ActivateUnit index={index}");
			}
			_activeUnit = index;
		}

		/// <summary>
		/// Before the fight starts, a dry run with false checks the placement, and only if it
		/// applies does the fight start; the real placement follows either way. Returns false only
		/// when StopSpawn had been set.
		/// </summary>
		private bool UseWeapon(int index, Vector2 point) {
			if (_stopSpawn) {
				_stopSpawn = false;
				return false;
			}
			if (_activeUnit >= 0 && Battle != null && Battle.Mode == BattleMode.Battle) {
				var needShowFadeGrid = true;
				var position = Share.Graphics.Camera3D.ScreenToModel(point);
				if (!Service.Fighting && Battle.UseWeapon(index, position, false) == BattleActionResult.ActionApplied) {
					StartFight();
				}
				var result = Battle.UseWeapon(index, position, true);
				if (QuestsUtils.TutorialBattleLevel() == 1 && result == BattleActionResult.ActionApplied) {
					// In tutorial battle 1, reports which fighter (5 minus what is left) was
					// placed and whether it landed within the 10 by 10 box around the suggested
					// point.
					Share.Statistic.SendEvent($"battle_1_fighter_{5 - Battle.Weapons[0].Count}", "suggest_place",
						FRect.FromCenterAndSize(ConfigTutorial.TutorialBattleHand[0], new FSize(10, 10)).Contains(position) ? "1" : "0", true);
				}
				if (result == BattleActionResult.InsideBuilding) {
					_battleLayer.ShowAlert(LangUtils.Lang("Battle.ErrorInsideRedZone"), 1.5f);
				} else if (result == BattleActionResult.OutOfStock) {
					// Suggests another unit if any weapon still has stock; otherwise says no units
					// are left.
					var others = default(string);
					for (int i = 0; i < Battle.Weapons.Length; i++) {
						if (Battle.Weapons[i].Count > 0) {
							others = LangUtils.Lang("Battle.ErrorSelectAnotherUnit");
							break;
						}
					}
					_battleLayer.ShowAlert(others ?? LangUtils.Lang("Battle.ErrorNoMoreUnits"), 1.5f);
				} else {
					_battleLayer.HideAlert();
					// An applied spell does not flash the placement grid.
					if (result == BattleActionResult.ActionApplied && Battle.Weapons[index].Type == WeaponType.Spell) {
						needShowFadeGrid = false;
					}
				}
				if (needShowFadeGrid) {
					_battleGridUnderBuildings.ShowGrid();
				}
				if (result == BattleActionResult.ActionApplied) {
					Share.SoundManager.PlayUnitLaunchSound(_activeUnit);
				}
			}
			return true;
		}

		/// <summary>
		/// Skips traps and clan bunkers at level 0 or below, so they do not block the grid.
		/// </summary>
		public IEnumerable<FRect> RectsAllBuildings(List<BattleObject>[] objs) {
			for (var type = 0; type < objs.Length; type++)
				foreach (var building in objs[type].OfType<BattleBuilding>()) {
					if (building.Description.SpecialType == SpecialBuilding.Trap)
						continue;

					if (building.Description.SpecialType == SpecialBuilding.ClanBunker && building.Level <= 0)
						continue;

					yield return FRect.FromCenterAndSize(building.Position, building.Size);
				}
		}

		public FVector BuildingsMassCenter() {
			return DefenderUtils.MassCenter(Battle.Defender.Buildings, Battle.Config);
		}

		private bool _stopSpawn;

		private bool _borderGridHide;
		/// <summary>
		/// Returns the first match in dictionary order, or null if no container holds such a
		/// building.
		/// </summary>
		private FVector? FindDefenderBuildingPos(SpecialBuilding type) {
			foreach (var kv in _objects) {
				var container = kv.Value;
				container.GetAllOf(_tmpBuilding);
				for (var i = 0; i < _tmpBuilding.Count; i++) {
					var m = _tmpBuilding[i];
					if (m.Building != null && m.Building.Description.SpecialType == type) {
						return m.Building.Position;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Index into Battle.Weapons for the selected unit; InitBattle resets it to 0.
		/// </summary>
		private int _activeUnit;

		public override bool NoWarnings(bool red) {
			return !red;
		}

		/// <summary>
		/// Keyed by battle object id; negative keys hold death-only containers.
		/// </summary>
		private readonly Dictionary<int, Container<IComponent>> _objects = new Dictionary<int, Container<IComponent>>();

		/// <summary>
		/// Last effect time in real seconds for each packed object and resource key.
		/// </summary>
		private readonly Dictionary<int, float> _lastGiveResourceEffectTimes = new Dictionary<int, float>();
	}
}
