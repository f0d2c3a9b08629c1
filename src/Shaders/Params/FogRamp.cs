namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Устанавливает параметры тумана для световой карты.
	/// </summary>
	[AddComponentMenu("Shader Parameters/Fog Ramp")]
	[ExecuteInEditMode]
	public class FogRamp : MonoBehaviour
	{
		/// <summary>
		/// Цвет тумана для горизонтальных объектов.
		/// </summary>
		public Color HorizonColor = new Color(0.5f, 0.5f, 0.5f, 1f);

		/// <summary>
		/// Уровень горизонта (в мировых координатах, по оси Y).
		/// Верхний конец ramp'а: на этой высоте туман получает цвет из переменной HorizonColor.
		/// </summary>
		[Tooltip("The highest end of the ramp: the height at which fog has horizon color.")]
		public float HorizonLevel = 1f;

		/// <summary>
		/// Нижний конец ramp'а: точка, где стандартный цвет тумана ПОЛНОСТЬЮ обычный.
		/// </summary>
		[Tooltip("The lowest end of the ramp: the height at which fog has it's usual color.")]
		public float CommonFogLevel = -1f;

		/// <summary>
		/// Ставит параметры тумана.
		/// </summary>
		public void SetFogValues()
		{
			// The keyword is global, so any FogRamp's OnDisable turns the ramp off for every
			// shader, even while another FogRamp stays enabled.
			Shader.EnableKeyword("WELVALIO_SHDMODE_FOGRAMP_VERT");
			Shader.SetGlobalColor("_HorizonColor", HorizonColor);
			Shader.SetGlobalFloat("_FogRamp_Horizon", HorizonLevel);
			Shader.SetGlobalFloat("_FogRamp_SrcFog", CommonFogLevel);
		}

		/// <summary>
		/// Снимает параметры тумана.
		/// </summary>
		public static void UnsetFogValues()
		{
			// Only the keyword is dropped; the colour and both levels stay set globally and apply
			// again once the keyword is re-enabled.
			Shader.DisableKeyword("WELVALIO_SHDMODE_FOGRAMP_VERT");
		}


		/// <summary>
		/// Start instance.
		/// </summary>
		void Start()
		{
			SetFogValues();
		}

		/// <summary>
		/// Called on enable.
		/// </summary>
		void OnEnable()
		{
			// OnEnable runs before Start, so on first activation the values are pushed twice.
			SetFogValues();
		}

		/// <summary>
		/// Called on disable.
		/// </summary>
		void OnDisable()
		{
			UnsetFogValues();
		}

		/// <summary>
		/// Called on destroy.
		/// </summary>
		void OnDestroy()
		{
			UnsetFogValues();
		}
	}
}
