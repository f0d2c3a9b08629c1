/*
 * Describes a slice of a byte array by its offset and count.
 */
namespace Common.Nexus {
	public interface IByteView {
		byte[] Data {
			get;
		}
		
		int Offset {
			get;
		}
		
		int Count {
			get;
		}
	}
}
