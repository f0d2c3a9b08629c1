/*
 * Controls a destroyed island copy whose four side containers each hold pieces that can fall off
 * one at a time or all at once. Fallen pieces are kept in a set, and every method that walks a
 * side skips them. MoveTrees should run before SetDeathMaterial. It moves the live island's trees
 * onto matching pieces and pairs each tree with a hidden burnt copy, and SetDeathMaterial later
 * swaps those pairs. The last dust-effect time is static, so it is shared by all instances.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.Islands
{
    public class IslandFallDown : MonoBehaviour, IIslandFallDown
    {
        /// <summary>
        /// Containers whose children are the falling pieces for each side; GetSide maps neighbour
        /// sides onto these four.
        /// </summary>
        public GameObject LeftFallSide;
        public GameObject RightFallSide;
        public GameObject UpFallSide;
        public GameObject DownFallSide;

        /// <summary>
        /// Static, so across every island at most one dust effect starts per second of game time.
        /// </summary>
        private static float _lastEffectFallingTime;
        /// <summary>
        /// Pieces already dropped; created on the first fall, so null means nothing has fallen yet.
        /// </summary>
        private HashSet<GameObject> _falled;
        /// <summary>
        /// Flat list of pairs: the live tree at an even index, then its burnt copy (possibly null)
        /// at the next index.
        /// </summary>
        private List<GameObject> _trees;
        private GameObject _otherTreesContainer;

        /// <summary>
        /// With full false this drops only the first active piece that has not fallen yet; with
        /// full true it drops every such piece. Nothing happens on an inactive island or a diagonal
        /// side.
        /// </summary>
        public void ShowFallDown(NeighbourSide side, bool full)
        {
            var sideContainer = GetSide(side);
            if(sideContainer == null || !gameObject.activeSelf) return;
            var sideTransform = sideContainer.transform;
            var count = sideTransform.childCount;
            for(var i = 0; i < count; i++)
            {
                var go = sideTransform.GetChild(i).gameObject;
                if(!go.activeSelf || IsPieceFalled(go)) continue;
                FallPiece(go);
                if(!full)
                    return;
            }
        }

        /// <summary>
        /// Counts every child of the side, including inactive and already fallen pieces; diagonal
        /// sides give 0.
        /// </summary>
        public int CountFallDown(NeighbourSide side)
        {
            var sideContainer = GetSide(side);
            return sideContainer != null ? sideContainer.transform.childCount : 0;
        }

        /// <summary>
        /// Pieces that have already fallen keep their material, because ChangeMaterial skips them.
        /// </summary>
        public void SetDeathMaterial(bool toDeath)
        {
            // Nothing changes without prefab links or a non-empty DeathIsland material list.
            if(Share.PrefabLinks == null) return;
            var deathReplaceMaterials = Share.PrefabLinks.Buildings.DeathIsland;
            if(deathReplaceMaterials == null || deathReplaceMaterials.Length == 0) return;

            // The island body changes first, then each side; returnOriginal is the inverse of
            // toDeath.
            MaterialUtils.ChangeMaterial(transform, deathReplaceMaterials, !toDeath);
            ChangeMaterial(NeighbourSide.Left, deathReplaceMaterials, !toDeath);
            ChangeMaterial(NeighbourSide.Right, deathReplaceMaterials, !toDeath);
            ChangeMaterial(NeighbourSide.Up, deathReplaceMaterials, !toDeath);
            ChangeMaterial(NeighbourSide.Down, deathReplaceMaterials, !toDeath);
            BurnAllTrees();
        }

        /// <summary>
        /// All four side fields are dereferenced here, so each must be assigned.
        /// </summary>
        public void MoveTrees(Transform treesLeft, Transform treesRight, Transform treesUp, Transform treesDown)
        {
            if(_trees == null)
                _trees = new List<GameObject>(8);
            MoveTreeSide(treesLeft, LeftFallSide.transform);
            MoveTreeSide(treesRight, RightFallSide.transform);
            MoveTreeSide(treesUp, UpFallSide.transform);
            MoveTreeSide(treesDown, DownFallSide.transform);
        }

        public void ChangeMaterial(NeighbourSide side, ReplaceMaterial[] newMaterials, bool returnOriginal)
        {
            var sideContainer = GetSide(side);
            if(sideContainer == null) return;
            var sideTransform = sideContainer.transform;
            var count = sideTransform.childCount;
            for(var i = 0; i < count; i++)
            {
                var piece = sideTransform.GetChild(i);
                if(IsPieceFalled(piece.gameObject)) continue;
                MaterialUtils.ChangeMaterial(piece, newMaterials, returnOriginal);
            }
        }

        /// <summary>
        /// Moves each tree under the side piece that has the same name, so the tree falls together
        /// with that piece. Trees with no matching piece go to a shared "Trees" object. Each tree
        /// also gets a hidden burnt copy.
        /// </summary>
        private void MoveTreeSide(Transform treesContainer, Transform transformFallSide)
        {
            if(treesContainer == null) return;
            var treeCount = transformFallSide.childCount;
            GameObject[] deathTrees = null;
            if(Share.PrefabLinks != null)
                deathTrees = Share.PrefabLinks.Buildings.DeathTrees;

            // Runs backwards because SetParent removes the tree from treesContainer, and this
            // keeps the lower indices valid.
            for(var ti = treesContainer.childCount; ti-- > 0;)
            {
                var tree = treesContainer.GetChild(ti);
                Transform moveToContainer = null;
                for(var fsi = treeCount; fsi-- > 0;)
                {
                    var child = transformFallSide.GetChild(fsi);
                    if(tree.name != child.name) continue;
                    moveToContainer = child;
                    break;
                }
                if(moveToContainer == null)
                {
                    if(_otherTreesContainer == null)
                    {
                        // Created once and reused by every side for trees that have no matching
                        // piece.
                        _otherTreesContainer = new GameObject("Trees");
                        _otherTreesContainer.transform.SetParent(transform, false);
                    }
                    moveToContainer = _otherTreesContainer.transform;

                }
                // worldPositionStays is true, so the tree keeps its place in the scene under the
                // new parent.
                tree.SetParent(moveToContainer, true);
                _trees.Add(tree.gameObject);

                GameObject burn = null;
                if(deathTrees != null)
                {
                    // Random.Range with ints excludes the maximum, so the pick is an index from 1
                    // up to Length - 1.
                    burn = Instantiate(deathTrees[UnityEngine.Random.Range(1, deathTrees.Length)]);
                    // Parented without keeping world position, then moved onto the tree's world
                    // position, so it sits exactly where the tree is.
                    burn.transform.SetParent(moveToContainer, false);
                    burn.transform.position = tree.position;
                    burn.SetActive(false);
                }
                // Added even when null so the list stays in pairs; BurnAllTrees relies on i + 1
                // existing.
                _trees.Add(burn);
            }
        }

        /// <summary>
        /// Each "1" variant maps to the same container as its plain side. Diagonal sides have no
        /// pieces and return null, and any other value throws.
        /// </summary>
        private GameObject GetSide(NeighbourSide side)
        {
            switch(side)
            {
                case NeighbourSide.Left:
                    return LeftFallSide;
                case NeighbourSide.Left1:
                    return LeftFallSide;
                case NeighbourSide.Right:
                    return RightFallSide;
                case NeighbourSide.Right1:
                    return RightFallSide;
                case NeighbourSide.Up:
                    return UpFallSide;
                case NeighbourSide.Up1:
                    return UpFallSide;
                case NeighbourSide.Down:
                    return DownFallSide;
                case NeighbourSide.Down1:
                    return DownFallSide;
                case NeighbourSide.LeftUp:
                    return null;
                case NeighbourSide.LeftDown:
                    return null;
                case NeighbourSide.RightUp:
                    return null;
                case NeighbourSide.RightDown:
                    return null;
                case NeighbourSide.LeftUp1:
                    return null;
                case NeighbourSide.LeftUpUp1:
                    return null;
                case NeighbourSide.LeftLeftUp1:
                    return null;
                case NeighbourSide.LeftDown1:
                    return null;
                case NeighbourSide.LeftLeftDown1:
                    return null;
                case NeighbourSide.LeftDownDown1:
                    return null;
                case NeighbourSide.RightUp1:
                    return null;
                case NeighbourSide.RightRightUp1:
                    return null;
                case NeighbourSide.RightUpUp1:
                    return null;
                case NeighbourSide.RightDown1:
                    return null;
                case NeighbourSide.RightRightDown1:
                    return null;
                case NeighbourSide.RightDownDown1:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException("side", side, null);
            }
        }

        private bool IsPieceFalled(GameObject piece)
        {
            return _falled != null && _falled.Contains(piece);
        }

        private void FallPiece(GameObject piece)
        {
            // A piece can fall only once; repeated calls return here.
            if(IsPieceFalled(piece)) return;
            if(_falled == null)
                _falled = new HashSet<GameObject>();
            _falled.Add(piece);

            // Throttles the dust effect with the shared timestamp. The fall itself is not
            // throttled.
            if(Time.time - _lastEffectFallingTime >= 1.0f && Share.Pools != null && Share.Pools.BattlePool != null)
            {
                _lastEffectFallingTime = Time.time;
                MeshRenderer mr = piece.GetComponent<MeshRenderer>();
                if(mr != null && Share.Pools != null)
                {
                    var b = mr.bounds;
                    Vector3 p = b.center;
                    // The effect is placed at the top centre of the piece's renderer bounds.
                    p.y = b.max.y;
                    var effect = Share.Pools.BattlePool.GetEffect(BattlePoolManager.Effect.IslansDustFalling, 8);
                    effect.transform.position = p;
                }
            }

            // The piece counts as fallen even when the island is inactive; only the animation is
            // skipped.
            if(gameObject.activeSelf)
                FallPieces.DoFallPiece(piece);
        }

        /// <summary>
        /// For each pair, the live tree is hidden and its burnt copy shown. Trees whose parent
        /// piece has already fallen are skipped entirely, so they keep their live look.
        /// </summary>
        private void BurnAllTrees()
        {
            if(_trees == null) return;
            for(var i = 0; i < _trees.Count; i += 2)
            {
                var go = _trees[i];
                if(go != null)
                {
                    // Trees in the shared "Trees" container have that container as parent, which
                    // never falls, so they are always burnt.
                    if(IsPieceFalled(go.transform.parent.gameObject)) continue;
                    go.SetActive(false);
                }
                go = _trees[i + 1];
                if(go != null)
                {
                    go.SetActive(true);
                }
            }
        }
    }
}
