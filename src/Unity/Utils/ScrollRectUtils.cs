using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
	public static class ScrollRectUtils
	{
		/// <summary>
		/// Scrolls so the item's centre comes to the middle of the view, as far as the content
		/// allows, on each axis where the content is larger than the view.
		/// </summary>
		public static void CenterToItem(this ScrollRect scroll, RectTransform item)
		{
			var content = scroll.content;
			if(content == null || item == null)
				return;
			var view = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
			var contentRect = content.rect;
			var viewRect = view.rect;
			var centre = content.InverseTransformPoint(item.TransformPoint(item.rect.center));

			var spareHeight = contentRect.height - viewRect.height;
			if(spareHeight > 0)
			{
				var fromTop = contentRect.yMax - centre.y;
				scroll.verticalNormalizedPosition = Mathf.Clamp01(1f - (fromTop - viewRect.height / 2) / spareHeight);
			}
			var spareWidth = contentRect.width - viewRect.width;
			if(spareWidth > 0)
			{
				var fromLeft = centre.x - contentRect.xMin;
				scroll.horizontalNormalizedPosition = Mathf.Clamp01((fromLeft - viewRect.width / 2) / spareWidth);
			}
		}
	}
}
