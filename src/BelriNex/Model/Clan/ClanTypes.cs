/*
 * Clan data model and its binary format: members with login history and points, clan options with
 * validation, rank permission checks, and help requests that members donate to. ClanSerialization
 * drives persistence by registering per-block handlers that call the ByteReader and ByteWriter
 * extensions defined here. Each Read method must consume fields in exactly the order its Write
 * counterpart emits them. Versioned records carry a leading version number, and fields absent from
 * older versions are filled with defaults on read. A HelpRequest changes through Lock, followed by
 * either Commit or Release with the same weight.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Common.Objects;
using Model.Messages;
using Random = Common.Nexus.Random;

namespace BelriNex.Model.Clan
{
    /// <summary>
    /// One member of a clan. Logins is a rolling window of recent login times in ascending order,
    /// oldest at the front, and it feeds Points.
    /// </summary>
    public class ClanMember
    {
        /// <summary>
        /// Version written ahead of each member record. ReadClanMember reads the fields added in
        /// versions 2, 3 and 4 only when the stored version is at least that high.
        /// </summary>
        internal const int CurrentVersion = 4;

        public ObjectId User;
        public ClanRank Rank;
        public int Rating;
        public DateTime JoinTime;
        public int Donated;
        public int Received;
        public Deque<DateTime> Logins = new Deque<DateTime>();

        /// <summary>
        /// Upper bound on the number of login entries kept in Logins.
        /// </summary>
        private const int ClanMemberMax = 10;

        /// <summary>
        /// Login entries older than this many days before now are dropped by CleanLogins.
        /// </summary>
        private const int ClanMemberAge = 3;

        /// <summary>
        /// Minimum gap in hours between two recorded logins; a login closer than this to the last
        /// one is not recorded.
        /// </summary>
        private const int ClanMemberMinDiff = 1;

        /// <summary>
        /// Flat bonus added to Points when the member has at least one login left in the window.
        /// </summary>
        private const int MemberPointsForLogin = 20;

        public ClanMember(ObjectId user, ClanRank rank, int rating, DateTime joinTime)
        {
            User = user;
            Rank = rank;
            Rating = rating;
            JoinTime = joinTime;
        }

        /// <summary>
        /// Activity score: Donated plus, if any logins remain after cleaning, the flat login bonus
        /// plus the number of logins. Example: Donated 3 and two recent logins give 3 + 20 + 2 =
        /// 25; with no logins the result is just 3. Calling this changes Logins through
        /// CleanLogins.
        /// </summary>
        public int Points(DateTime now)
        {
            CleanLogins(now);
            var res = Donated;
            if (Logins.Count > 0)
                res += MemberPointsForLogin + Logins.Count;
            return res;
        }

        public override string ToString()
        {
            return string.Format("{{User: {0}, Rank: {1}, Rating: {2}, JoinTime: {3}, Donated: {4}, Received: {5}}}", User, Rank, Rating, JoinTime, Donated, Received);
        }

        /// <summary>
        /// Records a login at now. Expired entries are dropped first, then the oldest entries are
        /// removed until the count is below the cap. Now is appended only if the list is empty or
        /// the last login is more than one hour earlier, so repeated logins within an hour count
        /// once.
        /// </summary>
        public void Login(DateTime now)
        {
            CleanLogins(now);

            while (Logins.Count >= ClanMemberMax)
                Logins.RemoveFromFront();
            if (Logins.Count == 0 || Logins.Back() + TimeSpan.FromHours(ClanMemberMinDiff) < now)
                Logins.AddToBack(now);
        }

        /// <summary>
        /// Removes entries from the front while there are more than the cap or the oldest is more
        /// than three days before now. This relies on Logins being in ascending order, because it
        /// stops at the first entry that is recent enough.
        /// </summary>
        public void CleanLogins(DateTime now)
        {
            var minDate = now - TimeSpan.FromDays(ClanMemberAge);
            while (Logins.Count > ClanMemberMax || (Logins.Count > 0 && Logins[0] < minDate))
                Logins.RemoveFromFront();
        }
    }

    public static class ClanMemberUtils
    {
        /// <summary>
        /// Reads a member record in the layout WriteClanMember produces. Version 1 records have no
        /// join time, so the current UTC time is used. Below version 3 Donated and Received stay
        /// zero, and below version 4 Logins stays empty.
        /// </summary>
        public static ClanMember ReadClanMember(this ByteReader reader)
        {
            var version = reader.Read7BitEncodedInt();
            var user = reader.ReadObjectId();
            var rank = (ClanRank)reader.ReadUInt8();
            var rating = reader.Read7BitEncodedInt();
            var joinTime = version >= 2 ? reader.ReadDateTime() : DateTime.UtcNow;
            var member = new ClanMember(user, rank, rating, joinTime);
            if (version >= 3)
            {
                member.Donated = reader.Read7BitEncodedInt();
                member.Received = reader.Read7BitEncodedInt();
            }
            if (version >= 4)
            {
                reader.ReadCollection(member.Logins, ByteReaderUtils.ReadDateTime);
            }
            return member;
        }

        /// <summary>
        /// Always writes the current version 4 layout. When mangled is true the login history is
        /// not stored; a single zero is written in the collection's place, so the record keeps the
        /// version 4 shape.
        /// </summary>
        public static void WriteClanMember(this ByteWriter writer, ClanMember member, bool mangled = true)
        {
            writer.Write7BitEncodedInt(ClanMember.CurrentVersion);
            writer.WriteObjectId(member.User);
            writer.WriteUInt8((int)member.Rank);
            writer.Write7BitEncodedInt(member.Rating);
            writer.WriteDateTime(member.JoinTime);
            writer.Write7BitEncodedInt(member.Donated);
            writer.Write7BitEncodedInt(member.Received);
            if (!mangled)
            {
                writer.WriteCollection(member.Logins, ByteWriterUtils.WriteDateTime);
            }
            else
            {
                writer.Write7BitEncodedInt(0);
            }
        }
    }

    /// <summary>
    /// Clan settings chosen by the player. Icon packs four small indices, one per byte, which Check
    /// validates.
    /// </summary>
    public class ClanOptions
    {
        public string Name;
        public int Icon;
        public string Description;
        public bool Open;
        public int Country;
        public bool ShowDescription;
        public int MinRating;

        /// <summary>
        /// Returns the first failing check: name length 3 to 12, description at most 100
        /// characters, then the icon bytes, lowest first, below 15, 15, 16 and 7. Example: Icon
        /// 0x0601020E has bytes 14, 2, 1, 6 and passes, while 0x07000000 fails on the top byte.
        /// Name and Description must not be null, since their Length is read.
        /// </summary>
        public ClanReply Check()
        {
            if (Name.Length < 3 || Name.Length > 12)
                return ClanReply.BadName;
            if (Description.Length > 100)
                return ClanReply.BadDescription;
            if ((Icon & 0xff) >= 15 || ((Icon >> 8) & 0xff) >= 15 ||
                ((Icon >> 16) & 0xff) >= 16 || ((Icon >> 24) & 0xff) >= 7)
                return ClanReply.BadIcon;
            return ClanReply.Success;
        }

        public override string ToString()
        {
            return string.Format("{{Name: {0}, Icon: {1}, Description: {2}, Open: {3}, Country: {4}, ShowDescription: {5}, MinRating: {6}}}", Name, Icon, Description, Open, Country, ShowDescription, MinRating);
        }
    }

    public static class ClanOptionsUtils
    {
        public static void WriteClanOptions(this ByteWriter writer, ClanOptions options)
        {
            writer.Write7BitEncodedInt(3);

            writer.WriteString(options.Name);
            writer.Write7BitEncodedInt(options.Icon);
            writer.WriteString(options.Description);
            writer.WriteBool(options.Open);
            writer.Write7BitEncodedInt(options.Country);
            writer.WriteBool(options.ShowDescription);
            writer.Write7BitEncodedInt(options.MinRating);
        }

        public static object RenderClanOptions(this ClanOptions value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Version 1 records lack ShowDescription and MinRating, which default to true and 0. Any
        /// record below version 3 has its Country replaced with 643 after reading, whatever value
        /// was stored.
        /// </summary>
        public static ClanOptions ReadClanOptions(this ByteReader reader)
        {
            var version = reader.Read7BitEncodedInt();
            var res = new ClanOptions
            {
                Name = reader.ReadString(),
                Icon = reader.Read7BitEncodedInt(),
                Description = reader.ReadString(),
                Open = reader.ReadBool(),
                Country = reader.Read7BitEncodedInt(),
                ShowDescription = version >= 2 ? reader.ReadBool() : true,
                MinRating = version >= 2 ? reader.Read7BitEncodedInt() : 0
            };
            if (version < 3)
                res.Country = 643;
            return res;
        }

        public static ClanOptions ParseClanOptions(this object obj)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Rank rules for clan actions, written as extension methods on the acting member's ClanRank.
    /// </summary>
    public static class ClanPermissions
    {
        public static bool CanInvite(this ClanRank rank)
        {
            return rank != ClanRank.Newbie;
        }

        /// <summary>
        /// Nobody may change the Leader's rank. The Leader may change any other member, and a
        /// ViceLeader may change anyone except another ViceLeader.
        /// </summary>
        public static bool CanChangeRank(this ClanRank rank, ClanRank victimRank)
        {
            if (victimRank == ClanRank.Leader)
                return false;
            return rank == ClanRank.Leader || (rank == ClanRank.ViceLeader && victimRank != ClanRank.ViceLeader);
        }

        /// <summary>
        /// The Leader may grant any rank. Otherwise only a ViceLeader may assign ranks, and never
        /// the Leader or ViceLeader rank.
        /// </summary>
        public static bool CanAssignRank(this ClanRank rank, ClanRank newRank)
        {
            if (rank == ClanRank.Leader)
                return true;
            if (newRank == ClanRank.Leader || newRank == ClanRank.ViceLeader)
                return false;
            return rank == ClanRank.ViceLeader;
        }

        /// <summary>
        /// Compares the underlying enum values: removal is allowed only when the actor's value is
        /// strictly lower than the victim's, so equal ranks can never remove each other.
        /// </summary>
        public static bool CanRemove(this ClanRank rank, ClanRank victimRank)
        {
            return rank < victimRank;
        }

        public static bool CanSendMail(this ClanRank rank)
        {
            return rank == ClanRank.Leader || rank == ClanRank.ViceLeader;
        }
    }

    /// <summary>
    /// Reads and writes a Clan as signed, versioned blocks. The constructor binds each ClanBlock,
    /// including the range of chat blocks, to its writer and reader pair.
    /// </summary>
    public class ClanSerialization : BlockSerialization<Clan, ClanBlock>
    {
        private const int Signature = 0x29de0965;
        private const int Version = 3;
        /// <summary>
        /// When true, member login histories are left out of saved member blocks.
        /// </summary>
        private readonly bool _mangled;

        public ClanSerialization(LogMaker.Factory logFactory, bool onlyLatest, bool mangled)
            : base(logFactory, Signature, Version, onlyLatest)
        {
            _mangled = mangled;
            BlockHandler(ClanBlock.Info, WriteInfo, ReadInfo);
            BlockHandler(ClanBlock.Members, WriteMembers, ReadMembers);
            BlockHandler(ClanBlock.HelpRequests, WriteHelpRequests, ReadHelpRequests);
            BlockHandlers(ClanBlock.ChatFirst, ClanBlock.ChatLast, WriteChat, ReadChat);
        }

        /// <summary>
        /// Version 3 blocks hold a full options record. Earlier blocks hold only name, icon,
        /// description and the open flag, so Country is set to 643 and ShowDescription and
        /// MinRating keep their defaults of false and 0.
        /// </summary>
        private static void ReadInfo(Clan clan, int block, int version, ByteReader reader)
        {
            if (version >= 3)
            {
                clan.Options = reader.ReadClanOptions();
            }
            else
            {
                var name = reader.ReadString();
                var icon = reader.Read7BitEncodedInt();
                var description = reader.ReadString();
                var open = reader.ReadBool();
                clan.Options = new ClanOptions
                {
                    Name = name,
                    Icon = icon,
                    Description = description,
                    Open = open,
                    Country = 643
                };
            }

            // A clan without an icon gets a random one, and the block is marked modified so the
            // new icon is written back. The second index is drawn from 13 values and shifted past
            // the first, so the two low bytes always differ. For example, with icon 5 a draw of 7
            // becomes 8, while a draw of 3 stays 3. Each byte stays within the limits
            // ClanOptions.Check enforces.
            if (clan.Options.Icon == 0)
            {
                var icon = Random.Next(14);
                var b = Random.Next(13);
                if (b >= icon)
                    ++b;
                clan.Options.Icon = icon + (b << 8) + (Random.Next(15) << 16) + (Random.Next(6) << 24);
                clan.Modified.Set((int)block);
            }
        }

        private static bool WriteInfo(Clan clan, int block, ByteWriter writer)
        {
            writer.WriteClanOptions(clan.Options);
            return true;
        }

        /// <summary>
        /// Reads member records until the block is exhausted. Version 1 records hold only id and
        /// rank, which gives a rating of 0 and the current time as join time. The same minLoginDate
        /// is passed for every member.
        /// </summary>
        private static void ReadMembers(Clan clan, int block, int version, ByteReader reader)
        {
            var minLoginDate = DateTime.UtcNow;
            while (reader.Left > 0)
            {
                ClanMember member;
                if (version >= 2)
                {
                    member = reader.ReadClanMember();
                }
                else
                {
                    var id = reader.ReadObjectId();
                    var rank = reader.ReadUInt8();
                    member = new ClanMember(id, (ClanRank)rank, 0, DateTime.UtcNow);
                }
                clan.AddMember(member, false, minLoginDate);
            }
        }

        private bool WriteMembers(Clan clan, int block, ByteWriter writer)
        {
            foreach (var member in clan.Members)
            {
                writer.WriteClanMember(member, _mangled);
            }
            return true;
        }

        /// <summary>
        /// Reads help requests until the null marker that WriteHelpRequests writes at the end of
        /// the list.
        /// </summary>
        private static void ReadHelpRequests(Clan clan, int block, int version, ByteReader reader)
        {
            while (true)
            {
                var value = reader.ReadHelpRequest();
                if (value == null)
                    break;
                clan.HelpRequests.Add(value);
            }
        }

        private static bool WriteHelpRequests(Clan clan, int block, ByteWriter writer)
        {
            foreach (var value in clan.HelpRequests)
            {
                writer.WriteHelpRequest(value);
            }
            writer.WriteHelpRequest(null);
            return true;
        }

        /// <summary>
        /// Every message remaining in the block is read and handed to the clan's PutChatMessage.
        /// </summary>
        private static void ReadChat(Clan clan, int block, int version, ByteReader reader)
        {
            while (reader.Left > 0)
            {
                var value = reader.ReadStoredMessage();
                clan.PutChatMessage(value);
            }
        }

        /// <summary>
        /// Writes the chat messages for this block, looked up by block minus 32. A null list writes
        /// nothing but still succeeds, and entries with Id 0 are skipped.
        /// </summary>
        private static bool WriteChat(Clan clan, int block, ByteWriter writer)
        {
            var values = clan.ChatMessages(block - 32);
            if (values == null)
                return true;
            foreach (var value in values)
            {
                if (value.Id == 0)
                    continue;
                writer.WriteStoredMessage(value);
            }
            return true;
        }
    }

    /// <summary>
    /// A request for help toward Total units, to which clan members donate. A donation is first
    /// reserved with Lock, then made permanent with Commit or cancelled with Release, using the
    /// same user and weight. The reserved amount _locked is not serialized, so a reloaded request
    /// starts with nothing locked. Donated counts each user's reservations and is not reduced by
    /// Commit.
    /// </summary>
    public class HelpRequest
    {
        public const int UserDonateLimit = 5;
        public readonly long Id;
        public readonly ObjectId Target;
        public readonly int Total;
        internal readonly List<UserDonations> Donated;
        private int _locked;

        public HelpRequest(long id, ObjectId target, int total, int used)
        {
            Id = id;
            Target = target;
            Total = total;
            Used = used;
            Donated = new List<UserDonations>();
        }

        public int Used { get; private set; }

        /// <summary>
        /// Reserves weight units for user if Used plus reserved plus weight stays within Total and
        /// the user has fewer than five counted donations. Example: with Total 10, Used 6 and
        /// locked 2, a weight of 2 succeeds and a weight of 3 fails. On failure nothing changes.
        /// </summary>
        public bool Lock(ObjectId user, int weight)
        {
            if (Total >= Used + _locked + weight)
            {
                var found = false;
                for (var i = 0; i != Donated.Count; ++i)
                {
                    if (Donated[i].User == user)
                    {
                        var userDonations = Donated[i].Donations;
                        if (UserDonateLimit > userDonations)
                        {
                            Donated[i] = new UserDonations(user, userDonations + 1);
                            found = true;
                            break;
                        }
                        return false;
                    }
                }
                if (!found)
                    Donated.Add(new UserDonations(user, 1));
                _locked += weight;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Undoes a Lock: frees the weight and decrements the user's donation count, removing the
        /// entry when the count reaches zero.
        /// </summary>
        public void Release(ObjectId user, int weight)
        {
            _locked -= weight;
            for (var i = 0; i != Donated.Count; ++i)
            {
                if (Donated[i].User == user)
                {
                    var userDonations = Donated[i].Donations;
                    if (userDonations == 1)
                    {
                        Donated.RemoveAt(i);

                    }
                    else
                    {
                        Donated[i] = new UserDonations(user, userDonations - 1);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Completes a Lock by moving weight from reserved to used; the user's donation count is
        /// kept.
        /// </summary>
        public void Commit(int weight)
        {
            Used += weight;
            _locked -= weight;
        }
    }

    public static class HelpRequestIo
    {
        /// <summary>
        /// Writes a leading flag, 0 for null and 1 otherwise, followed by the fields. The null form
        /// serves as a list terminator.
        /// </summary>
        public static void WriteHelpRequest(this ByteWriter writer, HelpRequest value)
        {
            if (value == null)
            {
                writer.Write7BitEncodedInt(0);
                return;
            }
            writer.Write7BitEncodedInt(1);
            writer.Write7BitEncodedLong(value.Id);
            writer.WriteObjectId(value.Target);
            writer.Write7BitEncodedInt(value.Total);
            writer.Write7BitEncodedInt(value.Used);
            writer.WriteList(value.Donated, WriteUserDonations);
        }

        /// <summary>
        /// Returns null when the flag is 0. Donated is filled after construction because the
        /// constructor starts it empty.
        /// </summary>
        public static HelpRequest ReadHelpRequest(this ByteReader reader)
        {
            var valid = reader.Read7BitEncodedInt();
            if (valid == 0)
                return null;
            var id = reader.Read7BitEncodedLong();
            var target = reader.ReadObjectId();
            var total = reader.Read7BitEncodedInt();
            var used = reader.Read7BitEncodedInt();
            var res = new HelpRequest(id, target, total, used);
            reader.ReadList(res.Donated, ReadUserDonations);
            return res;
        }

        public static void WriteUserDonations(this ByteWriter writer, UserDonations value)
        {
            writer.WriteObjectId(value.User);
            writer.Write7BitEncodedInt(value.Donations);
        }

        public static UserDonations ReadUserDonations(this ByteReader reader)
        {
            return new UserDonations
            {
                User = reader.ReadObjectId(),
                Donations = reader.Read7BitEncodedInt()
            };
        }
    }
}
