/*
 * City object that also exposes another ICityObject through OriginalObject.
 */
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public interface IMovingObject : ICityObject
    {
        ICityObject OriginalObject { get; }
    }
}
