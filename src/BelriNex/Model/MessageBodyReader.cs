/*
 * Decodes a message body from raw bytes according to the numeric message type, returning the
 * matching body object. Several formats end in optional fields guarded by reader.Left, so shorter
 * payloads still decode with defaults. Unknown types are logged and give null.
 */
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;

namespace BelriNex.Model {
    public static class MessageBodyReader {
        public static global::Model.Messages.IMessageBody ReadBody(ILogger log, int type, ByteReader reader) {
            var mt = (MessageType) type;

            switch (mt) {
                case MessageType.ChatMessage:
                    // An empty chat payload gives a null body instead of a clan body.
                    return reader.Left <= 0 ? null : new ClanMessageBody(reader.ReadObjectId());
                case MessageType.ClanChatMessage:
                case MessageType.ClanChatLeave:
                case MessageType.MailInvitation:
                case MessageType.MailClan:
                case MessageType.MailYouDismissed:
                case MessageType.MailInviteRejected:
                    return new ClanMessageBody(reader.ReadObjectId());

                case MessageType.ClanChatJoin:
                case MessageType.ClanChatDismiss:
                case MessageType.ClanChatJoinRequest:
                    var clan = reader.ReadObjectId();
                    // When the payload stops after the clan id, who becomes ObjectId.None.
                    var who = reader.Left > 0 ? reader.ReadObjectId() : ObjectId.None;
                    return new ClanMessageBodyWithWho(clan, who);
                case MessageType.ClanChatRankChanged:
                    var clan1 = reader.ReadObjectId();
                    var who1 = reader.ReadObjectId();
                    var oldRank = (ClanRank) reader.ReadUInt8();
                    // Without a trailing byte, the new rank equals the old one, so the body shows
                    // no change.
                    var rank = reader.Left > 0 ? (ClanRank) reader.ReadUInt8() : oldRank;
                    return new ChangeRankMessageBody(clan1, who1, rank, oldRank);

                case MessageType.ClanChatReplay:
                    // The payload stores the battle id first, but the constructor takes the clan
                    // first.
                    var battleId = reader.ReadObjectId();
                    var clan2 = reader.ReadObjectId();
                    // Power defaults to 0 and troops to null when the payload ends early.
                    var power = reader.Left > 0 ? reader.Read7BitEncodedInt() : 0;
                    var troops = reader.Left > 0 ? reader.ReadUInt32SWithLen() : null;
                    return new ReplayMessageBody(clan2, battleId, power, troops);

                case MessageType.ClanChatHelpRequest:
                    var holder = reader.ReadObjectId();
                    var unitId = reader.Read7BitEncodedInt();
                    var count = reader.Read7BitEncodedInt();
                    return new RequestHelpMessageBody(holder, unitId, count);

                case MessageType.MailAttack:
                case MessageType.MailDefence:
                    return reader.ReadBattleSummaryEx();

                default:
                    log.Error("Unknown message type: {0}", mt);
                    return null;
            }
        }
    }
}
