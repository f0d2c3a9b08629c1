using System;
using System.Collections.Generic;
using Common.Objects;
using Model.Messages;

namespace BelriNex.Model.Clan
{
    /// <summary>
    /// A clan profile: options, members, open help requests and the chat history. The chat is kept
    /// in 16 pages of 16 messages by message id, so only the latest 256 messages stay.
    /// </summary>
    public class Clan : global::Model.Types.IObject
    {
        public const int ChatPages = ClanBlock.ChatLast - ClanBlock.ChatFirst + 1;
        public const int ChatPageSize = 16;

        private readonly List<ClanMember> _members = new List<ClanMember>();
        private readonly List<StoredMessage>[] _chat = new List<StoredMessage>[ChatPages];

        public Clan(ClanSerialization serialization)
        {
            Modified = new ModifiedBlocks<Clan>(this, serialization);
            HelpRequests = new HelpRequests(Modified);
        }

        public ModifiedBlocks<Clan> Modified { get; private set; }

        public ClanOptions Options { get; set; }

        public IList<ClanMember> Members
        {
            get { return _members; }
        }

        public HelpRequests HelpRequests { get; private set; }

        /// <summary>
        /// Sum of the members' ratings.
        /// </summary>
        public int Rating
        {
            get
            {
                var rating = 0;
                foreach (var member in _members)
                    rating += member.Rating;
                return rating;
            }
        }

        /// <summary>
        /// Logins older than now allows are dropped from the member's history first.
        /// </summary>
        public void AddMember(ClanMember member, bool modified, DateTime now)
        {
            member.CleanLogins(now);
            _members.Add(member);
            if (modified)
                Modified.Set((int)ClanBlock.Members);
        }

        /// <summary>
        /// Puts the message on the page its id falls in. A page holding an older round of ids is
        /// emptied first.
        /// </summary>
        public void PutChatMessage(StoredMessage message)
        {
            var round = message.Id / ChatPageSize;
            var index = (int)(round % ChatPages);
            var page = _chat[index] ?? (_chat[index] = new List<StoredMessage>());
            if (page.Count > 0 && page[0].Id / ChatPageSize != round)
                page.Clear();
            page.Add(message);
            Modified.Set((int)ClanBlock.ChatFirst + index);
        }

        /// <summary>
        /// Messages of one chat page, or null for a page never used.
        /// </summary>
        public IEnumerable<StoredMessage> ChatMessages(int index)
        {
            return _chat[index];
        }
    }
}
