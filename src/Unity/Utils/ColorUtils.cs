using UnityEngine;

namespace Unity.Utils
{
	public static class ColorUtils
	{
		/// <summary>
		/// A colour from 0xRRGGBBAA, e.g. 0xff0000ff is opaque red.
		/// </summary>
		public static Color Color(uint rgba)
		{
			return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
		}

		public static Color ChangeAlpha(this Color color, float alpha)
		{
			color.a = alpha;
			return color;
		}
	}
}
