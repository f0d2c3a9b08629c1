namespace BelriNex.Model.User
{
    /// <summary>
    /// Defence tower; its range and shooter are in its TowerLevel.
    /// </summary>
    public class TowerBuilding : Building
    {
        public TowerBuilding()
        {
        }

        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
