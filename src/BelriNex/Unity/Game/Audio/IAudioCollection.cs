/*
 * Declares SoundSet with values 0, 1, 2, 4 and 8, and an enumerable audio collection that switches
 * to a new set, with an optional load callback, and accepts resource paths.
 */
using System;
using System.Collections.Generic;

namespace BelriNex.Unity.Game.Audio
{
    public enum SoundSet
    {
        None = 0,
        HomeScene = 1,
        BattleScene = 2,
        PveScene = 4,
        Preload = 8,
    }

    public interface IAudioCollection : IEnumerable<AudioConfigEntryBase>
    {
        void OnChangeSoundSet(SoundSet newSet, Action onLoad = null);
        void AddResourcesPaths(List<string> paths);
    }
}
