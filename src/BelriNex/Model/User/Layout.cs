/*
 * Saved arrangement of buildings: a position list indexed by building index, where a negative X
 * marks a building with no place. Copy snapshots the current positions. Clear and Move touch only
 * built or constructing buildings, and Left lists the unplaced ones. RemoveOnObstacles checks each
 * placed building against map bounds, obstacles and earlier buildings.
 */
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
	[Dto]
	public class Layout {
		/// <summary>
		/// Entry i belongs to building index i. The list may be shorter than the building list, and
		/// missing entries count as unplaced.
		/// </summary>
		public IList<FVector> Position;

		public Layout() {
			Position = new List<FVector>();
		}

		public Layout(Layout layout) {
			Position = new List<FVector>(layout.Position);
		}

		/// <summary>
		/// Buildings at level 0 that are not under construction are neither cleared nor moved.
		/// </summary>
		public bool Moveable(Building bld) {
			return bld.Level > 0 || bld.UnderConstruction;
		}

		public void Remove(Building building) {
			Remove(building.Index);
		}

		public void Remove(int idx) {
			// Indices past the end of the list are ignored.
			if (idx < Position.Count) {
				Position[idx] = new FVector(-1f, -1f);
			}
		}

		public bool Positioned(int index) {
			return index < Position.Count && Position[index].X >= 0;
		}

		public void Clear(City city) {
			for (int i = 0; i != Position.Count; i++) {
				if (Moveable(city.Buildings[i])) {
					Remove(i);
				}
			}
		}

		public IEnumerable<Building> Left(IList<Building> buildings) {
			for (int i = 0; i != buildings.Count; i++) {
				// If this building does not have coordinates or it is not contained in our list.
				if (i < Position.Count && Position[i].X >= 0) {
					continue;
				}
				yield return buildings[i];
			}
		}

		public void Copy(City city) {
			Position.Clear();
			foreach (Building b in city.Buildings.Buildings) {
				Position.Add(b.Position);
			}
		}

		/// <summary>
		/// The grid starts from the obstacle cells, and each placed building is stamped in list
		/// order, so a building overlapping an earlier one is the one rejected. With doIt false the
		/// first problem is returned and nothing changes. Otherwise offending entries are unplaced
		/// and the last problem found is returned.
		/// </summary>
		public ChangeCityReply RemoveOnObstacles(Config.Config config, City city, bool doIt = true) {
			ulong[] obstacleMask = new ulong[config.Building.CitySize.HeightInt];
			city.FillObstaclesMask(obstacleMask);	
			ChangeCityReply result = ChangeCityReply.Success;
			for (int i = 0; i != Position.Count; i++) {
				FVector pos = Position[i];
				if (pos.X < 0) {
					continue;
				}

				FSize size = city.Buildings[i].Size;
				if (CityUtils.CorrectLocation(config.Building, FRect.FromCenterAndSize(pos, size)) != ChangeCityReply.Success) {
					result = ChangeCityReply.OutOfMap;
					if (!doIt) {
						return result;
					}
					Remove(i);
					continue;
				}

				if (!CityObjectUtils.AddToMask(CityObjectUtils.ObjectRect(pos, size), obstacleMask)) {
					result = ChangeCityReply.Overlap;
					if (!doIt) {
						return result;
					}
					Remove(i);
				}
			}
			return result;
		}

		public void Move(City city, int dx, int dy) {
			// The offset is in whole tiles, and unplaced entries are skipped.
			FVector delta = new FVector(dx, dy, false);
			for (int i = 0; i < Position.Count; i++) {
				if (!Moveable(city.Buildings[i]) || Position[i].X < 0) {
					continue;
				}
				Position[i] += delta;
			}
		}
	}
}
