/*
 * Builds a preview model of a building at a given level, hands it to a UI raw image for display,
 * then records that image's aspect ratio. ShowModelInfo instantiates the home prefab and picks one
 * of three layouts: three wall copies on a two-wide island, other multi-tile buildings that are
 * neither traps nor turrets on a sized island, or the bare building. CreateInfoContainer supplies
 * the island-backed root for the first two. A static material field persists between calls so that
 * the previous ground material copy is destroyed before a new one is taken.
 */
using BelriNex.Unity;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Ui;
using Unity.GameEngine;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui {
    public static class BuildingRendererHelper {
        /// <summary>
        /// Ground material instance taken on the last call that cleared a ground texture; it is
        /// destroyed before being replaced.
        /// </summary>
        private static Material _tempMaterial;

        /// <summary>
        /// Width over height of the image rect after the model is set, e.g. 200 by 100 gives 2.
        /// </summary>
        public static float AspectRatio { get; private set; }

        public static void ShowModelInfo (Model.Config.BuildingDescription description, int level, RawImage image) {
            int islandSize = description.Width.IntValue;
            var prefab = Share.PrefabLinks.Buildings.GetBuildingPrefab (description, level, BuildingDestination.Home);

            GameObject go;
            var building = Object.Instantiate (prefab);

            var randomTrees = building.GetComponent<BuildingRandomTrees> ();
            if (randomTrees != null) {
                randomTrees.HideAllTrees ();
            }

            // The first instance is reused as the leftmost wall and two more are made. They are
            // spaced one unit apart at x -1.3, -0.3 and 0.7. The first gets SetWalls(false, false)
            // and the others get SetWalls(true, false).
            if (description.SpecialType == Model.Config.SpecialBuilding.Wall) {
                go = CreateInfoContainer (2, false);

                building.transform.SetParent (go.transform, false);
                building.transform.localPosition = new Vector3 (-1.3f, 0, -1);
                WallJoiner joiner;
                joiner = building.GetComponent<WallJoiner> ();
                joiner.SetWalls (false, false);

                building = Object.Instantiate (prefab);
                building.transform.SetParent (go.transform, false);
                building.transform.localPosition = new Vector3 (-0.3f, 0, -1);
                joiner = building.GetComponent<WallJoiner> ();
                joiner.SetWalls (true, false);

                building = Object.Instantiate (prefab);
                building.transform.SetParent (go.transform, false);
                building.transform.localPosition = new Vector3 (0.7f, 0, -1);
                joiner = building.GetComponent<WallJoiner> ();
                joiner.SetWalls (true, false);
            } else if (islandSize > 1 && !description.Trap && !description.IsTurret) {
                // Ships get an island variant with a hole.
                go = CreateInfoContainer (islandSize, description.SpecialType == Model.Config.SpecialBuilding.Ship);

                building.transform.SetParent (go.transform, false);
                building.transform.localPosition = Vector3.zero;

                if (description.SpecialType != Model.Config.SpecialBuilding.Camp) {
                    // Hide ground
                    var transform = global::Unity.Utils.Utils.FindRecursive (building, "Ground");
                    if (transform != null) {
                        var ground = transform.GetComponent<MeshRenderer> ();
                        if (ground != null) {
                            if (_tempMaterial != null) {
                                Object.Destroy (_tempMaterial);
                            }
                            // Reading material gives this renderer its own copy, so clearing its
                            // texture leaves the prefab's shared material unchanged.
                            _tempMaterial = ground.material;
                            _tempMaterial.mainTexture = null;
                        }
                    }
                }
            } else {
                // No container is made here, so the instantiated building itself is the model
                // root.
                go = building;
                if (description.Trap) {
                    foreach (var wiggle in building.GetComponentsInChildren<global::Unity.Utils.Animations.TranslateWiggle>()) {
                        wiggle.enabled = false;
                    }
                } else if (description.IsTurret) {
                    var transform = global::Unity.Utils.Utils.FindRecursive (building, "Ground");
                    if (transform != null) {
                        transform.gameObject.SetActive (false);
                    }
                }
            }

            UiModelRendererSimple.SetModel (image, go, Share.UiEngine.UiCanvas.scaleFactor);
            Vector2 size = global::Unity.Utils.RectTransformExtensions.GetSize (image.rectTransform);
            // Measured after SetModel so the ratio reflects the image's current rect.
            AspectRatio = size.x / size.y;
        }

        /// <summary>
        /// Returns an empty root holding an island sized to the footprint, placed at its origin,
        /// for callers to parent buildings under.
        /// </summary>
        private static GameObject CreateInfoContainer (int islandSize, bool withHole) {
            var container = new GameObject ("BuildingInfoModel");
            var island = Object.Instantiate (Share.PrefabLinks.GetInfoIslandBySize (islandSize, withHole));
            island.transform.SetParent (container.transform, false);
            island.transform.localPosition = Vector3.zero;
            return container;
        }
    }
}
