namespace Common.Geometry {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A* over the cells of an IPathFinderContext. Moves go to the 8 neighbours; a diagonal step
	/// needs both side cells walkable, so paths never cut a corner. The buffers are kept between
	/// calls, so one PathFinder must not serve two searches at once.
	/// </summary>
	public class PathFinder {
		private const int StraightCost = 10;
		private const int DiagonalCost = 14;

		private int[] _cost = new int[0];
		private int[] _parent = new int[0];
		private int[] _stamp = new int[0];
		private bool[] _closed = new bool[0];
		private int _search;
		private readonly List<KeyValuePair<int, int>> _open = new List<KeyValuePair<int, int>>();

		/// <summary>
		/// Fills path with the cells from from to to, both included, and returns true. Returns
		/// false, with path empty, when to is off the grid or blocked, from is off the grid, or no
		/// walkable route joins them. The start cell itself need not be walkable.
		/// </summary>
		public bool Find(IPathFinderContext context, List<Vector> path, Vector from, Vector to) {
			path.Clear();
			var cols = context.Cols;
			var rows = context.Rows;
			if (!Inside(from, cols, rows) || !Inside(to, cols, rows) || !context.Walkable(to))
				return false;
			Prepare(cols * rows);
			var start = from.X + from.Y * cols;
			var goal = to.X + to.Y * cols;
			Visit(start, 0, -1);
			Push(start, Heuristic(from, to));
			while (_open.Count > 0) {
				var current = Pop();
				if (_closed[current])
					continue;
				if (current == goal) {
					for (var i = goal; i != -1; i = _parent[i])
						path.Add(new Vector(i % cols, i / cols));
					path.Reverse();
					return true;
				}
				_closed[current] = true;
				var cx = current % cols;
				var cy = current / cols;
				for (var d = 0; d < 8; ++d) {
					var nx = cx + Vector.OffsetX[d];
					var ny = cy + Vector.OffsetY[d];
					var next = new Vector(nx, ny);
					if (!Inside(next, cols, rows) || !context.Walkable(next))
						continue;
					var diagonal = d >= 4;
					if (diagonal && (!context.Walkable(new Vector(nx, cy)) || !context.Walkable(new Vector(cx, ny))))
						continue;
					var index = nx + ny * cols;
					var cost = _cost[current] + (diagonal ? DiagonalCost : StraightCost);
					if (_stamp[index] == _search && (_closed[index] || _cost[index] <= cost))
						continue;
					Visit(index, cost, current);
					Push(index, cost + Heuristic(next, to));
				}
			}
			return false;
		}

		private static bool Inside(Vector v, int cols, int rows) {
			return v.X >= 0 && v.Y >= 0 && v.X < cols && v.Y < rows;
		}

		/// <summary>
		/// Octile distance, which never overestimates with these step costs.
		/// </summary>
		private static int Heuristic(Vector a, Vector b) {
			var dx = Math.Abs(a.X - b.X);
			var dy = Math.Abs(a.Y - b.Y);
			return StraightCost * Math.Max(dx, dy) + (DiagonalCost - StraightCost) * Math.Min(dx, dy);
		}

		private void Prepare(int size) {
			if (_cost.Length < size) {
				_cost = new int[size];
				_parent = new int[size];
				_stamp = new int[size];
				_closed = new bool[size];
				_search = 0;
			}
			++_search;
			_open.Clear();
		}

		private void Visit(int index, int cost, int parent) {
			if (_stamp[index] != _search) {
				_stamp[index] = _search;
				_closed[index] = false;
			}
			_cost[index] = cost;
			_parent[index] = parent;
		}

		// A binary heap of (priority, cell); stale entries are skipped when popped.
		private void Push(int index, int priority) {
			_open.Add(new KeyValuePair<int, int>(priority, index));
			var i = _open.Count - 1;
			while (i > 0) {
				var parent = (i - 1) / 2;
				if (_open[parent].Key <= _open[i].Key)
					break;
				Swap(i, parent);
				i = parent;
			}
		}

		private int Pop() {
			var result = _open[0].Value;
			var last = _open.Count - 1;
			_open[0] = _open[last];
			_open.RemoveAt(last);
			var i = 0;
			while (true) {
				var left = i * 2 + 1;
				if (left >= _open.Count)
					break;
				var child = left + 1 < _open.Count && _open[left + 1].Key < _open[left].Key ? left + 1 : left;
				if (_open[i].Key <= _open[child].Key)
					break;
				Swap(i, child);
				i = child;
			}
			return result;
		}

		private void Swap(int a, int b) {
			var t = _open[a];
			_open[a] = _open[b];
			_open[b] = t;
		}
	}
}
