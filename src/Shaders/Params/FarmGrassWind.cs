namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Параметры трепетания травы на ферме.
	/// </summary>
	[AddComponentMenu("Shader Parameters/Farm Grass Wind")]
	public class FarmGrassWind : GlobalParamSetterBase
	{
		/// <summary>
		/// Текстура шума.
		/// </summary>
		public Texture	NoiseTexture;
		/// <summary>
		/// Цвет трепетания.
		/// </summary>
		public Color	WindColor = new Color(1f, 1f, 1f, 1f);
		/// <summary>
		/// Скролл шумовой текстуры.
		/// </summary>
		public Scroller	NoiseScroll = new Scroller { SpeedScale = 0.1f };
		/// <summary>
		/// Интенсивность трепетания.
		/// </summary>
		[Range(0f, 1f)]
		public float WindIntensity = 1f;

		/// <summary>
		/// Параметры трепетания травы.
		/// </summary>
		public FarmGrassWind()
		{
			// Read only in Awake and OnEnable, so runtime edits to texture, intensity or colour
			// reach the shaders on the next enable.
			ParamsAwake = new GlobalParam[] {
				GlobalParam.New("_gGrassWindNoise", () => NoiseTexture),
				GlobalParam.New("_gGrassWind_intensity", () => WindIntensity),
				GlobalParam.New("_gGrassWind_color", () => WindColor)
			};
			// Evaluated every Update: each call advances NoiseScroll by one frame's deltaTime and
			// returns its tiling and offset.
			ParamsUpdate = new GlobalParam[] {
				GlobalParam.NewVector4("_gGrassWindNoise_ST", () => NoiseScroll.Scroll())
			};
		}
	}
}
