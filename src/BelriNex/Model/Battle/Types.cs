/*
 * Battle results as stored and sent in messages. BattleSummaryEx wraps a BattleSummary with the
 * battle's id, its flags and the two players. BattleSummaryUtils decides whether a replay can run
 * against the current configs. BattleSummaryIo writes and reads both types in a versioned binary
 * form and builds a random sample message. Readers accept older versions by gating each field on
 * the version read first, while the writers always emit the newest layout.
 */
namespace BelriNex.Model.Battle
{
	using System;
	using System.Collections.Generic;
    using global::Common.Geometry;
    using global::Common.Nexus;
    using Model;
    using Model.Config;
    using global::Model.Messages;
    using Model.Types;
	using Model.User;

    public class BattleSummaryEx : IMessageBody, global::Model.Types.IObjectInfo
    {
        public BattleFlags Flags;
        public ObjectId Attacker;
        public ObjectId Defender;
        public BattleSummary Summary;

        public ObjectId Id { get; set; }
        public override string ToString()
        {
            // The summary can be null, as ReadBattleSummary returns for a stored version 0; only
            // the id and flags are shown then.
            if (Summary == null)
            {
                return "{Id: " + Id + ", Flags: " + Flags + "}";
            }
            return "{Id: " + Id + ", Flags: " + Flags + ", Stars: " + Summary.Stars + ", Damage: " + Summary.Damage + ", AttackerRatingChange: " + Summary.AttackerRatingChange + ", DefenderRatingChange: " + Summary.DefenderRatingChange + ", Resources: " + Summary.Resources + ", UsedUnits: " + Output.Enumerable(Summary.UsedUnits) + "}";
        }
        /// <summary>
        /// Revenge is possible only while neither the Revenge nor the Revenged flag is set.
        /// </summary>
        public bool RevengeAvailable { get { return (Flags & (BattleFlags.Revenge | BattleFlags.Revenged)) == 0; } }

        /// <summary>
        /// Yields the user ids of whichever of attacker and defender are set, so zero to two
        /// entries.
        /// </summary>
        public IEnumerable<FullObjectId> MentionedObjects()
        {
            if (!Attacker.Empty)
            {
                yield return Attacker.User();
            }
            if (!Defender.Empty)
            {
                yield return Defender.User();
            }
        }
    }

    public static class BattleSummaryUtils
    {
        /// <summary>
        /// Config kinds whose signatures must match for a replay. Their enum values index the sign
        /// arrays.
        /// </summary>
        public static readonly ConfigItemId[] BattleConfigs = { ConfigItemId.Building, ConfigItemId.Unit, ConfigItemId.Spell };
        
        public static bool ReplayAvailable(this BattleSummary summary, uint[] signs)
        {
            return ReplayAvailable(summary.LogicVersion, summary.ConfigSigns, signs);
        }

        /// <summary>
        /// A replay needs logic version 7 and, for each battle config, a recorded signature equal
        /// to the current one. A recorded array too short to hold an id fails the check. signs is
        /// indexed without a length check, so it must cover every id.
        /// </summary>
        public static bool ReplayAvailable(int logicVersion, uint[] configSigns, uint[] signs)
        {
            if (logicVersion != 7)
            {
                return false;
            }
            for(var c = 0; c != BattleConfigs.Length; ++c)
            {
                var d = (int)BattleConfigs[c];
                if(d >= configSigns.Length || signs[d] != configSigns[d])
                {
                    return false;
                }
            }
            return true;
        }
    }
    
    public static class BattleSummaryIo
    {
        /// <summary>
        /// Builds a sample attack mail: fixed summary values, one randomly chosen resource raised
        /// by a random amount, and a send time a random number of minutes in the past.
        /// </summary>
        public static Message MakeDebugMessage()
        {
            var summary = new BattleSummaryEx { Flags = BattleFlags.None, Summary = new BattleSummary { LogicVersion = 1, ConfigSigns = new uint[] { 111 }, ConfigHashes = new uint[] { 345 }, Damage = 66, AttackerRatingChange = -3, DefenderRatingChange = -3, Resources = new Resources(), UsedUnits = new Weapon[3] } };
            var resourceIndex = global::Common.Nexus.Random.Next(4);
            summary.Summary.Resources[(ResourceId)resourceIndex] = summary.Summary.Resources[(ResourceId)resourceIndex] + global::Common.Nexus.Random.Next(10, 50);
            var message = new Message { Id = 0, Time = DateTime.Now - TimeSpan.FromMinutes(global::Common.Nexus.Random.Next(10, 10000)), Body = summary, Header = new MessageHeader { Type = (int) Messages.MessageType.MailAttack, From = new ObjectId(666, 666), Text = string.Empty } };
            return message;
        }
        public static void WriteBattleSummary(this ByteWriter writer, BattleSummary summary)
        {
            if(summary != null)
            {
                // Format version 8 leads the record. A null summary is written as version 0, which
                // ReadBattleSummary turns back into null.
                writer.Write7BitEncodedInt(8);
                writer.Write7BitEncodedInt(summary.LogicVersion);
                writer.WriteUInt32SWithLen(summary.ConfigSigns);
                writer.WriteUInt32SWithLen(summary.ConfigHashes);
                writer.WriteUInt8(summary.Stars);
                writer.WriteUInt8(summary.Damage);
                writer.Write7BitEncodedInt(summary.AttackerRating);
                writer.Write7BitEncodedInt(summary.DefenderRating);
                // Rating changes are narrowed to a signed byte, so only -128 to 127 round-trip.
                // Stars and damage likewise go out as single unsigned bytes.
                writer.WriteInt8((sbyte)summary.AttackerRatingChange);
                writer.WriteInt8((sbyte)summary.DefenderRatingChange);
                writer.WriteResources(summary.Resources);
                writer.WriteResources(summary.LeagueBonus);
                writer.WriteWeapons(summary.UsedUnits);
                writer.WriteWeapons(summary.ClanUnits);
            }
            else
            {
                writer.Write7BitEncodedInt(0);
            }
        }

        public static BattleSummary ReadBattleSummary(this ByteReader reader, int preVersion = -1)
        {
            // A preVersion of 0 or more is a version already known from an enclosing record, and
            // no version is read. A 0 read from the stream means null.
            var version = preVersion < 0 ? reader.Read7BitEncodedInt() : preVersion;
            if(preVersion < 0 && version == 0)
            {
                return null;
            }
            var result = new BattleSummary { LogicVersion = version >= 3 ? reader.Read7BitEncodedInt() : 1 };
            // Versions 3 to 6 carry one extra 32-bit value that is read and discarded.
            if (version >= 3 && version < 7)
            {
                reader.ReadUInt32();
            }
            if(version >= 7)
            {
                result.ConfigSigns = reader.ReadUInt32SWithLen();
                result.ConfigHashes = reader.ReadUInt32SWithLen();
            }
            else
            {
                result.ConfigSigns = result.ConfigHashes = new uint[0];
            }
            
            result.Stars = reader.ReadUInt8();
            result.Damage = reader.ReadUInt8();
            result.AttackerRating = version >= 6 ? reader.Read7BitEncodedInt() : 0;
            result.DefenderRating = version >= 6 ? reader.Read7BitEncodedInt() : 0;
            result.AttackerRatingChange = reader.ReadInt8();
            // Before version 5 the defender change was not stored and is taken as the negated
            // attacker change, e.g. +12 gives -12.
            result.DefenderRatingChange = version >= 5 ? reader.ReadInt8() : -result.AttackerRatingChange;
            result.Resources = reader.ReadResources();
            result.LeagueBonus = version >= 4 ? reader.ReadResources() : new Resources();
            // Versions 0 and 1 store a legacy unit list: a count, then three 7-bit ints per unit
            // in version 1. Version 0 stores two per unit, and its missing middle value becomes 1.
            if(version <= 1)
            {
                var unitCount = reader.Read7BitEncodedInt();
                result.UsedUnits = new Weapon[unitCount];
                for(var i = 0; i != unitCount; ++i)
                {
                    result.UsedUnits[i] = new Weapon(WeaponType.Unit, reader.Read7BitEncodedInt(), version >= 1 ? reader.Read7BitEncodedInt() : 1, reader.Read7BitEncodedInt());
                }
            }
            else
            {
                result.UsedUnits = reader.ReadWeapons();
                result.ClanUnits = version >= 8 ? reader.ReadWeapons() : Weapon.EmptyWeapons;
            }
            return result;
        }

        public static void WriteBattleSummaryEx(this ByteWriter writer, BattleSummaryEx summary)
        {
            // Envelope version 3 adds the attacker and defender ids after the id and flags. The
            // nested summary carries its own version.
            writer.Write7BitEncodedInt(3);
            writer.WriteObjectId(summary.Id);
            writer.Write7BitEncodedInt((int)summary.Flags);
            writer.WriteObjectId(summary.Attacker);
            writer.WriteObjectId(summary.Defender);
            writer.WriteBattleSummary(summary.Summary);
        }
        
        public static BattleSummaryEx ReadBattleSummaryEx(this ByteReader reader)
        {
            // Envelope versions 0 and 1 had no nested summary version, so theirs is passed down as
            // preVersion; from version 2 on, the summary reads its own. Attacker and defender are
            // read only from version 3 and are ObjectId.None otherwise. The initializer evaluates
            // in textual order, matching the write order.
            var version = reader.Read7BitEncodedInt();
            var result = new BattleSummaryEx
            {
                Id = reader.ReadObjectId(),
                Flags = (BattleFlags)reader.Read7BitEncodedInt(),
                Attacker = version >= 3 ? reader.ReadObjectId() : ObjectId.None,
                Defender = version >= 3 ? reader.ReadObjectId() : ObjectId.None,
                Summary = reader.ReadBattleSummary(version > 1 ? -1 : version)
            };
            return result;
        }
        public static object RenderBattleSummaryEx(this BattleSummaryEx summary)
        {
            throw new NotSupportedException();
        }

        public static BattleSummaryEx ParseBattleSummaryEx(this object obj)
        {
            throw new NotSupportedException();
        }
    }
}
