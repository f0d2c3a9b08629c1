/*
 * Maps each UI sound type to its clip and volume, with the Default entry as the fallback, and
 * marks every UI clip as not important.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace BelriNex.Unity.Game.Audio {
    [System.Serializable]
    public class AudioUiEntry : AudioConfigEntryBase {
        public AudioSounds Type;
        public UnityEngine.AudioClip Clip;
        [UnityEngine.Range(0, 1)] public float Volume = 1;
    }

    [System.Serializable]
    public class AudioUiCollection : AudioEntriesCollection<AudioUiEntry> {
        private AudioClipInfo _default;
        private readonly Dictionary<AudioSounds, AudioClipInfo> _clips = new Dictionary<AudioSounds, AudioClipInfo>();

        protected override int GetId(AudioUiEntry entry) {
            return (int) entry.Type;
        }

        protected override void StoreEntry(AudioUiEntry entry) {
            if (entry.Clip != null) {
                _clips[entry.Type] = new AudioClipInfo(entry.Clip, entry.Volume, false);
            }
        }

        public override void Init() {
            base.Init();
            _default = new AudioClipInfo(Default.Clip, Default.Volume, false);
        }

        #region Методы для доступа к настройкам

        /// <summary>
        /// This public overload takes only the sound type, and the three-argument call inside it
        /// resolves to the protected base ClipInfo.
        /// </summary>
        public AudioClipInfo ClipInfo(AudioSounds type) {
            return ClipInfo(_clips, type, ref _default);
        }

        #endregion
    }
}
