using System;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class ArmyLayer : UiLayerWithFrame
    {
        public GameObject ProductionPanel;
        public UnitInfoScript UnitInfoPanel;
        public ArmyOverviewPanel ArmyOverviewPanel;
        /// <summary>
        /// Tab indices: 0 is the summary, FACTORIES up to SPELLS - 1 (1..4) are troop factories,
        /// SPELLS up to TABS - 1 (5..6) are spell factories. TABS must stay equal to the total
        /// button count.
        /// </summary>
        public const int TABS = 7;
        public const int SUMMARY = 0;
        public const int FACTORIES = 1;
        public const int SPELLS = FACTORIES + 4;

        public ProducerViewScript ProducerView;

        // tabs
        public GameObject TabsBackground;
        public GameObject SummaryTabButton;
        public GameObject[] FactoryTabButtons;
        public GameObject[] SpellsTabButtons;

        /// <summary>
        /// Shared with ProducerView across all tabs. It is cleared on entering the scene stack and
        /// reported on exit, so it covers one visit.
        /// </summary>
        private readonly Dictionary<IWeaponDescription, int> _ordered = new Dictionary<IWeaponDescription, int>();

        /// <summary>
        /// -1 means no tab has been shown yet, so ShowTab has no previous tab to repaint.
        /// </summary>
        private int _currentTab = -1;

        public Sprite TabWorking;
        public Sprite TabUnderConstruction;
        private static readonly Color InactiveTabColor = new Color(178f / 255, 155f / 255, 128f / 255);
        private static readonly Color InactiveImageColor = new Color(122f / 255, 122f / 255, 122f / 255);

        private BuildingDescription FactoryDesc { get { return Share.ConfigCity.Building[SpecialBuilding.Factory]; } }
        private BuildingDescription SpellFactoryDesc { get { return Share.ConfigCity.Building[SpecialBuilding.SpellFactory]; } }

        // initialize

        public void Init()
        {
            Header.SetClose(OnClose);

            SummaryTabButton.GetComponent<TouchToggle>().onValueChanged.AddListener(b => { if (b) ShowTab(SUMMARY); });

            for (int i = 0; i < FactoryTabButtons.Length; ++i)
            {
                // Copy the loop variable so each listener captures its own index rather than the
                // final one.
                int lambdaIndex = i;
                // Factory button i maps to tab FACTORIES + i, e.g. button 0 is tab 1.
                FactoryTabButtons[i].GetComponent<TouchToggle>().onValueChanged.AddListener(b => { if (b) ShowTab(lambdaIndex + 1); });
            }

            for (int i = 0; i < SpellsTabButtons.Length; ++i)
            {
                int lambdaIndex = i;
                SpellsTabButtons[i].GetComponent<TouchToggle>().onValueChanged.AddListener(b => { if (b) ShowTab(lambdaIndex + SPELLS); });
            }
        }

        // external control

        public void Bind(ProducerBuilding building)
        {
            ShowTab(BuildingTabIndex(building));
            UpdateTabs();
        }

        public void BindSummary()
        {
            ShowTab(0);
            UpdateTabs();
        }

        // buttons onclick

        public void OnNext()
        {
            // Wraps past the last tab and skips tabs with no building or one under construction.
            // The loop ends because HasIndex is always true for SUMMARY.
            int ind = _currentTab;
            do
            {
                ind = (ind + 1) % TABS;
            } while (!HasIndex(ind));

            ShowTab(ind);
        }

        public void OnPrev()
        {
            int ind = _currentTab;
            do
            {
                // Adding TABS first keeps the operand non-negative, because C# % keeps the sign:
                // from tab 0, (0 + 7 - 1) % 7 = 6.
                ind = (ind + TABS - 1) % TABS;
            } while (!HasIndex(ind));

            ShowTab(ind);
        }

        private void ShowTab(int ind)
        {
            // prevent showing army overview in tutorial
            if (ind == SUMMARY && QuestsUtils.InTutorial()) return;

            // do not do recursive calls
            TabForIndex(ind).GetComponent<TouchToggle>().isOn = true;

            // hide previous tab
            if (_currentTab != -1 && _currentTab != ind)
                SetTabView(_currentTab);
            SetTabView(ind);

            _currentTab = ind;

            if (ind == SUMMARY)
                ShowArmyOverview();
            else
                ShowProduction(BuildingForIndex(ind));
        }

        private void ShowProduction(ProducerBuilding bld)
        {
            Header.SetText(bld.Description.DisplayName());
            Header.SetBack(null);

            // Passes the same _ordered dictionary every time, so orders accumulate across tabs.
            ProducerView.Set(bld, OnInfo, _ordered);

            ArmyOverviewPanel.gameObject.SetActive(false);
            ProducerView.gameObject.SetActive(true);

            SetInfoView(false);
        }

        private void OnInfo(WeaponType w, int id)
        {
            UnitInfoPanel.SetInfo(w, id, true);

            SetInfoView(true);
            Header.SetBack(OnBack);
            Header.SetText(Share.ConfigCity.GetWeaponDescription(w, id).DisplayNameWithLevel());
        }

        private void ShowArmyOverview()
        {
            Header.SetText(LangUtils.Lang("Production.SummaryHeader"));
            Header.SetBack(null);
            SetInfoView(false);
            ProducerView.gameObject.SetActive(false);
            ArmyOverviewPanel.InitPanel();
            ArmyOverviewPanel.gameObject.SetActive(true);
        }

        private void OnClose()
        {
            ProducerView.OnClose();
            Scene.Close();
        }

        private void OnBack()
        {
            SetInfoView(false);
            Header.SetBack(null);
            // Restores the production header for the current building tab.
            Header.SetText(BuildingForIndex(_currentTab).Description.DisplayName());
            if (Share.IsEditor)
                OnSomethingUpdated();
        }

        /// <summary>
        /// The info panel and the production panel with its tab bar are never visible together.
        /// </summary>
        private void SetInfoView(bool value)
        {
            UnitInfoPanel.gameObject.SetActive(value);
            ProductionPanel.SetActive(!value);
            TabsBackground.SetActive(!value);
        }

        // tabs

        private int BuildingTabIndex(ProducerBuilding building)
        {
            // ind is the building's position among buildings of its own type, e.g. the second
            // spell factory (ind 1) gives tab 6.
            int ind = BuildingsUtils.IndexType(Share.City.Buildings, building);
            return building.ProduceType == WeaponType.Unit ?
                   FACTORIES + ind :
                   SPELLS + ind;
        }

        private bool HasIndex(int ind)
        {
            // Summary is always reachable; OnNext and OnPrev rely on this to terminate.
            if (ind == SUMMARY) return true;
            ProducerBuilding prod = BuildingForIndex(ind);
            return prod != null && !prod.UnderConstruction;
        }

        private ProducerBuilding BuildingForIndex(int ind)
        {
            // Expects a building tab index; SUMMARY is not mapped here.
            if (ind >= SPELLS)
                return (ProducerBuilding)BuildingsUtils.GetAtTypeIndex(Share.City.Buildings, SpellFactoryDesc, ind - SPELLS);
            return (ProducerBuilding)BuildingsUtils.GetAtTypeIndex(Share.City.Buildings, FactoryDesc, ind - FACTORIES);
        }

        private GameObject TabForIndex(int ind)
        {
            if (ind == SUMMARY)
                return SummaryTabButton;
            if (ind < SPELLS)
                return FactoryTabButtons[ind - FACTORIES];
            return SpellsTabButtons[ind - SPELLS];
        }

        private void DoUpdateTabs(GameObject[] objs, int baseIndex)
        {
            for (int i = 0; i < objs.Length; ++i)
            {
                GameObject objFactory = objs[i];
                ProducerBuilding bld = BuildingForIndex(baseIndex + i);
                // ReSharper disable once PossibleNullReferenceException
                TouchToggle toggle = objFactory.GetComponent<TouchToggle>();
                if (bld != null)
                {
                    Image image = objFactory.FindRecursive("Status").GetComponent<Image>();
                    // The status icon shows either construction or a non-empty queue. Buildings
                    // under construction are shown but cannot be selected.
                    bool working = bld.QueueCount > 0 || bld.UnderConstruction;

                    if (working) image.sprite = bld.UnderConstruction ? TabUnderConstruction : TabWorking;
                    toggle.interactable = !bld.UnderConstruction;
                    image.enabled = working;
                }

                // Buttons with no building behind them are hidden.
                objFactory.SetActive(bld != null);
                // Set isOn before SetTabView, which colours the tab from it.
                toggle.isOn = (i + baseIndex) == _currentTab;
                SetTabView(i + baseIndex);
            }
        }
        private void UpdateTabs()
        {
            TouchToggle toggle = SummaryTabButton.GetComponent<TouchToggle>();
            toggle.isOn = (_currentTab == SUMMARY);
            SetTabView(SUMMARY);

            DoUpdateTabs(FactoryTabButtons, FACTORIES);
            DoUpdateTabs(SpellsTabButtons, SPELLS);
        }

        private void SetTabView(int tabIndex)
        {
            GameObject thisTabObject = TabForIndex(tabIndex);
            TouchToggle toggle = thisTabObject.GetComponent<TouchToggle>();
            // ReSharper disable once PossibleNullReferenceException
            thisTabObject.FindRecursive("Background").GetComponent<Image>().color = toggle.isOn ? Color.white : InactiveTabColor;
            thisTabObject.FindRecursive("Shadow").SetActive(!toggle.isOn);
            Image image = thisTabObject.FindRecursive("Image").GetComponent<Image>();
            image.color = toggle.isOn ? Color.white : InactiveImageColor;
        }

        // callbacks

        public void OnSomethingUpdated()
        {
            UpdateTabs();
            // Only production tabs (index above 0) have a ProducerView to refresh; the summary (0)
            // and the unset state (-1) skip it.
            if (_currentTab > 0)
                ProducerView.OnSomethingUpdated();
        }

        public void UpdateUnitInfoPanel()
        {
            OnInfo(UnitInfoPanel.WeaponDescription.Type, UnitInfoPanel.WeaponDescription.Id);
        }

        // init/deinit scene

        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();

            _ordered.Clear();
        }

        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();

            // Report only when something was ordered during this visit.
            if (_ordered.Count > 0)
                FlurryUtils.Ordered(_ordered);

            ArmyOverviewPanel.OnExitSceneStack();
            ProducerView.OnExitSceneStack();
        }
    }
}
