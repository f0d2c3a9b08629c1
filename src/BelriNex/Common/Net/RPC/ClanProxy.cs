/*
 * Sends IClan calls over the wire: each method encodes its arguments into the current thread's
 * writer and passes it to an IVoidInvoker along with the target object id. Every method uses the
 * same layout: a 7-bit method index from 1 to 14, a fixed 32-bit constant for that method, then
 * the arguments in declaration order. Every call passes the same first argument, 17, to Invoke.
 * Nothing is returned, so no reply reaches the caller through this class.
 */
namespace BelriNex.Common.Net.RPC
{
using System;
using global::Common.Nexus;
using global::Common.Net;


public sealed class ClanProxy : IClan
{
    /// <summary>
    /// Does the sending; every method hands it a filled writer.
    /// </summary>
    private IVoidInvoker _invoker;
    /// <summary>
    /// Id of the remote object, passed unchanged to every Invoke.
    /// </summary>
    private global::Common.Nexus.ObjectId _id;

    public ClanProxy(IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
    {
        _invoker = invoker;
        _id = id;
    }

    public static ClanProxy Instantiate(IVoidInvoker invoker, global::Common.Nexus.ObjectId id)
    {
        return new ClanProxy(invoker, id);
    }

    public void Create(int serial, DateTime when, BelriNex.Model.Clan.ClanOptions options)
    {
        // The writer comes from ThisThread rather than being created here, and it is filled and
        // handed to Invoke before the method returns.
        var IDL_writer_Create = ThisThread.Writer();

        // Index 1 and the constant after it identify Create to whatever decodes these bytes; the
        // argument writes that follow are the wire layout, so reordering them changes how the
        // bytes decode.
        IDL_writer_Create.Write7BitEncodedInt(1);
        IDL_writer_Create.WriteUInt32(132197016U);
        IDL_writer_Create.Write7BitEncodedInt(serial);
        // DateTime uses ByteWriterUtils.WriteDateTime and ClanOptions uses ClanOptionsUtils, so
        // their byte layouts live in those helpers.
        ByteWriterUtils.WriteDateTime(IDL_writer_Create, when);
        BelriNex.Model.Clan.ClanOptionsUtils.WriteClanOptions(IDL_writer_Create, options);

        _invoker.Invoke(17, _id, IDL_writer_Create);
    }

    public void ChangeOptions(int serial, BelriNex.Model.Clan.ClanOptions options)
    {
        var IDL_writer_ChangeOptions = ThisThread.Writer();

        IDL_writer_ChangeOptions.Write7BitEncodedInt(2);
        IDL_writer_ChangeOptions.WriteUInt32(3963208936U);
        IDL_writer_ChangeOptions.Write7BitEncodedInt(serial);
        BelriNex.Model.Clan.ClanOptionsUtils.WriteClanOptions(IDL_writer_ChangeOptions, options);

        _invoker.Invoke(17, _id, IDL_writer_ChangeOptions);
    }

    public void Dismiss(int serial, global::Common.Nexus.ObjectId user, string reason)
    {
        var IDL_writer_Dismiss = ThisThread.Writer();

        IDL_writer_Dismiss.Write7BitEncodedInt(3);
        IDL_writer_Dismiss.WriteUInt32(2934285044U);
        IDL_writer_Dismiss.Write7BitEncodedInt(serial);
        ObjectIdUtils.WriteObjectId(IDL_writer_Dismiss, user);
        // Strings go through WriteString and ObjectIds through ObjectIdUtils.WriteObjectId.
        IDL_writer_Dismiss.WriteString(reason);

        _invoker.Invoke(17, _id, IDL_writer_Dismiss);
    }

    public void Invite(int serial, global::Common.Nexus.ObjectId user, string message)
    {
        var IDL_writer_Invite = ThisThread.Writer();

        IDL_writer_Invite.Write7BitEncodedInt(4);
        IDL_writer_Invite.WriteUInt32(2527058958U);
        IDL_writer_Invite.Write7BitEncodedInt(serial);
        ObjectIdUtils.WriteObjectId(IDL_writer_Invite, user);
        IDL_writer_Invite.WriteString(message);

        _invoker.Invoke(17, _id, IDL_writer_Invite);
    }

    public void Join(int serial, DateTime when, global::Common.Nexus.ObjectId clan, long invitation)
    {
        var IDL_writer_Join = ThisThread.Writer();

        IDL_writer_Join.Write7BitEncodedInt(5);
        IDL_writer_Join.WriteUInt32(2910454829U);
        IDL_writer_Join.Write7BitEncodedInt(serial);
        ByteWriterUtils.WriteDateTime(IDL_writer_Join, when);
        ObjectIdUtils.WriteObjectId(IDL_writer_Join, clan);
        // invitation is a long, so it uses the 7-bit long encoding while serial uses the 7-bit int
        // one.
        IDL_writer_Join.Write7BitEncodedLong(invitation);

        _invoker.Invoke(17, _id, IDL_writer_Join);
    }

    public void RejectInvite(int serial, long invitation)
    {
        var IDL_writer_RejectInvite = ThisThread.Writer();

        IDL_writer_RejectInvite.Write7BitEncodedInt(6);
        IDL_writer_RejectInvite.WriteUInt32(1410806634U);
        IDL_writer_RejectInvite.Write7BitEncodedInt(serial);
        IDL_writer_RejectInvite.Write7BitEncodedLong(invitation);

        _invoker.Invoke(17, _id, IDL_writer_RejectInvite);
    }

    public void ChangeRank(int serial, global::Common.Nexus.ObjectId victim, BelriNex.Model.Clan.ClanRank rank)
    {
        var IDL_writer_ChangeRank = ThisThread.Writer();

        IDL_writer_ChangeRank.Write7BitEncodedInt(7);
        IDL_writer_ChangeRank.WriteUInt32(2376732380U);
        IDL_writer_ChangeRank.Write7BitEncodedInt(serial);
        ObjectIdUtils.WriteObjectId(IDL_writer_ChangeRank, victim);
        // The rank enum is sent as its integer value in the 7-bit int encoding.
        IDL_writer_ChangeRank.Write7BitEncodedInt((int)rank);

        _invoker.Invoke(17, _id, IDL_writer_ChangeRank);
    }

    public void AnswerJoin(int serial, long request, bool accept)
    {
        var IDL_writer_AnswerJoin = ThisThread.Writer();

        IDL_writer_AnswerJoin.Write7BitEncodedInt(8);
        IDL_writer_AnswerJoin.WriteUInt32(2381678694U);
        IDL_writer_AnswerJoin.Write7BitEncodedInt(serial);
        IDL_writer_AnswerJoin.Write7BitEncodedLong(request);
        // accept is written with WriteBool as the last field.
        IDL_writer_AnswerJoin.WriteBool(accept);

        _invoker.Invoke(17, _id, IDL_writer_AnswerJoin);
    }

    public void ChatMessage(string message)
    {
        var IDL_writer_ChatMessage = ThisThread.Writer();

        // ChatMessage and ChatReplay carry no serial: after the index and constant come only the
        // message and, for ChatReplay, the battle id.
        IDL_writer_ChatMessage.Write7BitEncodedInt(9);
        IDL_writer_ChatMessage.WriteUInt32(450564402U);
        IDL_writer_ChatMessage.WriteString(message);

        _invoker.Invoke(17, _id, IDL_writer_ChatMessage);
    }

    public void ChatReplay(string message, global::Common.Nexus.ObjectId battleId)
    {
        var IDL_writer_ChatReplay = ThisThread.Writer();

        IDL_writer_ChatReplay.Write7BitEncodedInt(10);
        IDL_writer_ChatReplay.WriteUInt32(1437062655U);
        IDL_writer_ChatReplay.WriteString(message);
        ObjectIdUtils.WriteObjectId(IDL_writer_ChatReplay, battleId);

        _invoker.Invoke(17, _id, IDL_writer_ChatReplay);
    }

    public void RequestHelp(int serial, DateTime when, string text, bool immediate)
    {
        var IDL_writer_RequestHelp = ThisThread.Writer();

        IDL_writer_RequestHelp.Write7BitEncodedInt(11);
        IDL_writer_RequestHelp.WriteUInt32(3236669193U);
        IDL_writer_RequestHelp.Write7BitEncodedInt(serial);
        ByteWriterUtils.WriteDateTime(IDL_writer_RequestHelp, when);
        IDL_writer_RequestHelp.WriteString(text);
        IDL_writer_RequestHelp.WriteBool(immediate);

        _invoker.Invoke(17, _id, IDL_writer_RequestHelp);
    }

    public void SendHelp(int serial, DateTime when, long message, int descriptionId)
    {
        var IDL_writer_SendHelp = ThisThread.Writer();

        IDL_writer_SendHelp.Write7BitEncodedInt(12);
        IDL_writer_SendHelp.WriteUInt32(302534452U);
        IDL_writer_SendHelp.Write7BitEncodedInt(serial);
        ByteWriterUtils.WriteDateTime(IDL_writer_SendHelp, when);
        IDL_writer_SendHelp.Write7BitEncodedLong(message);
        IDL_writer_SendHelp.Write7BitEncodedInt(descriptionId);

        _invoker.Invoke(17, _id, IDL_writer_SendHelp);
    }

    public void Unlock(DateTime when, int descriptionId)
    {
        var IDL_writer_Unlock = ThisThread.Writer();

        IDL_writer_Unlock.Write7BitEncodedInt(13);
        // Unlock also has no serial; the date follows the constant directly.
        IDL_writer_Unlock.WriteUInt32(1090858490U);
        ByteWriterUtils.WriteDateTime(IDL_writer_Unlock, when);
        IDL_writer_Unlock.Write7BitEncodedInt(descriptionId);

        _invoker.Invoke(17, _id, IDL_writer_Unlock);
    }

    public void MailMessage(int serial, string message)
    {
        var IDL_writer_MailMessage = ThisThread.Writer();

        // Index 14 is the highest used here; the indices run from 1 to 14 in method declaration
        // order.
        IDL_writer_MailMessage.Write7BitEncodedInt(14);
        IDL_writer_MailMessage.WriteUInt32(391791427U);
        IDL_writer_MailMessage.Write7BitEncodedInt(serial);
        IDL_writer_MailMessage.WriteString(message);

        _invoker.Invoke(17, _id, IDL_writer_MailMessage);
    }
}

} // namespace BelriNex.Common.Net.RPC
