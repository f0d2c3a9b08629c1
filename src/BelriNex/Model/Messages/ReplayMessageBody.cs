/*
 * A clan message about a battle replay, holding the battle id, an integer logic value and an array
 * of config signatures, set once in the constructor.
 */
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Types;

namespace BelriNex.Model.Messages
{
    public class ReplayMessageBody : ClanMessageBody
    {
        public ObjectId Battle;
        public readonly int Logic;
        public readonly uint[] ConfigSigns;

        public ReplayMessageBody(ObjectId clan, ObjectId battle, int logic, uint[] configSigns)
            : base(clan)
        {
            Battle = battle;
            Logic = logic;
            ConfigSigns = configSigns;
        }

        public override string ToString()
        {
            // ConfigSigns is formatted through Output.Enumerable so the array prints its elements
            // rather than its type name.
            return string.Format("{{Clan: {0}, Battle: {1}, Logic: {2}, ConfigSigns: {3}}}", Clan, Battle, Logic, Output.Enumerable(ConfigSigns));
        }
    }
}
