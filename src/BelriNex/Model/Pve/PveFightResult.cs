using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
    /// <summary>
    /// The outcome of a PvE fight: whether it was won, the monsters as int pairs, the reward, and
    /// the player and clan units lost. It acts as event content by sending itself to a visitor.
    /// </summary>
    public struct PveFightResult : IPveEventContent
    {
        public bool Win;
        public KeyValuePair<int, int>[] Monsters;
        public Resources Reward;
        public Weapon[] LostUnits;
        public Weapon[] LostClanUnits;

        public int FirstMonsterId
        {
            // This throws when Monsters is empty or null.
            get { return Monsters[0].Key; }
        }

        public override string ToString()
        {
            return string.Format("{{Win: {0}, Monsters: {1}, Reward: {2}, LostUnits: {3}, LostClanUnits: {4}}}", Win, Output.Enumerable(Monsters), Reward, Output.Enumerable(LostUnits), Output.Enumerable(LostClanUnits));
        }

        public void Accept(IPveEventContentVisitor visitor)
        {
            // Since this is a struct, the visitor receives a copy of it.
            visitor.Visit(this);
        }
    }
}
