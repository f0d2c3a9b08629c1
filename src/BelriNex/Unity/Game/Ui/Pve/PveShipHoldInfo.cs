/*
 * Shows the PvE ship's hold and army in a panel: gold and steam with stacked fill bars, the unit
 * weight against ship room, and the units' power. Update polls shared state at most every 0.3
 * seconds of real time and redraws only when a hash of the hold and the unit stacks changes.
 * ToggleVisibility opens or closes a unit list built from pooled weapon panels, with own units at
 * their researched level followed by clan units, and closes it again if the list comes out empty.
 */
using Common.Nexus;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveShipHoldInfo : MonoBehaviour
	{
		public TextMeshProUGUI ShipGold;
		public TextMeshProUGUI ShipSteam;
		public Image ShipLoadGold;
		public Image ShipLoadSteam;
		public TextMeshProUGUI ShipUnits;
		public Image ShipUnitsBar;
		public TextMeshProUGUI ShipDamage;
		public TextMeshProUGUI Hold;
		public GameObject UnitsList;
		public Transform UnitsListContent;
		/// <summary>
		/// Real-time moment before which Update returns at once; realtimeSinceStartup is not
		/// affected by the time scale.
		/// </summary>
		private float _nextUpdateTime;
		private int _lastHashCode;

		public void Update()
		{
			if (Time.realtimeSinceStartup < _nextUpdateTime)
				return;
			_nextUpdateTime = Time.realtimeSinceStartup + 0.3f;
			var ship = Share.User.Pve.Map.Ship;
			var hold = Share.PveAnimator.Hold;
			var units = Share.PveAnimator.Units;
			var clanUnits = Share.PveAnimator.ClanUnits;
			int unitsWeight = 0;
			int unitsHash = 1;
			// Rolling hash that relies on int overflow wrapping; it only has to change when the
			// display would, so gold and steam are truncated to int first.
			unitsHash = unitsHash*314159 + (int) hold.Gold;
			unitsHash = unitsHash*314159 + (int) hold.Steam;
			if (units != null)
			{
				foreach (var u in units)
				{
					// Total weight is count times the configured weight of each unit kind.
					unitsWeight += u.Count*Share.ConfigCity.WeaponWeight(WeaponType.Unit, u.DescriptionId);
					// Packs one stack into an int: level from bit 24, description id from bit 16,
					// count in the low bits; e.g. level 2, id 5, count 10 gives 0x0205000A. Values
					// wider than those fields overlap neighbouring bits.
					var code = ((u.Level << 24) | (u.DescriptionId << 16) | u.Count);
					unitsHash = unitsHash*314159 + code;
				}
			}
			// Nothing changed since the last draw, so texts and bars keep their values.
			if (unitsHash == _lastHashCode)
				return;
			_lastHashCode = unitsHash;
			ShipGold.text = ((int) hold.Gold).ToStringWithSpaces();
			ShipSteam.text = ((int) hold.Steam).ToStringWithSpaces();
			ShipUnits.text = unitsWeight.ToStringWithSpaces();
			// The bar divides by own plus clan room; e.g. weight 120 over room 100 and clan room
			// 50 fills to 0.8.
			int shipUnitsCapacity = PveScene.GetMyShipConfig().Room + PveScene.GetMyShipConfig().ClanRoom;
			ShipUnitsBar.fillAmount = (float) unitsWeight/shipUnitsCapacity;
			ShipDamage.text = "Pve.UnitsPower".Lang(ship.UnitsPower(0, units, clanUnits).ToStringWithSpaces());

				int capacity = ship.HoldCapacity;
				float loadGold = (float)hold.Gold / capacity;
				// The steam bar is stacked on the gold share: capacity 1000, gold 200 and steam
				// 300 give 0.2 for gold and 0.5 for steam.
				float loadSteam = (float)hold.Steam / capacity + loadGold;
				// Hold load as a percentage of capacity, e.g. (200 + 300) * 100 / 1000 = 50.
				Hold.text = "Pve.Capacity".Lang((hold.Gold + hold.Steam) * 100 / capacity);
				ShipLoadGold.fillAmount = loadGold;
				ShipLoadSteam.fillAmount = loadSteam;
		}

		public void ToggleVisibility()
		{
			bool active = !UnitsList.activeSelf;
			UnitsList.SetActive(active);
			if (active)
			{
				int n = 0;
				foreach (var weapon in Share.User.Pve.Map.Ship.Units)
				{
					// Own units are shown at the level the city has researched, with the count
					// from the ship.
					var researchedWeapon = new Weapon(WeaponType.Unit, weapon.DescriptionId,
						Share.User.City.Research.LearnedLevel(WeaponType.Unit, weapon.DescriptionId), weapon.Count);
					WeaponPanelScript.Panel(UnitsListContent, n++)
						.SetFromWeapon(researchedWeapon).SetClan(false);
				}
				foreach (var weapon in Share.User.Pve.Map.Ship.ClanUnits)
				{
					WeaponPanelScript.Panel(UnitsListContent, n++)
						.SetFromWeapon(weapon).SetClan(true);
				}

				// Panels past the first n are left from a longer earlier list and go back to the
				// pool.
				Share.Pools.UiPool.TailChildrenToPool(UnitsListContent.transform, n, true, false);
				// An empty list is closed right away.
				if (n == 0)
					UnitsList.SetActive(false);
			}
		}
	}
}
