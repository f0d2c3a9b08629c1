/*
 * Debug keys read each frame: S toggles slow motion, P toggles pause, and H shows or hides the
 * first Canvas found along with the scenes' border grids. The first instance to run LateUpdate
 * claims a static slot, and any other instance does nothing. Keys are ignored while a text field
 * has focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;

namespace BelriNex.Unity.Game.Common{
	public class DebugHotkeys : MonoBehaviour {
		private static DebugHotkeys _main;

		private bool _slow, _pause;
		private Canvas _canvas;

		public static bool Ready
		{
			get { return _main != null; }
		}

		public void LateUpdate()
		{
			if (_main == null) {
				_main = this;
			} else if (_main != this) {
				return;
			}
			bool changed = false;
			if (Input.GetKeyDown(KeyCode.S) && !IsInputFieldFocused()) {
				_slow = !_slow;
				changed = true;
			}
			if (Input.GetKeyDown(KeyCode.P) && !IsInputFieldFocused()) {
				_pause = !_pause;
				changed = true;
			}
			if (changed) {
				// Pause takes priority over slow, so unpausing goes back to 0.1 if slow is still
				// on.
				Time.timeScale = (_pause ? 0f : (_slow ? 0.1f : 1f));
				Debug.Log ("Set timeScale: " + (_pause ? "PAUSE" : (_slow ? "SLOW" : "NORMAL")));
			}
			if (Input.GetKeyDown(KeyCode.H) && !IsInputFieldFocused()) {
				SwitchUi();
			}
		}

		private void SwitchUi()
		{
			if (_canvas == null) {
				_canvas = GameObject.FindObjectOfType<Canvas> ();
			}
			if (_canvas == null) {
				Debug.LogWarning ("[H]ide interface, but Canvas not found");
				return;
			}
			bool vis = !_canvas.gameObject.activeSelf;
			Debug.Log ("Set UI: " + (vis ? "visible" : "hide"));
			_canvas.gameObject.SetActive(vis);
			// Border grids follow the canvas, so hiding the interface hides them too.
			if (Share.PrimaryScenes != null && Share.PrimaryScenes.HomeSceneMade())
			{
				Share.PrimaryScenes.HomeScene.BorderGridVisible = vis;
			}

			if(Share.Scenes != null && Share.Scenes.TopScene is SeeUserScene)
				((SeeUserScene)(Share.Scenes.TopScene)).BorderGridVisible = vis;

			if(Share.Scenes != null && Share.Scenes.TopScene is BattleScene)
				((BattleScene)(Share.Scenes.TopScene)).BorderGridVisible = vis;
		}

		/// <summary>
		/// Frees the slot so another instance can claim it.
		/// </summary>
		public void OnDisable() {
			if (_main == this) {
				_main = null;
			}
		}

		/// <summary>
		/// Checks both the legacy InputField and the TextMeshPro input field on the selected
		/// object.
		/// </summary>
		public static bool IsInputFieldFocused() {
			var gameobject = EventSystem.current.currentSelectedGameObject;
			if (gameobject == null)
				return false;
			var inputField = gameobject.GetComponent<InputField> ();
			if (inputField != null) {
				return inputField.isFocused;
			} else {
				var tmpInput = gameobject.GetComponent<TMPro.TMP_InputField> ();
				return tmpInput != null && tmpInput.isFocused;
			}
		}
	}
}
