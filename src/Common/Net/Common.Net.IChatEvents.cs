/*
 * Callbacks for the maximum message length, incoming stored messages, mutes with end time and
 * actor, and complaint replies tagged with a command number.
 */
namespace Common.Net {
	using System;
	using Common.Nexus;
	using Model.Messages;

	public interface IChatEvents {
		void Options(int maxMessageLen);
		void Message(StoredMessage message);
		void Muted(ObjectId who, DateTime muteEnd, ObjectId actor);
		void ComplaintReply(int command, ComplaintReply reply);
	}
}
