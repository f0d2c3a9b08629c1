/*
 * An area of the PvE map: a generation config, the grid cells that belong to it, and monster ids;
 * PveMapConfig maps each listed cell back to its area id.
 */
using System.Linq;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PveMapArea {
		public GenerationConfig	Generation;
		public Vector[] Cells;
		public int[] Monsters;

		public PveMapArea() {}

		public override string ToString() {
			return string.Format("{{Generation: {0}, Cells: {1}, Monsters: {2}}}", Generation, Output.Enumerable(Cells), Output.Enumerable(Monsters));
		}
	}
}
