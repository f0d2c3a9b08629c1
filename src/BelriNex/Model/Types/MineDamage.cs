/*
 * Pairs an index with an amount of resource lost; ToString shows both fields in braces.
 */
using System;

namespace BelriNex.Model.Types
{
    public struct MineDamage
    {
        public int Index;

        public int ResourceLost;

        public MineDamage(int index, int resourceLost)
        {
            Index = index;
            ResourceLost = resourceLost;
        }

        public override string ToString()
        {
            return string.Format("{{Index: {0}, ResourceLost: {1}}}", Index, ResourceLost);
        }
    }
}
