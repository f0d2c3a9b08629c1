/*
 * Holds one league's real members, its fake members and a snapshot of ratings, with real plus fake
 * members capped at a shared limit. Time since ZeroTime is split into daily rounds, grouped into
 * 14-day seasons. Each change calls Modified.Set with a number tied to what changed.
 * LeagueSerialization persists the data through block handlers. ChangeRound marks season
 * boundaries: entering a new season wipes all member data, and otherwise it snapshots the current
 * ratings into OldRatings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Common.Objects;

namespace BelriNex.Model {
    public class League : IEnumerable, ICollection<LeagueMember> {
        public readonly ModifiedBlocks<League> Modified;

        internal readonly Dictionary<ObjectId, LeagueMember> Members;
        /// <summary>
        /// Ratings as they stood at the last round change within the current season.
        /// </summary>
        internal readonly List<KeyValuePair<ObjectId, int>> OldRatings;
        /// <summary>
        /// Counts against the same limit as Members, and Update evicts one fake when a real member
        /// needs the space.
        /// </summary>
        internal readonly Dictionary<ObjectId, LeagueMember> FakeMembers;

        public const int SeasonDays = 14;
        private readonly int _limit;

        public League(IBlockSerialization<League> serialization, int limit) {
            _limit = limit;
            Modified = new ModifiedBlocks<League>(this, serialization);

            Members = new Dictionary<ObjectId, LeagueMember>();
            FakeMembers = new Dictionary<ObjectId, LeagueMember>();
            OldRatings = new List<KeyValuePair<ObjectId, int>>();
        }

        public static readonly DateTime ZeroTime = new DateTime(2015, 10, 19);

        IEnumerator IEnumerable.GetEnumerator() {
            // Enumerates the dictionary itself, so the non-generic path yields KeyValuePair
            // entries while the generic GetEnumerator yields LeagueMember values.
            return ((IEnumerable) Members).GetEnumerator();
        }

        /// <summary>
        /// Example: round 30 / 14 gives season 2, and rounds 28 through 41 share that season.
        /// </summary>
        public static int CalcSeason(DateTime when) {
            return CalcRound(when)/SeasonDays;
        }

        /// <summary>
        /// Whole days since ZeroTime, truncated toward zero: 30.5 days gives round 30, and half a
        /// day before ZeroTime also gives 0.
        /// </summary>
        public static int CalcRound(DateTime when) {
            return (int) (when - ZeroTime).TotalDays;
        }

        /// <summary>
        /// Start of the following season: for season 2 that is ZeroTime plus 14 * 3 = 42 days.
        /// </summary>
        public static DateTime SeasonEnd(DateTime now) {
            var season = CalcSeason(now);
            return ZeroTime + TimeSpan.FromDays(SeasonDays*(season + 1));
        }

        public int Season {
            get { return Round/SeasonDays; }
        }

        public int Round { get; internal set; }

        public int Count {
            get { return Members.Count; }
        }

        public bool IsReadOnly {
            get { return true; }
        }

        public ObjectId[] FakeAsArray() {
            return FakeMembers.Keys.ToArray();
        }

        public void ChangeRound(int round) {
            // Read before Round changes, because comparing against it is what detects a rollover,
            // e.g. round 27 to 28 moves season 1 to 2.
            var prevSeason = Season;
            Round = round;
            Modified.Set(3);

            if (Season != prevSeason) {
                Clear();
                return;
            }

            // Replaces the snapshot rather than appending to it, so OldRatings reflects only the
            // latest round change.
            OldRatings.Clear();
            foreach (var lm in Members.Values) {
                OldRatings.Add(new KeyValuePair<ObjectId, int>(lm.Id, lm.Rating));
            }
            Modified.Set(2);
        }

        public bool Remove(ObjectId user) {
            if (!Members.Remove(user)) return false;
            Modified.Set(1);
            return true;
        }

        /// <summary>
        /// A new id is rejected once Members alone reaches the limit, while an existing id is
        /// always replaced.
        /// </summary>
        public bool Update(LeagueMember member) {
            var has = Members.ContainsKey(member.Id);
            if (!has && Members.Count >= _limit) return false;

            Members[member.Id] = member;
            Modified.Set(1);

            // Example: with limit 10, 7 real members and 3 fakes, adding an eighth real member
            // makes 11, so one fake is removed to get back to 10.
            if (Members.Count + FakeMembers.Count <= _limit) return true;

            // Removes a single fake, whichever key the dictionary enumerates first.
            using (var enumerator = FakeMembers.Keys.GetEnumerator()) {
                if (enumerator.MoveNext())
                    FakeMembers.Remove(enumerator.Current);
            }
            Modified.Set(4);

            return true;
        }

        public bool UpdateFake(LeagueMember member) {
            var has = FakeMembers.ContainsKey(member.Id);
            // A new fake is accepted only while real plus fake members stay below the limit, and
            // existing fakes are updated regardless.
            if (!has && FakeMembers.Count + Members.Count >= _limit) return false;

            FakeMembers[member.Id] = member;
            Modified.Set(4);
            return true;
        }

        public IEnumerator<LeagueMember> GetEnumerator() {
            return Members.Values.GetEnumerator();
        }

        public void Add(LeagueMember item) {
            // Inserts without the limit check or a Modified call, and Dictionary.Add throws on a
            // duplicate id.
            Members.Add(item.Id, item);
        }

        public void Clear() {
            Members.Clear();
            FakeMembers.Clear();
            OldRatings.Clear();
            Modified.Reset(true);
        }

        public bool Contains(LeagueMember item) {
            return Members.ContainsKey(item.Id);
        }

        public void CopyTo(LeagueMember[] array, int arrayIndex) {
            Members.Values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removal by item throws, and Remove(ObjectId) removes by id instead.
        /// </summary>
        public bool Remove(LeagueMember item) {
            throw new NotSupportedException();
        }
    }
}
