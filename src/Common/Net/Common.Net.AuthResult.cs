/*
 * Authentication outcomes; Success is zero and the three failures follow.
 */
namespace Common.Net {
	public enum AuthResult {
		Success = 0,
		OldClient,
		ConnectionFailure,
		UnknownCredentials
	}
}
