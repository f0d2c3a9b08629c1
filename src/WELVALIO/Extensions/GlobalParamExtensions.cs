namespace WELVALIO.Extensions
{
	using Shaders.Params;
	using UnityEngine;

	/// <summary>
	/// Runs GlobalParam actions over the first count parameters of a list.
	/// </summary>
	public static class GlobalParamExtensions
	{
		public static void SetAuto(this GlobalParam[] parameters, int count)
		{
			for (int i = 0; i < count; i++)
				parameters[i].SetAuto();
		}

		public static void UnsetAuto(this GlobalParam[] parameters)
		{
			for (int i = 0; i < parameters.Length; i++)
				parameters[i].UnsetAuto();
		}

		public static void CalcIDs(this GlobalParam[] parameters, int count)
		{
			for (int i = 0; i < count; i++)
				parameters[i].CalcID();
		}

		/// <summary>
		/// The colour with red, green and blue times scale; alpha stays.
		/// </summary>
		public static Color ScaledRGB(this Color color, float scale)
		{
			return new Color(color.r * scale, color.g * scale, color.b * scale, color.a);
		}
	}
}
