namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Tiling and offset of a texture, as a shader's "_ST" vector takes them.
	/// </summary>
	[System.Serializable]
	public class TextureTransform
	{
		public Vector2 Tiling;
		public Vector2 Offset;

		public TextureTransform(float tilingX, float tilingY, float offsetX, float offsetY)
		{
			Tiling = new Vector2(tilingX, tilingY);
			Offset = new Vector2(offsetX, offsetY);
		}

		public Vector4 TransformVector
		{
			get { return new Vector4(Tiling.x, Tiling.y, Offset.x, Offset.y); }
		}
	}
}
