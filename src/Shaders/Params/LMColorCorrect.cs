namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Параметры преобразования карты освещения: абсолютная тень заменяется этим цветом, степени компонент цвета меняются...
	/// Только установка таких параметров имеет смысл, значит деактивируется, когда нечего устанавливать.
	/// </summary>
	[AddComponentMenu("Shader Parameters/LM Color-Correct")]
	[ExecuteInEditMode]
	public class LMColorCorrect : MonoBehaviour
	{
		/// <summary>
		/// Тень станет этого цвета (вместо абсолютно чёрного).
		/// </summary>
		[Tooltip("Тень станет этого цвета (вместо абсолютно чёрного)")]
		public Color blackColor = new Color(0f, 0f, 0f, 1f);

		/// <summary>
		/// Степень цвета (по всем трём).
		/// </summary>
		public float gamma = 1f;


		/// <summary>
		/// R степень цвета.
		/// </summary>
		public float gammaR = 1f;

		/// <summary>
		/// G степень цвета.
		/// </summary>
		public float gammaG = 1f;

		/// <summary>
		/// B степень цвета.
		/// </summary>
		public float gammaB = 1f;

		/// <summary>
		/// LM color correct.
		/// </summary>
		public LMColorCorrect()
		{}

		/// <summary>
		/// Проверяет корректность параметров - при ошибке руками чинит.
		/// </summary>
		public void ValidateValues()
		{
			// Only negatives are clamped; zero passes, and then 1f / 0f gives an exponent of
			// positive infinity.
			if (gamma < 0f)
				gamma = 0f;

			if (gammaR < 0f)
				gammaR = 0f;

			if (gammaG < 0f)
				gammaG = 0f;

			if (gammaB < 0f)
				gammaB = 0f;
		}

		/// <summary>
		/// Ставит параметры шейдера.
		/// </summary>
		public void SetValues()
		{
			// Clamps the serialized fields themselves before they are used as divisors.
			ValidateValues();

			Shader.EnableKeyword("WELVALIO_SHDMODE_LIGHTMAP_CC");
			Shader.SetGlobalColor("_LM_CC_ColorLift", blackColor);
			// Inverse of the combined gamma: gamma 2 with gammaR 1 gives 0.5; gamma 1 with gammaR
			// 0.5 gives 2.
			Shader.SetGlobalFloat("_LM_CC_ColorPowX", 1f / (gamma * gammaR));
			Shader.SetGlobalFloat("_LM_CC_ColorPowY", 1f / (gamma * gammaG));
			Shader.SetGlobalFloat("_LM_CC_ColorPowZ", 1f / (gamma * gammaB));
		}

		/// <summary>
		/// Стирает параметры шейдера.
		/// </summary>
		public static void UnsetValues()
		{
			// Only the keyword is turned off; the colour and exponents stay set globally.
			Shader.DisableKeyword("WELVALIO_SHDMODE_LIGHTMAP_CC");
		}

		void Start()
		{
			SetValues();
		}

		void OnEnable()
		{
			SetValues();
		}

		void Update()
		{
		}

		void OnDisable()
		{
			UnsetValues();
		}

		void OnDestroy()
		{
			UnsetValues();
		}
	}
}
