using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Unity.Localization;
using Utils = Common.Nexus.Utils;
using BelriNex.Model.Types;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ArmyOverviewPanel : MonoBehaviour
    {
        public TextMeshProUGUI TroopsCount;
        public Transform Troops;
        public TextMeshProUGUI ClanTroopsCount;
        public Transform ClanTroops;
        public GameObject WaitForRequestTimeoutBlock;
        public GameObject RequestButton;
        public CountDownTimerScript RequestTimeLeft;
        public ResourceAmount RequestCost;
        public TextMeshProUGUI SpellsCount;
        public Transform Spells;
        public TextMeshProUGUI HeroesCount;
        public Transform Heroes;

        public GameObject ConfirmEditButton;
        public Toggle EditArmyToggle;
        public TextMeshProUGUI EditArmyToggleText;
        
        /// <summary>
        /// Pending removals keyed by an encoded index: unit = DescriptionId, spell = DescriptionId
        /// + 10000, clan unit = 20000 + DescriptionId + 100 * Level. For example, a clan unit with
        /// id 7 at level 3 is 20307. Decoding in OnConfirmEditButtonClick assumes ids below 10000,
        /// and clan ids below 100.
        /// </summary>
        private readonly Dictionary<int, int> _removedCounts = new Dictionary<int, int>();
        /// <summary>
        /// Removed weight per group, indexed by key / 10000: 0 troops, 1 spells, 2 clan troops.
        /// </summary>
        private readonly int[] _removedWeaponsWeights = new int[3];
               
        public void InitPanel()
        {
            ConfirmEditButton.SetActive(false);
            EditArmyToggle.isOn = false;
            EditArmyToggleText.text = LangUtils.Lang("ArmyOverview.EditArmy");
            Share.Pools.UiPool.AllChildrenToPool(Troops);
            Share.Pools.UiPool.AllChildrenToPool(Spells);
            Share.Pools.UiPool.AllChildrenToPool(ClanTroops);
            // Each opening starts outside edit mode with no pending removals.
            _removedCounts.Clear();
            ArrayUtils.Fill(_removedWeaponsWeights, 0);
            UpdateRequestButton();
            UpdatePanel();
        }

        internal void OnExitSceneStack()
        {
            Share.Pools.UiPool.AllChildrenToPool(Troops);
            Share.Pools.UiPool.AllChildrenToPool(Spells);
            Share.Pools.UiPool.AllChildrenToPool(ClanTroops);
        }

        private void UpdatePanel()
        {
            UpdateButtons();
            UpdateTexts();
        }

        private void UpdateButtons()
        {
            Share.Pools.UiPool.AllChildrenToPool(Troops);
            Share.Pools.UiPool.AllChildrenToPool(Spells);
            Share.Pools.UiPool.AllChildrenToPool(ClanTroops);
            int allWeaponsCount = 0;
            foreach (ProducedWeapon w in Share.City.Weapons[WeaponType.Unit])
            {
                // Counts entries even when all of a weapon is pending removal, so the edit toggle
                // stays usable while editing.
                allWeaponsCount++;

                // Shows stock minus pending removals; an entry with nothing left gets no button.
                int cnt = w.Count - _removedCounts.GetOrDefault(w.DescriptionId, 0);
                if (cnt <= 0) continue;

                InitNewButton(WeaponType.Unit, w, w.DescriptionId)
                    .SetCount(cnt, true)
                    .transform.SetParent(Troops, false);
            }
            foreach (ProducedWeapon w in Share.City.Weapons[WeaponType.Spell])
            {
                allWeaponsCount++;

                int id = w.DescriptionId + 10000;
                int cnt = w.Count - _removedCounts.GetOrDefault(id, 0);
                if (cnt <= 0) continue;

                InitNewButton(WeaponType.Spell, w, id)
                    .SetCount(cnt, true)
                    .transform.SetParent(Spells, false);
            }
            foreach (Weapon w in Share.City.Weapons.ClanUnits)
            {
                allWeaponsCount++;

                int id = 20000 + w.DescriptionId + 100 * w.Level;
                int cnt = w.Count - _removedCounts.GetOrDefault(id, 0);
                if (cnt <= 0) continue;

                var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitPanelWithHeaderPrefab, 3).GetComponent<WeaponPanelScript>();

                panel.Set(WeaponType.Unit, w.DescriptionId, w.Level, true).SetCount(cnt, true).SetIndex(id).SetClan(true);
                // Buttons rebuilt during edit mode must come back editable.
                if (EditArmyToggle.isOn) SetWeaponEditable(panel, true);


                panel.transform.SetParent(ClanTroops, false);
            }
            EditArmyToggle.interactable = (allWeaponsCount > 0);
        }
        private void UpdateTexts()
        {
            // weapons count
            TroopsCount.text = LangUtils.Lang(
                "ArmyOverview.Troops",
                Share.City.Weapons.ProducedWeight(WeaponType.Unit) - _removedWeaponsWeights[0],
                Share.City.Buildings.WeaponCapacity(WeaponType.Unit)
            );
            ClanBunkerBuilding clanBunker = Share.City.Buildings.ClanBunker();
            ClanTroopsCount.text = LangUtils.Lang(
                "ArmyOverview.ClanTroops",
                Share.City.Weapons.ClanUnits.Weight - _removedWeaponsWeights[2],
                clanBunker == null ? 0 : clanBunker.ClanBunkerLevelDescription.UnitCapacity
            );
            SpellsCount.text = LangUtils.Lang(
                "ArmyOverview.Spells",
                Share.City.Weapons.ProducedWeight(WeaponType.Spell) - _removedWeaponsWeights[1],
                Share.City.Buildings.WeaponCapacity(WeaponType.Spell)
            );
            HeroesCount.text = LangUtils.Lang("ArmyOverview.Heroes", 0, 0);
        }
        private WeaponPanelScript InitNewButton(WeaponType type, ProducedWeapon weapon, int index)
        {
            var panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitPanelWithHeaderPrefab, 3).GetComponent<WeaponPanelScript>();

            panel
                .Set(type, weapon.DescriptionId, Share.City.Research.LearnedLevel(type, weapon.DescriptionId), true)
                .SetIndex(index);
            if (EditArmyToggle.isOn) SetWeaponEditable(panel, true);

            return panel;
        }

        #region clan

        private static bool MaxClanUnits
        {
            get
            {
                ClanBunkerBuilding clanBunker = Share.City.Buildings.ClanBunker();
                return Share.User.City.Weapons.ClanUnits.Weight >= (clanBunker == null ? 0 : clanBunker.ClanBunkerLevelDescription.UnitCapacity);
            }
        }

        private void UpdateRequestButton()
        {
            bool hasClan = Share.User.Clan.Valid;
            // The request button shows once the cooldown has passed or when there is no clan. A
            // click then ends in the no-clan warning.
            bool timeout = (Share.User.City.Weapons.ClanUnits.NextRequest <= Share.City.Now) || !hasClan;
            RequestButton.SetActive(timeout);
            WaitForRequestTimeoutBlock.SetActive(!timeout);

            if (!timeout)
            {
                // Hands UpdateRequestButton to the countdown as its action.
                RequestTimeLeft.Set(Share.City.Weapons.ClanUnits.LastRequest, Share.User.City.Weapons.ClanUnits.NextRequest).SetAction(UpdateRequestButton);
                RequestCost.SetAmount(Share.City.Weapons.ImmediateRequestHelpCost().Value);
            }
        }

        void OnEnable()
        {
            // Only an enabled panel rebuilds on weapon changes.
            Share.City.Weapons.Changed += UpdatePanel;
        }

        void OnDisable()
        {
            Share.City.Weapons.Changed -= UpdatePanel;
        }

        public void OnResetRequestTimer()
        {
            OnRequestTroopsButtonClick();
        }

        public void OnRequestTroopsButtonClick()
        {
            RequestTroopsDialog(DoRequest);
        }

        /// <summary>
        /// Static so other screens can reuse it. Checks run in order: clan membership, then free
        /// bunker space, and only then the text prompt.
        /// </summary>
        public static void RequestTroopsDialog(UnityAction<string> doRequest)
        {
            if (!Share.User.Clan.Valid)
            {
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.NoClan"));
                return;
            }
            if (MaxClanUnits)
            {
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.NoSpace"));
                return;
            }
            MessageBoxLayer.ShowInputTextDialog(LangUtils.Lang("MessageBox.ClanHelp.InputTextHeader"), LangUtils.Lang("MessageBox.ClanHelp.InputTextComment"), doRequest);
        }

        private void DoRequest(string txt)
        {
            // The second argument is whether the cooldown is still running, i.e. the wait block is
            // visible.
            var reply = Share.Client.Clan.RequestHelp(txt, WaitForRequestTimeoutBlock.activeSelf, RequestHelpCallback, false);
            switch (reply)
            {
                case Model.Clan.ClanReply.Success:
                    Share.Client.Clan.RequestHelp(txt, WaitForRequestTimeoutBlock.activeSelf, RequestHelpCallback, true);
                    break;
                case Model.Clan.ClanReply.NoResources:
                    // Shows what the immediate request would cost.
                    MessageBoxLayer.ShowNotEnough(Share.City.Weapons.ImmediateRequestHelpCost(), null);
                    break;
            }
            UpdateRequestButton();
        }

        private void RequestHelpCallback(Model.Clan.ClanReply reply)
        {
            MessageBoxLayer.ShowRequestHelpReply(reply);
            UpdateRequestButton();
        }

        #endregion

        public void OnEditArmyButtonValueChanged(bool value)
        {
            ConfirmEditButton.SetActive(value);
            EditArmyToggleText.text = value ? LangUtils.Lang("Cancel") : LangUtils.Lang("ArmyOverview.EditArmy");
            for (int i = 0; i < Troops.childCount; i++)
                SetWeaponEditable(Troops.GetChild(i).GetComponent<WeaponPanelScript>(), value);
            for (int i = 0; i < ClanTroops.childCount; i++)
                SetWeaponEditable(ClanTroops.GetChild(i).GetComponent<WeaponPanelScript>(), value);
            for (int i = 0; i < Spells.childCount; i++)
                SetWeaponEditable(Spells.GetChild(i).GetComponent<WeaponPanelScript>(), value);
            // Cancelling discards pending removals and rebuilds from real stock.
            if (!value)
            {
                _removedCounts.Clear();
                ArrayUtils.Fill(_removedWeaponsWeights, 0);
                UpdatePanel();
            }
        }

        public void OnConfirmEditButtonClick()
        {
            if (_removedCounts.Count > 0)
            {
                // Unsubscribed while destroying, so each change does not rebuild the panel while
                // pending removals are still set and already partly applied.
                Share.City.Weapons.Changed -= UpdatePanel;
                foreach (var index in _removedCounts.Keys)
                {
                    if (index < 20000) // NOT clan
                    {
                        // Keys below 10000 are units and 10000..19999 are spells, e.g. 10012
                        // becomes spell 12. Own weapons are destroyed with level 0.
                        WeaponType type = index < 10000 ? WeaponType.Unit : WeaponType.Spell;
                        Weapon w = new Weapon(type, index % 10000, 0, _removedCounts[index]);
                        Share.Client.City.DestroyWeapon(w, false, true);
                    }
                    else // clan
                    {
                        // Decodes the clan key, e.g. 20307 gives id 307 % 100 = 7 and level 307 /
                        // 100 = 3.
                        Weapon w = new Weapon(WeaponType.Unit, (index - 20000) % 100, (index - 20000) / 100, _removedCounts[index]);
                        Share.Client.City.DestroyWeapon(w, true, true);
                    }
                }
                Share.City.Weapons.Changed += UpdatePanel;
            }
            EditArmyToggle.isOn = false;
        }

        private void SetWeaponEditable(WeaponPanelScript w, bool editable)
        {
            if (editable)
                w.EnableMinus().EnablePressAndHold(OnWeaponPressed, OnWeaponReleased, new TimeSpan());
            else
                w.DisableMinus().DisablePressAndHold();
        }

        /// <summary>
        /// Keys are unique across the three containers because of the 10000 and 20000 offsets.
        /// </summary>
        private WeaponPanelScript FindByIndex(int index)
        {
            for (int i = 0; i < Troops.childCount; i++)
            {
                WeaponPanelScript w = Troops.GetChild(i).GetComponent<WeaponPanelScript>();
                if (w.Index == index)
                    return w;
            }
            for (int i = 0; i < ClanTroops.childCount; i++)
            {
                WeaponPanelScript w = ClanTroops.GetChild(i).GetComponent<WeaponPanelScript>();
                if (w.Index == index)
                    return w;
            }
            for (int i = 0; i < Spells.childCount; i++)
            {
                WeaponPanelScript w = Spells.GetChild(i).GetComponent<WeaponPanelScript>();
                if (w.Index == index)
                    return w;
            }
            return null;
        }
        private void OnWeaponPressed(int index, int cnt, int delta)
        {
            WeaponPanelScript w = FindByIndex(index);
            int remainder = w.GetCount();
            // Clamped so more than the displayed count is never removed.
            if (delta > remainder)
                delta = remainder;
            int newValue = remainder - delta;
            _removedCounts.Increase(index, delta);
            // Adds delta times the unit weight to the group bucket, e.g. 20307 / 10000 = 2 for
            // clan troops.
            _removedWeaponsWeights[index / 10000] += delta * Share.ConfigCity.WeaponWeight(w.Type, w.DescriptionId);
            w.SetCount(newValue, true);
            UpdateTexts();
            // With nothing left, the hold is ended so it stops repeating.
            if (newValue <= 0)
            {
                w.ThisButton.ForceRelease();
                OnWeaponReleased(index, newValue + cnt);
            }
        }

        private void OnWeaponReleased(int id, int cnt)
        {

        }
    }
}
