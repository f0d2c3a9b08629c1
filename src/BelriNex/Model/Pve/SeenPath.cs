/*
 * Packs a point index into the low 16 bits of Point and an event index into bits 16–23, next to a
 * return flag. Both setters mask their input and store 0 for values of zero or below.
 */
using Common.Nexus;

namespace BelriNex.Model.Pve
{
    public struct SeenPath
    {
        /// <summary>
        /// Index of point.
        /// </summary>
        [Version(1, 0)]
        public int Point;

        public bool Return;

        public int GetPointIndex()
        {
            return Point & 0xFFFF;
        }

        public void SetPointIndex(int value)
        {
            Point = (value > 0 ? value & 0xFFFF : 0) | (Point & ~0xFFFF);
        }

        public int GetEventIndex()
        {
            return (Point >> 16) & 0xFF;
        }

        public void SetEventIndex(int value)
        {
            // Also clears bits 24–31: Point 0x00030005 with SetEventIndex(7) becomes 0x00070005.
            Point = (value > 0 ? (value & 0xFF) << 16 : 0) | (Point & 0xFFFF);
        }

        public override string ToString()
        {
            return string.Format("{{Point: {0}, Return: {1}}}", Point, Return);
        }

        public override int GetHashCode()
        {
            return Point + (Return ? 1000 : 0);
        }
    }
}
