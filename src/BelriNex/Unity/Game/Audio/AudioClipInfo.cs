using UnityEngine;

namespace BelriNex.Unity.Game.Audio {
    public class AudioClipInfo {
        public AudioClip Clip;
        public float Volume;
        public bool Important;

        public AudioClipInfo(AudioClip clip, float volume, bool important = false) {
            Clip = clip;
            // Volume is squared, so a value of 0.5 is stored as 0.25 and 1 stays 1.
            Volume = volume*volume; // compensate sounding volume lost
            Important = important;
        }

        public override string ToString() {
            return string.Format("Clip {0}, Volume {1}, Important {2}", Clip, Volume, Important);
        }
    }

    /// <summary>
    /// Empty base shared by all serializable audio entry types, and it serves as the constraint on
    /// AudioEntriesCollection.
    /// </summary>
    [System.Serializable]
    public abstract class AudioConfigEntryBase { }
}
