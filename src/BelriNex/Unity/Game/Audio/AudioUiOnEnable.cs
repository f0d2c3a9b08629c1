/*
 * Plays its UI sound once on Start and again each time the object is re-enabled.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Audio {
    public class AudioUiOnEnable : MonoBehaviour {
        public AudioSounds Type;

        private bool _inited;

        public void Play() {
            Type.Play();
        }

        public void Start() {
            _inited = true;
            Play();
        }

        public void OnEnable() {
            // Unity calls OnEnable before Start, so this guard stops the first activation from
            // playing twice.
            if (_inited) {
                Play();
            }
        }
    }
}
