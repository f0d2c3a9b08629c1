/*
 * Building level listing storage capacities. ResourceCapacity returns the first listed capacity
 * for a resource, or 0 when that resource is not listed.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
    public class StorageLevel : BuildingLevel
    {
        public ResourceCapacity[] Capacities;

  public int ResourceCapacity(ResourceId resource)
  {
    for (var i = 0; i != Capacities.Length; ++i)
    {
      if (Capacities[i].Resource == resource)
        return Capacities[i].Capacity;
    }
    return 0;
  }

  public override void Accept(IBuildingLevelVisitor visitor)
  {
    visitor.Visit(this);
  }
    }
}
