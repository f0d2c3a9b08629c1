/*
 * Completes the city links in two halves. It adds blank building prefabs: damage rings, five
 * finish effects and a wall with its joiner. It also builds the building info window under its
 * layer, with bars, a scroll content and the upgrade button inside its block.
 */
using System.Linq;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.BuildingGameObject;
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
        /// The city jobs: the building info and upgrade window, the mortar's damage rings, the
        /// finished-building effects (one per building size) and the wall's model with its joiner.
        /// </summary>
        static partial void LinkCity(PrefabLinks links)
        {
            var buildings = links.Buildings;
            buildings.DamageRadiusInner = new BuildingLinks.DamageRadius {Radius = 1, Prefab = Prefab<Transform>(false)};
            // The outer ring list reuses the inner ring object, so both refer to the same radius-1
            // prefab.
            buildings.DamageRadiusOuter = new[] {buildings.DamageRadiusInner};
            // Indices 0 to 4 are filled, one per building size.
            buildings.ConstructDoneEffects = Enumerable.Range(0, 5).Select(i => Prefab<Transform>(false)).ToArray();
            buildings.Wall = new[] {new BuildingLinks.BuildingLink {HomePrefab = Prefab<WallJoiner>(false)}};

            var info = UiPrefab<BuildingInfoScript>().GetComponent<BuildingInfoScript>();
            info.transform.SetParent(Layer<BuildingInfoLayer>(links.UiLayerPrefabs).transform, false);
            // Three children named "Bar", each with its own ParameterBar; the loop below gives
            // every bar its four named parts.
            info.Bars = Enumerable.Range(0, 3).Select(i => AddPart(info.gameObject, "Bar", typeof(ParameterBar)).GetComponent<ParameterBar>()).ToArray();
            foreach (var bar in info.Bars)
                AddParts(bar.gameObject, "Label", typeof(TextMeshProUGUI), "Icon", typeof(Image), "MainBar", typeof(Image), "UpgradeBar", typeof(Image));
            // The content child carries the aspect layout and becomes the ScrollRect's content.
            info.ScrollArea.content = (RectTransform)AddPart(info.ScrollArea.gameObject, "Content", typeof(HorizontalLayoutWithAspect)).transform;
            info.UpgradeButton.transform.SetParent(info.UpgradeBlock.transform, false);
        }
    }
}
