/*
 * Serializable settings naming the three environment music files, which AudioEngine looks up under
 * the streaming-assets music folder, plus their volume ranges; the default sky level is the
 * maximum and the default land level the minimum.
 */
using System;
using UnityEngine;

namespace Unity.Sounds
{
    [Serializable]
    public class EnvironmentSoundsPreset
    {
        public string SkySoundPath;
        public string LandSoundPath;
        public string EnvironmentMusicPath;

        public float MinSkySoundVolume;
        public float MaxSkySoundVolume;
        public float MinLandSoundVolume;
        public float MaxLandSoundVolume;
        public float EnvironmentVolume;
        public float MinEffectsVolume;
        public float MaxEffectsVolume;

        public float DefaultSkySoundVolume
        {
            get { return MaxSkySoundVolume;}
        }

        public float DefaultLandSoundVolume
        {
            get { return MinLandSoundVolume;}
        }
    }
}
