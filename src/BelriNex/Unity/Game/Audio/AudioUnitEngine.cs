/*
 * Component that gives a unit its engine sound. If Sound names an EngineSound other than Unknown,
 * Start hands it to the shared engine-sound playback and the component keeps no source of its own.
 * Otherwise it falls back to the EngineSound clip: it builds a looping 3D AudioSource on the
 * object, registers it with the audio engine's effect watch, and removes it again in OnDestroy.
 * Pause may be set before Start; the flag is stored and applied once the source exists.
 */
using UnityEngine;
using Unity.Utils;
using Unity.Sounds;
namespace BelriNex.Unity.Game.Audio
{
    public class AudioUnitEngine : MonoBehaviour
    {
        public AudioClip EngineSound;
        public BelriNex.Unity.Game.EngineSound Sound;
        [Range(0, 1)]
        public float Volume = 1;
        private bool _paused;
        private AudioSource _audio;

        public bool Pause
        {
            get { return _paused; }
            set
            {
                _paused = value;
                if (_audio != null)
                {
                    if (value)
                    {
                        _audio.Pause();
                    }
                    else
                    {
                        _audio.UnPause();
                    }
                }
            }
        }

        public void Start()
        {
            if (Sound != Unity.Game.EngineSound.Unknown)
            {
                // The id returned by Play is not kept, so _audio stays null and both Pause and
                // OnDestroy have no effect on this path.
                Sound.Play();
            }
            else if (EngineSound == null)
            {
                Debug.LogWarning("Undefined EngineSound at " + gameObject.FullName(), gameObject);
            }
            else
            {
                Debug.LogWarningFormat("[AudioUnitEngine] Using direct link of audio clip at {0}", gameObject.FullName());
                _audio = gameObject.AddComponent<AudioSource>();
                _audio.clip = EngineSound;
                _audio.playOnAwake = true;
                _audio.loop = true;
                // Fully 3D with linear rolloff and no Doppler shift, so volume falls linearly from
                // minDistance to silence at maxDistance.
                _audio.spatialBlend = 1.0f;
                _audio.dopplerLevel = 0f;
                _audio.rolloffMode = AudioRolloffMode.Linear;
                AudioLinks audioLinks = GetAudioLinks();
                if (audioLinks != null)
                {
                    // When no prefab links are loaded, the AudioLinks default constants are used
                    // instead: 1 and 22.
                    _audio.minDistance = audioLinks.UnitEngineMinDistance;
                    _audio.maxDistance = audioLinks.UnitEngineMaxDistance;
                }
                else
                {
                    _audio.minDistance = AudioLinks.DefUnitEngineMinDistance;
                    _audio.maxDistance = AudioLinks.DefUnitEngineMaxDistance;
                }
                if (Share.AudioEngine != null)
                {
                    Share.AudioEngine.AddEffectWatch(_audio, Volume);
                }
                if (Pause)
                {
                    _audio.Pause();
                }
                else
                {
                    _audio.PlayScheduled(Random.value);
                }
            }
        }

        public void OnEnable()
        {
            // Re-applies the stored pause through the setter when the object is enabled again,
            // since a playOnAwake source may start playing on enable.
            if (_audio != null && Pause)
            {
                Pause = true;
            }
        }

        public void OnDestroy()
        {
            if (_audio != null && Share.AudioEngine != null)
            {
                Share.AudioEngine.RemoveEffectWatch(_audio);
            }

        }

        private static AudioLinks GetAudioLinks()
        {
            if (Share.PrefabLinks != null)
            {
                return Share.PrefabLinks.AudioLinks;
            }
            return null;
        }
    }
}
