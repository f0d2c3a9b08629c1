/*
 * A scene built around one UI layer of type TLayer, instantiated and registered at construction.
 * The layer handles the back button and answers the warnings query, and the scene never creates an
 * input state of its own from touches.
 */
using UnityEngine;

namespace Unity.GameEngine
{
	public class LayeredScene<TLayer> : SceneBase where TLayer : UiLayerBase
	{
		public readonly TLayer Layer;

		public LayeredScene(UiLayerManager manager, string name, BackingSceneMode backing = BackingSceneMode.Transparent, LayerUiMode mode = LayerUiMode.Base) : base(name, backing)
		{
			Layer = InstantiateLayer<TLayer>(manager, mode);
		}

		protected override void Init()
		{
			
		}

		protected override IInputState CreateInputState(System.Collections.Generic.IList<Touch> touches)
		{
			return null;
		}

		protected override void BackButtonPressed()
		{
			Layer.OnBackButtonPressed();
		}

		public override bool NoWarnings(bool red)
		{
			return Layer.NoWarnings(red);
		}
	}
}
