using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Components.Pve;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.OPve;
using BelriNex.Unity.Game.Ui.Pve;
using BelriNex.Unity.Game.Ui.Quests;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Host
{
    public static partial class StartScene
    {
        /// <summary>
        /// The sea map's links: one ship level, a treasure, a monster (any id falls back to it), the
        /// map icons and quest points, the path's pieces, the campaign island, the tutorial finger's
        /// animator, the quest buttons, the campaign maps and the quest dialog's click catcher and NPC
        /// panels.
        /// </summary>
        static partial void LinkSeaMap(PrefabLinks links)
        {
            var pve = links.PveLinks;
            pve.ShipsByLevel = new[] {new PveShipLink {NormalPrefab = Prefab<PveShipAnimation2>(false), FightPrefab = Prefab<PveShipAnimation2>(false)}};
            pve.Treasures = new[] {Prefab<Transform>(false)};
            pve.Monsters = new[] {new MonsterLink {Prefab = Prefab<PveFightMobAnimator>(false)}};
            pve.ShipIconPrefab = UiPrefab<PveShipIcon>();
            pve.WorkPrefab = UiPrefab<PveIconWork>();
            pve.CampaignPrefab = UiPrefab<PveIcon>();
            pve.ExploringPrefab = UiPrefab<PveIconExploreCell>();
            pve.QuestPointPrefab = UiPrefab<Button>();
            var path = pve.DisplayPath;
            path.Arrows = Prefab<PveArrows>(false);
            foreach (var pieces in new[] {path.Planned, path.OverSmall, path.OverBig, path.Done, path.Back})
                foreach (var field in typeof(DrawPath).GetFields())
                    field.SetValue(pieces, Prefab<Transform>(false));

            // The starter config's campaign island, at cell (1, 3).
            var isle = AddPart(pve.BigMapPrefab, "Campaign", typeof(PveMapElementCampaign)).GetComponent<PveMapElementCampaign>();
            isle.Type = PveMapElement.MapElementType.ObjectAbove;
            isle.Position = new[] {new PveMapElement.MapElementCoord(1, 3)};

            var layers = links.UiLayerPrefabs;
            Layer<PveTutorialFingerLayer>(layers).Finger.AddComponent<Animator>();
            var quests = Layer<PveSceneLayer>(layers);
            quests.QuestButtonPrefab = UiPrefab<PveQuestButton>();
            quests.QuestButtonPrefab.AddComponent<Animator>();
            // Campaign maps by campaign id: the starter config's campaign 1, its level two levels down.
            var campaign = Layer<PveCampaignLayer>(layers);
            var map = UiPrefab<RectTransform>();
            AddPart(AddPart(map, "Levels", typeof(RectTransform)), "Level", typeof(OPveLevel));
            campaign.CampaignPrefabs = new[] {map, map};
            var dialog = Layer<QuestDialogLayer>(layers);
            dialog.gameObject.AddComponent<NonDrawingGraphic>();
            foreach (var field in typeof(QuestDialogLayer).GetFields())
                if (field.FieldType == typeof(GameObject) && field.Name != "Dark")
                {
                    var element = PlaceholderPrefab.AddFilled((GameObject)field.GetValue(dialog), typeof(QuestDialogLayerElement));
                    ((QuestDialogLayerElement)element).Bubble.AddComponent<CanvasGroup>();
                }
        }
    }
}
