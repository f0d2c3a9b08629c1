namespace Shaders.Params
{
	using UnityEngine;

	/// <summary>
	/// Обработка спроецированного объекта.
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("Shader Parameters/Projected Shadow")]
	public class ProjectedShadow : MonoBehaviour
	{
		/// <summary>
		/// Спроецированный объект.
		/// </summary>
		[Space(10)]
		public Texture ProjectedTexture;

		/// <summary>
		/// Максимальная высота, выше которой спроецированное не видно.
		/// </summary>
		[Header("Vertical mask")]
		public float VisibleHeight;

		/// <summary>
		/// Устанавливает все параметры.
		/// </summary>
		[Space(10)]
		[Button("SetParameters", "Set All Global Parameters")]
		public bool SetAllBtn;

		/// <summary>
		/// Отключает спроецированное освещение.
		/// </summary>
		[Button("DisableKeyword", "Disable Shadow")]
		public bool UnsetAllBtn;

		/// <summary>
		/// Если истинно: устанавливает параметры границ проекции.
		/// </summary>
		public bool SetBoundaries = true;

		/// <summary>
		/// Размер плоскости (в мировых осях): X min, Z min, X max, Z max.
		/// </summary>
		[Tooltip("Projection Boundaries: min X/Z, max X/Z")]
		public Vector4 ProjectionBoundaries = new Vector4(-10f, -10f, 10f, 10f);

		/// <summary>
		/// Высота, ниже которой спроецированная тень не видна.
		/// </summary>
		public float NoShadowHeight = -1f;

		/// <summary>
		/// Интенсивность спроецированных теней на объекте.
		/// </summary>
		[Space(10)]
		[Range(0f,1f)]
		public float ShadowsIntensity = 1f;

		/// <summary>
		/// Цвет в зонах чёткого чёрного (фульшадоу).
		/// </summary>
		[Space(10)]
		[Header ("LightMap Colorisation")]
		public Color BlackColor = Color.black;

		/// <summary>
		/// Цвет в белых зонах.
		/// </summary>
		public Color WhiteColor = Color.white;


		/// <summary>
		/// Projected shadow.
		/// </summary>
		public ProjectedShadow ()
		{}

		/// <summary>
		/// Ставит ключевое слово.
		/// </summary>
		public static void EnableKeyword()
		{
			Shader.EnableKeyword("WELVALIO_SHDMODE_SHADOWPROJ_VERT");
		}

		/// <summary>
		/// Снимает ключевое слово (отключает спроецированное).
		/// </summary>
		public static void DisableKeyword()
		{
			Shader.DisableKeyword("WELVALIO_SHDMODE_SHADOWPROJ_VERT");
		}

		/// <summary>
		/// Устанавливает текстуру.
		/// </summary>
		/// <param name="reEnableKW">If set to <c>true</c> re enable key word. Незачем, т.к. делается в конце.</param>
		public void SetTexture (bool reEnableKW = false)
		{
			// Unity object check: with no texture assigned, the previously set global texture
			// stays in place.
			if (! ProjectedTexture)
				return;

			Shader.SetGlobalTexture("_gShadowProjTex", ProjectedTexture);

			if (reEnableKW)
				EnableKeyword();
		}

		/// <summary>
		/// Устанавливает границы проекции.
		/// </summary>
		/// <param name="reEnableKW">If set to <c>true</c> re enable key word. Незачем, т.к. делается в конце.</param>
		public void SetProjectionBoundaries (bool reEnableKW = false)
		{
			// When off, whatever boundaries were set earlier stay global.
			if (! SetBoundaries)
				return;

			// Order is X min, Z min, X max, Z max; the default covers a 20 by 20 square centred on
			// the origin.
			Shader.SetGlobalVector("_gShadowProjBoundaries", ProjectionBoundaries);

			if (reEnableKW)
				EnableKeyword();
		}

		/// <summary>
		/// Устанавливает вертикальные параметры.
		/// </summary>
		/// <param name="reEnableKW">If set to <c>true</c> re enable key word. Незачем, т.к. делается в конце.</param>
		public void SetVerticalMask (bool reEnableKW = false)
		{
			// VisibleHeight is the upper limit and NoShadowHeight the lower one.
			Shader.SetGlobalFloat("_gShadowProjVisHeight", VisibleHeight);
			Shader.SetGlobalFloat("_gShadowProjUnvisHeight", NoShadowHeight);

			if (reEnableKW)
				EnableKeyword();
		}

		/// <summary>
		/// Устанавливает интенсивность теней.
		/// </summary>
		/// <param name="reEnableKW">If set to <c>true</c> re enable key word. Незачем, т.к. делается в конце.</param>
		public void SetIntensity (bool reEnableKW = false)
		{
			Shader.SetGlobalFloat("_gShadowProjIntensity", ShadowsIntensity);

			if (reEnableKW)
				EnableKeyword();
		}

		/// <summary>
		/// Устанавливает цвета, которые заменят чёрный и белый пиксели в текстуре.
		/// </summary>
		/// <param name="reEnableKW">If set to <c>true</c> re enable key word. Незачем, т.к. делается в конце.</param>
		public void SetColors (bool reEnableKW = false)
		{
			Shader.SetGlobalColor("_gShadowProj_defaultColorBlack", BlackColor);
			Shader.SetGlobalColor("_gShadowProj_defaultColorWhite", WhiteColor);

			if (reEnableKW)
				EnableKeyword();
		}

		/// <summary>
		/// Вызывается редактором.
		/// </summary>
		public void SetParameters()
		{
			// These steps run with the keyword untouched; only the last, SetColors(true), enables
			// it, so shaders switch on after everything else is written.
			SetTexture();
			SetProjectionBoundaries();
			SetVerticalMask();
			SetIntensity();
			SetColors(true);
		}

		/// <summary>
		/// Called by Unity to enable scripts.
		/// </summary>
		void Awake()
		{
			// Awake and then OnEnable both run on first activation, so everything is pushed twice.
			SetParameters();
		}

		/// <summary>
		/// Called by Unity to enable scripts.
		/// </summary>
		void OnEnable()
		{
			SetParameters();
		}

		/// <summary>
		/// Called by Unity to disable scripts.
		/// </summary>
		void OnDisable()
		{
			// The keyword is global: disabling any ProjectedShadow turns projection off for all
			// shaders, while the values stay set.
			DisableKeyword();
		}

		/// <summary>
		/// Called by Unity to disable scripts.
		/// </summary>
		void OnDestroy()
		{
			DisableKeyword();
		}
	}
}
