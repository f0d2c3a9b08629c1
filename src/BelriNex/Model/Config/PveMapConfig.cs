/*
 * Static PvE map configuration: a grid of MapCell rows, the HQ position, areas, a collect interval
 * and a speed-drop table. Assigning Cells or Areas rebuilds lookup caches (works by id, area by
 * cell), so the arrays must be reassigned rather than edited in place for the caches to stay
 * current. Helpers check bounds, turn spreadsheet-style cell names into grid vectors, and scale
 * sail time by load through the speed-drop table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveMapConfig {
		/// <summary>
		/// The four orthogonal step offsets; diagonals are not included.
		/// </summary>
		public readonly static Vector[] Neighbors = new Vector[] {
			new Vector(1, 0),
			new Vector(0, 1),
			new Vector(0, -1),
			new Vector(-1, 0),
		};

		public Vector Hq;
		public TimeSpan CollectInterval;
		public PveSpeedDrop[] SpeedDrop;
		MapCell[][] _cells;
		IDictionary<int, PveMapArea> _areas;
		/// <summary>
		/// Filled only by UpdateCells; maps each PveWork id found in the grid to that work.
		/// </summary>
		readonly IDictionary<int, PveWork> _works = new Dictionary<int, PveWork>();
		/// <summary>
		/// Filled only by UpdateAreas; maps each listed cell to the id of its area.
		/// </summary>
		readonly IDictionary<Vector, int> _cell2Area = new Dictionary<Vector, int>();

		public PveMapConfig() {}

		/// <summary>
		/// Assigning the grid rebuilds the work index; a duplicate work id anywhere in the grid
		/// makes the dictionary Add throw.
		/// </summary>
		public MapCell[][] Cells {
			get { return _cells; }
			set {
				_cells = value;
				UpdateCells();
			}
		}

		/// <summary>
		/// Assigning areas rebuilds the cell-to-area index and MaxAreaId.
		/// </summary>
		public IDictionary<int, PveMapArea> Areas {
			get { return _areas; }
			set {
				_areas = value;
				UpdateAreas();
			}
		}

		public int MaxAreaId { get; private set; }

		public int Rows { get { return Cells.Length; } }
		/// <summary>
		/// Reads row 0's width, so the grid must be non-empty, and InMap treats every row as that
		/// wide.
		/// </summary>
		public int Cols { get { return Cells[0].Length; } }

		public IEnumerable<KeyValuePair<Vector, PveCampaign>> Campaigns {
			get {
				for (int y = 0; y != Cells.Length; ++y) {
					for (int x = 0; x != Cells[y].Length; ++x) {
						PveCampaign campaign = Cells[y][x].Content as PveCampaign;
						if (campaign != null) {
							yield return new KeyValuePair<Vector, PveCampaign>(new Vector(x, y), campaign);
						}
					}
				}
			}
		}


		public bool InMap(int x, int y) {
			return x >= 0 && y >= 0 && x < Cols && y < Rows;
		}

		public bool InMap(Vector vector) {
			return vector.X >= 0 && vector.Y >= 0 && vector.X < Cols && vector.Y < Rows;
		}

		public MapCell GetCell(Vector pos) {
			return Cells[pos.Y][pos.X];
		}

		/// <summary>
		/// SpeedDrop must be sorted by Percent for the binary search. If the load is not an exact
		/// threshold, the complement minus one selects the largest threshold below it. Example:
		/// entries (0,100) and (50,80) with load 70 give index 1, so a 10 min sail time becomes
		/// 10*100/80 = 12.5 min. A load below the first threshold gives index -1.
		/// </summary>
		public TimeSpan CalcSailTime(Vector pos, int load) {
			int index = Array.BinarySearch(SpeedDrop, 0, SpeedDrop.Length, new PveSpeedDrop {Percent = load});
			if (index < 0) {
				index = ~index - 1;
			}

			int percent = SpeedDrop[index].Value;
			return GetCell(pos).SailTime.Mul(100).Div(percent);
		}

		/// <summary>
		/// Letters form a base-26 column number counted from 1, and the digits give a row counted
		/// from the bottom. Example with 10 rows: "B3" gives x = 2-1 = 1 and y = 10-3 = 7, and
		/// "AA1" gives x = 27-1 = 26 and y = 9. Input is upper-cased first, and a name without
		/// digits throws.
		/// </summary>
		public static Vector ParseCell(int rows, string cell) {
			int x = 0;
			cell = cell.ToUpperInvariant();
			for (int i = 0; i != cell.Length; ++i) {
				if (Char.IsDigit(cell[i])) {
					return new Vector(x - 1, rows - Int32.Parse(cell.Substring(i)));
				}
				x = x * 26 + (cell[i] - 'A' + 1);
			}
			throw new Exception(string.Format("Invalid cell: {0}", cell));
		}

		public Vector ParseCell(string cell) {
			return ParseCell(Rows, cell);
		}

		/// <summary>
		/// Returns -1 for a cell that belongs to no area.
		/// </summary>
		public int AreaByCell(Vector cell) {
			int data;
			return _cell2Area.TryGetValue(cell, out data) ? data : -1;
		}

		public PveWork Work(int id) {
			PveWork work;
			if (!_works.TryGetValue(id, out work)) {
				throw new Exception(string.Format("No such work: {0}", id));
			}
			return work;
		}

		/// <summary>
		/// A cell listed in two areas makes Add throw; MaxAreaId stays 0 when every key is negative
		/// or there are no areas.
		/// </summary>
		void UpdateAreas() {
			int maxAreaId = 0;
			_cell2Area.Clear();
			foreach (var keyValue in Areas) {
				maxAreaId = Math.Max(keyValue.Key, maxAreaId);
				foreach(var cell in keyValue.Value.Cells) {
					_cell2Area.Add(cell, keyValue.Key);
				}
			}
			MaxAreaId = maxAreaId;
		}

		void UpdateCells() {
			_works.Clear();
			for (int y = 0; y != _cells.Length; ++y) {
				MapCell[] row = _cells[y];
				for (int x = 0; x != row.Length; ++x) {
					PveWork work = row[x].Content as PveWork;
					if (work != null) {
						_works.Add(work.Id, work);
					}
				}
			}
		}
	}

}
