/*
 * Declares calls to request a link, add credentials, switch to another ObjectId with a byte link,
 * and look up friends by credential type.
 */
namespace Common.Net {
	using System.Collections.Generic;
	using Common.Nexus;
	
	public interface IAuthentication {
		void RequestLink();
		void ExtraCredentials(AuthData data);
		void Switch(ObjectId id, AuthData data, byte[] link);
		void FindFriends(int command, UserCredentialsType type, IEnumerable<string> ids);
	}
}
