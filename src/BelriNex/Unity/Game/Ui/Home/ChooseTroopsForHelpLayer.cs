/*
 * Lists the city's units so the user can donate them, one at a time, to a clan member's help
 * request. _needed is the remaining capacity and is deducted when a unit is sent. _donated caps
 * sends at five, and _donationsInProgress counts requests still awaiting a reply. Callback gives
 * the capacity back on failure, and any change to the city's weapons rebuilds the list while the
 * layer is active. The layer can't be closed while a reply is pending.
 */
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

using Common.Nexus;
using Unity.Utils;
using Unity.Localization;
using UnityEngine;
using TMPro;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ChooseTroopsForHelpLayer : UiLayerWithFrame
    {
        public TextMeshProUGUI RequestText;
        public Transform Content;
        public GameObject NoUnits;

        private long _msgId;
        private int _donationsInProgress;
        private int _donated;
        private int _needed;

        /// <summary>
        /// Resets all counters for a new request before the first build of the list.
        /// </summary>
        public void Show(string requestText, ObjectId requester, long msgId, int needed)
        {
            Header.SetClose(Close);
            _msgId = msgId;
            _needed = needed;
            _donationsInProgress = 0;
            _donated = 0;

            RequestText.text = requestText;
            UpdateContent();

            Active = true;
        }

        public void Close()
        {
            // Closing is refused with a warning while any donation reply is pending.
            if (_donationsInProgress == 0)
            {
                Active = false;
            }
            else
            {
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.Wait"), false);
            }
        }

        void UpdateContent()
        {
            Share.Pools.UiPool.AllChildrenToPool(Content, true, false);

            // send each troop separatly - so I don't need to calculate if they will fit and is all allowed
            foreach (var u in Share.City.Weapons[WeaponType.Unit])
            {
                var unitPanel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitProductionPanelPrefab, 3).GetComponent<WeaponPanelScript>();

                // One panel per unit type, showing its research level and owned count; the panel
                // index is the unit's description id, which DonateUnit receives.
                unitPanel.Set(WeaponType.Unit, u.DescriptionId, Share.City.Research.UnitLevel(u.DescriptionId), true).SetCount(u.Count, true);
                unitPanel.SetIndex(u.DescriptionId);
                // A unit is disabled once five units have been sent, or when its weight exceeds
                // the remaining capacity. For example, with 3 left, a unit of weight 4 is
                // disabled.
                if (_donated >= 5 || _needed < Share.ConfigCity.Unit[u.DescriptionId].Weight)
                {
                    unitPanel.SetDisabled();
                }
                unitPanel.EnableButton(DonateUnit);
                unitPanel.gameObject.transform.SetParent(Content, false);
            }

            NoUnits.SetActive(Content.childCount == 0);
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (value)
            {
                // Weapon changes are only watched while the layer is shown, and the pooled panels
                // are released when it hides.
                Share.City.Weapons.Changed += WeaponsChanged;
            }
            else
            {
                Share.City.Weapons.Changed -= WeaponsChanged;
                Share.Pools.UiPool.AllChildrenToPool(Content, true, false);
            }
        }

        void WeaponsChanged()
        {
            UpdateContent();
        }

        void DonateUnit(int id)
        {
            var desc = Share.ConfigCity.Unit[id];

            if (_donated >= 5)
            {
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.SentMax"), false);
                return;
            }

            // The weight is checked again here, since the list may be stale between rebuilds.
            if (desc.Weight > _needed)
            {
                MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.NoSpaceOther"), true);
                return; // donating too much
            }

            // Counters change before the server replies. For example, needed 10 and weight 4 gives
            // needed 6, with donated and in-progress both 1.
            _needed -= desc.Weight;
            _donationsInProgress++;
            _donated++;

            Share.Client.Clan.SendHelp(_msgId, desc, Callback);
            UpdateContent();
        }

        void Callback(ClanReply reply, int descId)
        {
            // On failure the weight and the send are given back. After a NoSpace reply, capacity
            // is capped below this unit's weight, so it and heavier units are disabled. For
            // example, needed 6 plus the weight 4 returned gives 10, then min(10, 3) = 3.
            if (reply != ClanReply.Success)
            {
                _needed += Share.ConfigCity.Unit[descId].Weight;
                if (reply == ClanReply.NoSpace)
                {
                    _needed = System.Math.Min(_needed, Share.ConfigCity.Unit[descId].Weight - 1);
                    MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.NoSpaceOther"), true);
                }
                else
                {
                    MessageBoxLayer.Warning(LangUtils.Lang("MessageBox.ClanHelp.SendFail"), true);
                }
                _donated--;
                UpdateContent();
            }
            // This runs on every reply, success or not, and releases the close guard.
            _donationsInProgress--;
        }

        protected override void BackButtonPressed()
        {
            // The back button does nothing while any donation is pending.
            if (_donationsInProgress == 0)
            {
                base.BackButtonPressed();
            }
        }
    }
}
