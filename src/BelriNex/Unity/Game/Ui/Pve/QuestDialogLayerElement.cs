/*
 * Drives an NPC dialog element: Show fills the text and shows the element with its speech bubble
 * hidden, OnEndAnimation reveals the bubble and plays its sound, and Hide resets everything for
 * the next use. The _end flag records whether the bubble was already revealed since the last Hide.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
    using TMPro;
    using UnityEngine;

    using BelriNex.Unity.Game.Audio;

    public class QuestDialogLayerElement : MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public TextMeshProUGUI Continue;
        public GameObject Bubble;
        public RectTransform NpcImage;
        public AudioSounds NpcSound = AudioSounds.QuestNpcGirlAppearance;

        private CanvasGroup _bubbleCanvasGroup;
        /// <summary>
        /// Off-screen anchored position that Hide moves the NPC image back to.
        /// </summary>
        private readonly Vector2 _invisiblePosition = new Vector2(-1300, 0);
        private bool _end;

        public void Show(string text)
        {
            if (_bubbleCanvasGroup == null)
            {
                _bubbleCanvasGroup = Bubble.GetComponent<CanvasGroup>();
            }

            _bubbleCanvasGroup.alpha = 0;
            Bubble.SetActive(false);
            Text.text = text;
            // If the bubble was already revealed before this call, it is revealed again at once
            // rather than staying hidden.
            if (_end)
            {
                OnEndAnimation();
            }

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            Bubble.SetActive(false);
            gameObject.SetActive(false);
            NpcImage.anchoredPosition = _invisiblePosition;
            _end = false;
        }

        public void OnStartAnimation()
        {
            NpcSound.Play();
        }

        public void OnEndAnimation()
        {
            _end = true;
            Bubble.SetActive(true);
            AudioSounds.QuestNpcDialogBubble.Play();
        }
    }
}
