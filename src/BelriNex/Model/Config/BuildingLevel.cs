/*
 * Base class for building levels: it holds the fields common to every level, which
 * BuildingDescriptionIo writes first, and an Accept hook for visitor double dispatch. Upgradable
 * and RequiresWorker default to true, and Complete defaults to a no-op.
 */
using System;
using Common.Geometry;

namespace BelriNex.Model.Config
{
    public abstract class BuildingLevel
    {
        public Types.Cost Cost;
        public TimeSpan BuildTime;
        public int RequiresHq;
        public int HitPoints;
        public FRect[] Colliders;
        public FRect[] CollidersPve;

        public abstract void Accept(IBuildingLevelVisitor visitor);

        public virtual bool Upgradable
        {
            get { return true; }
        }

        public virtual bool RequiresWorker
        {
            get { return true; }
        }

        public virtual void Complete(BuildingDescription description)
        {
        }
    }
}
