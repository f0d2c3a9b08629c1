/*
 * Clan protocol as two contracts: IClan carries a member's requests, and IClanEvents carries what
 * comes back or is pushed. Most requests take an int serial, and ActionReply returns a serial with
 * its ClanReply, so a reply can be paired with its request. Calls that act at a point in time also
 * pass a DateTime. Chat and help go both ways: ChatMessage and RequestHelp go out, and the Chat
 * overloads and ReceivedHelp come in.
 */
using System;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;
using Model.Messages;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net
{
	public interface IClanEvents
	{
		void ActionReply(int serial, ClanReply result);
		void Dismiss(ObjectId id);
		void ClanChanged(ClanInfo info, ClanRank rank);
		/// <summary>
		/// Batch form of Chat, with messages from firstId on plus long-to-int help request pairs;
		/// the overload below delivers a single message.
		/// </summary>
		void Chat(long firstId, IEnumerable<StoredMessage> messages, IEnumerable<KeyValuePair<long, int>> helpRequests);
		void Chat(StoredMessage message);
		void ChatDelete(long messageId);
		void RankChanged(ClanRank rank);
		void ReceivedHelp(ObjectId sender, int descriptionId, int level);
		void MemberRemoved(ObjectId id);
		void MemberChanged(ClanMember member);
	}

	public interface IClan
	{
		void Create(int serial, DateTime when, ClanOptions options);
		void ChangeOptions(int serial, ClanOptions options);
		void Dismiss(int serial, ObjectId user, string reason);
		void Invite(int serial, ObjectId user, string message);
		void Join(int serial, DateTime when, ObjectId clan, long invitation);
		void RejectInvite(int serial, long invitation);
		void ChangeRank(int serial, ObjectId victim, ClanRank rank);
		void AnswerJoin(int serial, long request, bool accept);
		void ChatMessage(string message);
		void ChatReplay(string message, ObjectId battleId);
		void RequestHelp(int serial, DateTime when, string text, bool immediate);
		void SendHelp(int serial, DateTime when, long message, int descriptionId);
		void Unlock(DateTime when, int descriptionId);
		void MailMessage(int serial, string message);
	}
}
