namespace Shaders.GlobalParams
{
	using UnityEngine;

	/// <summary>
	/// Ставит цвет в настройки тумана.
	/// </summary>
	[ExecuteInEditMode]
	public class FogColoring : MonoBehaviour
	{
		/// <summary>
		/// Цвет тумана.
		/// </summary>
		public Color FogColor = Color.white;

		/// <summary>
		/// Ставит цвет.
		/// </summary>
		public void SetColors()
		{
			// Nothing puts back the previous fog colour; it stays set after this component is
			// disabled or destroyed.
			RenderSettings.fogColor = FogColor;
		}

		/// <summary>
		/// Awake instance.
		/// </summary>
		void Awake()
		{
			SetColors();
		}


		/// <summary>
		/// Called on enable.
		/// </summary>
		void OnEnable()
		{
			SetColors();
		}

	}
}
