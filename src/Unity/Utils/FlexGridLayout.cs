using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
	/// <summary>
	/// Lays its active children out in Lines rows, filled column by column. Cells share the height
	/// left by the padding, their width is Ratio times that, and the own width grows to hold every
	/// column, so a horizontal scroll view can move it.
	/// </summary>
	public class FlexGridLayout : LayoutGroup
	{
		public int Lines = 1;
		public float Ratio = 1f;
		public Vector2 Spacing;

		protected virtual void LateUpdate()
		{
			var rectTransform = transform as RectTransform;
			if (rectTransform == null || Lines <= 0)
				return;

			var cellHeight = (rectTransform.rect.height - padding.top - padding.bottom - Spacing.y * (Lines - 1)) / Lines;
			var cellWidth = cellHeight * Ratio;
			var index = 0;
			for (var i = 0; i < rectTransform.childCount; i++)
			{
				var child = rectTransform.GetChild(i) as RectTransform;
				if (child == null || !child.gameObject.activeSelf)
					continue;
				var column = index / Lines;
				var row = index % Lines;
				child.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, padding.left + column * (cellWidth + Spacing.x), cellWidth);
				child.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, padding.top + row * (cellHeight + Spacing.y), cellHeight);
				index++;
			}

			var columns = (index + Lines - 1) / Lines;
			var width = padding.left + padding.right + columns * cellWidth + Mathf.Max(0, columns - 1) * Spacing.x;
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
		}
	}
}
