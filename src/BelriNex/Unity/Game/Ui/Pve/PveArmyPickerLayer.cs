/*
 * Lets the player load units from the city onto the PvE ship, with regular units and clan units
 * kept in separate ship sections, each with its own capacity. Holding a base panel moves units
 * into the pending maps, and holding a ship panel takes pending units back. Nothing is sent until
 * OnOk passes all pending moves to LoadUnits in one call. Units already aboard are removed through
 * SinkUnits right after a confirmation dialog. Every change reruns the Prepare methods, which
 * rebuild pooled panels by index from the lists and maps, so panel order must keep matching list
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveArmyPickerLayer : UiLayerWithFrame
	{
		/// <summary>
		/// Most distinct unit ids the regular ship section may list; once full, a base unit whose
		/// id is not aboard is blocked.
		/// </summary>
		public const int MaxShipSlots = 4;
		/// <summary>
		/// Same limit for the clan section, where a distinct entry is an id and level pair.
		/// </summary>
		public const int MaxClanSlots = 2;

		public GameObject BaseArmyTip;
		public GameObject Title;
		public GameObject RedTitle;
		public Transform ShipArmyContent;
		public Transform ShipClanArmyContent;
		public Transform BaseArmyContent;
		public TextMeshProUGUI UnitsCountText;
		public TextMeshProUGUI UnitsPowerText;
		public TextMeshProUGUI BaseUnits;
		public TextMeshProUGUI ShipUnits;
		public TextMeshProUGUI ClanUnits;

		/// <summary>
		/// Weight of the pending regular moves, kept in step with _moved using the config weight
		/// per unit.
		/// </summary>
		private int _movedWeight;
		private int _movedWeightClan;
		/// <summary>
		/// Set when a ship panel turns into a remove button while its button is still held, so the
		/// click that ends that hold is swallowed by OnRemove or OnRemoveClan instead of opening
		/// the dialog.
		/// </summary>
		private bool _skipRemove;
		private System.Action _onOk;

		/// <summary>
		/// Pending regular moves, unit id to count. Regular units are loaded at the city's
		/// researched level, so the id alone is the key.
		/// </summary>
		private readonly Dictionary<int, int> _moved = new Dictionary<int, int>();
		/// <summary>
		/// Pending clan moves keyed by id + level * 100: id 7 at level 3 gives 307. OnOk decodes
		/// this with % 100 and / 100, which works only while ids stay below 100.
		/// </summary>
		private readonly Dictionary<int, int> _movedClan = new Dictionary<int, int>();
		/// <summary>
		/// The ship lists can hold entries with Count 0 for types that have only pending units.
		/// </summary>
		private readonly List<Weapon> _shipUnits = new List<Weapon>();
		private readonly List<Weapon> _shipClanUnits = new List<Weapon>();
		private readonly List<Weapon> _clanUnits = new List<Weapon>();

		public void OnOk()
		{
			// Total unit weight the city holds, used here only for the analytics event.
			int totalProduced = Share.City.Weapons.ProducedWeight(WeaponType.Unit) + Share.City.Weapons.ClanUnits.Weight;
			if (_movedWeight > 0 || _movedWeightClan > 0)
			{
				List<Weapon> basePut = new List<Weapon>();

				// Regular units are loaded at the level the city has researched for that id.
				foreach (int key in _moved.Keys)
				{
					if (_moved[key] > 0)
						basePut.Add(new Weapon(WeaponType.Unit, key, Share.City.Research.UnitLevel(key), _moved[key]));
				}

				List<Weapon> shipPut = new List<Weapon>();
				// Clan keys are split back into id (key % 100) and level (key / 100).
				foreach (int key in _movedClan.Keys)
				{
					if (_movedClan[key] > 0)
						shipPut.Add(new Weapon(WeaponType.Unit, key % 100, key / 100, _movedClan[key]));
				}
				Share.Client.Pve.LoadUnits(basePut.ToArray(), shipPut.ToArray(), true);
			}

            FlurryUtils.ArmyPickupClose(_movedWeight + _movedWeightClan, totalProduced, "ok");

			Scene.Close();
            // The callback runs only when something was actually loaded, and only after the scene
            // has closed.
            if (_onOk != null)
            {
                if (_movedWeight > 0 || _movedWeightClan > 0)
                {
                    _onOk();
                }
            }
		}

        /// <summary>
        /// Refreshes the cached clan list, then rebuilds the base panels; ship panels and texts are
        /// left as they are.
        /// </summary>
        private void BaseUnitsChanged()
        {
            _clanUnits.Clear();
            _clanUnits.AddRange(Share.User.City.Weapons.ClanUnits.ToArray());
            PrepareBaseUnits();
        }

        private void BaseUnitsResearched(WeaponType type, int id, int lvl)
        {
            PrepareBaseUnits();
        }

        private int MaxShipArmy()
        {
			return PveScene.GetMyShipConfig().Room;
        }

		private int MaxShipClanArmy()
		{
			return PveScene.GetMyShipConfig().ClanRoom;
		}

		/// <summary>
		/// The handlers added here are removed in OnExitSceneStack. The ship lists are copied and
		/// all pending moves cleared, so each opening starts from what the ship holds.
		/// </summary>
		protected override void OnEnterSceneStack()
		{
			base.OnEnterSceneStack();

			Share.User.City.Weapons.Changed += BaseUnitsChanged;
			Share.User.City.Research.Researched += BaseUnitsResearched;

			_shipUnits.Clear();
			_shipUnits.AddRange(Share.User.Pve.Map.Ship.Units);

			_shipClanUnits.Clear();
			_shipClanUnits.AddRange(Share.User.Pve.Map.Ship.ClanUnits);

			_clanUnits.Clear();
			_clanUnits.AddRange(Share.User.City.Weapons.ClanUnits.ToArray());

			_moved.Clear();
			_movedClan.Clear();
			_movedWeightClan = 0;
			_movedWeight = 0;

			// Ship panels must exist before PrepareTexts, which reads their counts by index.
			PrepareShipClanUnits();
			PrepareShipUnits();
			PrepareBaseUnits();
			PrepareTexts();

            // The title depends only on units already aboard, not on pending moves.
            bool hasShipArmy = Share.User.Pve.Map.Ship.Units.Count > 0 || Share.User.Pve.Map.Ship.ClanUnits.Count > 0;
            Title.SetActive(hasShipArmy);
            RedTitle.SetActive(!hasShipArmy);
            Header.SetClose(OnClose);
		}

		/// <summary>
		/// Logs the same analytics event as OnOk, but LoadUnits is never called, so pending moves
		/// are dropped.
		/// </summary>
		void OnClose()
		{
			int totalProduced = Share.City.Weapons.ProducedWeight(WeaponType.Unit) + Share.City.Weapons.ClanUnits.Weight;
            FlurryUtils.ArmyPickupClose(_movedWeight + _movedWeightClan, totalProduced, "close");
			Scene.Close();
		}

		protected override void OnExitSceneStack()
		{
			base.OnExitSceneStack();

			// Without this, the handlers would keep rebuilding panels on a layer that has left the
			// stack.
			Share.User.City.Weapons.Changed -= BaseUnitsChanged;
			Share.User.City.Research.Researched -= BaseUnitsResearched;

			// Panels go back to the pool, so the next opening builds its panels from empty
			// content.
			Share.Pools.UiPool.AllChildrenToPool(BaseArmyContent, true, false);
			Share.Pools.UiPool.AllChildrenToPool(ShipArmyContent, true, false);
			Share.Pools.UiPool.AllChildrenToPool(ShipClanArmyContent, true, false);
		}

		/// <summary>
		/// Power adds, for each ship panel, the unit's PvePower at that entry's level times the
		/// panel count, and that count includes pending moves. Panels are looked up at the same
		/// index as the list entries.
		/// </summary>
		private void PrepareTexts()
		{
            FInt shipPower = 0;
            int panelIndex = 0;
            foreach (Weapon w in _shipUnits)
            {
                WeaponPanelScript panel = WeaponPanelScript.Panel(ShipArmyContent, panelIndex++);
                shipPower += Share.ConfigCity.Unit[panel.DescriptionId].Level(w.Level).PvePower * panel.GetCount();
            }

            panelIndex = 0;
            foreach (Weapon w in _shipClanUnits)
            {
                WeaponPanelScript panel = WeaponPanelScript.Panel(ShipClanArmyContent, panelIndex++);
                shipPower += Share.ConfigCity.Unit[panel.DescriptionId].Level(w.Level).PvePower * panel.GetCount();
            }

            // Loaded plus pending weight over both capacities: ship 10 + pending 5 and clan 0,
            // with rooms 20 and 10, gives 15/30.
            UnitsCountText.text = string.Format("{0}/{1}", _movedWeight + Share.User.Pve.Map.Ship.UnitsWeight + _movedWeightClan + Share.User.Pve.Map.Ship.ClanUnitsWeight, MaxShipArmy() + MaxShipClanArmy());
			BaseUnits.text = LangUtils.Lang("PvePicker.BaseArmy");
			ShipUnits.text = LangUtils.Lang("PvePicker.ShipArmy", _movedWeight + Share.User.Pve.Map.Ship.UnitsWeight, MaxShipArmy());
			ClanUnits.text = LangUtils.Lang("PvePicker.ShipClanArmy", _movedWeightClan + Share.User.Pve.Map.Ship.ClanUnitsWeight, MaxShipClanArmy());

			UnitsPowerText.text = shipPower.IntValue.ToString();
		}

		/// <summary>
		/// Syncs the panels under content with units by index. A panel whose type has pending moves
		/// gets a minus and a press-and-hold that takes units back; any other panel gets a remove
		/// button for units already aboard.
		/// </summary>
		private void PrepareUpperPanel(List<Weapon> units, Transform content, Dictionary<int, int> moved, Action<int, int, int> hold, Action<int, int> release, Action<int> remove, bool clan)
		{
			int panelIndex = 0;
			foreach (Weapon w in units)
			{
				// Preparing ship units
				WeaponPanelScript panel = WeaponPanelScript.Panel(content, panelIndex);
				// Pooled panels are reused, and the weapon is reapplied only when the id or level
				// differs.
				if (panel.DescriptionId != w.DescriptionId || panel.GetLevel() != w.Level)
					panel.SetFromWeapon(w);
				int count = Count(content, panelIndex);
				panel.SetCount(count, true).SetIndex(panelIndex);
                panel.SetClan(clan);

				// Clan keys carry the level and regular keys do not, matching how _moved and
				// _movedClan are filled.
				if (moved.GetOrDefault(w.DescriptionId + (clan ? w.Level * 100 : 0)) > 0)
				{
					panel.EnableMinus();
					panel.DisableRemove();
					if (!panel.ThisButton.PressAndHold)
					{
						// Skipped when a hold is already attached, so a rebuild in the middle of a
						// hold leaves it running.
						panel.EnablePressAndHold(hold, release, TimeSpan.Zero);
					}
				}
				else
				{
					panel.DisableMinus();
					panel.EnableRemove();
					panel.EnableButton(remove);
					// If the button is still down when the panel becomes a remove button, the
					// coming click must not count as a remove.
					_skipRemove |= panel.ThisButton.Pressed();
				}
				panelIndex++;
			}

			// Clearing unused panels
			while (panelIndex < content.childCount)
			{
				// Each ReturnToPool must take the last child out of content, since only that
				// lowers childCount and ends the loop.
				Share.Pools.UiPool.ReturnToPool(content.GetChild(content.childCount - 1).gameObject);
			}
		}

		private void PrepareShipUnits()
		{
			PrepareUpperPanel(_shipUnits, ShipArmyContent, _moved, HoldShip, ReleaseShip, OnRemove, false);
		}

		private void PrepareShipClanUnits()
		{
			PrepareUpperPanel(_shipClanUnits, ShipClanArmyContent, _movedClan, HoldShipClan, ReleaseShipClan, OnRemoveClan, true);
		}

		/// <summary>
		/// One click is swallowed while _skipRemove is set; otherwise removal needs confirmation
		/// first.
		/// </summary>
		private void OnRemove(int index)
		{
			if (_skipRemove)
			{
				_skipRemove = false;
				return;
			}
			MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("PvePicker.RemoveArmy"), delegate
			{
				RemoveConfirmed(index);
			});
		}

		/// <summary>
		/// The panel is read before RemoveAt, and its level and count go to SinkUnits. Remove is
		/// offered only when nothing is pending, so that count is just what is aboard. The index is
		/// the one captured when the dialog opened.
		/// </summary>
		private void RemoveConfirmed(int index)
		{
			WeaponPanelScript u = WeaponPanelScript.Panel(ShipArmyContent, index);
			_shipUnits.RemoveAt(index);
			Share.Client.Pve.SinkUnits(Share.ConfigCity.Unit[u.DescriptionId], u.GetLevel(), u.GetCount(), false, true);
			PrepareShipUnits();
			PrepareBaseUnits();
			PrepareTexts();
		}

		private void OnRemoveClan(int index)
		{
			if (_skipRemove)
			{
				_skipRemove = false;
				return;
			}
			MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("PvePicker.RemoveArmy"), delegate
			{
				RemoveConfirmedClan(index);
			});
		}

		private void RemoveConfirmedClan(int index)
		{
			WeaponPanelScript u = WeaponPanelScript.Panel(ShipClanArmyContent, index);
			_shipClanUnits.RemoveAt(index);
			Share.Client.Pve.SinkUnits(Share.ConfigCity.Unit[u.DescriptionId], u.GetLevel(), u.GetCount(), true, true);
			PrepareShipClanUnits();
			PrepareBaseUnits();
			PrepareTexts();
		}

		/// <summary>
		/// Produced units take panel indices 0 to n-1 and clan units follow, the same order Count
		/// uses to map an index back: with 3 produced types, _clanUnits[1] sits at index 4.
		/// </summary>
		private void PrepareBaseUnits()
		{
			var baseUnits = Share.User.City.Weapons[WeaponType.Unit];
			int panelIndex = 0;
			foreach (ProducedWeapon w in baseUnits)
			{
				AddToBase(new Weapon(WeaponType.Unit, w.DescriptionId, Share.User.City.Research.LearnedLevel(WeaponType.Unit, w.DescriptionId), w.Count), panelIndex++, false);
			}

			foreach (var weapon in _clanUnits)
			{
				AddToBase(weapon, panelIndex++, true);
			}

			// The tip shows only when there are no base panels at all.
			BaseArmyTip.SetActive(BaseArmyContent.childCount == 0);
		}
        	
		/// <summary>
		/// Fills one base panel and decides whether it may still send units to the ship.
		/// </summary>
		private WeaponPanelScript AddToBase(Weapon w, int index, bool clan)
		{
			// Preparing base units
			PveShip ship = Share.User.Pve.Map.Ship;
			var baseUnits = Share.User.City.Weapons[WeaponType.Unit];

			WeaponPanelScript panel = WeaponPanelScript.Panel(BaseArmyContent, index);
			if (panel.DescriptionId != w.DescriptionId || panel.GetLevel() != w.Level)
				panel.SetFromWeapon(w);
            panel.SetClan(clan);
			panel.SetCount(Count(BaseArmyContent, index), true).SetIndex(index);
            
			// Checks
			bool maxArmy = false;
			if (clan)
			{
				// Blocked when one more unit would go over capacity: clan weight 14, pending 4 and
				// unit weight 3 give 21, which is over a room of 20, so the panel goes inactive.
				maxArmy |= ship.ClanUnitsWeight + _movedWeightClan + Share.ConfigCity.Unit[w.DescriptionId].Weight > MaxShipClanArmy();
				// A full slot list blocks only unit types and levels that are not already on the ship.
				maxArmy |= _shipClanUnits.Count >= MaxClanSlots && _shipClanUnits.All(v => v.DescriptionId != w.DescriptionId || v.Level != w.Level);
			}
			else
			{
				maxArmy |= ship.UnitsWeight + _movedWeight + Share.ConfigCity.Unit[w.DescriptionId].Weight > MaxShipArmy();
				// Regular slots are matched by id only, so a type already aboard stays allowed at
				// any level.
				maxArmy |= _shipUnits.Count >= MaxShipSlots && _shipUnits.All(v => v.DescriptionId != w.DescriptionId);
			}
			// Also inactive once every unit of this kind is pending.
			maxArmy |= panel.GetCount() == 0;
			if (maxArmy)
			{
				panel.SetState(WeaponPanelState.Inactive);
				panel.DisablePressAndHold();
				return panel;
			}

			// Inactive panels lost their press-and-hold, so it is attached again when they become
			// active.
			if (!panel.ThisButton.PressAndHold)
			{
				panel.SetState(WeaponPanelState.Active);
				// The hold gets a 300 ms TimeSpan when more than six produced types are listed,
				// and zero otherwise.
				panel.EnablePressAndHold(HoldBase, ReleaseBase, baseUnits.Count > 6 ? TimeSpan.FromMilliseconds(300) : TimeSpan.Zero);
			}
			return panel;
		}

		/// <summary>
		/// Gives the count a panel shows: base panels subtract pending moves from what the city
		/// holds, ship panels add them to what is aboard, and any other parent gives 0.
		/// </summary>
		private int Count(Transform parent, int index)
		{
			int count = 0;
			if (parent == BaseArmyContent)
			{
				var producedCount = Share.User.City.Weapons[WeaponType.Unit].Count;
				if (index < producedCount)
				{
					ProducedWeapon baseUnit = Share.User.City.Weapons[WeaponType.Unit][index];
					count = baseUnit.Count - _moved.GetOrDefault(baseUnit.DescriptionId);
				}
				else
				{
					Weapon clan = _clanUnits[index - producedCount];
					count = clan.Count - _movedClan.GetOrDefault(clan.DescriptionId + clan.Level * 100);
				}
			}
			else if (parent == ShipClanArmyContent)
			{
				Weapon clan = _shipClanUnits[index];
				count = clan.Count + _movedClan.GetOrDefault(clan.DescriptionId + clan.Level * 100);
			}
			else if (parent == ShipArmyContent)
			{
				Weapon w = _shipUnits[index];
				count = w.Count + _moved.GetOrDefault(w.DescriptionId);
			}

			return count;
		}

		private void ReleaseBase(int index, int cnt)
		{
		}

		private void ReleaseShip(int index, int cnt)
		{
		}

		private void ReleaseShipClan(int index, int cnt)
		{
		}

		/// <summary>
		/// Moves dif units from the held base panel into the pending maps, clamped to what is left:
		/// with count 5 and dif 8, it moves 5 and forces the button up.
		/// </summary>
		private void HoldBase(int index, int cnt, int dif)
		{
			int count = Count(BaseArmyContent, index);
			if (count == 0)
				return;
			WeaponPanelScript panel = WeaponPanelScript.Panel(BaseArmyContent, index);
			if (dif >= count)
			{
				dif = count;
				panel.ThisButton.ForceRelease();
			}
			int key = panel.DescriptionId;

			if (panel.IsClan())
			{
				// A zero-count ship entry is added for an id and level not yet aboard, so its ship
				// panel shows only the pending units.
				if (_shipClanUnits.All(v => v.DescriptionId != key || v.Level != panel.GetLevel()))
				{
					_shipClanUnits.Add(new Weapon(WeaponType.Unit, key, panel.GetLevel(), 0));
				}
				_movedClan.Increase(key + panel.GetLevel() * 100, dif);
				_movedWeightClan += dif * Share.ConfigCity.WeaponWeight(WeaponType.Unit, key);
				PrepareShipClanUnits();
			}
			else
			{
				// Regular entries are matched by id alone, as in the slot check in AddToBase.
				if (NoUnits(_shipUnits, key))
				{
					_shipUnits.Add(new Weapon(WeaponType.Unit, key, panel.GetLevel(), 0));
				}
				_moved.Increase(key, dif);
				_movedWeight += dif * Share.ConfigCity.WeaponWeight(WeaponType.Unit, key);
				PrepareShipUnits();
			}
			
			PrepareBaseUnits();
			PrepareTexts();
		}

		/// <summary>
		/// True when no entry in u has this id, at any level.
		/// </summary>
		private bool NoUnits(List<Weapon> u, int key)
		{
			for (int i = 0; i < u.Count; i++)
			{
				if (u[i].DescriptionId == key)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Takes dif pending units back from a regular ship panel. count is only the pending part,
		/// so units loaded before the layer opened cannot be taken back here.
		/// </summary>
		private void HoldShip(int index, int cnt, int dif)
		{
			int count = _moved.GetOrDefault(_shipUnits[index].DescriptionId);
			if (count == 0)
				return;
			WeaponPanelScript panel = WeaponPanelScript.Panel(ShipArmyContent, index);
			if (dif >= count)
			{
				// An entry that exists only for pending units disappears once emptied. A loaded
				// entry becomes a remove button while still held, so the next click is skipped.
				dif = count;
				// On remove, you have to press button first
				if (_shipUnits[index].Count == 0)
				{
					_shipUnits.RemoveAt(index);
				}
				else if (panel.ThisButton.Pressed())
				{
					_skipRemove = true;
				}
				panel.ThisButton.ForceRelease();
			}
			int key = panel.DescriptionId;
			_moved.Increase(key, -dif);
			_movedWeight -= dif * Share.ConfigCity.WeaponWeight(WeaponType.Unit, key);
			PrepareShipUnits();
			PrepareBaseUnits();
			PrepareTexts();
		}

		private void HoldShipClan(int index, int cnt, int dif)
		{
			// The key is read from the list before any RemoveAt below can shift it.
			int key = _shipClanUnits[index].DescriptionId + _shipClanUnits[index].Level * 100;
			int count = _movedClan.GetOrDefault(key);
			if (count == 0)
				return;
			WeaponPanelScript panel = WeaponPanelScript.Panel(ShipClanArmyContent, index);
			if (dif >= count)
			{
				// Same rule as HoldShip: a pending-only entry is dropped, and a still-held loaded
				// entry skips its next remove click.
				dif = count;
				// On remove, you have to press button first
				if (_shipClanUnits[index].Count == 0)
				{
					_shipClanUnits.RemoveAt(index);
				}
				else if (panel.ThisButton.Pressed())
				{
					_skipRemove = true;
				}
				panel.ThisButton.ForceRelease();
			}
			_movedClan.Increase(key, -dif);
			_movedWeightClan -= dif * Share.ConfigCity.WeaponWeight(WeaponType.Unit, panel.DescriptionId);
			PrepareShipClanUnits();
			PrepareBaseUnits();
			PrepareTexts();
		}

		/// <summary>
		/// Opens the barracks to produce more units.
		/// </summary>
		public void OnProduce()
		{
			StartPvp.EnterBarracks();
		}

		/// <summary>
		/// Returns this so callers can chain it.
		/// </summary>
		public PveArmyPickerLayer Set(Action onOk)
		{
			_onOk = onOk;
			return this;
		}
	}
}
