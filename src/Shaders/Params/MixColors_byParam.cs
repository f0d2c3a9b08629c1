namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Смешивает 2 цвета в заданной пропорции (это не alpha-blending).
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("Shader Parameters/Mix Colors (by Parameter)")]
	public class MixColors_byParam : MonoBehaviour
	{
		/// <summary>
		/// Основной, подложка.
		/// </summary>
		public Color	SourceColor = new Color(1f, 1f, 1f, 1f);

		/// <summary>
		/// Выбранный для смешивания.
		/// </summary>
		public Color	MixedColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);

		/// <summary>
		/// Доля смешиваемого цвета.
		/// </summary>
		[Range(0f,1f)]
		public float	Mix = 0.5f;

		/// <summary>
		/// Результирующий цвет.
		/// </summary>
		[Space(20)]
		public Color	ResultingColor = new Color(0f, 0f, 0f, 0f);


		/// <summary>
		/// Mix colours by parameter.
		/// </summary>
		public MixColors_byParam ()
		{}

		/// <summary>
		/// Просчёт цвета.
		/// </summary>
		public void CalcMerge()
		{
			// Alpha is mixed too: white and (0.5, 0.5, 0.5, 0.5) at Mix 0.5 give (0.75, 0.75,
			// 0.75, 0.75). Color.Lerp clamps Mix to 0..1.
			ResultingColor = Color.Lerp(SourceColor, MixedColor, Mix);
		}
	}
}
