using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.BattleBots
{
    /// <summary>
    /// A defender building as the bot sees it. Hit points are read live from the battle object;
    /// Empty stands for points that belong to no known building.
    /// </summary>
    internal class TowerInfo : IBuildingInfo
    {
        public static readonly TowerInfo Empty = new TowerInfo();

        private readonly BattleBuilding _building;

        private TowerInfo()
        {
        }

        public TowerInfo(BattleBuilding building)
        {
            _building = building;
            Id = building.Id;
            Building = building.Description.SpecialType;
            Position = building.Position;
            Size = building.Size;
            Rect = building.Rect();
            var level = building.LevelDescription as TowerLevel;
            if (level != null)
            {
                DamageBits = level.ShooterDesc.DamageBits;
                Splash = level.ShooterDesc.ModelSplashRange > 0;
                SRange = level.ModelSRange;
            }
        }

        public int Id { get; private set; }
        public int HitPoints { get { return _building != null ? _building.HitPoints : 0; } }
        public bool Alive { get { return _building != null && _building.Alive; } }
        public SpecialBuilding Building { get; private set; }
        /// <summary>
        /// The type of the nearest other building of the same set.
        /// </summary>
        public SpecialBuilding NextBuildingType { get; internal set; }
        public FVector Position { get; private set; }
        public FSize Size { get; private set; }
        public FRect Rect { get; private set; }
        public DamageBits DamageBits { get; private set; }
        public bool Splash { get; private set; }
        /// <summary>
        /// Squared shooting range from the centre, 0 for buildings that don't shoot.
        /// </summary>
        public FInt SRange { get; private set; }

        public bool InRange(FVector p)
        {
            return Alive && p.SDistanceTo(Position) <= SRange;
        }
    }
}
