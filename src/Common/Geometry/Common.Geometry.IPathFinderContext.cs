/*
 * Gives a path finder the grid size and whether a cell is walkable.
 */
namespace Common.Geometry {
	public interface IPathFinderContext {
		int Cols {
			get;
		}
		
		int Rows {
			get;
		}
		
		bool Walkable(Vector v);
	}
}
