/*
 * Inspector-set audio configuration. It holds the clip collections for UI, units, explosions and
 * engines, the home and battle environment presets, and distance settings whose default constants
 * also back the fallback in AudioUnitEngine.
 */
using UnityEngine;
using Unity.Sounds;
namespace BelriNex.Unity.Game
{
    public class AudioLinks : MonoBehaviour
    {
        public const float DefUnitEngineMinDistance = 1f;
        public const float DefUnitEngineMaxDistance = 22f;
        public const float DefMinDistance = 10;
        public BelriNex.Unity.Game.Audio.AudioUiCollection Ui;
        public BelriNex.Unity.Game.Audio.AudioUnitCollection Units;
        public BelriNex.Unity.Game.Audio.AudioExplosionCollection Explosions;
        public BelriNex.Unity.Game.Audio.AudioEngineCollection Engines;
        public EnvironmentSoundsPreset HomeScenePreset;
        public EnvironmentSoundsPreset BattleScenePreset;
        public float UnitEngineMinDistance = DefUnitEngineMinDistance;
        public float UnitEngineMaxDistance = DefUnitEngineMaxDistance;
        public float MinDistance = DefMinDistance;
        public float SmallEffectMaxDistance = 18;
        public float MediumEffectMaxDistance = 30;
        public float BigEffectMaxDistance = 60;

        public void InitDef(AudioEngine audioEngine)
        {
            // Uses MinDistance and the medium effect range, so with the defaults the engine's
            // default sources span 10 to 30.
            audioEngine.SetDefaultAudioSourceEffect(MinDistance, MediumEffectMaxDistance);
        }
    }
}
