/*
 * Invocation results; Ok is zero and the eight failure cases follow it.
 */
namespace Common.Net {
	public enum InvokationResult {
		Ok,
		NotFound,
		TimeOut,
		NotLoaded,
		LockFailed,
		Unexpected,
		Loading,
		WrongHash,
		NoService
	}
}
