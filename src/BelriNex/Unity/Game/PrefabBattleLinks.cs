/*
 * Inspector-filled component holding battle effect prefabs: projectiles, hits, explosions, trap
 * blasts and resource-collect and theft effects. PrefabLinks finds it among its children through
 * its BattleEffects property. Its one method maps a resource to its war collect effect.
 */
using BelriNex.Model.Types;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public class PrefabBattleLinks : MonoBehaviour
    {
        [Header("Эффекты для боевки")]
        public GameObject BulletTurretPrefab;
        public GameObject BulletTurretMortarPrefab;
        public GameObject BulletTurretAirPrefab;
        public GameObject BulletTurretSungunPrefab;
        public GameObject BulletTurretSniperPrefab;
        public GameObject BulletTurretSunGunPrefab;
        public GameObject BulletUnitArcherPrefab;
        public GameObject BulletUnitThiefPrefab;
        public GameObject BulletUnitAirPrefab;
        public GameObject BulletUnitBazookaPrefab;
        public GameObject[] BulletUnitHealerPrefab;
        public GameObject BulletUnitDragonPrefab;
        public GameObject BulletHit;
        public GameObject BulletHitSniperPrefab;
        public GameObject IslansDustFallingPrefab;
        public GameObject ExplosionPrefab;
        public GameObject ExplosionArcherPrefab;
        public GameObject ExplosionBazookaPrefab;
        public GameObject ExplosionBarrelPrefab;
        public GameObject ExplosionSungunPrefab;

        [Header("Ловушки")]
        public GameObject TrapBombExplosionPrefab;
        public GameObject TrapBigBombExplosionPrefab;
        public GameObject TrapAirExplosionPrefab;
        public GameObject TrapAir3ExplosionPrefab;
        public GameObject TrapAirDirectExplosionPrefab;
        public GameObject TrapMomentoMoreExplosionPrefab;
        [Header("Ресурсы")]
        public GameObject GoldCollectWarPrefab;
        public GameObject SteamCollectWarPrefab;
        public GameObject GemsCollectWarPrefab;
        public GameObject UnitTheftGoldPrefab;
        public GameObject UnitTheftSteamPrefab;

        /// <summary>
        /// Only Gems, Gold and Steam have an effect here; any other resource logs an error and
        /// returns null, so callers must handle null. Same mapping as
        /// PrefabLinks.GetResourceCollectEffect, but it returns the *CollectWarPrefab fields.
        /// </summary>
        public GameObject GetResourceCollectEffect(ResourceId resource)
        {
            switch (resource)
            {
                case ResourceId.Gems:
                    return GemsCollectWarPrefab;
                case ResourceId.Gold:
                    return GoldCollectWarPrefab;
                case ResourceId.Steam:
                    return SteamCollectWarPrefab;
                default:
                    Debug.LogError("Wrong ResourceCollectEffect for " + resource);
                    return null;
            }
        }
    }
}
