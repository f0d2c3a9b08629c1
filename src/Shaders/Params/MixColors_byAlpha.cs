namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Smears one color layer's alpha over another.
	/// </summary>
	[AddComponentMenu("Shader Parameters/Mix Colors (by Alpha)")]
	[ExecuteInEditMode]
	public class MixColors_byAlpha : MonoBehaviour
	{
		/// <summary>
		/// Цвет-подложка.
		/// </summary>
		public Color	SourceColor = new Color(1f, 1f, 1f, 1f);

		/// <summary>
		/// Прозрачный цвет поверх подложки.
		/// </summary>
		public Color	MixedColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);


		/// <summary>
		/// Результирующий цвет.
		/// </summary>
		[Space(20)]
		public Color	ResultingColor = new Color(0f, 0f, 0f, 0f);


		/// <summary>
		/// Mix colours by alpha.
		/// </summary>
		public MixColors_byAlpha ()
		{}

		/// <summary>
		/// Просчёт цвета.
		/// </summary>
		public void CalcMerge()
		{
			// Example: a white source and mixed (0.5, 0.5, 0.5, 0.5) give RGB 0.75; Color.Lerp
			// clamps the alpha used as t to 0..1.
			ResultingColor = Color.Lerp(SourceColor, MixedColor, MixedColor.a);
			// The result keeps the source's opacity, not the lerped alpha.
			ResultingColor.a = SourceColor.a;
		}
	}
}
