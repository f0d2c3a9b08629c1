/*
 * AudioEngine adds this MonoBehaviour to the listener's object to run linear volume fades each
 * frame and to download music clips in coroutines. AddFade registers one fade per source, Update
 * advances it until it ends or the source is destroyed, and DownloadMusic streams a clip and hands
 * it to a callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Sounds
{
    public class SoundFade : MonoBehaviour
    {
        private struct Fading
        {
            public AudioSource Source;
            public float FromVolume;
            public float ToVolume;
            public float StartTime;
            public float Duration;
        }

        private readonly List<Fading> _fadings = new List<Fading>();

        public void AddFade(AudioSource audioSource, float toVolume, float duration)
        {
            // A new fade replaces any earlier one for the source and starts from its current
            // volume.
            _fadings.RemoveAll(f => f.Source == audioSource);
            _fadings.Add(new Fading
            {
                Source = audioSource,
                StartTime = Time.time,
                Duration = duration,
                FromVolume = audioSource.volume,
                ToVolume = toVolume,
            });
        }

        public void StopDownloadMusic()
        {
            // Stops all coroutines on this component, so pending downloads never call back.
            this.StopAllCoroutines();
        }

        public void DownloadMusic(string url, System.Action<AudioClip> onReady)
        {
            StartCoroutine(DoDownloadMusic(url, onReady));
        }

        public void Update()
        {
            var i = _fadings.Count;
            var timeStamp = Time.time;
            // Walks backwards so finished fades are removed in place.
            while (i-- > 0)
            {
                var fade = _fadings[i];
                // A 2-second fade from 1 to 0 checked 0.5 s in gives k = 0.25 and volume 0.75; at
                // k >= 1 the target is set exactly and the fade removed.
                var k = (timeStamp - fade.StartTime) / fade.Duration;
                if (k >= 1f || fade.Source == null)
                {
                    if (fade.Source != null)
                    {
                        fade.Source.volume = fade.ToVolume;
                    }

                    _fadings.RemoveAt(i);
                    continue;
                }

                fade.Source.volume = Mathf.Lerp(fade.FromVolume, fade.ToVolume, k);
            }
        }

        private IEnumerator DoDownloadMusic(string url, System.Action<AudioClip> onReady)
        {
            var urlPath = new WWW(url);
            yield return null;
            var clip = urlPath.GetAudioClip(false, true);
            yield return null;
            while (clip != null && clip.loadState == AudioDataLoadState.Loading)
            {
                yield return null;
            }

            // On an error the callback is skipped and the source keeps its current clip.
            if (!string.IsNullOrEmpty(urlPath.error))
            {
                Debug.LogWarningFormat("Error on music download, url {0}, error {1}", url, urlPath.error);
                yield break;
            }

            if (onReady != null)
            {
                onReady(clip);
            }
        }
    }
}
