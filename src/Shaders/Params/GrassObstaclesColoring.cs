namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Параметры отображения препятствий для травы.
	/// </summary>
	[AddComponentMenu("Shader Parameters/Grass Obstacles Coloring")]
	public class GrassObstaclesColoring : SetShaderBlackWhitePointBase
	{
		/// <summary>
		/// Grass obstacles coloring.
		/// </summary>
		public GrassObstaclesColoring()
			: base("_gGrassBlackPoint_Obstacles", "_gGrassWhitePoint_Obstacles")
		{ }
	}
}
