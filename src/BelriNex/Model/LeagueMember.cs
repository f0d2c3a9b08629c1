/*
 * A plain rating record for one league member, plus extension methods that write it to a
 * ByteWriter and read it back from a ByteReader. Each record starts with its own version number,
 * so records written before the victory counters existed can still be read.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model {
    public struct LeagueMember {
        public ObjectId Id;
        public int Rating;
        public int AttackVictories;
        public int DefenceVictories;

        public LeagueMember(ObjectId id, int rating, int attackVictories, int defenceVictories) {
            Id = id;
            Rating = rating;
            AttackVictories = attackVictories;
            DefenceVictories = defenceVictories;
        }

        public override string ToString() {
            return string.Format("{{Id: {0}, Rating: {1}, AttackVictories: {2}, DefenceVictories: {3}}}", Id,
                Rating, AttackVictories, DefenceVictories);
        }
    }

    public static class LeagueMemberIo {
        public static LeagueMember ReadLeagueMember(this ByteReader reader) {
            // A version below 2 means the record ends after Rating, and both victory counters then
            // read as 0.
            var version = reader.Read7BitEncodedInt();

            // Fields must be read in the same order WriteLeagueMember writes them.
            return new LeagueMember {
                Id = reader.ReadObjectId(),
                Rating = reader.Read7BitEncodedInt(),
                AttackVictories = version >= 2 ? reader.Read7BitEncodedInt() : 0,
                DefenceVictories = version >= 2 ? reader.Read7BitEncodedInt() : 0,
            };
        }

        public static void WriteLeagueMember(this ByteWriter writer, LeagueMember member) {
            writer.Write7BitEncodedInt(2); // version
            writer.WriteObjectId(member.Id);
            writer.Write7BitEncodedInt(member.Rating);
            writer.Write7BitEncodedInt(member.AttackVictories);
            writer.Write7BitEncodedInt(member.DefenceVictories);
        }

        /// <summary>
        /// No object rendering or parsing is provided, and both conversions throw
        /// NotSupportedException.
        /// </summary>
        public static object RenderLeagueMember(this LeagueMember member) {
            throw new NotSupportedException();
        }

        public static LeagueMember ParseLeagueMember(this object input) {
            throw new NotSupportedException();
        }
    }
}
