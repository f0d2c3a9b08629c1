/*
 * Fans out each IClanEvents call to two receivers. Every method calls _pipe1 and then _pipe2 with
 * the same arguments, so if _pipe1 throws, _pipe2 is not reached for that event. A tee can itself
 * be one of the pipes, which lets events reach more than two receivers.
 */
namespace BelriNex.Common.Net.RPC
{
	public sealed class ClanEventsTee : IClanEvents
	{
		/// <summary>
		/// The first receiver, always called before _pipe2; neither pipe is checked for null, so a
		/// null pipe throws on the first forwarded call.
		/// </summary>
		private IClanEvents _pipe1;
		private IClanEvents _pipe2;
		public ClanEventsTee(IClanEvents pipe1, IClanEvents pipe2)
		{
			_pipe1 = pipe1;
			_pipe2 = pipe2;
		}
		
		public static ClanEventsTee Instantiate(IClanEvents pipe1, IClanEvents pipe2)
		{
			return new ClanEventsTee(pipe1, pipe2);
		}
		
		public void ActionReply(int serial, global::BelriNex.Model.Clan.ClanReply result)
		{
			_pipe1.ActionReply(serial, result);
			_pipe2.ActionReply(serial, result);
		}
		
		public void Dismiss(global::Common.Nexus.ObjectId id)
		{
			_pipe1.Dismiss(id);
			_pipe2.Dismiss(id);
		}
		
		public void ClanChanged(global::BelriNex.Model.Clan.ClanInfo info, global::BelriNex.Model.Clan.ClanRank rank)
		{
			_pipe1.ClanChanged(info, rank);
			_pipe2.ClanChanged(info, rank);
		}
		
		/// <summary>
		/// Both pipes receive the same messages and helpRequests objects; if both enumerate them,
		/// these sequences need to support being enumerated twice.
		/// </summary>
		public void Chat(long firstId, global::System.Collections.Generic.IEnumerable<global::Model.Messages.StoredMessage> messages, global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<long, int>> helpRequests)
		{
			_pipe1.Chat(firstId, messages, helpRequests);
			_pipe2.Chat(firstId, messages, helpRequests);
		}
		
		public void Chat(global::Model.Messages.StoredMessage message)
		{
			_pipe1.Chat(message);
			_pipe2.Chat(message);
		}
		
		public void ChatDelete(long messageId)
		{
			_pipe1.ChatDelete(messageId);
			_pipe2.ChatDelete(messageId);
		}
		
		public void RankChanged(global::BelriNex.Model.Clan.ClanRank rank)
		{
			_pipe1.RankChanged(rank);
			_pipe2.RankChanged(rank);
		}
		
		public void ReceivedHelp(global::Common.Nexus.ObjectId sender, int descriptionId, int level)
		{
			_pipe1.ReceivedHelp(sender, descriptionId, level);
			_pipe2.ReceivedHelp(sender, descriptionId, level);
		}
		
		public void MemberRemoved(global::Common.Nexus.ObjectId id)
		{
			_pipe1.MemberRemoved(id);
			_pipe2.MemberRemoved(id);
		}
		
		public void MemberChanged(global::BelriNex.Model.Clan.ClanMember member)
		{
			_pipe1.MemberChanged(member);
			_pipe2.MemberChanged(member);
		}
	}
}
