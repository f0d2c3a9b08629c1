/*
 * Requirements of one research level; Valid is false for a default value because
 * RequiredLaboratoryLevel is then 0.
 */
using System;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
    public struct ResearchInfo
    {
        public int RequiredLaboratoryLevel;
        public Cost ResearchCost;
        public TimeSpan ResearchTime;
        public bool Valid { get { return RequiredLaboratoryLevel > 0; } }
    }
}
