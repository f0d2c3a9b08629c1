/*
 * Models the battle's moving units, their projectiles and a grid path-cost map. BattleUnit holds a
 * unit's description, level and side, and Complete attaches the behaviour that drives it. Most
 * unit queries and event hooks then delegate to that behaviour, so Complete must run first. Bullet
 * carries a shooter, a target and a damage callback, and applies damage either when its explode
 * tick arrives or when Explode is called. CellNavi stamps building rectangles onto a cell grid and
 * runs a Dijkstra search from one cell, after which DistanceTo reads the cost of any cell.
 */
namespace BelriNex.Model.Battle
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
    using System.Text;
    using global::Common.Geometry;
    using global::Common.Nexus;
    using Config;
    using User;

    public class BattleUnit : LiveBattleObject, IUnit
    {
        private BattleSide _side;
        
        public BattleUnit(UnitDescription desc, int level, BattleSide side)
        {
            Description = desc;
            Level = level;
            _side = side;
        }
                
        public UnitDescription Description { get; private set; }
        public int Level { get; private set; }
        public FVector PrevPosition { get; internal set; }
        /// <summary>
        /// Re-read from Description on every access, so MaxHitPoints and Complete always reflect
        /// the level passed to the constructor.
        /// </summary>
        public UnitLevel LevelDescription { get { return Description.Level(Level); } }
        public override int MaxHitPoints { get { return LevelDescription.HitPoints; } }
        public override BattleSide Side { get { return _side; } }
        /// <summary>
        /// Any side other than Attacker, including None, maps to DefenseUnit.
        /// </summary>
        public override BattleObjectType Type { get { return _side == BattleSide.Attacker ? BattleObjectType.AttackUnit : BattleObjectType.DefenseUnit; } }
        public List<FVector> WayPoints { get; internal set; }
        public int CurrentWayPoint { get; internal set; }
        /// <summary>
        /// NearTarget, TargetPoint, Target and the event helpers below all cast Behaviour to
        /// UnitBehaviour, so they are only usable after Complete has assigned it.
        /// </summary>
        public bool NearTarget { get { return ((UnitBehaviour)Behaviour).NearTarget; } }
        public int HighlightTarget { get; private set; }

        /// <summary>
        /// Must run after Battle and Position are set, since it reads both. It resets hit points to
        /// the level maximum and selects the behaviour.
        /// </summary>
        public void Complete()
        {
            HitPoints = LevelDescription.HitPoints;
            if (_side == BattleSide.Attacker)
            {
                // Attacker behaviour choice: an air unit with ModelRange of at least 1 flies and
                // shoots, and an air unit below that flies and fights in melee. A non-air kamikaze
                // unit uses KamikadzeeBehaviour, and everything else walks as a ground unit. Air
                // is tested first, so an air kamikaze still gets a flying behaviour.
                Behaviour = Description.IsAir() ? (Description.ModelRange >= 1 ? (IBattleBehaviour)new FlyingUnitBehaviour(this) : new FlyingMeleeUnitBehaviour(this)) : IsKamikadzeee ? (IBattleBehaviour)new KamikadzeeBehaviour(this) : new GroundUnitBehaviour(this); 
            }
            else
            {
                Behaviour = new DefenderUnitBehaviour(this);
            }
            // Starts PrevPosition equal to Position so the first tick sees no movement.
            PrevPosition = Position;
            // The predicted target is computed only for attackers, and it is skipped when the
            // battle runs in ServerReplay mode.
            if(Battle.Mode != BattleMode.ServerReplay && _side == BattleSide.Attacker)
            {
                HighlightTarget = ((UnitBehaviour)Behaviour).FutureTarget();
            }
        }

        public override FSize Size { get { return new FSize(0, 0, true); } }
        public FVector TargetPoint { get { return ((UnitBehaviour) Behaviour).TargetPoint; } }
        public LiveBattleObject Target { get { return ((UnitBehaviour) Behaviour).Target; } }
        public override bool IsKamikadzeee { get { return Description.IsKamikadzee(); } }

        public void AddEventOnPrepareToAttack(Action<int, LiveBattleObject> action)
        {
            ((UnitBehaviour)Behaviour).OnPrepareToAttack += action;
        }

        public void RemoveEventOnPrepareToAttack(Action<int, LiveBattleObject> action)
        {
            ((UnitBehaviour)Behaviour).OnPrepareToAttack -= action;
        }

        public void AddEventOnTargetChanged(Action<LiveBattleObject> action)
        {
            ((UnitBehaviour)Behaviour).OnTargetChanged += action;
        }

        public void RemoveEventOnTargetChanged(Action<LiveBattleObject> action)
        {
            ((UnitBehaviour)Behaviour).OnTargetChanged -= action;
        }

        /// <summary>
        /// Tests the unit's current point against every defender building footprint, then every
        /// obstacle, and returns on the first rectangle that contains it. Each kind sizes its
        /// rectangle from its own config section.
        /// </summary>
        public bool PositionOverBuilding()
        {
            var position = Position;
            var buildingConfig = Battle.Config.Building;
            foreach (var building in Battle.Defender.Buildings)
            {
                if (building.Rect(buildingConfig).Contains(position))
                {
                    return true;
                }
            }
            var obstacleConfig = Battle.Config.Obstacle;
            foreach (var obstacle in Battle.Defender.Obstacles)
            {
                if (obstacle.Rect(obstacleConfig).Contains(position))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// The behaviour handles the death first, so the unit is still in Battle.Objs while it
        /// does.
        /// </summary>
        protected override void Death()
        {
            ((UnitBehaviour)Behaviour).Death();
            Battle.Objs.Remove(this);
        }
        
        protected override void AppendFields(StringBuilder builder)
        {
            // Writes a comma, the description name and the level in brackets, e.g. a level 3 unit
            // ends with '[3]', ahead of the base fields.
            builder.Append(",").Append(Description.Name).Append('[').Append(Level).Append(']');
            base.AppendFields(builder);
        }

        /// <summary>
        /// Explicit IUnit implementation that forwards both reads and writes to the base Position.
        /// </summary>
        FVector IUnit.Position { get { return Position; } set { Position = value; } }
    }
    
    /// <summary>
    /// A projectile with no side and zero size that always reports Alive. Its owner fills the
    /// public fields before use, and Targets and CalcDamage are callbacks evaluated only when it
    /// explodes.
    /// </summary>
    public class Bullet : BattleObject
    {
        public LiveBattleObject ShooterUnit;
        public ShooterDescription ShooterDesc;
        public LiveBattleObject Target;
        public FVector TargetPos;
        public Func<IEnumerable<LiveBattleObject>> Targets;
        public Func<LiveBattleObject, int> CalcDamage;
        /// <summary>
        /// -1 means not scheduled, and an explosion then skips removal from Battle.Objs. A positive
        /// value is the tick to explode on, and exploding sets it to 0.
        /// </summary>
        public int ExplodeTick = -1;

        public Bullet() { }

        public override bool Alive { get { return true; } }
        public override FSize Size { get { return new FSize(0, 0, true); } }
        public override BattleSide Side { get { return BattleSide.None; } }
        public override BattleObjectType Type { get { return BattleObjectType.Bullet; } }
        
        public void Explode()
        {
            Explode(TargetPos);
        }

        /// <summary>
        /// Fires once the tick reaches ExplodeTick. The ExplodeTick &gt; 0 guard means unscheduled
        /// (-1) and already exploded (0) bullets do nothing.
        /// </summary>
        public override void Tick(int tick)
        {
            if(tick >= ExplodeTick && ExplodeTick > 0)
            {
                Explode(TargetPos);
            }
        }

        private void Explode(FVector pos)
        {
            if(ExplodeTick >= 0)
            {
                Battle.Objs.Remove(this);
            }
            ExplodeTick = 0;
            // Splash damage goes through Battle.Explode with every candidate from Targets plus the
            // shooter's splash range, max weight and mortar flag. With no splash range, or when
            // the bullet has no battle, only Target is hit, so Target must then be non-null.
            if(ShooterDesc.ModelSplashRange > 0 && Battle != null)
            {
                Battle.Explode(ShooterDesc, Targets(), pos, ShooterDesc.ModelSplashRange, CalcDamage, ShooterDesc.MaxWeight, ShooterDesc.BulletType == BulletType.TurretMortar);
            }
            else
            {
                Target.Hit(CalcDamage(Target));
            }
        }
    }
    
    /// <summary>
    /// Weighted shortest-path map over a city grid. Call Update to lay out the buildings, then Find
    /// from a start cell; DistanceTo reads the results of the latest Find.
    /// </summary>
    public class CellNavi
    {
        private IBuilding[] _field;
        private int[] _weight;
        private int _width;
        private int _height;
        private readonly LookBackHeap _queue = new LookBackHeap(0);
        
        /// <summary>
        /// Eight neighbours, starting east and going round. Straight steps cost 100 and diagonal
        /// ones 141, roughly 100 times the square root of two.
        /// </summary>
        private static readonly Direction[] Directions = InitDirections();
        
        private static Direction[] InitDirections()
        {
            var result = new List<Direction>();
            AddDirection(result, 1, 0);
            AddDirection(result, 1, 1);
            AddDirection(result, 0, 1);
            AddDirection(result, -1, 1);
            AddDirection(result, -1, 0);
            AddDirection(result, -1, -1);
            AddDirection(result, 0, -1);
            AddDirection(result, 1, -1);
            return result.ToArray();
        }
        
        private static void AddDirection(List<Direction> result, int dx, int dy)
        {
            var weight = Math.Abs(dx) + Math.Abs(dy);
            result.Add(new Direction { Dx = dx, Dy = dy, Weight = weight == 2 ? 141 : 100 });
        }

        private class Direction
        {
            public int Dx;
            public int Dy;
            public int Weight;
        }

        /// <summary>
        /// Sizes the grid from the integer city dimensions and stamps each building onto every cell
        /// of its rectangle, with X2 and Y2 exclusive. Where rectangles overlap, the later building
        /// wins. Cell (x, y) is stored at x + y * width.
        /// </summary>
        public void Update(FSize citySize, IEnumerable<IBuilding> buildings)
        {
            _width = citySize.Width.IntValue;
            _height = citySize.Height.IntValue;
            _field = new IBuilding[_width * _height];
            _weight = new int[_width * _height];
            foreach(var building in buildings)
            {
                var rect = building.Rect();
                var startY = rect.Y1.IntValue;
                var endY = rect.Y2.IntValue;
                var endX = rect.X2.IntValue;
                for(var x = rect.X1.IntValue; x < endX; ++x)
                {
                    for(var y = startY; y < endY; ++y)
                    {
                        _field[x + y * _width] = building;
                    }
                }
            }
        }
        
        /// <summary>
        /// Dijkstra search from cell (x, y). All weights are reset to int.MaxValue, which means
        /// unreached, and the start cell gets 0.
        /// </summary>
        public void Find(int x, int y)
        {
            _queue.Reset(_width * _height);
            var center = x + y * _width;
            _queue.Push(center, 0);
            for(var i = 0; i != _weight.Length; ++i)
            {
                _weight[i] = int.MaxValue;
            }
            _weight[center] = 0;

            while(_queue.Count > 0)
            {
                center = _queue.PopMin();
                y = center / _width;
                x = center - y * _width;
                var cw = _weight[center];
                var cb = _field[center];
                for(var i = 0; i != Directions.Length; ++i)
                {
                    var d = Directions[i];
                    var nx = x + d.Dx;
                    if(nx < 0 || nx >= _width)
                    {
                        continue;
                    }
                    var ny = y + d.Dy;
                    if(ny < 0 || ny >= _height)
                    {
                        continue;
                    }
                    var idx = nx + ny * this._width;
                    var nb = _field[idx];
                    // Step cost is the direction weight plus, when the neighbour lies in a
                    // building other than the current cell's, that building's hit points at its
                    // level. Example: from an empty cell a diagonal step costs 141, and a straight
                    // step into a building with 500 hit points costs 600. Moving between cells of
                    // the same building, or out to an empty cell, adds nothing extra.
                    var nw = cw + (nb != null && nb != cb ? nb.LevelDescription().HitPoints : 0) + d.Weight;
                    UpdateWeight(idx, nw);
                }
            }
        }

        /// <summary>
        /// Relaxation keeps only a strictly lower weight. A cell still at int.MaxValue is new and
        /// is pushed; otherwise its existing heap entry is shifted up with the new weight.
        /// </summary>
        private void UpdateWeight(int idx, int w)
        {
            if(_weight[idx] > w)
            {
                if(_weight[idx] == int.MaxValue)
                {
                    _queue.Push(idx, w);
                }
                else
                {
                    _queue.ShiftUp(idx, w);
                }
                _weight[idx] = w;
            }
        }

        /// <summary>
        /// Runs Find from every cell and reports width times height searches. It returns an empty
        /// string, and afterwards the weights are those of the last search, from the bottom-right
        /// cell.
        /// </summary>
        public string Full(out int searches)
        {
            searches = 0;
            for(var x = 0; x != _width; ++x)
            {
                for(var y = 0; y != _height; ++y)
                {
                    ++searches;
                    Find(x, y);
                }
            }
            return string.Empty;
        }
                        
        /// <summary>
        /// Cost from the latest Find's start cell. Cells that were never reached stay at
        /// int.MaxValue.
        /// </summary>
        public int DistanceTo(int x, int y)
        {
            return _weight[x + y * this._width];
        }
    }
}
