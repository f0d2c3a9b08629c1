namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Устанавливает цвет чёткого чёрного на картах освещения и тени. Активен, когда это нужно.
	/// </summary>
	[AddComponentMenu("Shader Parameters/LightMap Coloring (from grayscale)")]
	public class LightmapColoring : SetShaderBlackWhitePointBase
	{
		/// <summary>
		/// LM coloring.
		/// </summary>
		public LightmapColoring()
			: base("_LM_ColorBlack", "_LM_ColorWhite")
		{}
	}
}
