/*
 * Building category with a numeric Id, a Name and a factory for its levels.
 */
namespace BelriNex.Model.Config
{
    public abstract class BuildingType
    {
        public int Id;
        public string Name;

        public abstract BuildingLevel CreateLevel();
    }
}
