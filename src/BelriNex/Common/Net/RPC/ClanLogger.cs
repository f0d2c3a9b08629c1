/*
 * Records each IClan call as one text line in a caller-supplied string collection instead of
 * carrying it out. Every method builds the line the same way: IClan. plus the method name, the
 * object id in square brackets when _id is not Empty, then the arguments in declaration order
 * inside parentheses, separated by a comma and a space. DateTime arguments go through
 * Output.AppendDateTime and everything else through StringBuilder.Append. Nothing is returned, and
 * the only state is the feed and the id.
 */
namespace BelriNex.Common.Net.RPC
{

public sealed class ClanLogger : IClan
{
    /// <summary>
    /// Receives one string per call through Add; this class never reads or clears it, so the caller
    /// decides how entries are kept.
    /// </summary>
    private System.Collections.Generic.ICollection<string> _feed;
    /// <summary>
    /// Used only for the bracketed prefix; when it reports Empty the brackets are left out
    /// entirely.
    /// </summary>
    private global::Common.Nexus.ObjectId _id;

    public ClanLogger(System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
    {
        _feed = feed;
        _id = id;
    }

    /// <summary>
    /// Leaves _id at its default value; every method still reads _id.Empty, so whether the prefix
    /// appears depends on what that default reports.
    /// </summary>
    public ClanLogger(System.Collections.Generic.ICollection<string> feed)
    {
        _feed = feed;
    }

    public static ClanLogger Instantiate(System.Collections.Generic.ICollection<string> feed, global::Common.Nexus.ObjectId id)
    {
        return new ClanLogger(feed, id);
    }

    public static ClanLogger Instantiate(System.Collections.Generic.ICollection<string> feed)
    {
        return new ClanLogger(feed);
    }

    /// <summary>
    /// Example: with an Empty id, Create(3, when, options) adds IClan.Create(3, then the date as
    /// AppendDateTime writes it, then the options text, then a closing parenthesis; with a
    /// non-empty id, the id's text appears in brackets right after Create.
    /// </summary>
    public void Create(global::System.Int32 serial, global::System.DateTime when, Model.Clan.ClanOptions options)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.Create");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        global::Common.Nexus.Output.AppendDateTime(sw__, when);
        sw__.Append(", ");
        // options goes through the object overload of Append, so its text is whatever
        // ClanOptions.ToString returns.
        sw__.Append(options);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void ChangeOptions(global::System.Int32 serial, Model.Clan.ClanOptions options)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.ChangeOptions");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        sw__.Append(options);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void Dismiss(global::System.Int32 serial, global::Common.Nexus.ObjectId user, global::System.String reason)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.Dismiss");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        sw__.Append(user);
        sw__.Append(", ");
        // Appending a null string adds nothing, so a null reason leaves the line ending in a
        // comma, a space and the closing parenthesis.
        sw__.Append(reason);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void Invite(global::System.Int32 serial, global::Common.Nexus.ObjectId user, global::System.String message)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.Invite");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        sw__.Append(user);
        sw__.Append(", ");
        sw__.Append(message);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void Join(global::System.Int32 serial, global::System.DateTime when, global::Common.Nexus.ObjectId clan, global::System.Int64 invitation)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.Join");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        global::Common.Nexus.Output.AppendDateTime(sw__, when);
        sw__.Append(", ");
        sw__.Append(clan);
        sw__.Append(", ");
        sw__.Append(invitation);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void RejectInvite(global::System.Int32 serial, global::System.Int64 invitation)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.RejectInvite");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        sw__.Append(invitation);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void ChangeRank(global::System.Int32 serial, global::Common.Nexus.ObjectId victim, Model.Clan.ClanRank rank)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.ChangeRank");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        sw__.Append(victim);
        sw__.Append(", ");
        // rank is an enum and appends as its ToString text, which is the member name for a defined
        // value rather than the number.
        sw__.Append(rank);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void AnswerJoin(global::System.Int32 serial, global::System.Int64 request, global::System.Boolean accept)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.AnswerJoin");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        sw__.Append(request);
        sw__.Append(", ");
        // Booleans append as True or False.
        sw__.Append(accept);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    /// <summary>
    /// ChatMessage has no serial, so the parentheses hold only the message text.
    /// </summary>
    public void ChatMessage(global::System.String message)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.ChatMessage");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(message);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void ChatReplay(global::System.String message, global::Common.Nexus.ObjectId battleId)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.ChatReplay");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(message);
        sw__.Append(", ");
        sw__.Append(battleId);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void RequestHelp(global::System.Int32 serial, global::System.DateTime when, global::System.String text, global::System.Boolean immediate)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.RequestHelp");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        global::Common.Nexus.Output.AppendDateTime(sw__, when);
        sw__.Append(", ");
        sw__.Append(text);
        sw__.Append(", ");
        sw__.Append(immediate);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void SendHelp(global::System.Int32 serial, global::System.DateTime when, global::System.Int64 message, global::System.Int32 descriptionId)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.SendHelp");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        global::Common.Nexus.Output.AppendDateTime(sw__, when);
        sw__.Append(", ");
        sw__.Append(message);
        sw__.Append(", ");
        sw__.Append(descriptionId);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    /// <summary>
    /// Unlock also has no serial; the date comes first.
    /// </summary>
    public void Unlock(global::System.DateTime when, global::System.Int32 descriptionId)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.Unlock");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        global::Common.Nexus.Output.AppendDateTime(sw__, when);
        sw__.Append(", ");
        sw__.Append(descriptionId);
        sw__.Append(")");

        _feed.Add(sw__.ToString());
    }

    public void MailMessage(global::System.Int32 serial, global::System.String message)
    {
        System.Text.StringBuilder sw__ = new System.Text.StringBuilder();
        sw__.Append("IClan.MailMessage");
        if (!_id.Empty) { sw__.Append("["); sw__.Append(_id); sw__.Append("]"); };
        sw__.Append("(");
        sw__.Append(serial);
        sw__.Append(", ");
        sw__.Append(message);
        sw__.Append(")");

        // As in every method here, the line is added only after it is fully built, so an exception
        // from any Append or from AppendDateTime leaves the feed unchanged.
        _feed.Add(sw__.ToString());
    }
}

} // namespace BelriNex.Common.Net.RPC
