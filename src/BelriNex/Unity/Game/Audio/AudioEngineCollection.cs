/*
 * Maps each EngineSound to the clip and volume from its serialized entry, falling back to the
 * Default entry. The base collection's lazy Init stores the entries, and this Init then builds the
 * default info.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using BelriNex.Unity.Game;
using UnityEngine;

namespace BelriNex.Unity.Game.Audio {
    [System.Serializable]
    public class AudioEngineEntry : AudioConfigEntryBase {
        public EngineSound Id;
        public AudioClip Clip;
        [UnityEngine.Range(0, 1)] public float Volume = 1;
    }

    [System.Serializable]
    public class AudioEngineCollection : AudioEntriesCollection<AudioEngineEntry> {
        private AudioClipInfo _default;
        private readonly Dictionary<EngineSound, AudioClipInfo> _engineSounds = new Dictionary<EngineSound, AudioClipInfo>();

        protected override int GetId(AudioEngineEntry entry) {
            return (int) entry.Id;
        }

        /// <summary>
        /// Entries without a clip are not stored, so that sound resolves to the default.
        /// </summary>
        protected override void StoreEntry(AudioEngineEntry entry) {
            if (entry.Clip != null) {
                _engineSounds[entry.Id] = new AudioClipInfo(entry.Clip, entry.Volume);
            }
        }

        public override void Init() {
            base.Init();
            // Built after base.Init, so the default exists before any lookup reads it.
            _default = new AudioClipInfo(Default.Clip, Default.Volume);
        }

        #region Методы для доступа к настройкам

        public AudioClipInfo EngineSound(EngineSound sound) {
            return ClipInfo(_engineSounds, sound, ref _default);
        }

        #endregion
    }
}
