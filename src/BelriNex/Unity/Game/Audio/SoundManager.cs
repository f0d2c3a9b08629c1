/*
 * Central sound controller for a scene. The constructor creates a fresh AudioEngine in the static
 * AudioEngine property, subscribes to camera height changes and starts the home-scene environment
 * preset. Unit launch, movement and death sounds are resolved through the unit clip collection.
 * Movement loops and the medkit spell loop are tracked by source id in UnitsSources and
 * SpellSources, so the matching stop call can find them. Each camera height change re-blends the
 * land, sky and effects volumes from the current preset, and switching preset replays the last
 * blend.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Audio;
using UnityEngine;
using Unity.Sounds;
using AudioEngine = Unity.Sounds.AudioEngine;

namespace BelriNex.Unity.Game.Audio
{
    public class SoundManager
    {
        /// <summary>
        /// Maps UnitKey(unitType, unitId) to the source id of that unit's movement loop; an entry
        /// is added on play and removed on stop.
        /// </summary>
        public readonly Dictionary<int, int> UnitsSources = new Dictionary<int, int>();
        /// <summary>
        /// Maps spellId to the pair (spellType, source id); the id is -1 for spells that have no
        /// loop to stop.
        /// </summary>
        public readonly Dictionary<int, KeyValuePair<int, int>> SpellSources = new Dictionary<int, KeyValuePair<int, int>>();
        private readonly IMovableCamera _camera;
        private EnvironmentSoundsPreset _currentPreset;
        /// <summary>
        /// Last height coefficient received from the camera, kept so a newly chosen preset is
        /// blended at the current height; it starts at 1.
        /// </summary>
        private float _lastDistCoef = 1;
        private string _lastSceneName = string.Empty;

        public SoundManager(IMovableCamera camera)
        {
            AudioEngine = new AudioEngine();
            _camera = camera;
            camera.HeightChanged += UpdateSkyLandSounds;
            if (AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                PlayEnvironmentSounds(Share.PrefabLinks.AudioLinks.HomeScenePreset);
            }
        }

        /// <summary>
        /// Static, so each new SoundManager replaces the engine seen through this property.
        /// </summary>
        public static AudioEngine AudioEngine { get; private set; }

        public void PlayUnitLaunchSound(int unitId)
        {
            if (AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Units.LaunchClip(unitId);
                if (soundInfo != null)
                {
                    AudioEngine.PlayEffect(soundInfo.Clip, soundInfo.Volume, soundInfo.Important);
                }
            }

        }

        public int PlayUnitMovementSound(int unitType, int unitId, FVector unitPos)
        {
            // When _camera.LookAtPos rejects the position, nothing plays, nothing is recorded and
            // -1 is returned.
            if (!_camera.LookAtPos(unitPos))
            {
                return -1;
            }
            if (AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Units.MovementClip(unitType);
                if (soundInfo != null)
                {
                    int sourceId = AudioEngine.PlayEffect(soundInfo.Clip, soundInfo.Volume, false, true);
                    // Overwrites any id already stored under the same unit key.
                    UnitsSources[UnitKey(unitType, unitId)] = sourceId;
                    return sourceId;
                }
            }

            return -1;
        }

        public void StopUnitMovementSound(int unitType, int unitId)
        {
            if (AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Units.MovementClip(unitType);
                if (soundInfo != null)
                {
                    int key = UnitKey(unitType, unitId);
                    if (UnitsSources.ContainsKey(key))
                    {
                        // The movement clip is resolved again from unitType because stopping needs
                        // the clip together with the stored id.
                        AudioEngine.StopSoundEffect(soundInfo.Clip, UnitsSources[key]);
                        UnitsSources.Remove(key);
                    }
                }
            }
        }

        public void StopAllSounds()
        {
            AudioEngine.StopAllSoundEffects();
        }

        public void PauseAllSounds(string sceneName, bool toPause)
        {
            // A scene change stops every effect before the pause flag is applied; since the stored
            // name starts empty, the first call with a non-empty name also stops everything.
            if (_lastSceneName != sceneName)
            {
                StopAllSounds();
            }
            _lastSceneName = sceneName;
            AudioEngine.SetPauseAllSoundEffects(toPause);
        }

        public void PlayUnitDeathSound(int unitType, int unitId)
        {
            if (AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Units.DeathClip(unitType);
                if (soundInfo != null)
                {
                    AudioEngine.PlayEffect(soundInfo.Clip, soundInfo.Volume, soundInfo.Important);
                }
                // The movement loop is stopped even when no death clip is configured, but only
                // while the engine and the audio links exist.
                StopUnitMovementSound(unitType, unitId);
            }

        }

        public void PlaySpellLaunchSound(int spellType, int spellId)
        {
            switch (spellType)
            {
                case SpellTypes.Shell:
                    AudioSounds.SpellShellLaunch.PlayEffect(true);
                    break;
                case SpellTypes.Medkit:
                    AudioSounds.SpellMedkitLaunch.PlayEffect(true);
                    // Besides the one-shot launch sound, the medkit clip is started again through
                    // PlayEffect with its source id kept, so PlaySpellDeathSound can stop it; on
                    // success the method returns before the -1 entry below.
                    if (AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
                    {
                        AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Ui.ClipInfo(AudioSounds.SpellMedkitLaunch);
                        if (soundInfo != null)
                        {
                            int sourceId = AudioEngine.PlayEffect(soundInfo.Clip, soundInfo.Volume, false, true);
                            SpellSources[spellId] = new KeyValuePair<int, int>(spellType, sourceId);
                            return;
                        }
                    }
                    break;
                case SpellTypes.Aoe:
                    AudioSounds.SpellAoeLaunch.PlayEffect(true);
                    break;
                default:
                    Debug.LogWarningFormat("Unexpected id for play spell launch sound: {0}", spellId);
                    break;
            }
            // Shell, Aoe, unknown types and a medkit whose clip lookup failed are all recorded
            // with source id -1.
            SpellSources[spellId] = new KeyValuePair<int, int>(spellType, -1);
        }

        public void PlaySpellDeathSound(int spellId)
        {
            if (!SpellSources.ContainsKey(spellId))
            {
                Debug.LogWarningFormat("Trying to play spell death sound for unknown spell");
                return;
            }
            KeyValuePair<int, int> soundInfo = SpellSources[spellId];
            // Only Medkit has a follow-up: it stops its tracked source and plays the end sound,
            // while Shell and Aoe need nothing at the end.
            switch (soundInfo.Key)
            {
                case SpellTypes.Shell:
                    break;
                case SpellTypes.Medkit:
                    if (Share.AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
                    {
                        AudioClipInfo info = Share.PrefabLinks.AudioLinks.Ui.ClipInfo(AudioSounds.SpellMedkitLaunch);
                        if (info != null)
                        {
                            AudioEngine.StopSoundEffect(info.Clip, soundInfo.Value);
                        }
                    }
                    AudioSounds.SpellMedkitEnd.PlayEffect();
                    break;
                case SpellTypes.Aoe:
                    break;
                default:
                    Debug.LogWarningFormat("Unexpected id for play spell death sound: {0}", spellId);
                    break;
            }
        }

        public void PlayEnvironmentSounds(EnvironmentSoundsPreset preset)
        {
            // Reference comparison, so asking again for the preset already playing leaves the
            // music and volumes untouched.
            if (_currentPreset == preset)
            {
                return;
            }
            _currentPreset = preset;
            AudioEngine.PlayEnvironmentMusic(preset);
            UpdateSkyLandSounds(_lastDistCoef);
        }

        private void UpdateSkyLandSounds(float distCoef)
        {
            AudioLinks audioLinks = Share.PrefabLinks.AudioLinks;
            if (AudioEngine != null && audioLinks != null)
            {
                // Mathf.Lerp clamps its factor to [0,1]. With distCoef 0.25 and a land range of
                // 0.2 to 1.0, land volume is 0.2 + 0.8 × 0.25 = 0.4. Sky and effects use 0.75 of
                // their ranges, so land and sky move in opposite directions as height changes.
                float landSound = Mathf.Lerp(_currentPreset.MinLandSoundVolume, _currentPreset.MaxLandSoundVolume, distCoef);
                float skySound = Mathf.Lerp(_currentPreset.MinSkySoundVolume, _currentPreset.MaxSkySoundVolume, 1-distCoef);
                AudioEngine.UpdateEnvironmentMusic(landSound, skySound, _currentPreset.EnvironmentVolume);

                float coef = Mathf.Lerp(_currentPreset.MinEffectsVolume, _currentPreset.MaxEffectsVolume, 1-distCoef);
                AudioEngine.EffectsVolume = coef;
            }
            // Stored even when the engine or the links are missing, so the next preset change
            // still uses the latest height.
            _lastDistCoef = distCoef;
        }

        private static int UnitKey(int unitType, int unitId)
        {
            // Packs the type above the low 8 bits: type 3 with id 5 gives 3 << 8 | 5 = 773. Keys
            // stay distinct only while unitId is in 0..255.
            return (unitType << 8) | unitId;
        }
    }
}
