/*
 * Fills in the army and laboratory layer placeholders, plus the unit production panel prefab that
 * LinkSocial later keeps because it carries a WeaponPanelScript. It works in three steps: it adds
 * the components that blank parts lack, it creates tab toggles in one group, and it moves buttons
 * and the queue under the parents that the screens show and hide.
 */
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Host
{
    public static partial class StartScene
    {
        /// <summary>
        /// The army and laboratory screens: the tab toggles of one group, the production panel, the
        /// queue's scroll view and the parents that the screens hide and show.
        /// </summary>
        static partial void LinkArmy(PrefabLinks links)
        {
            links.UnitProductionPanelPrefab = UiPrefab<WeaponPanelScript>();
            var panel = links.UnitProductionPanelPrefab.GetComponent<WeaponPanelScript>();
            // The placeholder leaves these parts as bare objects, so they get the same image and
            // text that BuildConfig gives UnitPanelWithHeaderPrefab.
            panel.LevelPanel.AddComponent<Image>();
            panel.RequirementText.AddComponent<TextMeshProUGUI>();

            var army = Layer<ArmyLayer>(links.UiLayerPrefabs);
            // The group must exist before ArmyTab runs, since each tab reads it with GetComponent.
            army.TabsBackground.AddComponent<ToggleGroup>();
            army.SummaryTabButton = ArmyTab(army.TabsBackground);
            // The bar ends up with seven tabs as children, in creation order: summary, four
            // factories, then two spells.
            army.FactoryTabButtons = new[] {ArmyTab(army.TabsBackground), ArmyTab(army.TabsBackground), ArmyTab(army.TabsBackground), ArmyTab(army.TabsBackground)};
            army.SpellsTabButtons = new[] {ArmyTab(army.TabsBackground), ArmyTab(army.TabsBackground)};
            var producer = army.ProducerView;
            producer.BigMinus.PressAndHold = true;
            // Builds producer, then QueueScroll, then Viewport, so that Queue sits two levels
            // below its ScrollRect.
            var viewport = AddPart(AddPart(producer.gameObject, "QueueScroll", typeof(ScrollRect)), "Viewport", typeof(RectTransform));
            producer.Queue.SetParent(viewport.transform, false);
            // The parent may be the NowButtonRow that WithNamedParts adds when NowButton sat
            // directly under the producer.
            producer.NowButton.transform.parent.SetParent(producer.ButtonBlock.transform, false);
            ResearchUnder(army.UnitInfoPanel);

            var lab = Layer<LabLayer>(links.UiLayerPrefabs);
            // The lab starts with its unit info hidden.
            lab.UnitInfo.gameObject.SetActive(false);
            lab.FinishButton.transform.SetParent(lab.CurrentResearch.transform, false);
            ResearchUnder(lab.UnitInfo);
        }

        /// <summary>
        /// An army tab: a touch toggle of the bar's group with the parts ArmyLayer colours.
        /// </summary>
        private static GameObject ArmyTab(GameObject parent)
        {
            var tab = AddPart(parent, "Tab", typeof(TouchToggle));
            tab.GetComponent<TouchToggle>().group = parent.GetComponent<ToggleGroup>();
            AddParts(tab, "Background", typeof(Image), "Shadow", typeof(RectTransform), "Image", typeof(Image), "Status", typeof(Image));
            return tab;
        }

        private static void ResearchUnder(UnitInfoScript info)
        {
            info.ResearchButton.transform.SetParent(info.ResearchBlock.transform, false);
        }
    }
}
