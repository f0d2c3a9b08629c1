/*
 * A camp building that adds its level's Capacity to the parent's unit weapon capacity when added.
 * After construction it adds only the difference between the capacity read after
 * base.DoneConstruction and the one read before it, which is 0 at level 0.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public class CampBuilding : Building
    {
        public CampBuilding()
        {
        }

        public CampLevel CampLevelDescription { get { return (CampLevel)LevelDescription; } }

        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override void DoneConstruction(DateTime start, DateTime finish)
        {
            var old = Level > 0 ? CampLevelDescription.Capacity : 0;
            base.DoneConstruction(start, finish);
            Parent.ChangeWeaponCapacity(WeaponType.Unit, CampLevelDescription.Capacity - old);
        }

        public override void Added()
        {
            Parent.ChangeWeaponCapacity(WeaponType.Unit, CampLevelDescription.Capacity);
        }
    }
}
