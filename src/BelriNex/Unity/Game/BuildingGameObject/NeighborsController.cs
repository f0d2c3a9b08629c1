/*
 * Keeps adjacency data for placed buildings. Each registered building gets a NeighborData, and any
 * change only sets dirty flags, so the work is done in Update. Update rebuilds the neighbor lists
 * of flagged entries by comparing rectangles with GetSide and refreshes their wall and
 * big-building masks. It then hands the NeighborData to every IComponentForBuilding in each
 * container whose surroundings changed and calls UpdateModel. It also publishes the view-space
 * bounds of all buildings plus static obstacles in the shared LastBaseRect.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
	public class NeighborsController
	{
		/// <summary>
		/// Static, so it is shared by every instance; holds min x, min z, max x and max z in view
		/// space, widened by one unit around the buildings.
		/// </summary>
		public static Vector4 LastBaseRect;
		private bool _needUpdate;
		
		/// <summary>
		/// Same layout as LastBaseRect; starts inverted with MaxValue and MinValue, so the first
		/// AddStaticObstacle sets each bound outright.
		/// </summary>
		private Vector4 _obstaclesRect = new Vector4(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
		
		private readonly List<NeighborData> _buildings = new List<NeighborData>();
		/// <summary>
		/// Reused buffer for component lookups in Update, avoiding an allocation per building.
		/// </summary>
		private readonly List<IComponentForBuilding> _tmp = new List<IComponentForBuilding>();
		
		public void AddBuilding(IBuilding building, Container<IComponent> container)
		{
			// Later steps read Description.SpecialType of every building and its neighbors, so
			// entries without one are refused.
			if (building.Description == null)
			{
				Debug.LogWarning("Wrong building=" + building);
				return;
			}
			
			_needUpdate = true;
			
			var data = new NeighborData(building, container);
			_buildings.Add(data);
		}
		
		public void RemoveBuilding(IBuilding building)
		{
			var data = GetBuildingData(building);
			if (data != null)
			{
				_needUpdate = true;
				// Removed from the list before RemoveAll, so it is no longer found as a neighbor;
				// its former neighbors get flags to rebuild their masks on the next Update.
				_buildings.Remove(data);
				data.RemoveAll();
			}
			else Debug.LogWarning("Undefined RemoveBuilding=" + building);
		}
		
		public void BuildingChanged(IBuilding building)
		{
			var data = GetBuildingData(building);
			if (data == null) return;
			
			_needUpdate = true;
			// Keeps the entry but drops its links, so the next Update recomputes its neighbors
			// from the current rect.
			data.RemoveAll();
		}
		
		public void ChangeBuildingForMoving(IBuilding oldBuilding, IBuilding newBuilding)
		{
			var data = GetBuildingData(oldBuilding);
			if (data != null)
			{
				_needUpdate = true;
				// Keeps the same entry and component container but swaps the building, so its
				// neighbors are rebuilt from the new position.
				data.SetNewBuilding(newBuilding);
			}
			else Debug.LogWarning("Undefined ChangeBuilding=" + oldBuilding + " newBuilding=" + newBuilding);
		}
		
		public void AddStaticObstacle(FRect rect)
		{
			// Model coordinates map to view x and z; the obstacle bounds only grow until Clear
			// resets them.
			var v1 = View.Model2View(rect.X1, rect.Y1);
			var v2 = View.Model2View(rect.X2, rect.Y2);
			
			if (_obstaclesRect.x > v1.x) _obstaclesRect.x = v1.x;
			if (_obstaclesRect.y > v1.z) _obstaclesRect.y = v1.z;
			if (_obstaclesRect.z < v2.x) _obstaclesRect.z = v2.x;
			if (_obstaclesRect.w < v2.z) _obstaclesRect.w = v2.z;
			
			_needUpdate = true;
		}
		
		public void Clear()
		{
			_buildings.Clear();
			_needUpdate = false;
			_obstaclesRect.Set(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
		}
		
		public void Refresh()
		{
			_needUpdate = true;
		}

		public void Update()
		{
			if (!_needUpdate) return;
			_needUpdate = false;

			FRect rect;
			
			{
				// With no buildings, rect stays a default FRect and still feeds LastBaseRect.
				rect = new FRect();
				bool first = true;
				for (int i = 0; i < _buildings.Count; i++)
				{
					var data = _buildings[i];
					if (first)
					{
						first = false;
						rect = data.Building.Rect();
					}
					else rect.Union(data.Building.Rect());
					
					// A full recompute runs Clear, which resets NeedUpdateNeighbourMasks, so the
					// mask step only runs for entries that merely lost a neighbor.
					if (data.NeedUpdate) DoUpdateNeighbor(data);
					if (data.NeedUpdateNeighbourMasks) data.UpdateNeighbourMasks();
				}
			}
			
			// Runs after every neighbor list is settled, so components see final data; the flags
			// are reset here and not in the first loop, because DoUpdateNeighbor reads other
			// entries' NeedUpdate.
			for (int k = 0; k < _buildings.Count; k++)
			{
				var data = _buildings[k];
				if (data.NeedUpdateBuildingEnvironment)
				{
					data.Container.GetAllOf(_tmp);
					for (int t = 0; t < _tmp.Count; t++)
					{
						var obj = _tmp[t];
						obj.Neighbors = data;
						obj.UpdateModel();
					}
				}
				data.NeedUpdate = false;
				data.NeedUpdateBuildingEnvironment = false;
			}

			Vector3 p1 = View.Model2View(rect.X1, rect.Y1);
			Vector3 p2 = View.Model2View(rect.X2, rect.Y2);
			// Example: if the building corners map to view x 0 and 4, the x bounds become -1 and 5
			// unless an obstacle reaches further.
			LastBaseRect.Set(Mathf.Min(p1.x - 1, _obstaclesRect.x), Mathf.Min(p1.z - 1, _obstaclesRect.y), Mathf.Max(p2.x + 1, _obstaclesRect.z), Mathf.Max(p2.z + 1, _obstaclesRect.w));
		}
		
		private void DoUpdateNeighbor(NeighborData data)
		{
			data.Clear();

			var rect = data.Building.Rect();
			
			for (int t = 0; t < _buildings.Count; t++)
			{
				var tmp = _buildings[t];
				if (tmp == data) continue;
				
				var side = GetSide(rect, tmp.Building.Rect());
				if (side == NeighbourSide.Null) continue;
				
				data.AddNeighbor(side, tmp);
				
				// An entry still flagged NeedUpdate finds this pair on its own pass, so links are
				// mirrored only into settled entries, which avoids duplicates.
				if (!tmp.NeedUpdate) tmp.AddNeighbor(side.OppositeSide(), data);
			}

			// Islands are computed once here, because AddNeighbor skips them while NeedUpdate is
			// set.
			data.UpdateSmallIslands();
		}
		
		private NeighborData GetBuildingData(IBuilding building)
		{
			for (int t = 0; t < _buildings.Count; t++)
			{
				// Compares references and returns the first match, or null if there is none.
				if (_buildings[t].Building == building) return _buildings[t];
			}
			return null;
		}
		
		/// <summary>
		/// Classifies other's position relative to orig from four edge gaps: l1 on the left, l2 on
		/// the right, b1 above and b2 below, where 0 means touching and 1 a one-unit gap. Negative
		/// b1 and b2 mean the Y ranges overlap, which gives a pure side. Example: orig X 0..2 and
		/// other X 3..5 with overlapping Y give l2 = 1, so the result is Right1. Corners combine a
		/// vertical gap of 0 or 1 with a horizontal one; anything farther gives Null.
		/// </summary>
		private static NeighbourSide GetSide(FRect orig, FRect other)
		{
			NeighbourSide result = NeighbourSide.Null;

			int l1 = (orig.X1 - other.X2).IntValue;
			int l2 = (other.X1 - orig.X2).IntValue;
			int b1 = (other.Y1 - orig.Y2).IntValue;
			int b2 = (orig.Y1 - other.Y2).IntValue;

			if (b1 < 0 && b2 < 0) // Y
			{
				if (l1 == 0) result = NeighbourSide.Left;
				else if (l1 == 1) result = NeighbourSide.Left1;
				else if (l2 == 0) result = NeighbourSide.Right;
				else if (l2 == 1) result = NeighbourSide.Right1;
			}
			else if (l2 < 0 && l1 < 0) // X
			{
				if (b2 == 0) result = NeighbourSide.Down;
				else if (b2 == 1) result = NeighbourSide.Down1;
				else if (b1 == 0) result = NeighbourSide.Up;
				else if (b1 == 1) result = NeighbourSide.Up1;
			}
			else if (b1 == 0)
			{
				if (l1 == 0) result = NeighbourSide.LeftUp;
				else if (l1 == 1) result = NeighbourSide.LeftLeftUp1;
				else if (l2 == 0) result = NeighbourSide.RightUp;
				else if (l2 == 1) result = NeighbourSide.RightRightUp1;
			}
			else if (b1 == 1)
			{
				if (l1 == 0) result = NeighbourSide.LeftUpUp1;
				else if (l1 == 1) result = NeighbourSide.LeftUp1;
				else if (l2 == 0) result = NeighbourSide.RightUpUp1;
				else if (l2 == 1) result = NeighbourSide.RightUp1;
			}
			else if (b2 == 0)
			{
				if (l1 == 0) result = NeighbourSide.LeftDown;
				else if (l1 == 1) result = NeighbourSide.LeftLeftDown1;
				else if (l2 == 0) result = NeighbourSide.RightDown;
				else if (l2 == 1) result = NeighbourSide.RightRightDown1;
			}
			else if (b2 == 1)
			{
				if (l1 == 0) result = NeighbourSide.LeftDownDown1;
				else if (l1 == 1) result = NeighbourSide.LeftDown1;
				else if (l2 == 0) result = NeighbourSide.RightDownDown1;
				else if (l2 == 1) result = NeighbourSide.RightDown1;
			}

			return result;
		}
		
		/// <summary>
		/// Per-building neighbor state plus the dirty flags the controller reads; NeighborsData and
		/// the masks come from NeighborInfo.
		/// </summary>
		internal class NeighborData : NeighborInfo
		{
			internal bool NeedUpdateBuildingEnvironment;
			internal bool NeedUpdateNeighbourMasks;
			
			internal bool NeedUpdate = true;

			public NeighborData(IBuilding building, Container<IComponent> container)
				: base(building, container)
			{
			}

			public void AddNeighbor(NeighbourSide side, NeighborData data)
			{
				NeighborsData.Add(new KeyValuePair<NeighbourSide, NeighborInfo>(side, data));
				NeedUpdateBuildingEnvironment = true;

				var walls = NeighbourWalls;
				var bigBuildings = NeighbourBigBuildings;
				
				var desc = data.Building.Description;
				// A wall sets the side in the wall mask, a trap counts toward neither mask, and
				// any other type marks a big building.
				if (desc.SpecialType == SpecialBuilding.Wall)
				{
					walls |= side;
				}
				else if (desc.SpecialType != SpecialBuilding.Trap)
				{
					bigBuildings |= side;
				}
				
				if (NeighbourWalls != walls || NeighbourBigBuildings != bigBuildings)
				{
					NeighbourWalls = walls;
					NeighbourBigBuildings = bigBuildings;
					
					// Entries awaiting a full recompute get their islands at the end of
					// DoUpdateNeighbor instead.
					if (!NeedUpdate) UpdateSmallIslands();
				}
			}
			
			public void RemoveNeighbor(NeighborData data)
			{
				for (int t = 0; t < NeighborsData.Count; t++)
				{
					if (NeighborsData[t].Value == data)
					{
						NeighborsData.RemoveAt(t);
						NeedUpdateBuildingEnvironment = true;
						NeedUpdateNeighbourMasks = true;
						break;
					}
				}
			}
			
			public void RemoveAll()
			{
				// Unlinks this entry from each neighbor, which flags them to rebuild their masks
				// and refresh their components.
				for (int i = 0; i < NeighborsData.Count; i++)
				{
					((NeighborData)NeighborsData[i].Value).RemoveNeighbor(this);
				}
				
				Clear();
				NeedUpdate = true;
			}


			public void Clear()
			{
				NeighborsData.Clear();
				NeighbourWalls = NeighbourSide.Null;
				NeighbourBigBuildings = NeighbourSide.Null;
				SmallIslands = NeighbourSide.Null;

				// Components must be told about the emptied list even if no neighbor is added
				// back.
				NeedUpdateBuildingEnvironment = true;
				NeedUpdateNeighbourMasks = false;
			}
			
			public void UpdateNeighbourMasks()
			{
				NeedUpdateNeighbourMasks = false;
				
				var walls = NeighbourSide.Null;
				var bigBuildings = NeighbourSide.Null;

				for (int i = 0; i < NeighborsData.Count; i++)
				{
					var building = NeighborsData[i].Value;
					var side = NeighborsData[i].Key;
					
					var desc = building.Building.Description;
					if (desc.SpecialType == SpecialBuilding.Wall)
					{
						walls |= side;
					}
					else if (desc.SpecialType != SpecialBuilding.Trap)
					{
						bigBuildings |= side;
					}
				}
				
				// Islands depend only on the masks, so they are recomputed only when a mask
				// changed.
				if (NeighbourWalls != walls || NeighbourBigBuildings != bigBuildings)
				{
					NeighbourWalls = walls;
					NeighbourBigBuildings = bigBuildings;
					
					UpdateSmallIslands();
				}
			}
			
			public void UpdateSmallIslands()
			{
				var islands = NeighbourSide.Null;
				
				// Only wall buildings have small islands; any other type keeps Null.
				if (Building.Description.SpecialType == SpecialBuilding.Wall)
				{
					islands = WallUtils.CalcSmallIslands(NeighbourBigBuildings, NeighbourWalls);
				}
				SmallIslands = islands;
			}

			public void SetNewBuilding(IBuilding newBuilding)
			{
				Building = newBuilding;
				RemoveAll();
			}
		}
	}
}
