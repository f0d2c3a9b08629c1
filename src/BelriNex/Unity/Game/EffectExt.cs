/*
 * Extension mapping each bullet type to its explosion effect, using the Effect type brought in
 * from BattlePoolManager.
 */
using BelriNex.Model.Config;

namespace BelriNex.Unity.Game
{
    using static BattlePoolManager;

    public static class EffectExt
    {
        public static Effect ExplosionEffect(this BulletType bulletType)
        {
            switch(bulletType)
            {
                case BulletType.TurretMortar:
                    return Effect.Explosion;
                case BulletType.TrapBomb:
                    return Effect.TrapBombExplosion;
                case BulletType.TrapBigBomb:
                    return Effect.TrapBigBombExplosion;
                case BulletType.TrapMomentoMore:
                    return Effect.TrapMomentoMoreExplosion;
            }
            // Every other bullet type falls through here, so a caller gets Undefined rather than
            // an exception.
            return Effect.Undefined;
        }
    }
}
