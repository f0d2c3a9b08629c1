/*
 * A short-lived marker for a blast point. It is not in the battle's object list until Hit is
 * called; Hit adds it and gives it 250 ms. Each Tick takes 50 ms off, so it removes itself after
 * five ticks. It has zero size, always reports alive and belongs to no side.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
    public class Explosion : LiveBattleObject
    {
        private int _timeLeft;

        public Explosion(Battle battle, FVector p, FInt radius, BulletType bulletType)
        {
            Battle = battle;
            Position = p;
            Radius = radius;
            BulletType = bulletType;
        }

        public FInt Radius { get; private set; }

        public override FSize Size
        {
            get { return new FSize(0, 0); }
        }

        public override BattleObjectType Type
        {
            get { return BattleObjectType.Explosion; }
        }

        public BulletType BulletType { get; private set; }

        public override bool Alive
        {
            get { return true; }
        }

        public override int MaxHitPoints
        {
            get { return 1; }
        }

        public override BattleSide Side
        {
            get { return BattleSide.None; }
        }

        public override void Tick(int tick)
        {
            _timeLeft -= 50;
            if (_timeLeft <= 0)
            {
                Battle.Objs.Remove(this);
            }
        }

        /// <summary>
        /// Nothing happens here because Alive is fixed to true for this object.
        /// </summary>
        protected override void Death()
        { }

        public override void Hit(int damage)
        {
            Battle.Objs.Add(this);
            _timeLeft = 250;
        }
    }
}
