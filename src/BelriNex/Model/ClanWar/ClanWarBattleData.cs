/*
 * Dto-marked struct recording one clan war battle: the clan and player ids, the battle id, stars,
 * two Weapon arrays and two int fields.
 */
namespace BelriNex.Model.ClanWar
{
    using Model.Types;
    using global::Common.Nexus;

    [Dto]
    public struct ClanWarBattleData
    {
        public ObjectId AttackerClan;
        public ObjectId Attacker;
        public ObjectId Defender;
        public ObjectId Battle;
        public int Stars;
        /// <summary>
        /// In a default instance both Weapon arrays are null.
        /// </summary>
        public Weapon[] UsedUnits;
        public Weapon[] ClanUnits;
        public int Logic;
        public int ConfigSignsSum;
    }
}
