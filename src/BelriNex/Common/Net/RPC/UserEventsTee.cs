/*
 * Implements IUserEvents by forwarding every call to two other implementations with the same
 * arguments, always calling _pipe1 before _pipe2. The arguments are passed on as the same
 * references, so both receivers see the same byte arrays, lists and Payment objects. If _pipe1
 * throws, _pipe2 is not called for that event and the exception reaches the caller; under
 * UserEventsHandler that caller turns it into a Failed reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;

namespace BelriNex.Common.Net.RPC {
public sealed class UserEventsTee : IUserEvents {
    /// <summary>
    /// Either pipe may itself be a UserEventsTee, which fans calls out to more receivers in a fixed
    /// depth-first order.
    /// </summary>
    private IUserEvents _pipe1;
    private IUserEvents _pipe2;
    public UserEventsTee(IUserEvents pipe1, IUserEvents pipe2) {
        _pipe1 = pipe1;
        _pipe2 = pipe2;
    }

    public static UserEventsTee Instantiate(IUserEvents pipe1, IUserEvents pipe2) {
        return new UserEventsTee(pipe1, pipe2);
    }

    /// <summary>
    /// Both pipes receive the same array instance, so any change _pipe1 makes to dataSource is
    /// visible to _pipe2.
    /// </summary>
    public void ConfigItem(BelriNex.Model.Config.ConfigItemId id, byte[] dataSource) {
        _pipe1.ConfigItem(id, dataSource);
        _pipe2.ConfigItem(id, dataSource);
    }

    public void City(System.DateTime time, System.TimeSpan delta, int seed, ByteView view) {
        _pipe1.City(time, delta, seed, view);
        _pipe2.City(time, delta, seed, view);
    }

    public void Entered() {
        _pipe1.Entered();
        _pipe2.Entered();
    }

    public void EnterFailed(FailureReason reason, System.TimeSpan passed) {
        _pipe1.EnterFailed(reason, passed);
        _pipe2.EnterFailed(reason, passed);
    }

    public void Payment(BelriNex.Model.User.Payment payment) {
        _pipe1.Payment(payment);
        _pipe2.Payment(payment);
    }

    public void BattleFinished(int league, int leagueIndex, int rating) {
        _pipe1.BattleFinished(league, leagueIndex, rating);
        _pipe2.BattleFinished(league, leagueIndex, rating);
    }

    public void OldConfigs(System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<BelriNex.Model.Config.ConfigItemId, byte[]>> items) {
        _pipe1.OldConfigs(items);
        _pipe2.OldConfigs(items);
    }

    public void Achieved(BelriNex.Model.Config.AchievementId achievementId, int level) {
        _pipe1.Achieved(achievementId, level);
        _pipe2.Achieved(achievementId, level);
    }

    public void PurchaseProcessed(string order) {
        _pipe1.PurchaseProcessed(order);
        _pipe2.PurchaseProcessed(order);
    }

    public void AchievementUpdated(BelriNex.Model.Config.AchievementId achievementId, long value) {
        _pipe1.AchievementUpdated(achievementId, value);
        _pipe2.AchievementUpdated(achievementId, value);
    }

    public void StatisticsChanged(BelriNex.Model.User.StatisticId statistic, long value) {
        _pipe1.StatisticsChanged(statistic, value);
        _pipe2.StatisticsChanged(statistic, value);
    }

    public void Shutdown(DateTime shutdown) {
        _pipe1.Shutdown(shutdown);
        _pipe2.Shutdown(shutdown);
    }
}
}
