/*
 * Decodes incoming authentication-event calls from a byte stream and dispatches them to an
 * IAuthenticationEvents implementation. ObjectCommand reads a command number and looks it up in a
 * static routing table that is built once and shared by all instances. The matching static method
 * then verifies a 32-bit hash, reads its arguments in wire order and calls the implementation.
 * Outcomes go back through the IReplyWaiter: Processed(null) after a normal return, otherwise
 * Failed with WrongHash, the exception's own result, or Unexpected. Five commands are routed,
 * numbered 1 to 5.
 */
using System;

using Common.Nexus;

namespace Common.Net.RPC
{
    public sealed class AuthenticationEventsHandler: ICommandHandler
    {
        /// <summary>
        /// Signature shared by every routed method. The reader arrives positioned just past the
        /// command number, so the next value read is the hash.
        /// </summary>
        public delegate void RouterType(
            IAuthenticationEvents iface,
            ILogger log,
            IReplyWaiter waiter,
            ByteReader data
        );
        
        /// <summary>
        /// Receives each decoded call.
        /// </summary>
        private IAuthenticationEvents _impl;
        /// <summary>
        /// Used by ObjectCommand for unknown commands and by the routed methods for hash mismatches
        /// and exceptions.
        /// </summary>
        private ILogger _log;
        
        public AuthenticationEventsHandler(
            IAuthenticationEvents impl,
            ILogger log)
        {
            _impl = impl;
            _log = log;
        }
        
        /// <summary>
        /// Created once for the class by the type's static initialisation, not once per handler
        /// instance.
        /// </summary>
        static AuthenticationEventsHandler.RouterType[] RoutingTable = CreateRouting();
        
        public static AuthenticationEventsHandler Instantiate(
            IAuthenticationEvents impl,
            ILogger log)
        {
            return new AuthenticationEventsHandler(impl, log);
        }
        
        /// <summary>
        /// Command 1: reads the hash, then a length-prefixed byte array and a DateTime, and passes
        /// both to LinkCode.
        /// </summary>
        private static void LinkCode(
            IAuthenticationEvents impl__,
            ILogger log__,
            IReplyWaiter waiter__,
            ByteReader data__) 
        {
            try
            {
                UInt32 hash__ = data__.ReadUInt32();
                // Zero is accepted alongside the expected constant, which lets a sender skip the
                // check. Any other value fails with WrongHash before any argument is read.
                if (hash__ != 0x648428EE && hash__ != 0)
                {
                    log__.Error("LinkCode bad hash 1686382830 expected, but {0} received", hash__);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                
                // The code bytes carry their own length prefix, so after this read the reader sits
                // exactly on the DateTime that follows.
                byte[] code = ByteReaderUtils.ReadBytesWithLen(data__);
                System.DateTime expires = ByteReaderUtils.ReadDateTime(data__);
                impl__.LinkCode(code, expires);
                // Sent only when the implementation returned normally. It carries no reply value.
                waiter__.Processed(null);
            }
            catch (InvokationException e__)
            {
                // An InvokationException is an expected failure. It is logged at Info, and its own
                // Result and Message are returned to the caller.
                log__.Info("LinkCode failed: {0}", e__);
                waiter__.Failed(e__.Result, e__.Message);
            }
            catch (Exception e__)
            {
                // Every other exception, from decoding or from the implementation, is logged as an
                // error together with the exception. It is reported as Unexpected, and the
                // exception's message is not included in the reply.
                log__.Error(e__, "LinkCode failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }
        
        /// <summary>
        /// Command 2: after the hash, reads a list of object ids, with
        /// AuthenticationEventsIo.ReadObjectId as the element reader.
        /// </summary>
        private static void OtherIds(
            IAuthenticationEvents impl__,
            ILogger log__,
            IReplyWaiter waiter__,
            ByteReader data__) 
        {
            try
            {
                UInt32 hash__ = data__.ReadUInt32();
                if (hash__ != 0x4FBA5150 && hash__ != 0)
                {
                    log__.Error("OtherIds bad hash 1337610576 expected, but {0} received", hash__);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                
                System.Collections.Generic.IList<ObjectId> ids = ByteReaderUtils.ReadList<ObjectId>(data__, AuthenticationEventsIo.ReadObjectId);
                impl__.OtherIds(ids);
                waiter__.Processed(null);
            }
            catch (InvokationException e__)
            {
                log__.Info("OtherIds failed: {0}", e__);
                waiter__.Failed(e__.Result, e__.Message);
            }
            catch (Exception e__)
            {
                log__.Error(e__, "OtherIds failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }
        
        /// <summary>
        /// Command 3: reads an object id followed by a length-prefixed token, in that order.
        /// </summary>
        private static void Switched(
            IAuthenticationEvents impl__,
            ILogger log__,
            IReplyWaiter waiter__,
            ByteReader data__) 
        {
            try
            {
                UInt32 hash__ = data__.ReadUInt32();
                if (hash__ != 0x5D50AC21 && hash__ != 0)
                {
                    log__.Error("Switched bad hash 1565568033 expected, but {0} received", hash__);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                
                ObjectId id = ObjectIdUtils.ReadObjectId(data__);
                byte[] token = ByteReaderUtils.ReadBytesWithLen(data__);
                impl__.Switched(id, token);
                waiter__.Processed(null);
            }
            catch (InvokationException e__)
            {
                log__.Info("Switched failed: {0}", e__);
                waiter__.Failed(e__.Result, e__.Message);
            }
            catch (Exception e__)
            {
                log__.Error(e__, "Switched failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }
        
        /// <summary>
        /// Command 4: reads an integer command value and then a list of string-to-ObjectId pairs.
        /// </summary>
        private static void Friends(
            IAuthenticationEvents impl__,
            ILogger log__,
            IReplyWaiter waiter__,
            ByteReader data__) 
        {
            try
            {
                UInt32 hash__ = data__.ReadUInt32();
                if (hash__ != 0x1B1C5792 && hash__ != 0)
                {
                    log__.Error("Friends bad hash 454842258 expected, but {0} received", hash__);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                
                // This value is an argument of Friends. It is separate from the routing number
                // that ObjectCommand already consumed.
                int command = data__.Read7BitEncodedInt();
                System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, ObjectId>> friends = ByteReaderUtils.ReadList<System.Collections.Generic.KeyValuePair<string, ObjectId>>(data__, AuthenticationEventsIo.ReadKeyValuePairStringObjectId);
                impl__.Friends(command, friends);
                waiter__.Processed(null);
            }
            catch (InvokationException e__)
            {
                log__.Info("Friends failed: {0}", e__);
                waiter__.Failed(e__.Result, e__.Message);
            }
            catch (Exception e__)
            {
                log__.Error(e__, "Friends failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }
        
        /// <summary>
        /// Command 5: reads an object id and then a reason sent as a 7-bit integer and cast to
        /// SwitchResult.
        /// </summary>
        private static void SwitchFailed(
            IAuthenticationEvents impl__,
            ILogger log__,
            IReplyWaiter waiter__,
            ByteReader data__) 
        {
            try
            {
                UInt32 hash__ = data__.ReadUInt32();
                if (hash__ != 0x8F7BA035 && hash__ != 0)
                {
                    log__.Error("SwitchFailed bad hash 2407243829 expected, but {0} received", hash__);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                    return;
                }
                
                ObjectId id = ObjectIdUtils.ReadObjectId(data__);
                SwitchResult reason = (SwitchResult)data__.Read7BitEncodedInt();
                impl__.SwitchFailed(id, reason);
                waiter__.Processed(null);
            }
            catch (InvokationException e__)
            {
                log__.Info("SwitchFailed failed: {0}", e__);
                waiter__.Failed(e__.Result, e__.Message);
            }
            catch (Exception e__)
            {
                log__.Error(e__, "SwitchFailed failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }
        
        private static AuthenticationEventsHandler.RouterType[] CreateRouting() 
        {
            // The array position is the wire command number. Slot 0 is empty so that 0 is
            // rejected, and LinkCode through SwitchFailed take 1 to 5, so inserting or reordering
            // entries renumbers the protocol.
            return new AuthenticationEventsHandler.RouterType[]
            {
                null,
                new AuthenticationEventsHandler.RouterType(LinkCode),
                new AuthenticationEventsHandler.RouterType(OtherIds),
                new AuthenticationEventsHandler.RouterType(Switched),
                new AuthenticationEventsHandler.RouterType(Friends),
                new AuthenticationEventsHandler.RouterType(SwitchFailed)
            };
        }
        
        public void ObjectCommand(IReplyWaiter waiter, ByteReader data)
        { 
            int command = data.Read7BitEncodedInt();
            // With six slots, 6 or more and any negative value fail the bounds check, and 0 fails
            // the null check. For example, command 7 is logged and answered with Unexpected
            // "Unknown command".
            if (command < 0 || command >= RoutingTable.Length || RoutingTable[command] == null)
            {
                _log.Error("AuthenticationEvents unknown command {0} received", command);
                waiter.Failed(InvokationResult.Unexpected, "Unknown command");
                return;
            }
            // The routed method sends the reply itself, so nothing follows this call.
            RoutingTable[command](_impl, _log, waiter, data);
        }
        
    } // class AuthenticationEventsHandler
    
} // namespace Common.Net.RPC
