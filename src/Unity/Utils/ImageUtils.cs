using UnityEngine;
using UnityEngine.UI;

namespace Unity.Utils
{
	public static class ImageUtils
	{
		/// <summary>
		/// Fits the image's rect to its sprite's proportions, keeping the height, so a newly set
		/// sprite is not stretched.
		/// </summary>
		public static void PlaceSpriteBorders(this Image image)
		{
			var sprite = image.sprite;
			if(sprite == null || sprite.rect.height <= 0)
				return;
			var rect = image.rectTransform;
			var height = rect.GetHeight();
			rect.SetSize(new Vector2(height * sprite.rect.width / sprite.rect.height, height));
		}
	}
}
