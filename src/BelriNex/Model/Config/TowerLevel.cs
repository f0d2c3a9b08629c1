/*
 * Tower level whose Complete precomputes squared attack ranges.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public class TowerLevel : BuildingLevel
    {
        public FInt Range;
        public FInt MinRange;
        public ShooterDescription ShooterDesc;

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Both ranges are extended by half the larger side of the building before squaring. Width
        /// 4, height 2, Range 5 and MinRange 1 give 7 * 7 = 49 and 3 * 3 = 9.
        /// </summary>
        public override void Complete(BuildingDescription description)
        {
            var borderRange = (FInt.Max(description.Width, description.Height) / 2);
            var fullRange = Range + borderRange;
            ModelSRange = fullRange*fullRange;
            fullRange = MinRange + borderRange;
            ModelSMinRange = fullRange*fullRange;
        }

        public FInt ModelSRange { get; private set; }
        public FInt ModelSMinRange { get; private set; }
    }
}
