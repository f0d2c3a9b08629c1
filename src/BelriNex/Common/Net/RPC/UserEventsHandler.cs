/*
 * Decodes incoming user-event commands from a ByteReader and passes each one to the matching
 * method of an IUserEvents implementation, reporting the outcome to an IReplyWaiter. ObjectCommand
 * reads a 7-bit command id, looks it up in the static RoutingTable built by CreateRouting, and
 * invokes the router found there. Each router reads a 32-bit hash, then its arguments in a fixed
 * order, calls the implementation, and reports Processed or Failed. The routers are static and
 * stateless; the implementation and logger live on the handler instance and are passed in on every
 * call, so one routing table serves every handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;
using BelriNex.Common.Net.RPC;
namespace BelriNex.Common.Net.RPC {
public sealed class UserEventsHandler : ICommandHandler {
    /// <summary>
    /// Shared signature of every router; when a router is invoked, the reader is positioned just
    /// after the command id that ObjectCommand consumed.
    /// </summary>
    public delegate void RouterType(IUserEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);
    /// <summary>
    /// Receives every decoded call made through this handler instance; the handler itself does no
    /// further checking of argument values.
    /// </summary>
    private IUserEvents _impl;
    private ILogger _log;
    public UserEventsHandler(IUserEvents impl, ILogger log) {
        _impl = impl;
        _log = log;
    }

    /// <summary>
    /// Built once when the type is initialized; the array index is the command id on the wire, so
    /// the order inside CreateRouting is what gives each id its meaning.
    /// </summary>
    static RouterType[] RoutingTable = CreateRouting();
    /// <summary>
    /// Factory with the same effect as calling the constructor directly.
    /// </summary>
    public static UserEventsHandler Instantiate(IUserEvents impl, ILogger log) {
        return new UserEventsHandler(impl, log);
    }

    /// <summary>
    /// Router for command id 1: after the hash it reads a 7-bit int cast to ConfigItemId, then a
    /// length-prefixed byte array, in exactly the order the sender wrote them.
    /// </summary>
    static void ConfigItem(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            // A hash of 0 skips the check; any other value must equal this method's constant,
            // otherwise the reply is WrongHash and no argument bytes are read.
            if (hash != 434008415u && hash != 0) {
                log__.Error("ConfigItem bad hash 434008415 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            // The cast does not check that the number is a defined ConfigItemId member, so
            // undefined values reach the implementation unchanged.
            BelriNex.Model.Config.ConfigItemId id = (BelriNex.Model.Config.ConfigItemId)data__.Read7BitEncodedInt();
            byte[] dataSource = ByteReaderUtils.ReadBytesWithLen(data__);
            impl__.ConfigItem(id, dataSource);
            // A null result is passed because these event methods return nothing.
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("ConfigItem failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "ConfigItem failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 2: reads a DateTime, a TimeSpan, a 7-bit int seed and a ByteView, in
    /// that order, before calling the implementation.
    /// </summary>
    static void City(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 660335790u && hash != 0) {
                log__.Error("City bad hash 660335790 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            System.DateTime time = ByteReaderUtils.ReadDateTime(data__);
            System.TimeSpan delta = ByteReaderUtils.ReadTimeSpan(data__);
            int seed = data__.Read7BitEncodedInt();
            ByteView view = ByteViewUtils.ReadByteView(data__);
            impl__.City(time, delta, seed, view);
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("City failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "City failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 3: the hash is the only payload, so nothing else is read before
    /// Entered is called.
    /// </summary>
    static void Entered(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 3472063381u && hash != 0) {
                log__.Error("Entered bad hash 3472063381 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            impl__.Entered();
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("Entered failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "Entered failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 4: reads the failure reason as a 7-bit int cast to FailureReason, then
    /// a TimeSpan.
    /// </summary>
    static void EnterFailed(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 2976275823u && hash != 0) {
                log__.Error("EnterFailed bad hash 2976275823 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            FailureReason reason = (FailureReason)data__.Read7BitEncodedInt();
            System.TimeSpan passed = ByteReaderUtils.ReadTimeSpan(data__);
            impl__.EnterFailed(reason, passed);
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("EnterFailed failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "EnterFailed failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 5: reads the credentials type, order id, item id and time, then wraps
    /// them in one Payment object. This is the same field order that UserEventsIo.ReadPayment uses.
    /// </summary>
    static void Payment(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 2270722968u && hash != 0) {
                log__.Error("Payment bad hash 2270722968 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            global::Common.Net.UserCredentialsType type = (global::Common.Net.UserCredentialsType)data__.Read7BitEncodedInt();
            string orderId = data__.ReadString();
            string itemId = data__.ReadString();
            System.DateTime time = ByteReaderUtils.ReadDateTime(data__);
            BelriNex.Model.User.Payment payment = new BelriNex.Model.User.Payment(){Type = type, OrderId = orderId, ItemId = itemId, Time = time};
            impl__.Payment(payment);
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("Payment failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "Payment failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 6: reads three 7-bit ints, league, leagueIndex and rating, in that
    /// order.
    /// </summary>
    static void BattleFinished(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 2748080103u && hash != 0) {
                log__.Error("BattleFinished bad hash 2748080103 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            int league = data__.Read7BitEncodedInt();
            int leagueIndex = data__.Read7BitEncodedInt();
            int rating = data__.Read7BitEncodedInt();
            impl__.BattleFinished(league, leagueIndex, rating);
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("BattleFinished failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "BattleFinished failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 7: ByteReaderUtils.ReadList reads the elements with
    /// UserEventsIo.ReadKeyValuePairConfigItemIdArrayByte, so each element is a config item id
    /// followed by a length-prefixed byte array.
    /// </summary>
    static void OldConfigs(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 925758916u && hash != 0) {
                log__.Error("OldConfigs bad hash 925758916 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<BelriNex.Model.Config.ConfigItemId, byte[]>> items = ByteReaderUtils.ReadList(data__, UserEventsIo.ReadKeyValuePairConfigItemIdArrayByte);
            impl__.OldConfigs(items);
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("OldConfigs failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "OldConfigs failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 8: reads the achievement id and then the level, both as 7-bit ints.
    /// </summary>
    static void Achieved(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 1680626320u && hash != 0) {
                log__.Error("Achieved bad hash 1680626320 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            BelriNex.Model.Config.AchievementId achievementId = (BelriNex.Model.Config.AchievementId)data__.Read7BitEncodedInt();
            int level = data__.Read7BitEncodedInt();
            impl__.Achieved(achievementId, level);
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("Achieved failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "Achieved failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 9: reads a single string and passes it on unchanged.
    /// </summary>
    static void PurchaseProcessed(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 2089954004u && hash != 0) {
                log__.Error("PurchaseProcessed bad hash 2089954004 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            string order = data__.ReadString();
            impl__.PurchaseProcessed(order);
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("PurchaseProcessed failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "PurchaseProcessed failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 10: unlike Achieved, the second value is read as a 7-bit encoded long,
    /// so the two commands do not share a payload layout.
    /// </summary>
    static void AchievementUpdated(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 3968716244u && hash != 0) {
                log__.Error("AchievementUpdated bad hash 3968716244 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            BelriNex.Model.Config.AchievementId achievementId = (BelriNex.Model.Config.AchievementId)data__.Read7BitEncodedInt();
            long value = data__.Read7BitEncodedLong();
            impl__.AchievementUpdated(achievementId, value);
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("AchievementUpdated failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "AchievementUpdated failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 11: reads a StatisticId as a 7-bit int, then the value as a 7-bit
    /// encoded long.
    /// </summary>
    static void StatisticsChanged(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 3500921021u && hash != 0) {
                log__.Error("StatisticsChanged bad hash 3500921021 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            BelriNex.Model.User.StatisticId statistic = (BelriNex.Model.User.StatisticId)data__.Read7BitEncodedInt();
            long value = data__.Read7BitEncodedLong();
            impl__.StatisticsChanged(statistic, value);
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("StatisticsChanged failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "StatisticsChanged failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Router for command id 12: reads one DateTime and passes it to the implementation.
    /// </summary>
    static void Shutdown(IUserEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
        try {
            uint hash = data__.ReadUInt32();
            if (hash != 624450204u && hash != 0) {
                log__.Error("Shutdown bad hash 624450204 expected, but {0} received", hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            System.DateTime shutdown = ByteReaderUtils.ReadDateTime(data__);
            impl__.Shutdown(shutdown);
            waiter__.Processed(null);
        } catch (InvokationException ex) {
            log__.Info("Shutdown failed: {0}", ex);
            waiter__.Failed(ex.Result, ex.Message);
        } catch (Exception ex) {
            log__.Error(ex, "Shutdown failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// The position in this array is the command id. The leading null reserves id 0, so ConfigItem
    /// is 1 and Shutdown is 12, and inserting or reordering entries would change what every later
    /// id means.
    /// </summary>
    static RouterType[] CreateRouting() {
        return new RouterType[] {null,
        ConfigItem, 
        City, 
        Entered, 
        EnterFailed, 
        Payment, 
        BattleFinished, 
        OldConfigs, 
        Achieved, 
        PurchaseProcessed, 
        AchievementUpdated, 
        StatisticsChanged, 
        Shutdown};
    }

    /// <summary>
    /// ICommandHandler entry point. For example, an id of 3 selects Entered, while 0, a negative id
    /// or any id of 13 or more is logged and answered with Unexpected "Unknown command" before any
    /// hash is read.
    /// </summary>
    public void ObjectCommand(IReplyWaiter waiter, ByteReader data) {
        int id = data.Read7BitEncodedInt();
        if (id < 0 || id >= RoutingTable.Length || RoutingTable[id] == null) {
            _log.Error("UserEvents unknown command {0} received", id);
            waiter.Failed(InvokationResult.Unexpected, "Unknown command");
            return;
        }
        // The router keeps reading from the same reader, so the command id must come before the
        // hash and arguments in the payload.
        RoutingTable[id].Invoke(_impl, _log, waiter, data);
    }

}
}
