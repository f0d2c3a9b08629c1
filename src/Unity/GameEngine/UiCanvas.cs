/*
 * Exposes four rect transforms of a canvas, one per layer level from background to topmost.
 */
using UnityEngine;

namespace Unity.GameEngine
{
	public class UiCanvas : MonoBehaviour
	{
		public RectTransform BackgroundLayer;
		public RectTransform BaseUiLayer;
		public RectTransform PopupLayer;
		public RectTransform TopmostLayer;
	}
}
