/*
 * Extends IBuilding and ICityObject with a read-only int Mode.
 */
namespace BelriNex.Model.User
{
    public interface IBuildingWithMode : IBuilding, ICityObject
    {
        int Mode { get; }
    }
}
