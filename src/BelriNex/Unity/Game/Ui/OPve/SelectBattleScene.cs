/*
 * Scene that wraps one SelectBattleLayer, created and initialised in the constructor. Show pushes
 * the scene onto the scene stack, activation turns off the backgrounds, and the scene creates no
 * input state.
 */
using Unity.GameEngine;
using System.Collections.Generic;
using Unity.Localization;

namespace BelriNex.Unity.Game.Ui.OPve
{
	public class SelectBattleScene : SceneBase
	{
		readonly SelectBattleLayer _layer;

		public SelectBattleScene()
			: base("SelectBattle", BackingSceneMode.Default)
		{
			_layer = InstantiateLayer<SelectBattleLayer>(Share.UiLayerManager, LayerUiMode.Base);
			_layer.Init();
		}

		public void Show()
		{
			Share.Scenes.Push(this);
		}

		protected override void OnActivated()
		{
			base.OnActivated();
			Share.Graphics.DisableBackgrounds();
		}

		protected override void Init()
		{
			
		}

		protected override IInputState CreateInputState(IList<Touch> touches)
		{
			return null;
		}
	}
}
