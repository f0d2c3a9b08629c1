/*
 * Controls the look of a live island. It chooses which trees show on each side, using a random
 * generator seeded from the building position so the layout repeats. It hides all trees on sides
 * that touch big buildings or walls. When a battle starts, it creates a destroyed-island copy with
 * an IIslandFallDown manager, switches to it when damage begins, and drops side pieces as the
 * percent falls or neighbours collapse. UpdateEnvironment stops changing trees once the battle has
 * started. Death drops the pieces on sides that have neighbours and changes materials after a
 * short delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Islands
{
	public class IslandRandomTrees : MonoBehaviour, IBuildingEnvironment, IHomeRestore, IShowDeath, IShowDestroyed
	{
		[Tooltip("Разделить деревья по сторонам")]
		public Transform TreesLeft;
		public Transform TreesRight;
		public Transform TreesUp;
		public Transform TreesDown;
		[Range(0, 1)] public float TreeDensity = 0.5f;
		[Tooltip("Префаб разрушаемого острова")]
		public GameObject DestroyedIslandPrefab;

		/// <summary>
		/// Evaluates to 51. Random.Range with ints excludes the maximum, so fall thresholds lie
		/// between 5 and 50.
		/// </summary>
		private const int MaxIslandSidePercent = 100 - 49;
		private const int MinIslandSidePercent = 5; // 5%
		private List<int> _tmpList;
		private List<SideToFallDown> _sidesToFallDown;
		private GameObject _destroyedIsland;
		private IIslandFallDown _destroyedIslandManager;
		/// <summary>
		/// Sides with no big building or wall, checking both the plain and the "1" variant; filled
		/// by UpdateEnvironment.
		/// </summary>
		private NeighbourSide _freeSides;
		/// <summary>
		/// Kept so the fall-down list can be built later, when damage first arrives.
		/// </summary>
		private NeighborInfo _lastNeighbors;
		private bool _warStarted;
		private bool _dead;
		private bool _ruined;

		#region IHomeRestore

		public bool Death
		{
			get { return _dead; }
			set
			{
				if(value) DoDeath();
			}
		}

		#endregion

		public bool NeedDestroyContainer
		{
			get { return false; }
		}

		public void UpdateEnvironment(ICityObject building, NeighborInfo neighbors = null)
		{
			if(_warStarted || neighbors == null) return;
			_lastNeighbors = neighbors;
			if(TreeDensity > 1)
				TreeDensity = 1;

			// Seeded from the position, so repeated calls give the same tree selection.
			var rnd = GetRandom(building.Position);

			var bigNeighbors = neighbors.NeighbourBigBuildings | neighbors.NeighbourWalls;
			UpdateTrees(TreesLeft, (bigNeighbors & NeighbourSide.Left) != 0, rnd);
			UpdateTrees(TreesRight, (bigNeighbors & (NeighbourSide.Right | NeighbourSide.Right1)) != 0, rnd);
			UpdateTrees(TreesUp, (bigNeighbors & NeighbourSide.Up) != 0, rnd);
			UpdateTrees(TreesDown, (bigNeighbors & (NeighbourSide.Down | NeighbourSide.Down1)) != 0, rnd);

			// Rebuilt from scratch on every call, so a neighbour that has been removed frees its
			// side again.
			_freeSides = 0;
			if((bigNeighbors & (NeighbourSide.Left | NeighbourSide.Left1)) == 0) _freeSides |= NeighbourSide.Left;
			if((bigNeighbors & (NeighbourSide.Right | NeighbourSide.Right1)) == 0) _freeSides |= NeighbourSide.Right;
			if((bigNeighbors & (NeighbourSide.Down | NeighbourSide.Down1)) == 0) _freeSides |= NeighbourSide.Down;
			if((bigNeighbors & (NeighbourSide.Up | NeighbourSide.Up1)) == 0) _freeSides |= NeighbourSide.Up;
		}

		public void SetDestroyedPercent(int percent)
		{
			// Only percents below 100 do anything, and a dead island ignores further updates.
			if(percent >= 100 || _dead) return;
			if(!_warStarted)
				PrepareForBattle();
			if(_destroyedIsland != null && !_destroyedIsland.activeSelf)
				SwitchToDestroyedIsland();

			// Built once and sorted by ascending threshold, so the end of the list holds the
			// highest thresholds.
			if(_sidesToFallDown == null)
				_sidesToFallDown = InitSidesToFallDown(_lastNeighbors);
			var count = _sidesToFallDown.Count;
			// Each entry whose threshold is at or above the current percent drops one piece.
			// Example: with thresholds [10, 30, 45], a percent of 40 drops one piece (45), and a
			// later percent of 20 drops another (30).
			while(count-- > 0 && _sidesToFallDown[count].Percent >= percent)
			{
				if(_destroyedIslandManager != null)
					_destroyedIslandManager.ShowFallDown(_sidesToFallDown[count].Side, false);
				_sidesToFallDown.RemoveAt(count);
			}
		}

		public void NeighborDropDown(NeighbourSide side)
		{
			if(_dead) return;
			if(!_warStarted)
				PrepareForBattle();
			if(_destroyedIslandManager != null)
			{
				SwitchToDestroyedIsland();
				// Задвигаем все, так как там идет бой и сосед развалился
				_destroyedIslandManager.ShowFallDown(side, true);
			}
		}

		/// <summary>
		/// Runs once; the copy is created hidden, and SwitchToDestroyedIsland shows it when needed.
		/// </summary>
		public void PrepareForBattle()
		{
			if(_warStarted) return;
			_warStarted = true;
			if(DestroyedIslandPrefab != null)
			{
				_destroyedIsland = Instantiate(DestroyedIslandPrefab);
				var dTransform = _destroyedIsland.transform;
				dTransform.SetParent(transform, false);
				dTransform.localPosition = Vector3.zero;
				dTransform.localRotation = Quaternion.identity;
				_destroyedIslandManager = _destroyedIsland.GetComponent<IIslandFallDown>();
				_destroyedIsland.SetActive(false);
			}
		}

		public void SetRuined(bool ruined)
		{
			if(ruined == _ruined) return;
			_ruined = ruined;

			// Both directions use the DeathIsland material set; a false ruined restores the
			// original materials.
			MaterialUtils.ChangeMaterial(transform, Share.PrefabLinks.Buildings.DeathIsland, !ruined);

			// The delay is shared across all four sides, so trees grow back one after another, 0.1
			// s apart.
			var delay = 0.0f;
			AnimTreesUp(TreesLeft, !ruined, ref delay);
			AnimTreesUp(TreesRight, !ruined, ref delay);
			AnimTreesUp(TreesUp, !ruined, ref delay);
			AnimTreesUp(TreesDown, !ruined, ref delay);
		}

		private void AnimTreesUp(Transform treeContainer, bool startAnim, ref float delay)
		{
			// Every tree, including inactive ones, is set to the end scale. Only a restore adds a
			// grow animation from that scale.
			var endScale = startAnim ? Vector3.one : Vector3.zero;
			var trees = GetTrees(treeContainer, false);
			foreach(var tree in trees)
			{
				tree.transform.localScale = endScale;
				if(startAnim)
				{
					var anim = AnimScaleUp.Create(tree);
					anim.Delay = delay;
					delay += 0.1f;
				}
			}
		}

		#region Death

		private void DoDeath()
		{
			if(_dead) return;
			_dead = true;
			if(!_warStarted)
				PrepareForBattle();
			SwitchToDestroyedIsland();
			// Sides that touch big neighbours or walls lose all their pieces at once.
			if(_destroyedIslandManager != null)
			{
				FallDownIfNotFree(NeighbourSide.Left);
				FallDownIfNotFree(NeighbourSide.Right);
				FallDownIfNotFree(NeighbourSide.Up);
				FallDownIfNotFree(NeighbourSide.Down);
			}

			// The coroutine waits 0.2 s and then applies the death material on the destroyed copy.
			StartCoroutine(ReplaceMaterialOnDeath());
		}

		private void SwitchToDestroyedIsland()
		{
			// Returns when the copy is already shown, so MoveTrees runs only once per switch.
			if(_destroyedIsland == null || _destroyedIsland.activeSelf) return;
			var mr = GetComponent<MeshRenderer>();
			// Hides the live island's mesh so that only the destroyed copy is visible.
			if(mr != null)
				mr.enabled = false;
			_destroyedIsland.SetActive(true);
			if(_destroyedIslandManager != null)
				_destroyedIslandManager.MoveTrees(TreesLeft, TreesRight, TreesUp, TreesDown);
		}

		private void UpdateTrees(Transform trees, bool disable, System.Random rnd)
		{
			if(trees == null) return;
			var count = trees.childCount;
			if(count <= 0) return;
			// Sides that touch big neighbours, and densities below 0.01, hide all of that side's
			// trees.
			if(disable || TreeDensity < 0.01f)
			{
				for(var i = 0; i < count; i++)
					trees.GetChild(i).gameObject.SetActive(false);
				return;
			}
			if(_tmpList == null)
				_tmpList = new List<int>(count);
			else
				_tmpList.Clear();
			for(var i = 0; i < count; i++)
				_tmpList.Add(i);

			// The number of trees shown is at least 1 and at most count. Example: with count 4 and
			// density 0.5, it is ceil(2.0) = 2 or ceil(2.5) = 3, depending on rnd.Next(2).
			var deathCount = Math.Min(count, Math.Max(1, Mathf.CeilToInt((count + rnd.Next(2)) * TreeDensity)));
			while(deathCount-- > 0)
			{
				// Picks without replacement: each chosen index is removed, and the trees left over
				// are hidden below.
				var id = rnd.Next() % _tmpList.Count;
				var child = trees.GetChild(_tmpList[id]);
				_tmpList.RemoveAt(id);
				child.gameObject.SetActive(true);
			}
			foreach(var id in _tmpList)
			{
				var child = trees.GetChild(id);
				child.gameObject.SetActive(false);
			}
		}

		private const float PauseBeforeChangeTextureOnDeath = 0.2f;

		private IEnumerator ReplaceMaterialOnDeath()
		{
			yield return new WaitForSeconds(PauseBeforeChangeTextureOnDeath);
			if(_destroyedIslandManager != null)
			{
				_destroyedIslandManager.SetDeathMaterial(true);
			}
		}

		/// <summary>
		/// Only sides with no neighbour on either variant are added, and the list stays empty
		/// without a manager.
		/// </summary>
		private List<SideToFallDown> InitSidesToFallDown(NeighborInfo neighbors)
		{
			var result = new List<SideToFallDown>();
			if(_destroyedIslandManager != null)
			{
				var neib = neighbors.NeighbourBigBuildings | neighbors.NeighbourWalls;
				if((neib & (NeighbourSide.Left | NeighbourSide.Left1)) == 0)
				{
					AddSideToFallDown(NeighbourSide.Left, ref result);
				}
				if((neib & (NeighbourSide.Right | NeighbourSide.Right1)) == 0)
				{
					AddSideToFallDown(NeighbourSide.Right, ref result);
				}
				if((neib & (NeighbourSide.Down | NeighbourSide.Down1)) == 0)
				{
					AddSideToFallDown(NeighbourSide.Down, ref result);
				}
				if((neib & (NeighbourSide.Up | NeighbourSide.Up1)) == 0)
				{
					AddSideToFallDown(NeighbourSide.Up, ref result);
				}
				result.Sort(IslandSideComparer);
			}
			return result;
		}

		private void AddSideToFallDown(NeighbourSide side, ref List<SideToFallDown> list)
		{
			// Every side passed in is free, so about one time in five the whole side is left out
			// and never falls from damage.
			if((_freeSides & side) != 0 && UnityEngine.Random.value >= 0.8f)
				return;
			if(_destroyedIslandManager != null)
			{
				var sideCount = _destroyedIslandManager.CountFallDown(side);
				// Adds one entry per child piece, each with its own random threshold.
				while(sideCount-- > 0)
				{
					list.Add(new SideToFallDown(UnityEngine.Random.Range(MinIslandSidePercent, MaxIslandSidePercent), side));
				}
			}
		}

		private void FallDownIfNotFree(NeighbourSide side)
		{
			if((_freeSides & side) == 0)
				_destroyedIslandManager.ShowFallDown(side, true); // Задвигаем все
		}

		#endregion

		#region private

		private IEnumerable<GameObject> GetTrees(Transform trees, bool onlyEnabled)
		{
			if(trees != null)
			{
				int treeCount = trees.childCount;
				while(treeCount-- > 0)
				{
					var obj = trees.GetChild(treeCount).gameObject;
					if(!onlyEnabled || obj.activeSelf)
						yield return obj;
				}
			}
		}

		private int IslandSideComparer(SideToFallDown x, SideToFallDown y)
		{
			// Subtraction cannot overflow because thresholds are at most 50.
			return x.Percent - y.Percent;
		}

		private static System.Random GetRandom(global::Common.Geometry.FVector position)
		{
			// Example: raw Y = 2 and raw X = 5 give the seed 2 * 97 + 5 = 199.
			return new System.Random(position.Y.RawValue * 97 + position.X.RawValue);
		}

		#endregion
	}

	/// <summary>
	/// One pending piece drop: it fires once the percent reaches Percent or below, and drops one
	/// piece from Side.
	/// </summary>
	internal class SideToFallDown
	{
		internal int Percent;
		internal NeighbourSide Side;

		public SideToFallDown(int percent, NeighbourSide side)
		{
			Percent = percent;
			Side = side;
		}
	}
}
