/*
 * Building level for builders that can never be upgraded and needs no worker;
 * BuildingConfig.InitNames uses this type to find the Builder building.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class BuilderLevel : BuildingLevel
    {
        public BuilderLevel()
        {
            // Empty
        }

        public override bool Upgradable
        {
            get { return false; }
        }

        public override bool RequiresWorker
        {
            get { return false; }
        }

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
