using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    /// <summary>
    /// A trap fires once in a defence and stays disarmed until it is reloaded.
    /// </summary>
    public class TrapBuilding : Building
    {
        public TrapBuilding()
        {
        }

        public bool Disarmed { get; set; }

        public TrapLevel TrapLevelDescription
        {
            get { return (TrapLevel)LevelDescription; }
        }

        /// <summary>
        /// Saved with the resources block, which DisarmTraps marks.
        /// </summary>
        public override int ExtraBlock
        {
            get { return (int)UserBlock.Resources; }
        }

        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
