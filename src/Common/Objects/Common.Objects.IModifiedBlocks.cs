/*
 * Sets one block by number, or resets with a boolean state.
 */
namespace Common.Objects {
	public interface IModifiedBlocks {
		void Set(int block);
		void Reset(bool state);
	}
}
