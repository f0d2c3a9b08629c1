/*
 * Returns a read root node with its modified value through out, and exposes a settable
 * DtTableFixed.
 */
namespace DBreeze.Tries {
	public interface ITrie {
		ITrieRootNode GetTrieReadNode(out long modifiedDt);
		long DtTableFixed {
			get;
			set;
		}
	}
}
