/*
 * Exposes a ModifiedBlocksBase tracker through the read-only Modified property.
 */
namespace Common.Objects {
	public interface IBlockModifiable {
		ModifiedBlocksBase Modified {
			get;
		}
	}
}
