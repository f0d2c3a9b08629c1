/*
 * Drives the laboratory panel, which holds a list of unit and spell upgrades and a box showing the
 * running research with its countdown. Bind stores the building and two callbacks from the scene,
 * then builds the list and the research box. Update later re-checks the building and rebuilds the
 * list only when research starts or ends. Choosing a weapon swaps the list for a detail view; its
 * confirm button passes the description to the research callback and returns to the list. While
 * the detail view is open, Update leaves everything as it is.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class LabLayer : UiLayerWithFrame
    {
        public TextMeshProUGUI WeaponName;
        public CountDownTimerScript Timeleft;
        public Image CurrentWeapon;
        public CostButton FinishButton;
        public Transform WeaponList;
        public GameObject CurrentResearch;
        public GameObject NoResearch;
        public UnitInfoScript UnitInfo;
        public GameObject LabPanel;

        private LaboratoryBuilding _lab;
        /// <summary>
        /// Records whether the research box was last shown as busy; Update compares it with the
        /// building to detect research starting or ending.
        /// </summary>
        private bool _busy;
        private int _lastResearchKey;
        private int _lastLevel;
        private Action _now;
        private Action<IWeaponDescription> _okResearch;

        internal void Init()
        {
            NoResearch.SetActive(false);
            CurrentResearch.SetActive(false);
        }

        /// <summary>
        /// Type 0 gives unit descriptions, and any other value gives spell descriptions.
        /// </summary>
        private IEnumerable<IWeaponDescription> Descriptions(int n)
        {
            if (n == 0)
                return Share.ConfigCity.Unit.Descriptions;
            return Share.ConfigCity.Spell.Descriptions;
        }

        /// <summary>
        /// Reverses the key that UpdateUnits builds as n*10000 + index. For example, 10007 gives
        /// type 1 and id 7, the position counted in UpdateUnits, which also counts descriptions
        /// that got no row.
        /// </summary>
        private IWeaponDescription GetDescriptionByIndex(int index)
        {
            var type = index / 10000;
            var id = index % 10000;
            if (type == 0)
                return Share.ConfigCity.Unit.Descriptions[id];
            return Share.ConfigCity.Spell.Descriptions[id];
        }


        internal void Bind(LaboratoryBuilding lab, Action nowAction, Action<IWeaponDescription> okResearchAction)
        {
            _lab = lab;
            // This is taken from the box's current visibility, so the first Update rebuilds the
            // list only if the building's busy state differs from what is shown.
            _busy = CurrentResearch.activeSelf;
            _now = nowAction;
            _okResearch = okResearchAction;

            FinishButton.Set(CompleteCost, OnFinishNow);

            if (lab.Busy)
            {
                // The countdown starts here for research that is already running, since Update
                // starts it only on a change from idle to busy.
                Timeleft.Set(lab.StartTime, lab.FinishTime).Start();
            }

            Header.SetText(LangUtils.Lang("Lab.Header")).SetBack(null).SetClose(OnClose);

            UpdateUnits();

            // withUnits is false because UpdateUnits has just run.
            Update(false);
        }

        /// <summary>
        /// The finish button reads this as the cost of finishing now; it is 0 when the lab is idle.
        /// </summary>
        int CompleteCost()
        {
            return _lab.Busy ? WorkerUtils.ImmediateCompleteCost(_lab).Value : 0;
        }

        void UpdateUnits()
        {
            // Existing rows go back to the pool first, so a rebuild does not stack duplicates.
            ClearUnits();
            var n = 0;

            for (var type = 0; type < 2; type++)
            {
                var descriptions = Descriptions(type);
                var index = 0;

                foreach (var desc in descriptions)
                {
                    // Descriptions with Producer 0 get no row, but index still advances so the
                    // keys follow the description order.
                    if (desc.Producer != 0)
                    {
                        var unit = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitProductionPanelPrefab, 3);
                        var panel = unit.GetComponent<WeaponPanelScript>();
                        var curLevel = ShareUtils.GetCurrentUpgradeLevel(desc);
                        // A weapon is at max when its level reaches MaxLevel or when the next
                        // level needs a lab level above this lab's MaxLevel. For example, curLevel
                        // 3, MaxLevel 5 and a next level needing lab 6 with a lab max of 5 gives
                        // max.
                        var max = curLevel >= desc.MaxLevel ||
                                  Share.ConfigCity.Research.Get(desc.Type, desc.Id, curLevel + 1)
                                      .RequiredLaboratoryLevel >
                                  _lab.Description.MaxLevel;
                       
                        // The row shows the next level, or the current one at max; the last flag
                        // is true once the weapon has any level.
                        panel.Set(desc.Type, desc.Id, curLevel + (max ? 0 : 1), curLevel>0)
                            .SetIndex(n*10000 + index);
                        // A weapon at level 0 is listed but disabled.
                        if (curLevel == 0)
                        {
                            panel.SetDisabled();
                        }
                        else
                        {
                            if (max)
                            {
                                panel.SetMaxReached();
                            }
                            else
                            {
                                // When the lab must be upgraded first, the button only shows a
                                // warning with the required lab level.
                                var needLab = ShareUtils.NeedUpgradeLabToLevel(desc);
                                if (needLab > 0)
                                {
                                    panel.SetNeedLab(needLab);
                                    panel.EnableButton(
                                        actionlvl =>
                                        {
                                            MessageBoxLayer.Warning(
                                                LangUtils.Lang<int>("Lab.NeedLevelMessage", needLab), true);
                                        });
                                }
                                else
                                {
                                    panel.EnableButton(OnWeapon);
                                    var research = ShareUtils.GetActualResearchInfo(desc);
                                    panel.SetCost(research.ResearchCost);
                                }
                            }
                        }

                        unit.transform.SetParent(WeaponList.transform, false);
                    }

                    index++;
                }

                n++;
            }
        }

        void ClearUnits()
        {
            Share.Pools.UiPool.AllChildrenToPool(WeaponList.transform);
        }

        public void Update()
        {
            Update(true);
        }

        void Update(bool withUnits)
        {
            // Nothing changes while the detail view covers the list.
            if (UnitInfo.gameObject.activeSelf)
                return;

            if (_lab.Busy)
            {
                if (!_busy)
                {
                    _busy = true;
                    Timeleft.Set(_lab.StartTime, _lab.FinishTime).Start();
                    if (withUnits)
                        UpdateUnits();
                }

                NoResearch.SetActive(false);
                CurrentResearch.SetActive(true);
                // Type and id folded into one key, so the picture and name reload only when the
                // research or its level changes. E.g. type 1, id 5 gives 1029. Keys stay distinct while ids are
                // below 1024.
                var researchKey = _lab.ResearchId + (int)_lab.ResearchType*1024;

                if (researchKey != _lastResearchKey || _lab.ResearchLevel != _lastLevel)
                {
                    _lastResearchKey = researchKey;
                    _lastLevel = _lab.ResearchLevel;
                    CurrentWeapon.sprite = Share.PrefabLinks.UnitLinks.GetWeaponPicture(_lab.ResearchType, _lab.ResearchId, _lab.ResearchLevel);
                    var name = ShareUtils.DisplayName(Share.ConfigCity.GetWeaponDescription(_lab.ResearchType, _lab.ResearchId));
                    WeaponName.text = LangUtils.Lang("Lab.InfoPanel", name, _lab.ResearchLevel);
                }
            }
            else
            {
                // This also runs on the first idle Update, while NoResearch is still hidden from
                // Init, so the list gets built.
                if (_busy || !NoResearch.activeSelf)
                {
                    _busy = false;
                    if (withUnits)
                        UpdateUnits();
                }

                CurrentResearch.SetActive(false);
                NoResearch.SetActive(true);
            }
        }

        public void OnClose()
        {
            // Closing from the detail view first restores the list view.
            if (UnitInfo.gameObject.activeSelf)
                OnBack();

            Scene.Close();
        }

        public void OnBack()
        {
            Header.SetText(LangUtils.Lang("Lab.Header")).SetBack(null);
            LabPanel.SetActive(true);
            UnitInfo.gameObject.SetActive(false);
            Update();
        }

        public void OnFinishNow()
        {
            _now.Invoke();
        }


        /// <summary>
        /// Opens the detail view for the weapon whose key the row holds; the header shows the level
        /// after the learned one.
        /// </summary>
        void OnWeapon(int index)
        {
            var desc = GetDescriptionByIndex(index);
            var learnedLevel = ShareUtils.LearnedLevel(desc);
            UnitInfo.SetResearch(desc, learnedLevel, OnOkResearch, _busy);

            Header.SetText(LangUtils.Lang("Lab.InfoHeader", ShareUtils.DisplayName(desc), learnedLevel + 1))
                .SetBack(OnBack);

            UnitInfo.gameObject.SetActive(true);
            LabPanel.SetActive(false);
        }

        void OnOkResearch()
        {
            // The description is taken from the detail view, not from a row index.
            _okResearch.Invoke(UnitInfo.WeaponDescription);
            OnBack();
        }
    }
}
