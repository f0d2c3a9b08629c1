/*
 * Fills a building info panel with a rendered model preview, parameter bars, a description, an
 * optional horizontal item list, tower or trap parameters and an upgrade block. SetInfo and
 * SetUpgrade both go through SetBasicInfo, which clears the panel with Reset, stores the building,
 * city and upgrade mode in fields, renders the model and runs UpdateInfo in full. UpdateInfo picks
 * bars and lists from the runtime type of the building's level description, comparing current,
 * next and max level values. Update later re-runs UpdateInfo for bars only on mine, camp and
 * producer buildings, and re-renders the model when the image's aspect ratio changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Unity.Localization;
using Unity.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public class BuildingInfoScript : MonoBehaviour
	{
		/// <summary>
		/// Scales hit points, tower DPS and trap damage before display, truncating to int: 450 HP
		/// shows as 45.
		/// </summary>
		public const float HpLabelMultiplier = 0.1f;

		public RawImage Image;

		/// <summary>
		/// Bars are addressed by slot index. Slot 0 usually holds HP, hold or trap damage, and
		/// slots 1 and 2 hold type-specific values, so the array must have at least three entries.
		/// </summary>
		public ParameterBar[] Bars;
		public TextMeshProUGUI Description;
		public TextMeshProUGUI ListHeader;
		public ScrollRect ScrollArea;

		public GameObject UpgradeBlock;
		public CostButton UpgradeButton;
		public TextMeshProUGUI UpgradeNeedTime;
		public TextMeshProUGUI UpgradeNeedHQ;
		public GameObject TutorialArrow;

		public GameObject Parameters;
		public TextMeshProUGUI Range;
		public TextMeshProUGUI TrapRange;
		public TextMeshProUGUI DamageType;
		public TextMeshProUGUI Targets;
		public TextMeshProUGUI Favorite;

		UnityAction _upgradeOk;
		Building _bld;
		City _city;
		bool _withUpg;
		/// <summary>
		/// Set only in SetBasicInfo, so once a second has passed since the last SetInfo or
		/// SetUpgrade, Update refreshes the bars on every frame.
		/// </summary>
		DateTime _lastUpd = DateTime.MinValue;
		/// <summary>
		/// Keeps the camp handler from being added to Weapons.Changed more than once per instance.
		/// The subscription is made on the weapons of the city current at that first call and is
		/// never removed.
		/// </summary>
		bool _unitsChangeListening;
		/// <summary>
		/// Level the model preview renders: the next level in upgrade mode, otherwise the current
		/// one.
		/// </summary>
		int _displayLevel;

		public void SetInfo(Building bld, City city)
		{
			SetBasicInfo(bld, city, false);
			// A clan bunker at level 0 gets the ruined text. Otherwise the text is looked up by
			// building name, falling back to the short description when the result is null or
			// empty.
			var descrVal = _bld.Description.SpecialType == SpecialBuilding.ClanBunker && _bld.Level == 0
				? "Building.InfoDesc.clan_bunker_ruined".Lang()
				: Lang.Instance.TryGetText("Building.InfoDesc", _bld.Description.Name);

			if (string.IsNullOrEmpty(descrVal))
				descrVal = Lang.Instance.TryGetText("Building.ShortInfoDesc", _bld.Description.Name);
			
			Description.text = descrVal;
		}

		/// <summary>
		/// amount multiplies the single-level cost shown on the button: 500 gold with amount 3
		/// shows 1500.
		/// </summary>
		public void SetUpgrade(Building bld, UnityAction upgrade, int amount = 1)
		{
			_upgradeOk = upgrade;
			SetBasicInfo(bld, Share.City, true);

			UpgradeBlock.SetActive(true);
			UpgradeNeedTime.transform.parent.gameObject.SetActive(true);

			var uCost = Share.User.City.Buildings.Cost(_bld.Description, _bld.Level + 1);
			UpgradeButton.Set(uCost.Resource, uCost.Value * amount, upgrade);

			// The button is disabled and the HQ requirement shown when the next level needs a
			// higher HQ level than the city currently has.
			if (_bld.NextLevelDescription.RequiresHq > BuildingsUtils.HqLevel(Share.City.Buildings))
			{
				var text = "BuildingInfo.NeedHQ".Lang(_bld.NextLevelDescription.RequiresHq);
				UpgradeButton.SetDisabled(true, text);
				UpgradeNeedHQ.text = text;
				UpgradeNeedHQ.transform.parent.gameObject.SetActive(true);
			}
			else
				UpgradeNeedHQ.transform.parent.gameObject.SetActive(false);

			UpgradeNeedTime.text = _bld.NextLevelDescription.BuildTime.ToUiString();

			TutorialArrow.SetActive(QuestsUtils.InTutorial());
		}

		public void Start() { }

		public void Update()
		{
			// When the renderer's aspect ratio differs from the image rect's by more than 0.001,
			// the model is rendered again into the image, so a resized panel keeps a correct
			// preview.
			if (BuildingRendererHelper.AspectRatio != 0 && _bld != null && Image != null)
			{
				var size = Image.rectTransform.GetSize();
				var asp = size.x / size.y;
				if (Math.Abs(BuildingRendererHelper.AspectRatio - asp) > 0.001f)
					BuildingRendererHelper.ShowModelInfo(_bld.Description, _displayLevel, Image);
			}

			// Skips the refresh within one second of the last SetBasicInfo and for building types
			// other than mine, camp and producer.
			if (!NeedUpdate() || DateTime.UtcNow - _lastUpd <= TimeSpan.FromSeconds(1))
				return;

			UpdateInfo(true);
		}

		bool NeedUpdate()
		{
			return _bld is MineBuilding || _bld is CampBuilding || _bld is ProducerBuilding;
		}

		/// <summary>
		/// With onlyBars false, lists and parameter blocks are also built. In view mode next equals
		/// level, so each bar's next delta is zero. Only the first matching level type is handled.
		/// </summary>
		void UpdateInfo(bool onlyBars)
		{
			var level = _bld.LevelDescription;
			var next = _withUpg ? _bld.NextLevelDescription : level;
			var max = _bld.MaxLevelDescription;
			// Every non-trap level gets an HP bar in slot 0. The ship branch then replaces it with
			// the hold bar, and a level-0 clan bunker replaces it with a zero HP bar.
			if (level is TrapLevel == false)
				SetBar(0, Share.PrefabLinks.HPIcon, "BuildingInfo.Bar.HP".Lang(), _withUpg, level.HitPoints,
					next.HitPoints, max.HitPoints, level.HitPoints, HpLabelMultiplier);

			if (level is CampLevel)
			{
				// Camp capacity is city-wide. val is the city's total unit capacity, next adds
				// this camp's gain, and max is the max camp capacity times the number of camps
				// allowed at max HQ. For example, city capacity 40 with the camp going from 20 to
				// 25 gives next 45, a +5 delta.
				SetBar(1, Share.PrefabLinks.UnitsIcon, "BuildingInfo.Bar.Capacity".Lang(), _withUpg,
					_city.Buildings.WeaponCapacity(WeaponType.Unit),
					_city.Buildings.WeaponCapacity(WeaponType.Unit) +
					((CampLevel)next).Capacity - ((CampLevel)level).Capacity,
					((CampLevel)max).Capacity * _bld.Description.AvailableCount(Share.ConfigCity.Building[SpecialBuilding.Hq].MaxLevel),
					_city.Weapons.ProducedWeight(WeaponType.Unit));
				
				// The unit list only appears when viewing, not upgrading. Later weapon changes
				// rebuild it only while the panel is active and the building is still a camp.
				if (_withUpg == false && !onlyBars)
				{
					if (!_unitsChangeListening)
					{
						_unitsChangeListening = true;
						_city.Weapons.Changed += () =>
						{
							if (!gameObject.activeInHierarchy || !(_bld.LevelDescription is CampLevel) || _upgradeOk != null)
								return;
							ShowUnits(_city);
						};
					}
					ShowUnits(_city);
				}
			}
			else if (level is ShipLevel)
			{
				var ship = (ShipLevel)level;
				SetBar(1, Share.PrefabLinks.UnitsIcon, "BuildingInfo.Bar.Army".Lang(), _withUpg,
					ship.Room, ((ShipLevel)next).Room, ((ShipLevel)max).Room,
					Share.User.Pve.Map.Ship.UnitsWeight);
				
				SetBar(2, Share.PrefabLinks.UnitsIcon, "BuildingInfo.Bar.ClanArmy".Lang(), _withUpg,
					ship.ClanRoom, ((ShipLevel)next).ClanRoom, ((ShipLevel)max).ClanRoom,
					Share.User.Pve.Map.Ship.ClanUnitsWeight);
				
				SetBar(0, Share.PrefabLinks.HoldIcon, "BuildingInfo.Bar.Hold".Lang(), _withUpg,
					ship.Hold, ((ShipLevel)next).Hold, ((ShipLevel)max).Hold, Share.User.Pve.Map.Ship.Hold.Total);
			}
			else if (level is MineLevel)
			{
				var mine = (MineLevel)level;
				var res = mine.ProductionResource;
				
				SetBar(1, IconMine(res), LangMine(res).Lang(), _withUpg, mine.Production,
					((MineLevel)next).Production, ((MineLevel)max).Production, mine.Production);
				
				// Stored amount reads as 0 when the building has no parent or is under
				// construction.
				SetBar(2, IconStore(res), LangStore(res).Lang(), _withUpg, mine.Capacity,
					((MineLevel)next).Capacity, ((MineLevel)max).Capacity,
						_bld.Parent == null || _bld.UnderConstruction
							? 0
							: ((MineBuilding)_bld).ResourceAvailable());

			}
			else if (level is ProducerLevel)
			{
				var producer = (ProducerLevel)level;

				SetBar(1, IconQueue(producer.ProduceType),
					"BuildingInfo.Bar.Queue".Lang(), _withUpg, producer.QueueLength,
					((ProducerLevel)next).QueueLength, ((ProducerLevel)max).QueueLength,
						((ProducerBuilding)_bld).QueueUsed);
				
				// Spell capacity mirrors the camp logic, using queue length as the per-building
				// capacity.
				if (producer.ProduceType == WeaponType.Spell)
					SetBar(2, Share.PrefabLinks.SpellsIcon,
						"BuildingInfo.Bar.Capacity".Lang(), _withUpg,
						_city.Buildings.WeaponCapacity(WeaponType.Spell),
						_city.Buildings.WeaponCapacity(WeaponType.Spell) +
						((ProducerLevel)next).QueueLength - ((ProducerLevel)level).QueueLength,
						((ProducerLevel)max).QueueLength * _bld.Description.AvailableCount(Share.ConfigCity.Building[SpecialBuilding.Hq].MaxLevel),
						_city.Weapons.ProducedWeight(WeaponType.Spell));
				
				// In upgrade mode, lists weapons that this building unlocks at the next level.
				if (_withUpg && !onlyBars)
					ShowNewProduction(producer.ProduceType);
			}
			else if (level is StorageLevel)
			{
				var storage = (StorageLevel)level;
				var caps = storage.Capacities;
				// Only resources with positive capacity get bars, and skip numbers them from slot
				// 1 with no gaps. Capacities [gold 0, steam 1000] puts steam in slot 1. The next
				// and max values are read at the same index r.
				var skip = 0;
				
				for (var r = 0; r < caps.Length; r++)
				{
					var res = caps[r].Resource;
					var cap = caps[r].Capacity;
					if (cap <= 0)
						continue;

					SetBar(++skip, IconStore(res), LangStore(res).Lang(), _withUpg, cap,
						((StorageLevel)next).Capacities[r].Capacity, ((StorageLevel)max).Capacities[r].Capacity,
						((StorageBuilding)_bld).ResourceAmount(res));
				}

				// An HQ upgrade also lists newly available buildings and replaces the description
				// with the upgrade warning.
				if (onlyBars || _bld.Description.SpecialType != SpecialBuilding.Hq || !_withUpg)
					return;

				ShowNewBuildings();
				Description.text = "BuildingInfo.WarningUpgradeHQ".Lang(_bld.Level);
			}
			else if (level is ClanBunkerLevel)
			{
				// A ruined bunker (level 0) has 0 capacity, and its next capacity is also 0 unless
				// in upgrade mode.
				var cap = _bld.Level == 0 ? 0 : ((ClanBunkerLevel)level).UnitCapacity;
				var next2 = _bld.Level == 0 && !_withUpg ? 0 : ((ClanBunkerLevel)next).UnitCapacity;

				if (_bld.Level == 0)
					SetBar(0, Share.PrefabLinks.HPIcon, "BuildingInfo.Bar.HP".Lang(), _withUpg, 0,
						_withUpg ? level.HitPoints : 0, max.HitPoints, 0, HpLabelMultiplier);

				SetBar(1, IconQueue(WeaponType.Unit), "BuildingInfo.Bar.Capacity".Lang(), _withUpg, cap, next2,
					((ClanBunkerLevel)max).UnitCapacity, _city.Weapons.ClanUnits.Weight);
			}
			else if (level is TowerLevel)
			{
				var shooter = ((TowerLevel)level).ShooterDesc;
				var shooterN = ((TowerLevel)next).ShooterDesc;
				var shooterM = ((TowerLevel)max).ShooterDesc;
				// Tower and trap bars always pass withMax true, so they show a bar against the max
				// level even when only viewing.
				SetBar(1, Share.PrefabLinks.DamageIcon, "BuildingInfo.Bar.Dps".Lang(),
					true, shooter.Dps, shooterN.Dps, shooterM.Dps, shooter.Dps, HpLabelMultiplier);
				if (!onlyBars)
					ShowTowerParameters((TowerLevel)level);
			}
			else if (level is TrapLevel)
			{
				var shooter = ((TrapLevel)level).ShooterDesc;
				var shooterN = ((TrapLevel)next).ShooterDesc;
				var shooterM = ((TrapLevel)max).ShooterDesc;
				SetBar(0, Share.PrefabLinks.DamageIcon, "BuildingInfo.Bar.Damage".Lang(),
					true, shooter.Damage, shooterN.Damage, shooterM.Damage, shooter.Damage,
					HpLabelMultiplier);
				// Splash range is converted to an integer count of tenths, and mul10 is passed so
				// the bar can account for it.
				SetBar(1, Share.PrefabLinks.DamageRangeIcon, "BuildingInfo.Bar.DamageRange".Lang(),
					true, (((TrapLevel)level).ShooterDesc.ModelSplashRange * 10).IntValue,
					(((TrapLevel)next).ShooterDesc.ModelSplashRange * 10).IntValue,
					(((TrapLevel)max).ShooterDesc.ModelSplashRange * 10).IntValue,
					(((TrapLevel)level).ShooterDesc.ModelSplashRange * 10).IntValue, 1, true);
				SetBar(2, Share.PrefabLinks.GoldMineIcon, "BuildingInfo.Bar.RechargeCost".Lang(),
					true, ((TrapLevel)level).ReloadCost.Value, ((TrapLevel)next).ReloadCost.Value,
					((TrapLevel)max).ReloadCost.Value, ((TrapLevel)level).ReloadCost.Value);
				if (!onlyBars)
					ShowTrapParameters((TrapLevel)level);
			}
		}

		/// <summary>
		/// Reset runs first so previous list items return to the pool. _displayLevel must be set
		/// before ShowModelInfo, and UpdateInfo runs last because it reads all the stored fields.
		/// </summary>
		void SetBasicInfo(Building bld, City city, bool withUpg)
		{
			Reset();

			_lastUpd = DateTime.UtcNow;
			_bld = bld;
			_city = city;
			_withUpg = withUpg;
			_displayLevel = withUpg ? _bld.Level + 1 : _bld.Level;

			BuildingRendererHelper.ShowModelInfo(_bld.Description, _displayLevel, Image);
			UpdateInfo(false);
		}

		void ShowUnits(City city)
		{
			ListHeader.text = "BuildingInfo.ListHeader.Units".Lang();
			ListHeader.transform.parent.gameObject.SetActive(true);
		
			// Clears pooled children before refilling, so repeated Weapons.Changed calls do not
			// stack duplicate panels.
			Share.Pools.UiPool.AllChildrenToPool(ScrollArea.content.transform, true, true);
			ScrollArea.content.GetComponent<HorizontalLayoutWithAspect>().aspect = 0.8f;
			
			foreach (var wp in city.Weapons[WeaponType.Unit])
			{
				var u = city.Config.Unit[wp.DescriptionId];
				var c = wp.Count;
				var l = city.Research.UnitLevel(u);
				// Each panel shows the unit type, its research level and its count.
				var sc = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitPanelWithHeaderPrefab, 3)
					.GetComponent<WeaponPanelScript>().Set(u.Type, u.Id, l, true).SetCount(c, true).SetCountOnCenter();
				sc.transform.SetParent(ScrollArea.content.transform, false);
			}
			ScrollTo0();
		}

		/// <summary>
		/// StartCoroutine requires an active GameObject, so the reset is skipped while the panel or
		/// the scroll area is hidden.
		/// </summary>
		void ScrollTo0()
		{
			if (!gameObject.activeInHierarchy || !ScrollArea.gameObject.activeInHierarchy)
				return;
			StartCoroutine(DoScrollTo0());
		}

		/// <summary>
		/// Waits one frame so the layout has placed the new children before the scroll position is
		/// reset.
		/// </summary>
		IEnumerator DoScrollTo0()
		{
			yield return null;
			ScrollArea.horizontalNormalizedPosition = 0;
		}

		/// <summary>
		/// Resets the scroll position whenever the panel is shown again.
		/// </summary>
		public void OnEnable()
		{
			if (ScrollArea.gameObject.activeInHierarchy)
				StartCoroutine(DoScrollTo0());
		}

		/// <summary>
		/// For each building type, first means it first unlocks at the next HQ level and none is
		/// built. Otherwise am = allowed at next HQ − max(allowed now, built). With 2 allowed now,
		/// 3 next and 2 built, am = 1. Types with nothing new, or without a shop sprite, are
		/// skipped.
		/// </summary>
		void ShowNewBuildings()
		{
			ListHeader.text = "BuildingInfo.ListHeader.HQ".Lang();
			ListHeader.transform.parent.gameObject.SetActive(true);

			var hqLvl = BuildingsUtils.HqLevel(Share.City.Buildings);
			var bldsD = Share.ConfigCity.Building.Descriptions;
			ScrollArea.content.GetComponent<HorizontalLayoutWithAspect>().aspect = 1;
			for (var bIt = 0; bIt < bldsD.Length; bIt++)
			{
				var am = 0;
				var cnt = Share.City.Buildings.CountOfDescription(bldsD[bIt]);
				var first = bldsD[bIt].MinHqLevel() == (hqLvl + 1) && cnt == 0;
				if (first == false)
					am = bldsD[bIt].AvailableCount(hqLvl + 1) - Math.Max(bldsD[bIt].AvailableCount(hqLvl), cnt);

				if (!first && am <= 0)
					continue;

				var spr = Share.PrefabLinks.Buildings.GetShopSprite(bldsD[bIt].Name);

				if (spr == null)
					continue;

				var uiObj = PoolUtils.GetFromUiPool(Share.PrefabLinks.BuildingIconPanelPrefab, 3);
				var bIcon = uiObj.GetComponent<BuildingIconScript>();
				bIcon.Set(bldsD[bIt], am, first).transform.SetParent(ScrollArea.content.transform, false);
				bIcon.Icon.overrideSprite = spr;
			}

			ScrollTo0();
		}

		/// <summary>
		/// The header and scroll reset only appear when at least one weapon's producer is this
		/// building with ProducerLevel equal to the next level.
		/// </summary>
		void ShowNewProduction(WeaponType weaponType)
		{
			var hasNew = false;
			var lst = weaponType == WeaponType.Unit
				? Share.ConfigCity.Unit.Descriptions.Cast<IWeaponDescription>()
				: Share.ConfigCity.Spell.Descriptions;
			ScrollArea.content.GetComponent<HorizontalLayoutWithAspect>().aspect = 1;
			foreach (var it in lst)
			{
				if (it.Producer == _bld.DescriptionId && it.ProducerLevel == _bld.Level + 1)
				{
					var uiObj = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitProductionPanelPrefab, 3);
					hasNew = true;

					uiObj.GetComponent<WeaponPanelScript>().Set(it.Type, it.Id, 1)
						.transform.SetParent(ScrollArea.content.transform, false);
				}
			}

			if (!hasNew)
				return;

			ListHeader.text = "BuildingInfo.ListHeader.Production".Lang();
			ListHeader.transform.parent.gameObject.SetActive(true);
			ScrollTo0();
		}

		/// <summary>
		/// Gold has its own icon, and every other resource maps to the steam variant; the same rule
		/// holds for the three helpers below.
		/// </summary>
		Sprite IconStore(ResourceId res)
		{
			switch (res)
			{
				case ResourceId.Gold:
					return Share.PrefabLinks.GoldStoreIcon;
				default:
					return Share.PrefabLinks.SteamStoreIcon;
			}
		}

		Sprite IconMine(ResourceId res)
		{
			switch (res)
			{
				case ResourceId.Gold:
					return Share.PrefabLinks.GoldMineIcon;
				default:
					return Share.PrefabLinks.SteamMineIcon;
			}
		}

		Sprite IconQueue(WeaponType weapon)
		{
			switch (weapon)
			{
				case WeaponType.Spell:
					return Share.PrefabLinks.SpellsQueueIcon;
				default:
					return Share.PrefabLinks.UnitsQueueIcon;
			}
		}

		string LangStore(ResourceId res)
		{
			switch (res)
			{
				case ResourceId.Gold:
					return "BuildingInfo.Bar.GoldStore";
				default:
					return "BuildingInfo.Bar.SteamStore";
			}
		}

		string LangMine(ResourceId res)
		{
			switch (res)
			{
				case ResourceId.Gold:
					return "BuildingInfo.Bar.GoldMine";
				default:
					return "BuildingInfo.Bar.SteamMine";
			}
		}

		/// <summary>
		/// next is first turned into a delta from val, then every value is scaled and truncated by
		/// mul. With withMax, the bar spans 0..max, showing val plus the delta. Otherwise it spans
		/// 0..val showing current, with no delta. HP val 450, next 500, max 800, mul 0.1 gives max
		/// 80, val 45, delta 5.
		/// </summary>
		void SetBar(int ind, Sprite icon, string txt, bool withMax, int val, int next, int max,
			int current, float mul = 1, bool mul10 = false)
		{
			next -= val;

			if (mul != 1)
			{
				max = (int)(max * mul);
				val = (int)(val * mul);
				next = (int)(next * mul);
				current = (int)(current * mul);
			}

			if (withMax)
				Bars[ind].Set(icon, txt, 0, max, val, next, mul10);
			else
				Bars[ind].Set(icon, txt, 0, val, current, 0, mul10);

			Bars[ind].gameObject.SetActive(true);
		}

		void ShowTowerParameters(TowerLevel tower)
		{
			var shooter = tower.ShooterDesc;
			// A positive minimum range becomes a prefix: MinRange 3 with Range 10 shows "3-10".
			var prefix = tower.MinRange > 0 ? string.Format("{0}-", tower.MinRange) : string.Empty;

			Range.transform.parent.gameObject.SetActive(true);
			TrapRange.transform.parent.gameObject.SetActive(false);

			Range.text = "WeaponInfo.Distance.Value".Lang(string.Format("{0}{1}", prefix, tower.Range));
			DamageType.text = shooter.Targeting
				? "WeaponInfo.DamageType.Single".Lang()
				: "WeaponInfo.DamageType.Splash".Lang();

			// Any DamageBits value other than exactly Ground or Air, including combined flags,
			// shows "Both".
			switch (shooter.DamageBits)
			{
				case DamageBits.Ground:
					Targets.text = "WeaponInfo.Targets.Ground".Lang();
					break;
				case DamageBits.Air:
					Targets.text = "WeaponInfo.Targets.Air".Lang();
					break;
				default:
					Targets.text = "WeaponInfo.Targets.Both".Lang();
					break;
			}

			Favorite.transform.parent.gameObject.SetActive(true);
			Favorite.text = "WeaponInfo.Favorite.Any".Lang();

			Parameters.SetActive(true);
		}

		void ShowTrapParameters(TrapLevel trap)
		{
			var shooter = trap.ShooterDesc;

			TrapRange.transform.parent.gameObject.SetActive(true);
			Range.transform.parent.gameObject.SetActive(false);

			// Activation range is rounded to one decimal, and "0.#" drops a trailing zero: 2.0
			// shows "2" and 2.46 shows "2.5".
			TrapRange.text = "WeaponInfo.Distance.Value"
				.Lang(string.Format("{0}", Math.Round(trap.ActivationRange.ToFloat(), 1).ToString("0.#")));
			DamageType.text = shooter.Targeting
				? "WeaponInfo.DamageType.Single".Lang()
				: "WeaponInfo.DamageType.Splash".Lang();

			switch (shooter.DamageBits)
			{
				case DamageBits.Ground:
					Targets.text = "WeaponInfo.Targets.Ground".Lang();
					break;
				case DamageBits.Air:
					Targets.text = "WeaponInfo.Targets.Air".Lang();
					break;
				default:
					Targets.text = "WeaponInfo.Targets.Both".Lang();
					break;
			}

			Favorite.transform.parent.gameObject.SetActive(false);

			Parameters.SetActive(true);
		}
		
		/// <summary>
		/// Hides the upgrade block, parameters, list header and all bars, returns list items to the
		/// pool and clears the description and scroll position, so each fill starts from a blank
		/// panel.
		/// </summary>
		void Reset()
		{
			_upgradeOk = null;

			UpgradeBlock.SetActive(false);
			UpgradeNeedTime.transform.parent.gameObject.SetActive(false);
			
			Parameters.SetActive(false);
			Description.text = string.Empty;
			ListHeader.transform.parent.gameObject.SetActive(false);
			Share.Pools.UiPool.AllChildrenToPool(ScrollArea.content.transform, true, true);
			ScrollArea.normalizedPosition = Vector2.zero;
			for (var i = 0; i < Bars.Length; i++)
				Bars[i].gameObject.SetActive(false);
		}
	}
}
