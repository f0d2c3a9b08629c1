/*
 * Callbacks delivering a link code with its expiry, a list of other ids, a switch with its token
 * or failure reason, and friends paired with ObjectIds under a command number.
 */
namespace Common.Net {
	using System;
	using System.Collections.Generic;
	using Common.Nexus;

	public interface IAuthenticationEvents {
		void LinkCode(byte[] code, DateTime expires);
		void OtherIds(IList<ObjectId> ids);
		void Switched(ObjectId id, byte[] token);
		void Friends(int command, IList<KeyValuePair<string, ObjectId>> friends);
		void SwitchFailed(ObjectId id, SwitchResult reason);
	}
}
