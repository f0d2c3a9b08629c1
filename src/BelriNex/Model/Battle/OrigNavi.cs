/*
 * An empty class with only a parameterless constructor.
 */
using Common.Geometry;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
    public class OrigNavi
    {
        public OrigNavi()
        {
        }
    }
}
