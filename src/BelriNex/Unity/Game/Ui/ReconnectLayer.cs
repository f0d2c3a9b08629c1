/*
 * A reconnect message layer: ShowText sets the message and optionally an action button, whose
 * clicks run the callback stored by Init.
 */
namespace BelriNex.Unity.Game.Ui
{
    using System;

    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    using BelriNex.Unity.Game.Ui.Home;

    public class ReconnectLayer : UiLayerWithFrame
    {
        public TextMeshProUGUI MessageText;
        public TextMeshProUGUI ActionText;
        public Button ActionButton;

        private Action _onAction;

        internal void Init(Action onAction)
        {
            _onAction = onAction;
        }

        /// <summary>
        /// Does nothing when Init has not supplied a callback.
        /// </summary>
        public void OnAction()
        {
            if (_onAction != null)
            {
                _onAction();
            }
        }

        /// <summary>
        /// Overrides the base activation handler with nothing.
        /// </summary>
        public override void OnSceneActivated()
        {
        }

        internal void ShowText(string text, string buttonText = null)
        {
            Debug.Log("ShowText " + text);
            MessageText.text = text;
            // A null or empty button label hides the button entirely; otherwise the label is set
            // and the button shown.
            if (string.IsNullOrEmpty(buttonText))
            {
                ActionButton.gameObject.SetActive(false);
            }
            else
            {
                ActionText.text = buttonText;
                ActionButton.gameObject.SetActive(true);
            }
        }
    }
}
