/*
 * Reports whether the given Vector point is filled.
 */
using Common.Geometry;

namespace BelriNex.Unity.Game.Ui.Pve
{
    public interface IMapFiller
    {
        bool Filled(Vector v);
    }
}
