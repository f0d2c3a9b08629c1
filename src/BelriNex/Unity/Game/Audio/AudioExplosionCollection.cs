/*
 * Maps each battle explosion effect to its clip, volume and importance flag, with the Default
 * entry as the fallback for effects that have none. Lookups go through ExplosionClip, which
 * initializes the table on first use.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace BelriNex.Unity.Game.Audio {
    [System.Serializable]
    public class AudioExplosionEntry : AudioConfigEntryBase {
        public BattlePoolManager.Effect Id;
        public bool Important;
        public UnityEngine.AudioClip ExplosionClip;

        [UnityEngine.Range(0, 1)] public float ExplosionVolume = 1;
    }

    [System.Serializable]
    public class AudioExplosionCollection : AudioEntriesCollection<AudioExplosionEntry> {
        private AudioClipInfo _defaultExplosion;

        private readonly Dictionary<BattlePoolManager.Effect, AudioClipInfo> _explosionClips
            = new Dictionary<BattlePoolManager.Effect, AudioClipInfo>();

        protected override int GetId(AudioExplosionEntry entry) {
            return (int) entry.Id;
        }

        protected override void StoreEntry(AudioExplosionEntry entry) {
            // Unity's implicit bool on an Object is false for a missing or destroyed clip, so such
            // entries are skipped and those effects use the default.
            if (entry.ExplosionClip) {
                _explosionClips[entry.Id] = new AudioClipInfo(entry.ExplosionClip, entry.ExplosionVolume, entry.Important);
            }
        }

        public override void Init() {
            base.Init();
            // Unlike the engine and UI tables, this one carries the Important flag over from the
            // entry, including for the default.
            _defaultExplosion = new AudioClipInfo(Default.ExplosionClip, Default.ExplosionVolume, Default.Important);
        }

        #region Методы для доступа к настройкам

        public AudioClipInfo ExplosionClip(BattlePoolManager.Effect effect) {
            return ClipInfo(_explosionClips, effect, ref _defaultExplosion);
        }
        
        #endregion
    }
}
