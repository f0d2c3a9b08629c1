/*
 * Shows the info or upgrade window for one building and, in editor mode, lets the level be raised,
 * lowered or the building removed. BindInfo and BindUpg both find the child components on first
 * use, remember the building, set the header and hand the building to the info script. The editor
 * actions call ChangeLevel once with false and again with true only after an Ok reply, then
 * refresh or close. During the tutorial, opening the upgrade window and closing the window for the
 * highlighted building send paired statistic events.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.Events;
using System;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class BuildingInfoLayer : UiLayerWithFrame
    {
        public GameObject LevelControlPanel;

        BuildingInfoScript _info;
        Building _bld;
        UnityAction _upgAction;

        /// <summary>
        /// Runs the search only on the first call; later binds reuse the found script and header,
        /// whose close button is wired here.
        /// </summary>
        void FindComponents()
        {
            if (_info == null)
            {

                _info = Utils.FindComponentRecursive<BuildingInfoScript>(gameObject);
                Header = Utils.FindComponentRecursive<WindowHeader>(gameObject);
                Header.SetClose(() => { Close(); });
            }
        }

        public void Close()
        {
            if (QuestsUtils.InTutorial() && QuestsUtils.TutorialNeedUpgradeHighlight(_bld))
            {
                Share.Statistic.SendEvent("1st_wnd_improve_town_hall_close", true);
                Share.Statistic.SendRepeatingEvent("wnd_improve_town_hall_close", null, true, true);
            }
            Scene.Close();
        }

        public void BindInfo(Building bld)
        {
            BindInfo(bld, Share.City);
        }

        public void BindInfo(Building bld, City city)
        {
            FindComponents();

            _bld = bld;

            int displayLevel = bld.DisplayLevel();
            // The level suffix is added only when DisplayLevel is above zero.
            Header.SetText(bld.Description.DisplayName() + (displayLevel > 0 ? " " + LangUtils.Lang("BuildingInfo.InfoHeaderLevel", displayLevel) : string.Empty));
            _info.SetInfo(bld, city);

            // The level controls are visible only in editor mode.
            LevelControlPanel.SetActive(Share.IsEditor);
        }

        public void BindUpg(Building bld, UnityAction upgrade, int amount = 1)
        {
            if (QuestsUtils.InTutorial() && QuestsUtils.TutorialNeedUpgradeHighlight(bld))
            {
                Share.Statistic.SendEvent("1st_wnd_improve_town_hall_open", true);
                Share.Statistic.SendRepeatingEvent("wnd_improve_town_hall_open", null, true, true);
            }

            FindComponents();

            _upgAction = upgrade;
            _bld = bld;

            // Example: amount 3 adds " (x3)"; level 4 shows the header for level 5, while level 0
            // shows the repair header.
            string amountStr = amount > 1 ? string.Format(" (x{0})", amount) : string.Empty;
            string upg = bld.Level > 0 ? LangUtils.Lang("BuildingInfo.UpgradeHeaderLevel", bld.Level + 1) : LangUtils.Lang("BuildingInfo.RepairHeader");
            Header.SetText(bld.Description.DisplayName() + amountStr + " " + upg);
            // Passes the private Upgrade rather than the raw action, so the window closes after
            // the callback runs.
            _info.SetUpgrade(bld, Upgrade, amount);

            LevelControlPanel.SetActive(false);
        }

        public void PlusLevel()
        {
            // Refuses at MaxLevel. The message is built before the committing call, so it still
            // reads the old level, and BindInfo then refreshes against Share.City rather than any
            // city passed earlier.
            if (_bld.Level == _bld.Description.MaxLevel)
            {
                MessageBoxLayer.Warning("The building already has maximum level");
                return;
            }

            var editor = Share.Client.Editor;
            var reply1 = editor.ChangeLevel(_bld.Index, _bld.Level + 1, false);
            if (reply1 == ChangeCityReply.Ok)
            {
                MessageBoxLayer.Warning("Level has been changed from " + _bld.Level + " to " + (_bld.Level + 1));
                editor.ChangeLevel(_bld.Index, _bld.Level + 1, true);
                BindInfo(_bld);
            }
            else
            {
                MessageBoxLayer.Warning("Failed to change level: " + reply1);
            }
        }

        public void MinusLevel()
        {
            // Level 1 is the floor; otherwise the same check-then-commit steps as PlusLevel run
            // with level minus one.
            if (_bld.Level == 1)
            {
                MessageBoxLayer.Warning("The building already has minimum level");
                return;
            }

            var editor = Share.Client.Editor;
            var reply1 = editor.ChangeLevel(_bld.Index, _bld.Level - 1, false);
            if (reply1 == ChangeCityReply.Ok)
            {
                MessageBoxLayer.Warning("Level has been changed from " + _bld.Level + " to " + (_bld.Level - 1));
                editor.ChangeLevel(_bld.Index, _bld.Level - 1, true);
                BindInfo(_bld);
            }
            else
            {
                MessageBoxLayer.Warning("Failed to change level: " + reply1);
            }
        }

        public void RemoveBuilding()
        {
            var editor = Share.Client.Editor;
            // The HQ may be removed only if another building of the HQ type exists in Share.City.
            if (_bld.Description.SpecialType == SpecialBuilding.Hq)
            {
                bool hqFound = false;
                foreach (var hq in Share.City.Buildings)
                {
                    if (hq != _bld && hq.Description.SpecialType == SpecialBuilding.Hq)
                    {
                        hqFound = true;
                        break;
                    }
                }

                if (!hqFound)
                {
                    MessageBoxLayer.Warning("Can't remove HQ");
                    return;
                }
            }

            // Level -1 is the value sent for removal, with the same check-then-commit steps as the
            // level buttons; on success the window closes.
            var reply1 = editor.ChangeLevel(_bld.Index, -1, false);
            if (reply1 == ChangeCityReply.Ok)
            {
                MessageBoxLayer.Warning("The building has been removed");
                editor.ChangeLevel(_bld.Index, -1, true);
                Close();
            }
            else
            {
                MessageBoxLayer.Warning("Failed to remove the building: " + reply1);
            }
        }

        void Upgrade()
        {
            _upgAction();
            Close();
        }
    }
}
