/*
 * Runs the clan war screen. The constructor builds its UI layers once. The islands view and the
 * user icon pool are created when the scene enters the stack and torn down when it leaves. On
 * activation it either pushes the cached war into the layers or freezes the UI and requests the
 * war profile. The reply waits in _waitWhenAllLoaded until both the full war info and all building
 * bundles are loaded, and only then becomes MyClanWar, which fills every layer. SelectedClan is
 * shared state: touches, the attack layer and the back button change it, and each change is pushed
 * to the attack layer, the islands and the top panel's back button.
 */
namespace BelriNex.Unity.Game.Ui.ClanWar {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Common;
	using global::Common.Geometry;
	using global::Common.Nexus;
	using Components.ClanWar;
	using JetBrains.Annotations;
	using Model.Clan;
	using Model.ClanWar;
	using Model.Types;
	using BelriNex.Unity.Game.Ui.Home;
	using global::Unity.GameEngine;
	using global::Unity.Localization;
	using global::Unity.Utils;
	using UnityEngine;

	public class ClanWarsScene : SceneBase {
		readonly ClanWarsAttackLayer _layer;
		readonly ClanWarsTopPanelLayer _top;
		readonly ClanWarsNoWarLayer _noWar;
		readonly LayeredScene<ClanWarsRatingsLayer> _ratings;
		readonly LayeredScene<ClanWarsReserveLayer> _reserve;
		readonly Transform _iconsLayer;
		readonly PoolManager _iconsPool;
		ClanWarVictimIslands _islands;
		PoolManager.PoolOne _userInfoIconsPool;
		ClanWar _myClanWar;
		/// <summary>
		/// A war received from the server but not yet shown. It is kept here until its full info
		/// and the building bundles are ready, and it is cleared when promoted or when the scene
		/// leaves the stack.
		/// </summary>
		ClanWar _waitWhenAllLoaded;
		/// <summary>
		/// Real time of the last war reply. LoadMyClanWar uses it to skip a new request within 15
		/// seconds unless the load is forced.
		/// </summary>
		float _lastLoadTime;
		ObjectId _selectedClan;
		/// <summary>
		/// True while a war is loading. In war mode it keeps the attack layer, icons and islands
		/// hidden, and the top panel shows its wait indicator.
		/// </summary>
		bool _freezed;
		/// <summary>
		/// Set when the player's clan changes, so the next activation reloads the war even if one
		/// is cached.
		/// </summary>
		bool _loadClanWarOnActivate;

		/// <summary>
		/// The icons layer is registered first and becomes the parent of the pool that later holds
		/// user info icons.
		/// </summary>
		public ClanWarsScene() : base("ClanWars", BackingSceneMode.Generate) {
			var leaguesLayer = Share.UiLayerManager.CreateEmptyLayer("ClanWarsIconsOverBuildings", LayerUiMode.Background);
			RegisterLayer(leaguesLayer, true);
			_iconsLayer = leaguesLayer.transform;
			_iconsPool = new PoolManager(_iconsLayer);
			_layer = InstantiateLayer<ClanWarsAttackLayer>(Share.UiLayerManager, LayerUiMode.Base, true);
			_layer.Init(SelectClan);
			_noWar = InstantiateLayer<ClanWarsNoWarLayer>(Share.UiLayerManager, LayerUiMode.Base, true);
			_top = InstantiateLayer<ClanWarsTopPanelLayer>(Share.UiLayerManager, LayerUiMode.Base, true);
			_top.Init(OnClose, OnRatings);
			_ratings = new LayeredScene<ClanWarsRatingsLayer>(Share.UiLayerManager, "clanWarsRatings", BackingSceneMode.Transparent, LayerUiMode.Base);
			_ratings.Layer.Init();
			_reserve = new LayeredScene<ClanWarsReserveLayer>(Share.UiLayerManager, "clanWarsReserve", BackingSceneMode.Transparent, LayerUiMode.Base);
			Share.Client.Clan.ClanChanged += OnClanChanged;
		}

		[CanBeNull]
		public ClanWar MyClanWar {
			get { return _myClanWar; }
			// Assigning null only drops the cached war. A non-null war is pushed into all layers
			// at once.
			set {
				_myClanWar = value;
				if (_myClanWar != null) {
					UpdateClanWarInLayers();
				}
			}
		}

		public ObjectId SelectedClan {
			get { return _selectedClan; }
			// Only a real change calls UpdateSelectedClan, so assigning the same clan again does
			// nothing.
			set {
				if (_selectedClan != value) {
					_selectedClan = value;
					UpdateSelectedClan();
				}
			}
		}

		/// <summary>
		/// Acts as a two-step click. Clicking clan A once selects it, and clicking A again opens
		/// its member menu.
		/// </summary>
		public void SelectClan(ObjectId clanId) {
			if (SelectedClan == clanId) {
				ClanMemberMenuLayer.OpenMenu(clanId);
			} else {
				SelectedClan = clanId;
			}
		}

		/// <summary>
		/// Does nothing outside war time. CanAttack checks the war as a whole, and only when it
		/// returns null does CanAttackUser check this target. Any non-empty message blocks the
		/// attack and is shown as an error.
		/// </summary>
		public void Attack(ObjectId userId) {
			if (!Share.Client.Clan.WarNow) {
				return;
			}

			var preventPvp = ClanWarClientUtils.CanAttack(MyClanWar)
				?? ClanWarClientUtils.CanAttackUser(MyClanWar, userId);

			if (!string.IsNullOrEmpty(preventPvp)) {
				MessageBoxLayer.ShowError(preventPvp);
				return;
			}

			var result = Share.BattleService.Attack(false, userId, true, null);

			// On success the UI is frozen for the transition, and the battle scene starts a clan
			// war fight against this user.
			if (result == AttackResult.Ok) {
				Share.UiEngine.Freezer.Freeze(1, false);
				Share.PrimaryScenes.BattleScene.StartClanWar(userId);
            } else if (result == AttackResult.NoUnits) {
                StartPvp.MessageNoUnits();
            } else {
                MessageBoxLayer.ShowCantAttack(result);
            }
		}

		/// <summary>
		/// Clicking the user whose menu is already open closes that menu, so the label works as a
		/// toggle.
		/// </summary>
		void OnUserClick(ObjectId userId, Vector2 menuPos, bool rightSide, int pts) {
			if (ClanMemberMenuLayer.ShowingUserId() == userId) {
				ClanMemberMenuLayer.Close();
				return;
			}
			var labelScript = _islands.FindUserLabelScript(userId);
			ClanMemberMenuLayer.OpenMenu(labelScript, pts, menuPos, rightSide);
		}

		void UpdateVisibleLayers() {
			if (!Active) {
				return;
			}

			// A missing war status only logs a warning and leaves noWar false, so the in-war
			// layout is shown.
			var noWar = false;

			var status = Share.Client==null || Share.Client.Clan==null ? null : Share.Client.Clan.War;

			if (status == null) {
				Debug.LogWarning("Wrong Client.Clan.War");
			} else {
				noWar = !status.Id.Valid;
			}

			if (noWar) {
				// No war.
				_top.SetInfoVisible(false);
				_top.SetBack(null);
				_top.SetOnReserve(OnReserve);
				_layer.Active = false;
				_iconsLayer.gameObject.SetActive(false);
				if (_islands!=null) {
					_islands.gameObject.SetActive(false);
				}
				_noWar.Active = true;
				ClanMemberMenuLayer.Close();
			} else {
				// In war.
				_top.SetInfoVisible(true);
				_top.SetOnReserve(null);
				// During a freeze the war layers stay hidden until loading finishes.
				_layer.Active = !_freezed;
				_iconsLayer.gameObject.SetActive(!_freezed);
				if (_islands!=null) {
					_islands.gameObject.SetActive(!_freezed);
				}
				_noWar.Active = false;
			}
		}

		void Freeze(bool freeze) {
			if (_freezed == freeze) {
				return;
			}
			_freezed = freeze;
			_top.SetWait(freeze);
		}

		/// <summary>
		/// Writes the war to the debug log. The participant list goes in one entry, and battles are
		/// split into chunks: the post-increment check flushes a chunk after its eleventh battle,
		/// so 25 battles are logged as 11, 11 and 3.
		/// </summary>
		static void LogClanWar(ClanWar war) {
			var logStrings = new List<string>();
			foreach (var p in war.Info.Participants) {
				var list = new List<string>();
				foreach (var defender in p.Defenders) {
					list.Add(
						string.Format(
							"Id: {0}, hq: {1}, pts: {2}",
							defender.Id, defender.HqLevel, defender.Points));
				}
				var defss = string.Format("<{0}>", string.Join(">, <", list.ToArray()));
				logStrings.Add(
					string.Format(
						"Id: {0}, rating: {1}, defenders: {2}",
						p.Id, p.Rating, defss));
			}
			var logString = string.Join("\n", logStrings.ToArray());
			Debug.LogFormat(
				"Clan war received. Id: {0}, end: {1}, finished: {2}, battles: {3} participants:\n{4}",
				war.Id, war.Info.End.ToLongDateString(), war.Info.Finished, war.Battles.Value.Count, logString);

			var battCount = 0;
			var battles = new List<string>();
			var str = string.Empty;
			foreach (var b in war.Battles.Value) {
				str += string.Format("Id: {0}, attacker: {1}, defender: {2}, stars: {3}\n", b.Battle, b.Attacker, b.Defender, b.Stars);
				if (battCount++ >= 10) {
					battles.Add(str);
					str = string.Empty;
					battCount = 0;
				}
			}
			if (!string.IsNullOrEmpty(str)) {
				battles.Add(str);
			}
			for (var i = 0; i < battles.Count; ++i) {
				Debug.LogFormat("Clan war battles[{0}]:\n{1}", i, battles[i]);
			}
		}

		/// <summary>
		/// When the status has no valid war id, the no-war layer gets the next start time. Its
		/// callback reruns this method whenever NotEnoughPlayersInClan holds. With a cached war,
		/// every layer gets the war, and the selection is reapplied last.
		/// </summary>
		void UpdateClanWarInLayers() {
			var status = Share.Client==null || Share.Client.Clan==null ? null : Share.Client.Clan.War;
			if (status!=null && !status.Id.Valid) {
				_noWar.Set(ClanWarClientUtils.NextStart(true), () => { if (_noWar.NotEnoughPlayersInClan()) { UpdateClanWarInLayers(); } } );
			}
			if (MyClanWar == null) {
				return;
			}

			// The full war dump is written only when Share.IsPre is set.
			if (Share.IsPre) {
				LogClanWar(MyClanWar);
			}

			_layer.Set(MyClanWar);
			_top.Set(MyClanWar);
			if (_islands != null) {
				_islands.Set(MyClanWar, _userInfoIconsPool);
			}
			_ratings.Layer.UpdateCurrentWar(MyClanWar);
			UpdateSelectedClan();
		}

		/// <summary>
		/// Ignored while inactive. The back button is offered only when a valid clan is selected.
		/// </summary>
		void UpdateSelectedClan() {
			if (Active) {
				var clan = SelectedClan;
				_layer.SelectClan(clan);
				if (_islands != null) {
					_islands.SelectClan(clan);
				}
				_top.SetBack(clan.Valid ? OnBack : (Action)null);
			}
		}

		void OnClose() {
			ClanMemberMenuLayer.Close();
			Close();
		}

		void OnReserve() {
			ShareUtils.Push(_reserve);
		}

		/// <summary>
		/// The setter already refreshes the selection. The steps after it also close the member
		/// menu and refresh which layers are visible, even when no clan was selected.
		/// </summary>
		void OnBack() {
			ClanMemberMenuLayer.Close();
			if (SelectedClan.Valid) {
				SelectedClan = ObjectId.None;
			}
			_top.SetBack(null);
			_layer.SelectNone();
			UpdateVisibleLayers();
			if (_islands != null) {
				_islands.SelectClan(ObjectId.None);
			}
		}

		/// <summary>
		/// The hardware back button first clears the selection. Only a press with nothing selected
		/// closes the scene.
		/// </summary>
		protected override void BackButtonPressed() {
			if (SelectedClan.Valid) {
				SelectedClan = ObjectId.None;
			} else {
				Close();
			}
		}

		protected override void Init() {
		}

		/// <summary>
		/// The war status subscription here is paired with the unsubscribe in OnExitSceneStack. The
		/// islands and pool are rebuilt on entry if they were cleared on exit.
		/// </summary>
		protected override void OnEnterSceneStack() {
			base.OnEnterSceneStack();
			Share.Graphics.ResetCamera(new FVector(), FakeBaseSize());

			Share.Client.Clan.WarStatusChanged += OnClanWarStatusChanged;

			SelectedClan = ObjectId.None;
			if (_islands == null) {
				_islands = CreateIslands();
				_layer.ResetPos();
			}

			if (_userInfoIconsPool == null) {
				// The pool starts with 8 instances of the attack layer's user info prefab.
				_userInfoIconsPool = _iconsPool.CreatePool(_layer.UserInfoPrefab, 8, null);
			}
		}

		/// <summary>
		/// Clearing both wars makes the next activation request the war again.
		/// </summary>
		protected override void OnExitSceneStack() {
			base.OnExitSceneStack();
			if (_islands != null) {
				UnityEngine.Object.Destroy(_islands.gameObject);
				_islands = null;
			}
			_iconsPool.Clear(true);

			Share.Client.Clan.WarStatusChanged -= OnClanWarStatusChanged;
			MyClanWar = null;
			_waitWhenAllLoaded = null;
			Freeze(false);
		}

		protected override void OnActivated() {
			base.OnActivated();

			Share.Graphics.SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.ClanWar, 1);

			// A forced reload, or having no cached war, freezes the UI and requests the war.
			// Otherwise the cached war is shown again.
			if (MyClanWar == null || _loadClanWarOnActivate) {
				Freeze(true);
				LoadMyClanWar(_loadClanWarOnActivate);
			} else {
				UpdateClanWarInLayers();
			}
			UpdateVisibleLayers();
			if (_islands != null) {
				_islands.PreloadBundle();
				_islands.ResetCamera();
			}
			Share.PrimaryScenes.Chat.Attach(this);
		}

		/// <summary>
		/// Drops past-war data and the current war. If the scene is visible it closes, and the next
		/// activation reloads.
		/// </summary>
		void OnClanChanged() {
			ClanWarClientUtils.PastWarsInfos.Clear();
			ClanWarClientUtils.PastWarsLoaded = false;
			MyClanWar = null;
			_loadClanWarOnActivate = true;
			if (Active) {
				Close();
			}
		}

		/// <summary>
		/// With a valid war id, a request is sent only when nothing is cached, the load is forced,
		/// or more than 15 seconds have passed. For example, reactivating 10 seconds after a load
		/// reuses the cache. With no war, it unfreezes and shows the no-war state directly.
		/// </summary>
		void LoadMyClanWar(bool forceLoad = false) {
			_loadClanWarOnActivate = false;

			var status = Share.Client==null || Share.Client.Clan==null ? null : Share.Client.Clan.War;
			if (status!=null) {
				if (status.Id.Valid) {
					if (MyClanWar == null || forceLoad || (Time.realtimeSinceStartup - _lastLoadTime) > 15.0f) {
						Share.Client.Info.RequestClanWarProfile(status.Id, OnClanWar);
					}
				} else {
					if (Active) {
						if (_freezed) {
							Freeze(false);
						}
						UpdateClanWarInLayers();
						UpdateVisibleLayers();
					}
				}
			} else {
				Debug.LogWarning("Wrong Client.Clan.War");
			}
		}

		static bool CanUpdateWar(ClanWar clanWar) {
			return ClanWarClientUtils.ClanWarFullLoaded(clanWar) && Share.PrefabLinks.Buildings.AllBundlesLoaded;
		}

		/// <summary>
		/// Unfreezes and refreshes the selection first. Assigning MyClanWar then fills the layers
		/// with the pending war.
		/// </summary>
		void SetLoadingWar() {
			if (Active) {
				if (_freezed) {
					Freeze(false);
				}
				UpdateSelectedClan();
				UpdateVisibleLayers();
			}
			MyClanWar = _waitWhenAllLoaded;
			_waitWhenAllLoaded = null;
		}

		/// <summary>
		/// Unsubscribes itself after one call. If the war info is not fully loaded yet, promotion
		/// is left to the onLoad callback of LoadFullClanWarInfo.
		/// </summary>
		void OnAllBundlesLoaded() {
			if (ClanWarClientUtils.ClanWarFullLoaded(_waitWhenAllLoaded)) {
				SetLoadingWar();
			}

			Share.PrefabLinks.Buildings.BundleObjectsList.OnAllBundlesLoaded -= OnAllBundlesLoaded;
		}

		/// <summary>
		/// Each reply replaces the pending war. If its info and the bundles are both ready it is
		/// shown now. Otherwise it waits for whatever is missing: the bundle event or the full-info
		/// callback. onLoad compares ids, so it acts only if this war is still the pending one.
		/// </summary>
		void OnClanWar(ClanWar clanWar) {
			ClanWarClientUtils.OnTodayWarUpdated(clanWar);

			_waitWhenAllLoaded = clanWar;
			_lastLoadTime = Time.realtimeSinceStartup;

			if (CanUpdateWar(clanWar)) {
				SetLoadingWar();
			} else {
				Action onLoad = () => {
					if (_waitWhenAllLoaded != null && _waitWhenAllLoaded.Id == clanWar.Id && CanUpdateWar(_waitWhenAllLoaded)) {
						SetLoadingWar();
					}
				};
				if (!Share.PrefabLinks.Buildings.AllBundlesLoaded) {
					Share.PrefabLinks.Buildings.BundleObjectsList.OnAllBundlesLoaded += OnAllBundlesLoaded;
				}
				if (!ClanWarClientUtils.ClanWarFullLoaded(clanWar)) {
					ClanWarClientUtils.LoadFullClanWarInfo(clanWar, onLoad);
				}
			}
		}

		/// <summary>
		/// Reloads when a war is cached or a new one has started. With neither, it only refreshes
		/// the no-war display.
		/// </summary>
		void OnClanWarStatusChanged(ClanWarStatus obj) {
			if (MyClanWar != null || obj.Id.Valid) {
				LoadMyClanWar(true);
			} else {
				UpdateClanWarInLayers();
				UpdateVisibleLayers();
			}
		}

		/// <summary>
		/// Reads only the first touch. A tap on the selected clan's island opens that user's menu.
		/// A tap on another island selects it only when nothing is selected. A tap elsewhere closes
		/// the menu. It always returns null.
		/// </summary>
		protected override IInputState CreateInputState(IList<global::Unity.GameEngine.Touch> touches) {
			Vector2 menuPos;
			bool rightSide;
			var clanId = _islands.IsClickToIsland(touches[0].Position, out menuPos, out rightSide);
			if (clanId != null) {
				var ci = clanId.ClanId;
				if (SelectedClan == ci) {
					OnUserClick(clanId.UserId, menuPos, rightSide, clanId.Points);
				} else if (SelectedClan == ObjectId.None) {
					SelectedClan = ci;
				}
			} else {
				ClanMemberMenuLayer.Close();
			}
			return null;
		}

		/// <summary>
		/// The islands are parented to the scene root at the local origin, and user clicks are
		/// routed to OnUserClick.
		/// </summary>
		ClanWarVictimIslands CreateIslands() {
			var go = UnityEngine.Object.Instantiate(_layer.IslandsPrefab);
			go.transform.SetParent(Root.transform, false);
			go.transform.localPosition = Vector3.zero;

			var islands = go.GetComponent<ClanWarVictimIslands>();
			islands.Init(OnUserClick);

			return islands;
		}

		/// <summary>
		/// A fixed 100 by 100 size passed to ResetCamera when the scene enters the stack.
		/// </summary>
		FSize FakeBaseSize() {
			return new FSize(100, 100);
		}
	}
}
