/*
 * Decodes incoming clan event calls from a byte stream and hands them to an IClanEvents
 * implementation, reporting each outcome to an IReplyWaiter. ObjectCommand reads a method index,
 * looks it up in the static RoutingTable built by CreateRouting, and calls the matching private
 * static router with the stored implementation and logger. Each router reads a 32-bit check value,
 * then its arguments in a fixed order, then calls one IClanEvents method and reports through
 * Processed or Failed on the waiter. The routing table is shared by all instances; the only
 * per-instance state is the implementation and the logger.
 */
namespace BelriNex.Common.Net.RPC
{

using System;
using System.Collections.Generic;
using global::Common.Nexus;
using global::Common.Net;


/// <summary>
/// Instances differ only in the implementation and logger given to the constructor; all decoding
/// lives in static routers.
/// </summary>
public sealed class ClanEventsHandler : ICommandHandler
{
    /// <summary>
    /// Receives every decoded event; it is not checked for null, so a null here would throw inside
    /// a router and be reported as Unexpected by its general catch.
    /// </summary>
    private IClanEvents _impl;
    private ILogger _log;

    public ClanEventsHandler(IClanEvents impl, ILogger log)
    {
        _impl = impl;
        _log = log;
    }

    /// <summary>
    /// Every router has this shape so they can share one array; data arrives positioned just after
    /// the method index.
    /// </summary>
    public delegate void RouterType(IClanEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);
    /// <summary>
    /// Built once when the class is first used; an array position is the method index read from the
    /// wire and matches the id noted above each router.
    /// </summary>
    private static RouterType[] RoutingTable = CreateRouting();

    public static ClanEventsHandler Instantiate(IClanEvents impl, ILogger log)
    {
        return new ClanEventsHandler(impl, log);
    }

    // ActionReply, [id: uint = 1]
    private static void ActionReply(IClanEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
        try
        {
            // The first field is a 32-bit check value that passes only if it equals this router's
            // constant or is 0; otherwise the call fails with WrongHash before any argument is
            // read.
            var IDL_ref_ActionReply_hash = data__.ReadUInt32();
            if (IDL_ref_ActionReply_hash != 390866722U && IDL_ref_ActionReply_hash != 0)
            {
                log__.Error("ActionReply bad hash 390866722 expected, but {0} received", IDL_ref_ActionReply_hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            // Arguments are read in the order the sender wrote them: the request number, then the
            // reply as a 7-bit integer cast to ClanReply; the cast accepts any integer, including
            // one with no named ClanReply member.
            var IDL_ref_ActionReply_request = data__.Read7BitEncodedInt();
            var IDL_ref_ActionReply_reply = (BelriNex.Model.Clan.ClanReply)data__.Read7BitEncodedInt();

            impl__.ActionReply(IDL_ref_ActionReply_request, IDL_ref_ActionReply_reply);
            // Processed(null) reports success with no reply payload and is reached only when
            // decoding and the implementation call both returned normally.
            waiter__.Processed(null);
        } 
        catch(InvokationException ex__)
        {
            // An InvokationException carries its own result code, which goes to the waiter
            // unchanged and is logged only at Info level; this catch must stay before the general
            // one, since C# rejects a catch for a derived type placed after its base.
            log__.Info("ActionReply failed: {0}", ex__);
            waiter__.Failed(ex__.Result, ex__.Message);
        }
        catch(Exception ex__)
        {
            // Any other exception, including one thrown by the implementation, is logged at Error
            // level and reported as Unexpected with a fixed message instead of the exception's own
            // text.
            log__.Error(ex__, "ActionReply failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    // Dismiss, [id: uint = 2]
    private static void Dismiss(IClanEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
        try
        {
            // Same check-value rule as ActionReply, with this router's constant or 0.
            var IDL_ref_Dismiss_hash = data__.ReadUInt32();
            if (IDL_ref_Dismiss_hash != 1894407135U && IDL_ref_Dismiss_hash != 0)
            {
                log__.Error("Dismiss bad hash 1894407135 expected, but {0} received", IDL_ref_Dismiss_hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }

            // Only one ObjectId follows the check value; no further bytes are read for this call.
            var IDL_ref_Dismiss_reason = ObjectIdUtils.ReadObjectId(data__);
            impl__.Dismiss(IDL_ref_Dismiss_reason);
            waiter__.Processed(null);
        } 
        catch(InvokationException ex__)
        {
            log__.Info("Dismiss failed: {0}", ex__);
            waiter__.Failed(ex__.Result, ex__.Message);
        }
        catch(Exception ex__)
        {
            log__.Error(ex__, "Dismiss failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    // ClanChanged, [id: uint = 3]
    private static void ClanChanged(IClanEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
        try
        {
            var IDL_ref_ClanChanged_hash = data__.ReadUInt32();
            if (IDL_ref_ClanChanged_hash != 2428239397U && IDL_ref_ClanChanged_hash != 0)
            {
                log__.Error("ClanChanged bad hash 2428239397 expected, but {0} received", IDL_ref_ClanChanged_hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            // ClanInfo is decoded by ClanEventsIo before the rank, so the rank must follow the
            // complete ClanInfo encoding in the stream.
            var IDL_ref_ClanChanged_info = ClanEventsIo.ReadClanInfo(data__);
            var IDL_ref_ClanChanged_rank = (BelriNex.Model.Clan.ClanRank)data__.Read7BitEncodedInt();

            impl__.ClanChanged(IDL_ref_ClanChanged_info, IDL_ref_ClanChanged_rank);
            waiter__.Processed(null);
        } 
        catch(InvokationException ex__)
        {
            log__.Info("ClanChanged failed: {0}", ex__);
            waiter__.Failed(ex__.Result, ex__.Message);
        }
        catch(Exception ex__)
        {
            log__.Error(ex__, "ClanChanged failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    // Chat, [id: uint = 4]
    private static void Chat(IClanEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
        try
        {
            var IDL_ref_Chat_hash = data__.ReadUInt32();
            if (IDL_ref_Chat_hash != 1756134391U && IDL_ref_Chat_hash != 0)
            {
                log__.Error("Chat bad hash 1756134391 expected, but {0} received", IDL_ref_Chat_hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            // Three fields in order: a 7-bit encoded long id, a sequence of StoredMessage, then a
            // sequence of Int64/Int32 pairs; ReadEnumerable calls the given element reader for
            // each item, so each element's layout is set by the ClanEventsIo reader passed in.
            var IDL_ref_Chat_id = data__.Read7BitEncodedLong();
            var IDL_ref_Chat_messages = ByteReaderUtils.ReadEnumerable<global::Model.Messages.StoredMessage>(data__, ClanEventsIo.ReadStoredMessage);
            var IDL_ref_Chat_viewed = ByteReaderUtils.ReadEnumerable<KeyValuePair<Int64, Int32>>(data__, ClanEventsIo.ReadKeyValuePairInt64Int32);

            impl__.Chat(IDL_ref_Chat_id, IDL_ref_Chat_messages, IDL_ref_Chat_viewed);
            waiter__.Processed(null);
        } 
        catch(InvokationException ex__)
        {
            log__.Info("Chat failed: {0}", ex__);
            waiter__.Failed(ex__.Result, ex__.Message);
        }
        catch(Exception ex__)
        {
            log__.Error(ex__, "Chat failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    // Chat2, [id: uint = 5]
    private static void Chat2(IClanEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
        try
        {
            var IDL_ref_Chat2_hash = data__.ReadUInt32();
            if (IDL_ref_Chat2_hash != 4219856271U && IDL_ref_Chat2_hash != 0)
            {
                log__.Error("Chat bad hash 4219856271 expected, but {0} received", IDL_ref_Chat2_hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }

            // Id 5 decodes a single StoredMessage with StoredMessageIo, not the ClanEventsIo
            // reader used in Chat, and calls the one-argument Chat overload on the implementation.
            var IDL_ref_Chat2_message = global::Model.Messages.StoredMessageIo.ReadStoredMessage(data__);
            impl__.Chat(IDL_ref_Chat2_message);
            waiter__.Processed(null);
        } 
        catch(InvokationException ex__)
        {
            log__.Info("Chat failed: {0}", ex__);
            waiter__.Failed(ex__.Result, ex__.Message);
        }
        catch(Exception ex__)
        {
            log__.Error(ex__, "Chat failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    // ChatDelete, [id: uint = 6]
    private static void ChatDelete(IClanEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
        try
        {
            var IDL_ref_ChatDelete_hash = data__.ReadUInt32();
            if (IDL_ref_ChatDelete_hash != 4273075721U && IDL_ref_ChatDelete_hash != 0)
            {
                log__.Error("ChatDelete bad hash 4273075721 expected, but {0} received", IDL_ref_ChatDelete_hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            // The id uses the same 7-bit long encoding as the id in Chat.
            var IDL_ref_ChatDelete_id = data__.Read7BitEncodedLong();

            impl__.ChatDelete(IDL_ref_ChatDelete_id);
            waiter__.Processed(null);
        } 
        catch(InvokationException ex__)
        {
            log__.Info("ChatDelete failed: {0}", ex__);
            waiter__.Failed(ex__.Result, ex__.Message);
        }
        catch(Exception ex__)
        {
            log__.Error(ex__, "ChatDelete failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    // RankChanged, [id: uint = 7]
    private static void RankChanged(IClanEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
        try
        {
            var IDL_ref_RankChanged_hash = data__.ReadUInt32();
            if (IDL_ref_RankChanged_hash != 1735259191U && IDL_ref_RankChanged_hash != 0)
            {
                log__.Error("RankChanged bad hash 1735259191 expected, but {0} received", IDL_ref_RankChanged_hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            // Only the new rank is sent; as in ClanChanged it is a 7-bit integer cast to ClanRank.
            var IDL_ref_RankChanged_rank = (BelriNex.Model.Clan.ClanRank)data__.Read7BitEncodedInt();

            impl__.RankChanged(IDL_ref_RankChanged_rank);
            waiter__.Processed(null);
        } 
        catch(InvokationException ex__)
        {
            log__.Info("RankChanged failed: {0}", ex__);
            waiter__.Failed(ex__.Result, ex__.Message);
        }
        catch(Exception ex__)
        {
            log__.Error(ex__, "RankChanged failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    // ReceivedHelp, [id: uint = 8]
    private static void ReceivedHelp(IClanEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
        try
        {
            var IDL_ref_ReceivedHelp_hash = data__.ReadUInt32();
            if (IDL_ref_ReceivedHelp_hash != 4127266885U && IDL_ref_ReceivedHelp_hash != 0)
            {
                log__.Error("ReceivedHelp bad hash 4127266885 expected, but {0} received", IDL_ref_ReceivedHelp_hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            // An ObjectId followed by two 7-bit integers, passed on in that order as id, mineCount
            // and totalCount.
            var IDL_ref_ReceivedHelp_id = ObjectIdUtils.ReadObjectId(data__);
            var IDL_ref_ReceivedHelp_mineCount = data__.Read7BitEncodedInt();
            var IDL_ref_ReceivedHelp_totalCount = data__.Read7BitEncodedInt();

            impl__.ReceivedHelp(IDL_ref_ReceivedHelp_id, IDL_ref_ReceivedHelp_mineCount, IDL_ref_ReceivedHelp_totalCount);
            waiter__.Processed(null);
        } 
        catch(InvokationException ex__)
        {
            log__.Info("ReceivedHelp failed: {0}", ex__);
            waiter__.Failed(ex__.Result, ex__.Message);
        }
        catch(Exception ex__)
        {
            log__.Error(ex__, "ReceivedHelp failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    // MemberRemoved, [id: uint = 9]
    private static void MemberRemoved(IClanEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
        try
        {
            var IDL_ref_MemberRemoved_hash = data__.ReadUInt32();
            if (IDL_ref_MemberRemoved_hash != 3544733320U && IDL_ref_MemberRemoved_hash != 0)
            {
                log__.Error("MemberRemoved bad hash 3544733320 expected, but {0} received", IDL_ref_MemberRemoved_hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            // A single ObjectId is the whole payload after the check value.
            var IDL_ref_MemberRemoved_id = ObjectIdUtils.ReadObjectId(data__);

            impl__.MemberRemoved(IDL_ref_MemberRemoved_id);
            waiter__.Processed(null);
        } 
        catch(InvokationException ex__)
        {
            log__.Info("MemberRemoved failed: {0}", ex__);
            waiter__.Failed(ex__.Result, ex__.Message);
        }
        catch(Exception ex__)
        {
            log__.Error(ex__, "MemberRemoved failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    // MemberChanged, [id: uint = 10]
    private static void MemberChanged(IClanEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__)
    {
        try
        {
            var IDL_ref_MemberChanged_hash = data__.ReadUInt32();
            if (IDL_ref_MemberChanged_hash != 3471839042U && IDL_ref_MemberChanged_hash != 0)
            {
                log__.Error("MemberChanged bad hash 3471839042 expected, but {0} received", IDL_ref_MemberChanged_hash);
                waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
                return;
            }
            // The member record is decoded by ClanMemberUtils, so its byte layout is defined there
            // rather than in this router.
            var IDL_ref_MemberChanged_member = BelriNex.Model.Clan.ClanMemberUtils.ReadClanMember(data__);

            impl__.MemberChanged(IDL_ref_MemberChanged_member);
            waiter__.Processed(null);
        } 
        catch(InvokationException ex__)
        {
            log__.Info("MemberChanged failed: {0}", ex__);
            waiter__.Failed(ex__.Result, ex__.Message);
        }
        catch(Exception ex__)
        {
            log__.Error(ex__, "MemberChanged failure");
            waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
        }
    }

    /// <summary>
    /// Array order is the method index: slot 0 is null so index 0 is rejected, and slots 1 to 10
    /// match the ids noted above each router. Inserting or reordering an entry shifts every later
    /// index and sends calls to the wrong router.
    /// </summary>
    private static RouterType[] CreateRouting()
    {
        return new RouterType[]{
                null,
                ActionReply,
                Dismiss,
                ClanChanged,
                Chat,
                Chat2,
                ChatDelete,
                RankChanged,
                ReceivedHelp,
                MemberRemoved,
                MemberChanged,
        };
    }

    /// <summary>
    /// Entry point for one incoming call. Example: index 5 runs Chat2, while 0, any negative value,
    /// or 11 and above (the table has 11 slots) is logged and failed as Unknown method without
    /// reading further bytes.
    /// </summary>
    public void ObjectCommand(IReplyWaiter waiter, ByteReader data)
    {
        var method_index = data.Read7BitEncodedInt();
        if (method_index < 0 || method_index >= RoutingTable.Length || RoutingTable[method_index] == null)
        {
            _log.Error("ClanEvents unknown method index {0} received", method_index);
            waiter.Failed(InvokationResult.Unexpected, "Unknown method");
            return;
        }
        // The router gets the same reader, now past the index, and does all reporting to the
        // waiter itself, so nothing here catches its exceptions.
        RoutingTable[method_index](_impl, _log, waiter, data);
    }
}

} // namespace BelriNex.Common.Net.RPC
