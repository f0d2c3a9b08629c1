namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// A texture with its "_ST" vector: tiling in x and y, offset in z and w.
	/// </summary>
	public struct TextureWithTransform
	{
		public Texture Texture;
		public Vector4 Transform;
	}
}
