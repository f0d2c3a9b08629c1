/*
 * Holds a fixed uint signature value named Connection.
 */
namespace Common.Net {
	public enum Signatures : uint {
		Connection = 96991763U
	}
}
