/*
 * Runs a transparent-backed scene named "Settings" that holds one SettingsLayer, passes each
 * Update to it, and returns no input state.
 */
using System.Collections.Generic;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.Home {
	public class SettingsScene : SceneBase {
		private readonly SettingsLayer _layer;

		public SettingsScene(): base("Settings", BackingSceneMode.Transparent) {
			_layer = this.InstantiateLayer<SettingsLayer>(Share.UiLayerManager, LayerUiMode.Base);
		}

		public override void Update() {
			_layer.Update();
		}

		protected override void Init() {
		}

		protected override IInputState CreateInputState(IList<Touch> touches) {
			return null;
		}
	}
}
