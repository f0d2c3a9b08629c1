/*
 * Extension methods that turn sound enums and battle effects into playback. Each one looks up an
 * AudioClipInfo in one of the collections on Share.PrefabLinks.AudioLinks and passes its clip and
 * volume to Share.AudioEngine. UI sounds go through PlayUi or PlayUiSingle. Effects, explosions
 * and engine loops go through PlayEffect. If the engine or the audio links are null, or the lookup
 * returns no clip info, the call does nothing, and the EngineSound Play returns -1. An engine
 * sound started with Play is stopped with Stop, using the same enum value and the id that Play
 * returned.
 */
using BelriNex.Unity.Game.Audio;
using UnityEngine;
using Unity.Sounds;
using AudioEngine = Unity.Sounds.AudioEngine;

namespace BelriNex.Unity.Game.Audio
{
    public static class AudioSoundExt
    {
        public static void Play(this AudioSounds sound)
        {
            if (Share.AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Ui.ClipInfo(sound);
                if (soundInfo != null)
                {
                    Share.AudioEngine.PlayUi(soundInfo.Clip, soundInfo.Volume);
                }
            }
        }

        public static void PlaySingle(this AudioSounds sound, bool weak = false)
        {
            if (Share.AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                // With weak set, nothing plays while the engine reports a single UI sound already
                // active; without it, PlayUiSingle is reached regardless.
                if ( weak && Share.AudioEngine.HasSingle())
                {
                    return;
                }
                AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Ui.ClipInfo(sound);
                if (soundInfo != null)
                {
                    Share.AudioEngine.PlayUiSingle(soundInfo.Clip, soundInfo.Volume);
                }
            }
        }

        public static void PlayEffect(this AudioSounds sound, bool important = false)
        {
            if (Share.AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Ui.ClipInfo(sound);
                if (soundInfo != null)
                {
                    Share.AudioEngine.PlayEffect(soundInfo.Clip, soundInfo.Volume, important);
                }
            }
        }

        public static void Play(this BattlePoolManager.Effect effect)
        {
            if (Share.AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Explosions.ExplosionClip(effect);
                if (soundInfo != null)
                {
                    // Unlike PlayEffect on AudioSounds, the importance flag here comes from the
                    // clip info itself rather than from the caller.
                    Share.AudioEngine.PlayEffect(soundInfo.Clip, soundInfo.Volume, soundInfo.Important);
                }
            }
        }

        public static int Play(this EngineSound sound)
        {
            if (Share.AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Engines.EngineSound(sound);
                if (soundInfo != null)
                {
                    // Returns the engine's source id so the caller can hand it to Stop later; -1
                    // means nothing was started.
                    return Share.AudioEngine.PlayEffect(soundInfo.Clip, soundInfo.Volume, false, true);
                }
            }
            return -1;
        }

        public static void Stop(this EngineSound sound, int sourceId)
        {
            if (Share.AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                AudioClipInfo soundInfo = Share.PrefabLinks.AudioLinks.Engines.EngineSound(sound);
                if (soundInfo != null)
                {
                    // The clip is looked up again because StopSoundEffect needs both the clip and
                    // the source id returned by Play.
                    Share.AudioEngine.StopSoundEffect(soundInfo.Clip, sourceId);
                }
            }
        }
    }
}
