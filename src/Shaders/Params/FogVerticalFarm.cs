namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Устанавливает параметры вертикального тумана, как на ферме.
	/// </summary>
	[AddComponentMenu("Shader Parameters/Vertical fog (Farm)")]
	public class FogVerticalFarm : GlobalParamSetterBase
	{
		/// <summary>
		/// Максимальная высота поднятия тумана.
		/// </summary>
		public float FogMaxHeight;

		/// <summary>
		/// Power.
		/// </summary>
		[Range(0f, 1f)]
		public float FogPower = 0.9f;

		/// <summary>
		/// Opacity.
		/// </summary>
		[Range(0f, 1f)]
		public float FogOpacity = 1f;

		/// <summary>
		/// Параметры вертикального тумана.
		/// </summary>
		public FogVerticalFarm()
		{
			// Set only in Awake and OnEnable with no per-frame list; OnDestroy resets all three
			// floats to 0.
			ParamsAwake = new GlobalParam[] {
				GlobalParam.New("_gVertFog_maxHeight", () => FogMaxHeight),
				GlobalParam.New("_gVertFog_power", () => FogPower),
				GlobalParam.New("_gVertFog_opacity", () => FogOpacity)
			};
		}
	}
}
