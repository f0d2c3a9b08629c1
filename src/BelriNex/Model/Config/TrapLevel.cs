/*
 * Trap level whose Complete runs the base completion and then caches the square of
 * ActivationRange, so range 3 gives 9. Unlike TowerLevel, the building size is not added.
 */
using Common.Geometry;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
    public class TrapLevel : BuildingLevel
    {
        public Cost ReloadCost;
        public FInt ActivationRange;
        public ShooterDescription ShooterDesc;
        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override void Complete(BuildingDescription description)
        {
            base.Complete(description);
            ActivationSRange = ActivationRange*ActivationRange;
        }

        public FInt ActivationSRange { get; private set; }
    }
}
