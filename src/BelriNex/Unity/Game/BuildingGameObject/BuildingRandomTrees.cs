/*
 * Shows a seeded, repeatable subset of the decorative trees placed under TreesLayer. The seed
 * comes from the building's position and rotation, so the same building at the same place and
 * facing always gets the same trees. The other methods act only on the trees that are currently
 * active: they shrink or restore them when the home base is ruined or repaired, copy them as
 * death-tree prefabs into a battle container, or hide them.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using UnityEngine;
using Unity.Utils.Animations;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    /// <summary>
    /// chooses trees of the building and shows them randomly, depending on the building position and rotation
    /// </summary>
    public class BuildingRandomTrees : MonoBehaviour, IBuildingEnvironment, IHomeRestore
    {
        public Transform TreesLayer;

        /// <summary>
        /// Value from 0..1
        /// 0 - remove all trees
        /// 1 - display all tries
        /// </summary>
        [Range(0,1)]
        public float TreeDensity = 0.5f;

        /// <summary>
        /// Reusable buffer of child indices not yet chosen, cleared rather than reallocated on each
        /// update.
        /// </summary>
        private List<int> _tmpList;

        #region IBuildingChangeEnvironment

        public void UpdateEnvironment(ICityObject building, NeighborInfo neighbors = null)
        {
            if (TreesLayer != null)
            {
                var childCount = TreesLayer.childCount;
                if (childCount > 0)
                {
                    // Only the upper bound is clamped; a zero or negative density fails the check
                    // below and leaves every tree hidden.
                    if (TreeDensity > 1)
                        TreeDensity = 1;

                    if (_tmpList == null)
                    {
                        _tmpList = new List<int>(childCount);
                    }
                    else
                    {
                        _tmpList.Clear();
                    }

                    // выключаем все деревья и заносим в список индекс каждого дерева
                    for (var i = 0; i < childCount; i++)
                    {
                        _tmpList.Add(i);
                        TreesLayer.GetChild(i).gameObject.SetActive(false);
                    }

                    if (0 < TreeDensity)
                    {
                        // по плотности и позиции, выбираем элементы, которые надо включить
                        FVector position = building.Position;
                        var rotation = (int) building.Rotation;
                        // The seed is Y raw × 100 + X raw + rotation; for example Y 3, X 5 and
                        // rotation 2 give 307.
                        var rnd = new System.Random(position.Y.RawValue*100 + position.X.RawValue + rotation);

                        // The count is ceil((children + 0 or 1) × density), at least 1 and at most
                        // the child count. With 4 children and density 0.5 it is 2 when Next(2)
                        // gives 0, and ceil(2.5) = 3 when it gives 1.
                        var treesToShow = Mathf.Min(childCount, Mathf.Max(1, Mathf.CeilToInt((childCount + rnd.Next(2))*TreeDensity)));
                        while (treesToShow-- > 0)
                        {
                            var treeIndex = rnd.Next()%_tmpList.Count;
                            var tree = TreesLayer.GetChild(_tmpList[treeIndex]);

                            // Removing the chosen index means no tree is picked twice.
                            _tmpList.RemoveAt(treeIndex);
                            tree.gameObject.SetActive(true);
                            // Each shown tree is turned by −90° about Y for every rotation step.
                            tree.localRotation = Quaternion.Euler(0, -90*rotation, 0);
                        }
                    }
                }
            }
        }
        #endregion

        public void SetRuined(bool ruined)
        {
            var delay = 0.0f;
            // Ruined trees stay active and are only scaled to zero, so AllVisibleTrees still
            // yields them for a later restore.
            var toScale = ruined ? Vector3.zero : Vector3.one;
            foreach (var tree in AllVisibleTrees())
            {
                tree.transform.localScale = toScale;
                if (!ruined)
                {
                    var resetScale = AnimScaleUp.Create(tree);
                    resetScale.Delay = delay;
                    // Restored trees start their scale-up one after another, with delays of 0,
                    // 0.1, 0.2 s and so on.
                    delay += 0.1f;
                }
            }
        }

        public void PrepareForBattle(Transform ruinedContainer)
        {
            if (ruinedContainer == null) return;

            var deathTrees = Share.PrefabLinks.Buildings.DeathTrees;
            // we add a trees block for each visible trees
            foreach (var tree in AllVisibleTrees())
            {
                // Unity's shared Random picks the prefab, so unlike the tree layout this choice is
                // not repeatable.
                var newTree = Instantiate(deathTrees[UnityEngine.Random.Range(0, deathTrees.Length)]).transform;
                newTree.SetParent(ruinedContainer, false);
                newTree.position = tree.transform.position;
            }
        }

        public void HideAllTrees()
        {
            foreach (var tree in AllVisibleTrees())
            {
                tree.SetActive(false);
            }
        }

        /// <summary>
        /// Lazily yields each active child once by index, so callers may deactivate trees while
        /// iterating.
        /// </summary>
        private IEnumerable<GameObject> AllVisibleTrees()
        {
            if (TreesLayer != null)
            {
                var treeCount = TreesLayer.childCount;
                if (treeCount > 0)
                {
                    for (var i = 0; i < treeCount; i++)
                    {
                        var obj = TreesLayer.GetChild(i).gameObject;
                        if (obj.activeSelf)
                        {
                            yield return obj;
                        }
                    }
                }
            }
        }
    }
}
