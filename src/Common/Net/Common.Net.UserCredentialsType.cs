/*
 * Kinds of user credentials, numbered from 1, so no member has the value zero.
 */
namespace Common.Net {
	public enum UserCredentialsType {
		Vk = 1,
		File,
		Android,
		PushWoosh,
		DeviceId,
		Google,
		Facebook,
		Admin,
		Ok,
		Fotostrana
	}
}
