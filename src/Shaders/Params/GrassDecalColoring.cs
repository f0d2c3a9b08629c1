namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Устанавливает цвет декалей травы.
	/// </summary>
	[AddComponentMenu("Shader Parameters/Grass Decal Coloring")]
	public class GrassDecalColoring : SetShaderBlackWhitePointBase
	{
		/// <summary>
		/// Grass decal coloring.
		/// </summary>
		public GrassDecalColoring ()
			: base("_GrassDecal_RemapBlackTo", "_GrassDecal_RemapWhiteTo")
		{}
	}
}
