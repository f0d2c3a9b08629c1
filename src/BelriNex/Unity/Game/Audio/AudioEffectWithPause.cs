/*
 * Adds three distance and pause settings with defaults to AudioEffectOnEnable, with no behavior of
 * its own.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Audio {
    public class AudioEffectWithPause : AudioEffectOnEnable {
        public float LocalDistance = 3;
        public float LocalPause = 2;
        public float GlobalPause = 0.5f;
    }
}
