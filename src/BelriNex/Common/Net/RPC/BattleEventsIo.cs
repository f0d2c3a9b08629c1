/*
 * Reads user and clan summaries from a ByteReader for the battle-event handler. Each method reads
 * its fields in a fixed order that has to match the order in which they were written.
 */
using Common.Nexus;
using Common.Geometry;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Model.Clan;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Common.Net.RPC
{
    public sealed class BattleEventsIo
    {
        public BattleEventsIo()
        {
        }
        
        public static UserInfo ReadUserInfo(ByteReader data)
        {
            // Object-initializer assignments run left to right, so the reads happen in the listed
            // order: id, level, league, name, country, clan id, clan rank, rating.
            return new UserInfo
                {
                    Id = ObjectIdUtils.ReadObjectId(data), Level = data.Read7BitEncodedInt(), League = data.Read7BitEncodedInt(), Name = data.ReadString(), Country = data.Read7BitEncodedInt(), Clan = ObjectIdUtils.ReadObjectId(data), ClanRank = (ClanRank)data.Read7BitEncodedInt(), Rating = data.Read7BitEncodedInt()
                };
        }
        
        public static ClanInfo ReadClanInfo(ByteReader data)
        {
            // Reads id, name, icon and member count, in that order, into a new instance.
            return new ClanInfo
                {
                    Id = ObjectIdUtils.ReadObjectId(data), Name = data.ReadString(), Icon = data.Read7BitEncodedInt(), Members = data.Read7BitEncodedInt()
                };
        }
        
        /// <summary>
        /// Uses the same layout as the other ReadClanInfo, but fills an instance supplied by the
        /// caller instead of creating one.
        /// </summary>
        public static void ReadClanInfo(ByteReader data, ClanInfo result)
        {
            result.Id = ObjectIdUtils.ReadObjectId(data);
            result.Name = data.ReadString();
            result.Icon = data.Read7BitEncodedInt();
            result.Members = data.Read7BitEncodedInt();
        }

    } // class BattleEventsIo
    
} // namespace BelriNex.Common.Net.RPC
