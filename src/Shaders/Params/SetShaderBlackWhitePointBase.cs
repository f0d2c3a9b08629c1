namespace Shaders.Params
{
	using UnityEngine;
	using WELVALIO.Extensions;

	/// <summary>
	/// Устанавливает параметры чёрной и белой точки для шейдеров.
	/// </summary>
	public abstract class SetShaderBlackWhitePointBase : GlobalParamSetterBase
	{
		/// <summary>
		/// Название целевой переменной чёрной точки.
		/// </summary>
		[System.NonSerialized]
		protected string DarkProp;

		/// <summary>
		/// Название целевой переменной белой точки.
		/// </summary>
		[System.NonSerialized]
		protected string BrightProp;

		/// <summary>
		/// Целевой цвет.
		/// Прогонится через степень интенсивности, так что неплохо, чтобы была интенсивность.
		/// </summary>
		public Color TintDarkTo = new Color(0f, 0f, 0f, 0f);

		/// <summary>
		/// Целевой цвет.
		/// Прогонится через степень интенсивности, так что неплохо, чтобы была интенсивность.
		/// </summary>
		public Color TintBrightTo = new Color(1f, 1f, 1f, 1f);

		/// <summary>
		/// The scale intensity of color.
		/// </summary>
		public float ScaleIntensity = 1f;

		/// <summary>
		/// Параметры шейдера мира.
		/// </summary>
		protected SetShaderBlackWhitePointBase()
		{
			_setParams();
		}

		/// <summary>
		/// Параметры шейдера мира.
		/// </summary>
		/// <param name="darkProp">Название переменной чёрной точки.</param>
		/// <param name="brightProp">Название переменной белой точки.</param>
		protected SetShaderBlackWhitePointBase(string darkProp, string brightProp)
		{
			// The names must be stored before _setParams, which passes them to the GlobalParam
			// constructors.
			DarkProp = darkProp;
			BrightProp = brightProp;

			_setParams();
		}

		void _setParams()
		{
			// The lambdas read the fields when SetAuto runs, so inspector edits apply on the next
			// SetValues; both colours pass through ScaledRGB with the same ScaleIntensity.
			ParamsAwake = new GlobalParam[]
			{
				GlobalParam.New(DarkProp, () => TintDarkTo.ScaledRGB(ScaleIntensity)),
				GlobalParam.New(BrightProp, () => TintBrightTo.ScaledRGB(ScaleIntensity))
			};
		}
	}
}
