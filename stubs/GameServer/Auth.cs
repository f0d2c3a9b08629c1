// The stand-in game server: the login handshake of Client.Net.AuthService and the IAuthentication calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Net;
using Common.Nexus;
using BelriNex.Common.Net;

namespace BelriNex.GameServer
{
    /// <summary>
    /// Login: payload [7bit 0][UInt32 sign][7bit version][AuthData][string rootKey], answered by a
    /// reply carrying [7bit AuthResult][ObjectId user]. A credential seen for the first time makes a
    /// new user; its id and a token then go to the client as Switched, which stores them as File
    /// credentials and logs in again with them. IAuthentication calls mirror AuthenticationProxy and
    /// are answered with IAuthenticationEvents (LinkCode 1, Switched 3, Friends 4, SwitchFailed 5).
    /// </summary>
    internal sealed class Auth
    {
        public const int LoginMethod = 0;
        /// <summary>
        /// The protocol version the client's Mediator sends.
        /// </summary>
        public const int Version = 52;
        private static readonly TimeSpan LinkLife = TimeSpan.FromMinutes(30);

        private readonly Server _server;
        private readonly ILogger _log;

        public Auth(Server server)
        {
            _server = server;
            _log = LogMaker.GetClassLogger(server.LogFactory, typeof(Auth));
        }

        private World World
        {
            get { return _server.World; }
        }

        public void Login(Peer peer, int serial, ByteReader args)
        {
            args.ReadUInt32();
            var version = args.Read7BitEncodedInt();
            var credentials = AuthDataIo.ReadAuthData(args);
            args.ReadString();
            Account created = null;
            AuthResult result;
            Account account = null;
            if (version != Version)
            {
                result = AuthResult.OldClient;
            }
            else if (credentials.Type == UserCredentialsType.File && credentials.Id.Valid)
            {
                account = World.Find(credentials.Id);
                if (account != null && (credentials.Data == null || !credentials.Data.SequenceEqual(account.Token)))
                    account = null;
                result = account != null ? AuthResult.Success : AuthResult.UnknownCredentials;
            }
            else if (credentials.Type == UserCredentialsType.Admin)
            {
                // The admin enters the victim's account with the login and password of
                // BELRINEX_ADMIN_LOGIN and BELRINEX_ADMIN_PASSWORD.
                var reader = new ByteReader(credentials.Data);
                if (reader.ReadString() == Environment.GetEnvironmentVariable("BELRINEX_ADMIN_LOGIN")
                    && reader.ReadString() == Environment.GetEnvironmentVariable("BELRINEX_ADMIN_PASSWORD"))
                    account = World.Find(credentials.Id);
                result = account != null ? AuthResult.Success : AuthResult.UnknownCredentials;
            }
            else
            {
                // DeviceId, social ids, or File with nothing stored yet.
                var key = credentials.Type == UserCredentialsType.File ? null : World.CredentialKey(credentials.Type, credentials.Data);
                if (key == null || !World.Credentials.TryGetValue(key, out account))
                {
                    account = created = World.NewAccount();
                    if (key != null)
                        World.Credentials[key] = account;
                }
                result = AuthResult.Success;
            }
            _log.Info("Login({0}, {1}) from {2}: {3} {4}", credentials.Type, credentials.Id, peer, result, account != null ? account.Id : ObjectId.None);
            if (result == AuthResult.Success)
                peer.Account = account;
            var w = new ByteWriter(16, 64);
            w.Write7BitEncodedInt((int)result);
            w.WriteObjectId(account != null ? account.Id : ObjectId.None);
            peer.Reply(serial, InvokationResult.Ok, w.MakeData(0, w.Position), null);
            if (created != null)
                Switched(peer, created);
        }

        public void Call(Peer peer, int method, ByteReader args)
        {
            switch (method)
            {
                case 1: // RequestLink()
                {
                    string code;
                    byte[] bytes;
                    do
                    {
                        bytes = World.RandomBytes(5);
                        code = Convert.ToBase64String(bytes);
                    } while (World.LinkCodes.ContainsKey(code));
                    var expires = DateTime.UtcNow + LinkLife;
                    World.LinkCodes[code] = new KeyValuePair<Account, DateTime>(peer.Account, expires);
                    peer.Event(S2CCode.Authentication, 1, w =>
                    {
                        w.WriteBytesWithLen(bytes);
                        w.WriteDateTime(expires);
                    });
                    break;
                }
                case 2: // ExtraCredentials(AuthData)
                {
                    var data = AuthDataIo.ReadAuthData(args);
                    World.Credentials[World.CredentialKey(data.Type, data.Data)] = peer.Account;
                    break;
                }
                case 3: // Switch(ObjectId, AuthData, byte[] link)
                {
                    var id = args.ReadObjectId();
                    var data = AuthDataIo.ReadAuthData(args);
                    var code = Convert.ToBase64String(args.ReadBytesWithLen());
                    KeyValuePair<Account, DateTime> link;
                    if (!World.LinkCodes.TryGetValue(code, out link) || link.Value < DateTime.UtcNow)
                    {
                        peer.Event(S2CCode.Authentication, 5, w =>
                        {
                            w.WriteObjectId(id);
                            w.Write7BitEncodedInt((int)SwitchResult.UnknownCode);
                        });
                        break;
                    }
                    World.LinkCodes.Remove(code);
                    if (data.Type != UserCredentialsType.File)
                        World.Credentials[World.CredentialKey(data.Type, data.Data)] = link.Key;
                    Switched(peer, link.Key);
                    break;
                }
                case 4: // FindFriends(int command, UserCredentialsType, IEnumerable<string>)
                {
                    var command = args.Read7BitEncodedInt();
                    var type = (UserCredentialsType)args.Read7BitEncodedInt();
                    var ids = args.ReadList(r => r.ReadString());
                    var friends = new List<KeyValuePair<string, ObjectId>>();
                    foreach (var socialId in ids)
                    {
                        Account friend;
                        if (World.Credentials.TryGetValue(World.SocialKey(type, socialId), out friend))
                            friends.Add(new KeyValuePair<string, ObjectId>(socialId, friend.Id));
                    }
                    peer.Event(S2CCode.Authentication, 4, w =>
                    {
                        w.Write7BitEncodedInt(command);
                        w.WriteList(friends, (x, pair) =>
                        {
                            x.WriteString(pair.Key);
                            x.WriteObjectId(pair.Value);
                        });
                    });
                    break;
                }
            }
        }

        private static void Switched(Peer peer, Account account)
        {
            peer.Event(S2CCode.Authentication, 3, w =>
            {
                w.WriteObjectId(account.Id);
                w.WriteBytesWithLen(account.Token);
            });
        }
    }
}
