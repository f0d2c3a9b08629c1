/*
 * Plays a click sound on left mouse clicks for the Selectable on the same object, or the
 * disabled-button sound when that control cannot be used. Manual(true) turns off the automatic
 * click handling so callers can call Play themselves.
 */
using Unity.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Audio {
    public class AudioUiOnClick : MonoBehaviour, IPointerClickHandler, IAudioButton {
        public AudioSounds Type;

        private bool _manual;
        
        public void Start() {
        }

        public void Play(Selectable but){
            if (but == null) {
                return;
            }

            // A control counts as usable only when it is both interactable and enabled.
            Play(but, but.interactable && but.enabled);
        }

        public void Play(Selectable but, bool enabled){
            if (but == null) {
                return;
            }

            if (enabled) {
                Type.PlaySingle(true);
            } else {
                AudioSounds.DisabledButtonClick.PlaySingle(true);
            }
        }

        public void Manual(bool manual) {
            _manual = manual;
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (!_manual && eventData.button == PointerEventData.InputButton.Left) {
                // With no Selectable on the object, Play returns without a sound.
                Play(GetComponent<Selectable>());
            }
        }
    }
}
