/*
 * Message kinds in three numbered blocks: chat from 0, mail from 32, clan chat from 64.
 */
namespace BelriNex.Model.Messages
{
	public enum MessageType
	{
		// DB identifiers!
		ChatMessage = 0,
		MailInvitation = 32,
		MailClan,
		MailYouDismissed,
		MailAttack,
		MailDefence,
		MailInviteRejected,

		ClanChatMessage = 64,
		ClanChatJoin,
		ClanChatLeave,
		ClanChatDismiss,
		ClanChatReplay,
		ClanChatRankChanged,
		ClanChatJoinRequest,
		ClanChatHelpRequest,
	}
}
