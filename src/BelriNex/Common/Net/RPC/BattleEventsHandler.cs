/*
 * Decodes incoming battle-event calls from a byte stream and forwards them to an IBattleEvents
 * implementation. ObjectCommand reads a command number and looks it up in a static routing table
 * that all instances share. It then hands the reader to the matching static method. Each routed
 * method checks a 32-bit hash, reads its arguments in wire order and calls the implementation. It
 * reports the outcome through the IReplyWaiter: Processed on success, Failed with a result code
 * otherwise.
 */
using System;

using Common.Net;
using Common.Nexus;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Model.Clan;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Common.Net.RPC
{
    public sealed class BattleEventsHandler: ICommandHandler
    {
        /// <summary>
        /// Shape of every routed method: the implementation, the logger, the reply waiter, and the
        /// reader positioned just after the command number, so the next value read is the hash.
        /// </summary>
        public delegate void RouterType(
            IBattleEvents iface,
            ILogger log,
            IReplyWaiter waiter,
            ByteReader data
        );
        
        private IBattleEvents _impl;
        private ILogger _log;
        
        public BattleEventsHandler(
            IBattleEvents impl,
            ILogger log)
        {
            _impl = impl;
            _log = log;
        }
        
        /// <summary>
        /// Built once when the class is first used. The array index is the command number read by
        /// ObjectCommand.
        /// </summary>
        static BattleEventsHandler.RouterType[] RoutingTable = CreateRouting();
        
        public static BattleEventsHandler Instantiate(
            IBattleEvents impl,
            ILogger log)
        {
            return new BattleEventsHandler(impl, log);
        }
        
        /// <summary>
        /// Handles command 1. It reads the hash, then the request id, object id, a second hash
        /// argument, attacker, defender, the defender's user and clan info, and the PvE flag. The
        /// order must not change, because each read starts where the previous one stopped.
        /// </summary>
        private static void Victim(
            IBattleEvents impl__,
            ILogger log__,
            IReplyWaiter waiter__,
            ByteReader data__) 
        {
            try
            {
                UInt32 hash__ = data__.ReadUInt32();
                // A hash of zero is also accepted, so a sender that writes 0 skips the check. Any
                // other mismatch fails the call with WrongHash before any argument is read.
                if (hash__ != 0x2B13EC40 && hash__ != 0)
                {
                    log__.Error("Victim bad hash 722725952 expected, but {0} received", hash__);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                
                int requestId = data__.Read7BitEncodedInt();
                ObjectId id = ObjectIdUtils.ReadObjectId(data__);
                uint hash = data__.ReadUInt32();
                Attacker attacker = AttackerUtils.ReadAttacker(data__);
                Defender defender = DefenderIo.ReadDefender(data__);
                UserInfo defenderInfo = BattleEventsIo.ReadUserInfo(data__);
                ClanInfo defenderClan = BattleEventsIo.ReadClanInfo(data__);
                bool pve = ByteReaderUtils.ReadBool(data__);
                impl__.Victim(requestId, id, hash, attacker, defender, defenderInfo, defenderClan, pve);
                // Reached only if the implementation returned without throwing. No reply value is
                // sent.
                waiter__.Processed(null);
            }
            catch (InvokationException e__)
            {
                // An InvokationException counts as an expected failure. It is logged only at Info
                // level, and its own Result and Message go back to the caller.
                log__.Info("Victim failed: {0}", e__);
                waiter__.Failed(e__.Result, e__.Message);
            }
            catch (Exception e__)
            {
                // Any other exception, whether from decoding or from the implementation, is logged
                // as an error. It is reported as Unexpected with a fixed message instead of the
                // exception's own text.
                log__.Error(e__, "Victim failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }
        
        /// <summary>
        /// Handles command 2. After the hash it reads the request id and a 7-bit encoded integer
        /// that is cast to AttackResult.
        /// </summary>
        private static void AttackFailed(
            IBattleEvents impl__,
            ILogger log__,
            IReplyWaiter waiter__,
            ByteReader data__) 
        {
            try
            {
                UInt32 hash__ = data__.ReadUInt32();
                if (hash__ != 0x96A754E1 && hash__ != 0)
                {
                    log__.Error("AttackFailed bad hash 2527548641 expected, but {0} received", hash__);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                
                int requestId = data__.Read7BitEncodedInt();
                AttackResult result = (AttackResult)data__.Read7BitEncodedInt();
                impl__.AttackFailed(requestId, result);
                waiter__.Processed(null);
            }
            catch (InvokationException e__)
            {
                log__.Info("AttackFailed failed: {0}", e__);
                waiter__.Failed(e__.Result, e__.Message);
            }
            catch (Exception e__)
            {
                log__.Error(e__, "AttackFailed failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }
        
        /// <summary>
        /// Slot 0 is null, so command 0 is rejected. Victim is 1 and AttackFailed is 2, so
        /// inserting or reordering entries changes the numbers senders must use.
        /// </summary>
        private static BattleEventsHandler.RouterType[] CreateRouting() 
        {
            return new BattleEventsHandler.RouterType[]
            {
                null,
                new BattleEventsHandler.RouterType(Victim),
                new BattleEventsHandler.RouterType(AttackFailed)
            };
        }
        
        public void ObjectCommand(IReplyWaiter waiter, ByteReader data)
        { 
            int command = data.Read7BitEncodedInt();
            // With three slots, command 3 or any negative value fails the bounds check and command
            // 0 fails the null check. All three are logged and answered with Unexpected "Unknown
            // command".
            if (command < 0 || command >= RoutingTable.Length || RoutingTable[command] == null)
            {
                _log.Error("BattleEvents unknown command {0} received", command);
                waiter.Failed(InvokationResult.Unexpected, "Unknown command");
                return;
            }
            RoutingTable[command](_impl, _log, waiter, data);
        }
        
    } // class BattleEventsHandler
    
} // namespace BelriNex.Common.Net.RPC
