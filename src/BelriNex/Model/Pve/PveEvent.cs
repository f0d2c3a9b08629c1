/*
 * A logged PvE event that records where it happened, what happened, and the resources held and
 * units owned, both the player's and the clan's, just before it.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
    public struct PveEvent
    {
        /// <summary>
        /// The Version attribute applies only to the next field, so it tags Position here and
        /// HoldBeforeEvent below.
        /// </summary>
        [Version(1, 0)]
        public Vector Position;
        public IPveEventContent Content;
        [Version(2, 0)]
        public Resources HoldBeforeEvent;
        public Weapon[] UnitsBeforeEvent;
        public Weapon[] ClanUnitsBeforeEvent;

        public override string ToString()
        {
            return string.Format("{{Position: {0}, Content: {1}, HoldBeforeEvent: {2}, UnitsBeforeEvent: {3}, ClanUnitsBeforeEvent: {4}}}", Position, Content, HoldBeforeEvent, Output.Enumerable(UnitsBeforeEvent), Output.Enumerable(ClanUnitsBeforeEvent));
        }
    }
}
