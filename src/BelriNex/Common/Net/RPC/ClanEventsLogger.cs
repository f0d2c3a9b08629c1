/*
 * Records IClanEvents calls as text lines in a caller-supplied string collection instead of acting
 * on them. Each method builds one string of the form IClanEvents.Method[id](arg1, arg2) and adds
 * it to the feed. The bracketed id appears only when the instance's ObjectId is not Empty. Single
 * arguments are rendered by StringBuilder.Append, so objects appear through their ToString. The
 * chat sequences are formatted by Output.AppendEnumerable.
 */
using System.Text;
using System.Collections.Generic;
using Common.Nexus;

namespace BelriNex.Common.Net.RPC
{
	public sealed class ClanEventsLogger : IClanEvents
	{
		/// <summary>
		/// Destination for every formatted line; each call adds exactly one entry. A null feed
		/// makes every method throw at its Add call.
		/// </summary>
		private ICollection<string> _feed;
		/// <summary>
		/// The one-argument constructor never sets this field, so it keeps the ObjectId default,
		/// and its Empty flag decides whether the bracket tag is written.
		/// </summary>
		private ObjectId _id;
		public ClanEventsLogger(ICollection<string> feed, ObjectId id)
		{
			_feed = feed;
			_id = id;
		}
		
		/// <summary>
		/// Creates a logger that leaves _id at its default value.
		/// </summary>
		public ClanEventsLogger(ICollection<string> feed)
		{
			_feed = feed;
		}
		
		public static ClanEventsLogger Instantiate(ICollection<string> feed, ObjectId id)
		{
			return new ClanEventsLogger(feed, id);
		}
		
		public static ClanEventsLogger Instantiate(ICollection<string> feed)
		{
			return new ClanEventsLogger(feed);
		}
		
		/// <summary>
		/// For ActionReply(5, r) on a logger whose id is Empty, the line is
		/// IClanEvents.ActionReply(5, x), where x is r's ToString text.
		/// </summary>
		public void ActionReply(int serial, global::BelriNex.Model.Clan.ClanReply result)
		{
			StringBuilder builder_41 = new StringBuilder();
			builder_41.Append("IClanEvents.ActionReply");
			// The tag sits between the method name and the opening parenthesis, so lines from
			// loggers with different ids can share one feed and still be told apart.
			if (!_id.Empty)
			{
				builder_41.Append("[");
				builder_41.Append(_id);
				builder_41.Append("]");
			}
			builder_41.Append("(");
			builder_41.Append(serial);
			builder_41.Append(", ");
			builder_41.Append(result);
			builder_41.Append(")");
			_feed.Add(builder_41.ToString());
		}
		
		public void Dismiss(global::Common.Nexus.ObjectId id)
		{
			StringBuilder builder_47 = new StringBuilder();
			builder_47.Append("IClanEvents.Dismiss");
			if (!_id.Empty)
			{
				builder_47.Append("[");
				builder_47.Append(_id);
				builder_47.Append("]");
			}
			builder_47.Append("(");
			builder_47.Append(id);
			builder_47.Append(")");
			_feed.Add(builder_47.ToString());
		}
		
		public void ClanChanged(global::BelriNex.Model.Clan.ClanInfo info, global::BelriNex.Model.Clan.ClanRank rank)
		{
			StringBuilder builder_54 = new StringBuilder();
			builder_54.Append("IClanEvents.ClanChanged");
			if (!_id.Empty)
			{
				builder_54.Append("[");
				builder_54.Append(_id);
				builder_54.Append("]");
			}
			builder_54.Append("(");
			builder_54.Append(info);
			builder_54.Append(", ");
			builder_54.Append(rank);
			builder_54.Append(")");
			_feed.Add(builder_54.ToString());
		}
		
		/// <summary>
		/// firstId comes first, then each sequence is formatted by Output.AppendEnumerable, with ",
		/// " between the three parts.
		/// </summary>
		public void Chat(long firstId, System.Collections.Generic.IEnumerable<global::Model.Messages.StoredMessage> messages, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<long, int>> helpRequests)
		{
			StringBuilder builder_61 = new StringBuilder();
			builder_61.Append("IClanEvents.Chat");
			if (!_id.Empty)
			{
				builder_61.Append("[");
				builder_61.Append(_id);
				builder_61.Append("]");
			}
			builder_61.Append("(");
			builder_61.Append(firstId);
			builder_61.Append(", ");
			Output.AppendEnumerable<global::Model.Messages.StoredMessage>(builder_61, messages);
			builder_61.Append(", ");
			Output.AppendEnumerable<KeyValuePair<long, int>>(builder_61, helpRequests);
			builder_61.Append(")");
			_feed.Add(builder_61.ToString());
		}
		
		/// <summary>
		/// This overload writes the same IClanEvents.Chat name as the three-argument one, so in the
		/// feed the two can be told apart only by their argument lists.
		/// </summary>
		public void Chat(global::Model.Messages.StoredMessage message)
		{
			StringBuilder builder_68 = new StringBuilder();
			builder_68.Append("IClanEvents.Chat");
			if (!_id.Empty)
			{
				builder_68.Append("[");
				builder_68.Append(_id);
				builder_68.Append("]");
			}
			builder_68.Append("(");
			builder_68.Append(message);
			builder_68.Append(")");
			_feed.Add(builder_68.ToString());
		}
		
		/// <summary>
		/// ChatDelete(42) on a logger whose id is Empty adds IClanEvents.ChatDelete(42).
		/// </summary>
		public void ChatDelete(long messageId)
		{
			StringBuilder builder_72 = new StringBuilder();
			builder_72.Append("IClanEvents.ChatDelete");
			if (!_id.Empty)
			{
				builder_72.Append("[");
				builder_72.Append(_id);
				builder_72.Append("]");
			}
			builder_72.Append("(");
			builder_72.Append(messageId);
			builder_72.Append(")");
			_feed.Add(builder_72.ToString());
		}
		
		public void RankChanged(global::BelriNex.Model.Clan.ClanRank rank)
		{
			StringBuilder builder_76 = new StringBuilder();
			builder_76.Append("IClanEvents.RankChanged");
			if (!_id.Empty)
			{
				builder_76.Append("[");
				builder_76.Append(_id);
				builder_76.Append("]");
			}
			builder_76.Append("(");
			builder_76.Append(rank);
			builder_76.Append(")");
			_feed.Add(builder_76.ToString());
		}
		
		/// <summary>
		/// The three arguments are joined with ", " in parameter order; sender appears through its
		/// ToString.
		/// </summary>
		public void ReceivedHelp(global::Common.Nexus.ObjectId sender, int descriptionId, int level)
		{
			StringBuilder builder_83 = new StringBuilder();
			builder_83.Append("IClanEvents.ReceivedHelp");
			if (!_id.Empty)
			{
				builder_83.Append("[");
				builder_83.Append(_id);
				builder_83.Append("]");
			}
			builder_83.Append("(");
			builder_83.Append(sender);
			builder_83.Append(", ");
			builder_83.Append(descriptionId);
			builder_83.Append(", ");
			builder_83.Append(level);
			builder_83.Append(")");
			_feed.Add(builder_83.ToString());
		}
		
		public void MemberRemoved(global::Common.Nexus.ObjectId id)
		{
			StringBuilder builder_89 = new StringBuilder();
			builder_89.Append("IClanEvents.MemberRemoved");
			if (!_id.Empty)
			{
				builder_89.Append("[");
				builder_89.Append(_id);
				builder_89.Append("]");
			}
			builder_89.Append("(");
			builder_89.Append(id);
			builder_89.Append(")");
			_feed.Add(builder_89.ToString());
		}
		
		public void MemberChanged(global::BelriNex.Model.Clan.ClanMember member)
		{
			StringBuilder builder_96 = new StringBuilder();
			builder_96.Append("IClanEvents.MemberChanged");
			if (!_id.Empty)
			{
				builder_96.Append("[");
				builder_96.Append(_id);
				builder_96.Append("]");
			}
			builder_96.Append("(");
			builder_96.Append(member);
			builder_96.Append(")");
			_feed.Add(builder_96.ToString());
		}
	}
}
