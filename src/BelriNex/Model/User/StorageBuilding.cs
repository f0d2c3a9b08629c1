using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    /// <summary>
    /// Resource storage. The city's stock is spread over the storages by
    /// BuildingUtils.FillStorages; each storage keeps its share to show it and its fill.
    /// </summary>
    public class StorageBuilding : Building
    {
        private readonly int[] _amounts = new int[EnumUtils.MapSize<ResourceId>()];

        public StorageBuilding()
        {
        }

        public StorageLevel StorageLevelDescription
        {
            get { return (StorageLevel)LevelDescription; }
        }

        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }

        public int ResourceAmount(ResourceId resource)
        {
            return _amounts[(int)resource];
        }

        /// <summary>
        /// Stores this storage's share of a resource. Returns true when that changes its fill,
        /// which is the stored total over the total capacity.
        /// </summary>
        public bool UpdateStorageCount(ResourceId resource, int count)
        {
            _amounts[(int)resource] = count;
            var amount = 0;
            var capacity = 0;
            foreach (var item in StorageLevelDescription.Capacities)
            {
                amount += _amounts[(int)item.Resource];
                capacity += item.Capacity;
            }
            var fill = capacity > 0 ? BuildingUtils.PercentToFill((float)amount / capacity) : BuildingFill.Empty;
            if (fill == Fill)
                return false;
            Fill = fill;
            return true;
        }
    }
}
