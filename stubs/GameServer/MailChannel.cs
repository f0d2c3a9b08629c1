// The stand-in game server: each account's mail (clan mail, invitations, attack and defence records) and the Mail packets that carry it.
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Common.Net;
using Common.Nexus;
using Model.Messages;

namespace BelriNex.GameServer
{
    /// <summary>
    /// A Mail packet, as MailService.HandleMail reads it: the ids to remove, ended by 0, then the
    /// stored messages to add. Mail goes at once to the addressee's connections; at Enter the client
    /// gets what it lacks and loses what the server no longer keeps.
    /// </summary>
    internal sealed class MailChannel
    {
        private readonly Server _server;

        public MailChannel(Server server)
        {
            _server = server;
        }

        /// <summary>
        /// Stores a new mail for the account and sends it to the account's connections; returns it.
        /// </summary>
        public StoredMessage Send(Account to, ObjectId from, int type, string text, byte[] body)
        {
            var message = new StoredMessage
            {
                Id = _server.World.NewMessageId(),
                Time = DateTime.UtcNow,
                Type = type,
                From = from,
                Text = text,
                Body = body,
            };
            to.Mail.Add(message);
            foreach (var peer in _server.PeersOf(to))
                Packet(peer, new long[0], new[] {message});
            return message;
        }

        /// <summary>
        /// Removes a mail from the account's store (IUser.RemoveMail, an answered invitation) and
        /// from its connections; false when it held none.
        /// </summary>
        public bool Remove(Account account, long id)
        {
            if (account.Mail.RemoveAll(m => m.Id == id) == 0)
                return false;
            foreach (var peer in _server.PeersOf(account))
                Packet(peer, new[] {id}, new StoredMessage[0]);
            return true;
        }

        /// <summary>
        /// At Enter: the mail the client lacks or holds with another hash, and the removal of what it
        /// keeps and the server does not.
        /// </summary>
        public void Enter(Peer peer, MailEntry[] known)
        {
            var mail = peer.Account.Mail;
            var entries = known ?? new MailEntry[0];
            var ids = new HashSet<long>(entries.Select(e => e.Id));
            var gone = ids.Where(id => mail.All(m => m.Id != id)).ToArray();
            var missing = mail.Where(m => !entries.Any(e => e.Id == m.Id && e.Hash == m.Hash)).ToArray();
            if (gone.Length > 0 || missing.Length > 0)
                Packet(peer, gone, missing);
        }

        private static void Packet(Peer peer, long[] removed, StoredMessage[] added)
        {
            peer.Packet(S2CCode.Mail, w =>
            {
                foreach (var id in removed)
                    w.Write7BitEncodedLong(id);
                w.Write7BitEncodedLong(0);
                foreach (var message in added)
                    w.WriteStoredMessage(message);
            });
        }
    }
}
