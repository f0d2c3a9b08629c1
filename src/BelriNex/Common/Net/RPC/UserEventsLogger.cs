/*
 * Implements IUserEvents by turning each call into one text line, shaped as IUserEvents.Name, an
 * optional bracketed ObjectId, then the arguments in parentheses separated by commas, and adding
 * that line to a collection supplied by the caller. The calls go no further than the feed, so
 * pairing this class with UserEventsTee records traffic next to a real implementation. The
 * one-argument constructor leaves the id at its default value, and the brackets appear only when
 * that id is not Empty. Byte arrays and lists are formatted with Output.AppendEnumerable, dates
 * with Output.AppendDateTime, and everything else with its own ToString through
 * StringBuilder.Append.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Net;
using Common.Nexus;

namespace BelriNex.Common.Net.RPC {
public sealed class UserEventsLogger : IUserEvents {
    /// <summary>
    /// Owned by the caller; every method adds exactly one string to it, and this class adds no
    /// locking of its own.
    /// </summary>
    private ICollection<string> _feed;
    /// <summary>
    /// Tags every line in brackets unless Empty; with the one-argument constructor it keeps the
    /// default ObjectId value.
    /// </summary>
    private ObjectId _id;
    public UserEventsLogger(ICollection<string> feed, ObjectId id) {
        _feed = feed;
        _id = id;
    }

    public UserEventsLogger(ICollection<string> feed) {
        _feed = feed;
    }

    public static UserEventsLogger Instantiate(ICollection<string> feed, ObjectId id) {
        return new UserEventsLogger(feed, id);
    }

    public static UserEventsLogger Instantiate(ICollection<string> feed) {
        return new UserEventsLogger(feed);
    }

    /// <summary>
    /// For example, with an empty id the line starts with IUserEvents.ConfigItem( followed by the
    /// enum name, a comma, and the bytes as Output.AppendEnumerable writes them.
    /// </summary>
    public void ConfigItem(BelriNex.Model.Config.ConfigItemId id, byte[] dataSource) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.ConfigItem");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        sb.Append(id);
        sb.Append(", ");
        Output.AppendEnumerable(sb, dataSource);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    /// <summary>
    /// The time goes through Output.AppendDateTime, while delta, seed and view are appended through
    /// their own ToString.
    /// </summary>
    public void City(System.DateTime time, System.TimeSpan delta, int seed, ByteView view) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.City");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        Output.AppendDateTime(sb, time);
        sb.Append(", ");
        sb.Append(delta);
        sb.Append(", ");
        sb.Append(seed);
        sb.Append(", ");
        sb.Append(view);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    /// <summary>
    /// With no arguments the line ends in empty parentheses, such as IUserEvents.Entered().
    /// </summary>
    public void Entered() {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.Entered");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    public void EnterFailed(FailureReason reason, System.TimeSpan passed) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.EnterFailed");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        sb.Append(reason);
        sb.Append(", ");
        sb.Append(passed);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    /// <summary>
    /// The whole Payment is written through its ToString, so the text shows whatever that method
    /// produces.
    /// </summary>
    public void Payment(BelriNex.Model.User.Payment payment) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.Payment");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        sb.Append(payment);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    public void BattleFinished(int league, int leagueIndex, int rating) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.BattleFinished");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        sb.Append(league);
        sb.Append(", ");
        sb.Append(leagueIndex);
        sb.Append(", ");
        sb.Append(rating);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    /// <summary>
    /// The list of pairs is written element by element through Output.AppendEnumerable.
    /// </summary>
    public void OldConfigs(System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<BelriNex.Model.Config.ConfigItemId, byte[]>> items) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.OldConfigs");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        Output.AppendEnumerable(sb, items);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    public void Achieved(BelriNex.Model.Config.AchievementId achievementId, int level) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.Achieved");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        sb.Append(achievementId);
        sb.Append(", ");
        sb.Append(level);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    /// <summary>
    /// The order string is appended as it is; a null order adds nothing between the parentheses.
    /// </summary>
    public void PurchaseProcessed(string order) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.PurchaseProcessed");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        sb.Append(order);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    public void AchievementUpdated(BelriNex.Model.Config.AchievementId achievementId, long value) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.AchievementUpdated");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        sb.Append(achievementId);
        sb.Append(", ");
        sb.Append(value);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    public void StatisticsChanged(BelriNex.Model.User.StatisticId statistic, long value) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.StatisticsChanged");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        sb.Append(statistic);
        sb.Append(", ");
        sb.Append(value);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }

    /// <summary>
    /// Uses the same date formatting as City, through Output.AppendDateTime.
    /// </summary>
    public void Shutdown(DateTime shutdown) {
        StringBuilder sb = new StringBuilder();
        sb.Append("IUserEvents.Shutdown");
        if (!_id.Empty) {
            sb.Append("[");
            sb.Append(_id);
            sb.Append("]");
        }
        sb.Append("(");
        Output.AppendDateTime(sb, shutdown);
        sb.Append(")");
        _feed.Add(sb.ToString());
    }
}
}
