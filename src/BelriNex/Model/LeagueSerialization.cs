/*
 * Saves and loads a League as four blocks: members, old ratings, round info and fake members. It
 * registers one write handler and one read handler for each block with the BlockSerialization
 * base. The mangled flag changes the layout: fakes are written inside the members block and the
 * fake members block is skipped. A league read back from that output therefore holds its fakes as
 * real members. The handlers fill League's collections directly through its internal fields.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using Common.Objects;
using JetBrains.Annotations;

namespace BelriNex.Model {
    public class LeagueSerialization : BlockSerialization<League, LeagueBlock> {
        private const int Signature = 1911558088;
        /// <summary>
        /// Format version of the whole league data, separate from the per-record version that
        /// WriteLeagueMember stores.
        /// </summary>
        public const int Version = 1;
        private readonly bool _mangled;

        public LeagueSerialization(LogMaker.Factory logFactory, bool onlyLatest, bool mangled) : 
            base(logFactory, Signature, Version, onlyLatest) {
            _mangled = mangled;

            BlockHandler(LeagueBlock.Members, WriteMembers, ReadMembers);
            BlockHandler(LeagueBlock.OldRatings, WriteOldRatings, ReadOldRatings);
            BlockHandler(LeagueBlock.Info, WriteInfo, ReadInfo);
            BlockHandler(LeagueBlock.FakeMembers, WriteFakeMembers, ReadFakeMembers);
        }

        [UsedImplicitly]
        private void ReadMembers(League league, int block, int version, ByteReader reader) {
            // A count followed by that many member records, where a repeated id overwrites the
            // earlier one.
            var size = reader.Read7BitEncodedInt();
            for (var i = 0; i != size; ++i) {
                var member = reader.ReadLeagueMember();
                league.Members[member.Id] = member;
            }
        }

        [UsedImplicitly]
        private bool WriteMembers(League league, int block, ByteWriter writer) {
            // When mangled, the count must include the fakes, since they follow the real members
            // in the same block.
            writer.Write7BitEncodedInt(league.Members.Count + (_mangled ? league.FakeMembers.Count : 0));
            foreach (var member in league.Members.Values) {
                writer.WriteLeagueMember(member);
            }

            if (_mangled) {
                foreach (var member in league.FakeMembers.Values) {
                    writer.WriteLeagueMember(member);
                }
            }

            return true;
        }

        [UsedImplicitly]
        private void ReadFakeMembers(League league, int block, int version, ByteReader reader) {
            var size = reader.Read7BitEncodedInt();
            for (var i = 0; i != size; ++i) {
                var member = reader.ReadLeagueMember();
                league.FakeMembers[member.Id] = member;
            }
        }

        [UsedImplicitly]
        private bool WriteFakeMembers(League league, int block, ByteWriter writer) {
            if (_mangled) {
                // When mangled the fakes were already written in the members block, so this
                // returns false with nothing written, unlike every other writer here.
                return false;
            }

            writer.Write7BitEncodedInt(league.FakeMembers.Count);
            foreach (var member in league.FakeMembers.Values) {
                writer.WriteLeagueMember(member);
            }

            return true;
        }

        [UsedImplicitly]
        private void ReadOldRatings(League league, int block, int version, ByteReader reader) {
            var count = reader.Read7BitEncodedInt();
            // Presizes the list to the stored count, and entries are appended to whatever
            // OldRatings already holds.
            league.OldRatings.Capacity = count;

            for (var i = 0; i != count; i++) {
                var id = reader.ReadObjectId();
                var rating = reader.Read7BitEncodedInt();
                league.OldRatings.Add(new KeyValuePair<ObjectId, int>(id, rating));
            }
        }

        [UsedImplicitly]
        private bool WriteOldRatings(League league, int block, ByteWriter writer) {
            // Each pair is written as id then rating, the order ReadOldRatings reads them in.
            writer.Write7BitEncodedInt(league.OldRatings.Count);
            foreach (var pair in league.OldRatings) {
                writer.WriteObjectId(pair.Key);
                writer.Write7BitEncodedInt(pair.Value);
            }

            return true;
        }

        [UsedImplicitly]
        private void ReadInfo(League league, int block, int version, ByteReader reader) {
            // Only Round is stored, and League derives Season from it.
            league.Round = reader.Read7BitEncodedInt();
        }

        [UsedImplicitly]
        private bool WriteInfo(League league, int block, ByteWriter writer) {
            writer.Write7BitEncodedInt(league.Round);
            return true;
        }
    }
}
