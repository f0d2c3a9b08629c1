/*
 * Pairs a mail id with an optional hash. CompareById orders entries by Id alone, ascending, so two
 * entries with equal Id compare as equal whatever their Hash.
 */
using System.Collections.Generic;
using Common.Nexus;

namespace BelriNex.Common.Net
{
    public struct MailEntry
    {
        public long Id;
        public uint? Hash;

        public MailEntry(long id, uint? hash)
        {
            Id = id;
            Hash = hash;
        }

        /// <summary>
        /// One shared instance; the comparer holds no state, so callers can reuse it instead of
        /// allocating their own.
        /// </summary>
        public static readonly IComparer<MailEntry> CompareById = new IdComparer();

        public override string ToString()
        {
            // A null Hash formats as nothing, e.g. {Id: 7, Hash: }.
            return string.Format("{{Id: {0}, Hash: {1}}}",
                Id,
                Hash);
        }

        private class IdComparer: IComparer<MailEntry>
        {
            public int Compare(MailEntry x, MailEntry y)
            {
                return x.Id.CompareTo(y.Id);
            }
        }
    }
}
