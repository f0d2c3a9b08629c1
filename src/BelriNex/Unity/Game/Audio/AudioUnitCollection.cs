/*
 * Holds launch, movement and death clips for each unit, keyed by the numeric unit id that the
 * entry's string id resolves to in Share.ConfigCity. Each kind of clip has its own table and
 * default. A lookup by unit id falls back to the matching Default clip. Launch and death sounds
 * are marked important, and movement sounds are not.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace BelriNex.Unity.Game.Audio {
    [System.Serializable]
    public class AudioUnitEntry : AudioConfigEntryBase {
        public string Id;
        public bool Important;

        public AudioClip LaunchClip;
        public AudioClip MovementClip;
        public AudioClip DeathClip;

        [UnityEngine.Range(0, 1)] public float LaunchVolume = 1;
        [UnityEngine.Range(0, 1)] public float MovementVolume = 1;
        [UnityEngine.Range(0, 1)] public float DeathVolume = 1;
    }

    [System.Serializable]
    public class AudioUnitCollection : AudioEntriesCollection<AudioUnitEntry> {
        private AudioClipInfo _defaultLaunch;
        private AudioClipInfo _defaultMovement;
        private AudioClipInfo _defaultDeath;

        private readonly Dictionary<int, AudioClipInfo> _launchClips = new Dictionary<int, AudioClipInfo>();
        private readonly Dictionary<int, AudioClipInfo> _movementClips = new Dictionary<int, AudioClipInfo>();
        private readonly Dictionary<int, AudioClipInfo> _deathClips = new Dictionary<int, AudioClipInfo>();

        /// <summary>
        /// Empty ids and ids with no matching unit both map to 0, so only the first such entry is
        /// stored under 0 and the rest are dropped without a duplicate warning.
        /// </summary>
        protected override int GetId(AudioUnitEntry entry) {
            if (string.IsNullOrEmpty(entry.Id)) {
                return 0;
            }

            // The id is lowercased before the lookup, so ids that differ only in case resolve to
            // the same unit. Share.ConfigCity must be loaded before Init, which first runs on the
            // first clip lookup.
            var desc = Share.ConfigCity.Unit[entry.Id.ToLower()];
            if (desc == null) {
                Debug.LogWarningFormat("Unit with id {0} was not found", entry.Id);
                return 0;
            }

            return desc.Id;
        }

        protected override void StoreEntry(AudioUnitEntry entry) {
            // Resolves the id a second time, so an unknown id logs its warning again here.
            var id = GetId(entry);
            // Each clip is optional: an entry with only a death clip leaves that unit's launch and
            // movement sounds on the defaults.
            if (entry.LaunchClip != null) {
                _launchClips[id] = new AudioClipInfo(entry.LaunchClip, entry.LaunchVolume, true);
            }
            if (entry.MovementClip != null) {
                _movementClips[id] = new AudioClipInfo(entry.MovementClip, entry.MovementVolume, false);
            }
            if (entry.DeathClip != null) {
                _deathClips[id] = new AudioClipInfo(entry.DeathClip, entry.DeathVolume, true);
            }
        }

        public override void Init() {
            base.Init();
            _defaultLaunch = new AudioClipInfo(Default.LaunchClip, Default.LaunchVolume, true);
            _defaultMovement = new AudioClipInfo(Default.MovementClip, Default.MovementVolume);
            _defaultDeath = new AudioClipInfo(Default.DeathClip, Default.DeathVolume, true);
        }

        #region Методы для доступа к настройкам

        public AudioClipInfo LaunchClip(int unitId) {
            return ClipInfo(_launchClips, unitId, ref _defaultLaunch);
        }

        public AudioClipInfo MovementClip(int unitId) {
            return ClipInfo(_movementClips, unitId, ref _defaultMovement);
        }

        public AudioClipInfo DeathClip(int unitId) {
            return ClipInfo(_deathClips, unitId, ref _defaultDeath);
        }

        #endregion
    }
}
