/*
 * Fans each IClan call out to two IClan implementations, forwarding the same arguments unchanged
 * to the first and then to the second. It holds no other state and adds no logic of its own; for
 * example, pairing a ClanProxy with a ClanLogger would both send each call and record it as text.
 */
namespace BelriNex.Common.Net.RPC
{

public sealed class ClanTee : IClan
{
    /// <summary>
    /// Always called first; if it throws, the exception propagates and _pipe2 is not called for
    /// that call.
    /// </summary>
    private IClan _pipe1;
    /// <summary>
    /// Called second, and only after _pipe1 has returned normally.
    /// </summary>
    private IClan _pipe2;

    /// <summary>
    /// Neither pipe is checked for null here; a null pipe throws NullReferenceException on the
    /// first call forwarded to it.
    /// </summary>
    public ClanTee(IClan pipe1, IClan pipe2)
    {
        _pipe1 = pipe1;
        _pipe2 = pipe2;
    }

    public static ClanTee Instantiate(IClan pipe1, IClan pipe2)
    {
        return new ClanTee(pipe1, pipe2);
    }

    public void Create(global::System.Int32 serial, global::System.DateTime when, Model.Clan.ClanOptions options)
    {
        _pipe1.Create(serial, when, options);
        _pipe2.Create(serial, when, options);
    }

    public void ChangeOptions(global::System.Int32 serial, Model.Clan.ClanOptions options)
    {
        _pipe1.ChangeOptions(serial, options);
        _pipe2.ChangeOptions(serial, options);
    }

    public void Dismiss(global::System.Int32 serial, global::Common.Nexus.ObjectId user, global::System.String reason)
    {
        _pipe1.Dismiss(serial, user, reason);
        _pipe2.Dismiss(serial, user, reason);
    }

    public void Invite(global::System.Int32 serial, global::Common.Nexus.ObjectId user, global::System.String message)
    {
        _pipe1.Invite(serial, user, message);
        _pipe2.Invite(serial, user, message);
    }

    public void Join(global::System.Int32 serial, global::System.DateTime when, global::Common.Nexus.ObjectId clan, global::System.Int64 invitation)
    {
        _pipe1.Join(serial, when, clan, invitation);
        _pipe2.Join(serial, when, clan, invitation);
    }

    public void RejectInvite(global::System.Int32 serial, global::System.Int64 invitation)
    {
        _pipe1.RejectInvite(serial, invitation);
        _pipe2.RejectInvite(serial, invitation);
    }

    public void ChangeRank(global::System.Int32 serial, global::Common.Nexus.ObjectId victim, Model.Clan.ClanRank rank)
    {
        _pipe1.ChangeRank(serial, victim, rank);
        _pipe2.ChangeRank(serial, victim, rank);
    }

    public void AnswerJoin(global::System.Int32 serial, global::System.Int64 request, global::System.Boolean accept)
    {
        _pipe1.AnswerJoin(serial, request, accept);
        _pipe2.AnswerJoin(serial, request, accept);
    }

    public void ChatMessage(global::System.String message)
    {
        _pipe1.ChatMessage(message);
        _pipe2.ChatMessage(message);
    }

    public void ChatReplay(global::System.String message, global::Common.Nexus.ObjectId battleId)
    {
        _pipe1.ChatReplay(message, battleId);
        _pipe2.ChatReplay(message, battleId);
    }

    public void RequestHelp(global::System.Int32 serial, global::System.DateTime when, global::System.String text, global::System.Boolean immediate)
    {
        _pipe1.RequestHelp(serial, when, text, immediate);
        _pipe2.RequestHelp(serial, when, text, immediate);
    }

    public void SendHelp(global::System.Int32 serial, global::System.DateTime when, global::System.Int64 message, global::System.Int32 descriptionId)
    {
        _pipe1.SendHelp(serial, when, message, descriptionId);
        _pipe2.SendHelp(serial, when, message, descriptionId);
    }

    public void Unlock(global::System.DateTime when, global::System.Int32 descriptionId)
    {
        _pipe1.Unlock(when, descriptionId);
        _pipe2.Unlock(when, descriptionId);
    }

    /// <summary>
    /// Uses the same two-step order as every other method, so changing the order or the error
    /// handling means editing each method the same way.
    /// </summary>
    public void MailMessage(global::System.Int32 serial, global::System.String message)
    {
        _pipe1.MailMessage(serial, message);
        _pipe2.MailMessage(serial, message);
    }
}

} // namespace BelriNex.Common.Net.RPC
