using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.GameEngine
{
	/// <summary>
	/// Makes UI layers from their prefabs and puts them under the UiCanvas parent for their mode.
	/// </summary>
	public class UiLayerManager
	{
		/// <summary>
		/// The engine layer index that UI models are drawn in.
		/// </summary>
		public static int UiLayer;

		private readonly GetUiLayerPrefabByName _getPrefab;

		public UiLayerManager(UiEngine uiEngine, UiCanvas rootCanvas, GetUiLayerPrefabByName getUiLayerPrefabByName)
		{
			RootCanvas = rootCanvas;
			_getPrefab = getUiLayerPrefabByName;
		}

		public UiCanvas RootCanvas { get; private set; }

		/// <summary>
		/// Instantiates the prefab named after TLayer. Throws when there is no such prefab or it
		/// lacks the layer component.
		/// </summary>
		public TLayer InstantiateLayer<TLayer>(LayerUiMode mode = LayerUiMode.Base) where TLayer : UiLayerBase
		{
			var name = typeof(TLayer).Name;
			var prefab = _getPrefab(name);
			if(prefab == null)
				throw new InvalidOperationException("No UI layer prefab " + name);

			var obj = Object.Instantiate(prefab);
			obj.name = name;
			var layer = obj.GetComponent<TLayer>();
			if(layer == null)
			{
				Object.Destroy(obj);
				throw new InvalidOperationException("UI layer prefab " + name + " has no " + name + " component");
			}
			AddLayer(obj, mode);
			return layer;
		}

		public void AddLayer(GameObject layer, LayerUiMode mode)
		{
			layer.transform.SetParent(Parent(mode), false);
		}

		/// <summary>
		/// A layer with nothing in it, stretched over its parent, for icons placed from code.
		/// </summary>
		public GameObject CreateEmptyLayer(string name, LayerUiMode mode)
		{
			var obj = new GameObject(name);
			var rect = obj.AddComponent<RectTransform>();
			AddLayer(obj, mode);
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.offsetMin = Vector2.zero;
			rect.offsetMax = Vector2.zero;
			return obj;
		}

		private Transform Parent(LayerUiMode mode)
		{
			switch(mode)
			{
				case LayerUiMode.Background:
					return RootCanvas.BackgroundLayer;
				case LayerUiMode.Popup:
					return RootCanvas.PopupLayer;
				case LayerUiMode.Topmost:
					return RootCanvas.TopmostLayer;
				default:
					return RootCanvas.BaseUiLayer;
			}
		}
	}
}
