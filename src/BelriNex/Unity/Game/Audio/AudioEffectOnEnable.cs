/*
 * Plays a sound each time its GameObject is enabled, after waiting for the end of the frame, and
 * stops an engine sound on disable. If a UI sound type or a known engine sound is configured, it
 * plays through those sound systems. Otherwise Start builds a 3D AudioSource on the object, and
 * PlaySound plays the direct clip Snd through Share.AudioEngine. The engine path keeps the source
 * id returned by Play so StopSound can stop that exact sound.
 */
using System.Collections;
using JetBrains.Annotations;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Audio {
    public class AudioEffectOnEnable : MonoBehaviour {
        public EffectSize Size;
        public AudioClip Snd;
        [Range(0, 1)] public float Volume = 1f;
        public SoundCollection CollectionType;
        /// <summary>
        /// The attribute strings name the IsUi and IsEngine properties declared below.
        /// </summary>
        [HidableField("IsUi", false)] public AudioSounds SoundType = AudioSounds.None;
        [HidableField("IsEngine", false)] public EngineSound EngineSound;

        /// <summary>
        /// Id returned by EngineSound.Play and needed by StopSound, holding only the most recent
        /// play.
        /// </summary>
        private int _engineSourceId;

        protected AudioSource Audio;
        protected float MaxDistance;

        public bool IsUi { get { return this.CollectionType == SoundCollection.Ui; } }
        public bool IsEngine { get { return this.CollectionType == SoundCollection.Engine; } }
        
        /// <summary>
        /// True only when the chosen collection has a concrete sound: a UI type other than None, or
        /// an engine sound other than Unknown.
        /// </summary>
        private bool Ready {
            get {
                switch (CollectionType) {
                    case SoundCollection.Ui:
                        return SoundType != AudioSounds.None;
                    case SoundCollection.Engine:
                        return EngineSound != EngineSound.Unknown;
                    default:
                        return false;
                }
            }
        }
        
        public enum SoundCollection { Ui, Engine }
        public enum EffectSize { Small, Medium, Big }

        public virtual void PlaySound(){
            if (Ready) {
                switch (CollectionType) {
                    case SoundCollection.Ui:
                        SoundType.PlayEffect(false);
                        break;
                    case SoundCollection.Engine:
                        _engineSourceId = EngineSound.Play();
                        break;
                    default:
                        Debug.LogWarningFormat("[AudioEffectOnEnable] Unexpected collection type: {0}", CollectionType);
                        break;
                }
            } else {
                // The fallback needs both the AudioSource from Start and the shared audio engine,
                // and without either nothing plays.
                if (Audio != null && Share.AudioEngine != null) {
                    Debug.LogWarningFormat("[AudioEffectOnEnable] Using direct link of audio clip at {0}", gameObject.FullName());
                    Share.AudioEngine.PlayEffect(Audio, Snd, false, Volume);
                }
            }
        }

        public void StopSound() {
	        if (Ready && CollectionType == SoundCollection.Engine) {
		        EngineSound.Stop(_engineSourceId);
	        }
        }

        public void Start(){
            // Configured sounds need no local AudioSource, so one is created only for the
            // direct-clip fallback.
            if (Ready) return;
            // With no clip either, Audio stays null, which leaves PlaySound silent.
            if (Snd == null) {
                Debug.LogWarning("Undefined AudioEffectOnEnable at " + gameObject.FullName(), gameObject);
                return;
            }

            Audio = gameObject.AddComponent<AudioSource>();
            Audio.spatialBlend = 1f;
            Audio.dopplerLevel = 0f;
            Audio.rolloffMode = AudioRolloffMode.Linear;

            var link = GetAudioLinks();
            if (link != null) {
                // Max distance follows Size: Big and Medium use their own link values, and
                // anything else uses the small one.
                MaxDistance = Size == EffectSize.Big ? link.BigEffectMaxDistance :
                    Size == EffectSize.Medium ? link.MediumEffectMaxDistance : link.SmallEffectMaxDistance;

                Audio.minDistance = link.MinDistance;
            } else {
                // Without prefab links, the source falls back to a linear rolloff from 10 to 22
                // units.
                Audio.minDistance = 10f;
                MaxDistance = 22f;
            }

            Audio.maxDistance = MaxDistance;
        }
        
        public void OnEnable(){
            StartCoroutine(DelayedPlaySound());
        }

        public void OnDisable(){
            StopSound();
        }

        [UsedImplicitly]
        private IEnumerator DelayedPlaySound(){
            yield return new WaitForEndOfFrame();
            // Skips playing if the object was deactivated by the time the frame ended.
            if (gameObject.activeSelf){
                PlaySound();
            }
        }

        private static AudioLinks GetAudioLinks() {
            return Share.PrefabLinks == null ? null : Share.PrefabLinks.AudioLinks;
        }
    }
}
