/*
 * Gives access to the original city object behind an implementing object.
 */
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public interface IFakeCityObject
    {
        ICityObject OriginalCityObject { get; }
    }
}
