/*
 * Wraps a window's header bar: on first use it finds the title text and the back and close buttons
 * by child name, then lets callers set the title and callbacks with chained calls. Each button is
 * shown only while a callback is assigned. The public OnClose and OnBack handlers forward to those
 * callbacks.
 */
using System;
using System.Runtime.CompilerServices;
using BelriNex.Unity.Game.Audio;
using TMPro;
using UnityEngine;
using Unity.Utils;
using UnityEngine.UI;
using BelriNex.Unity.Game;


namespace BelriNex.Unity.Game.Ui
{
	public class WindowHeader : MonoBehaviour
	{
		public String Text;

		private TextMeshProUGUI _text;
		private Button _backButton;
		private Button _closeButton;

		private System.Action _backAction;
		private System.Action _closeAction;

		private GameObject _title;

		public GameObject Title
		{
			get
			{
				if (_title == null)
				{
					FindComponents();
				}
				return _title;
			}
		}

		/// <summary>
		/// The searches run once: after Text is found, _text is non-null and later calls return at
		/// once. The back and close buttons may be missing, but a child named Text must exist.
		/// </summary>
		private void FindComponents()
		{
			if (_text == null)
			{
				_text = Utils.FindRecursive(gameObject, "Text").GetComponent<TextMeshProUGUI>();

				GameObject obj = Utils.FindRecursive(gameObject, "BackButton");
				if (obj != null)
				{
					_backButton = obj.GetComponent<Button>();
				}

				obj = Utils.FindRecursive(gameObject, "CloseButton");
				if (obj != null)
				{
					_closeButton = obj.GetComponent<Button>();
				}

				_title = Utils.FindRecursive(gameObject, "Title");
			}
		}

		public WindowHeader SetText(String text)
		{
			FindComponents();
			_text.text = text;
			return this;
		}

		public WindowHeader SetClose(System.Action action)
		{
			FindComponents();
			_closeAction = action;
			if (_closeButton != null)
			{
				_closeButton.gameObject.SetActive(action != null);
			}
			return this;
		}

		public WindowHeader SetBack(System.Action action)
		{
			FindComponents();
			_backAction = action;
			if (_backButton != null)
			{
				_backButton.gameObject.SetActive(action != null);
			}
			return this;
		}

		public void OnClose()
		{
			// The click sound plays even when no close callback is set; OnBack plays no sound.
			AudioSoundExt.PlaySingle(AudioSounds.CloseButtonClick, true);
			if (_closeAction != null)
			{
				_closeAction();
			}
		}

		public void OnBack()
		{
			if (_backAction != null)
			{
				_backAction();
			}
		}
	}
}
