/*
 * Shooting parameters that are embedded in unit, tower and trap levels.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public struct ShooterDescription
    {
        public int Damage;
        public int Cooldown;
        public int HitTime;
        public FInt ModelBulletSpeed;
        public FInt ModelBulletPause;
        public FInt ModelSplashRange;
        public bool Targeting;

        public BulletType BulletType;
        public DamageBits DamageBits;

        public int MaxWeight;
        /// <summary>
        /// Uses integer division, so Cooldown must be nonzero. Damage 30 with Cooldown 400 gives 30
        /// * 1000 / 400 = 75.
        /// </summary>
        public int Dps { get { return Damage * 1000 / Cooldown; } }
    }
}
