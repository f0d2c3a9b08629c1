using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// Moves a material's colour and intensity between two ends; DoAnimate takes the position
	/// from 0 to 1.
	/// </summary>
	public class AnimateMaterial
	{
		private static readonly int IntensityId = Shader.PropertyToID("_Intensity");

		public MeshRenderer Mesh;
		public Material Mat;

		public bool ColorEnabled;
		public Color StartColor;
		public Color EndColor;

		public bool IntensityEnable;
		public float StartIntensity;
		public float EndIntensity;

		/// <summary>
		/// True once the renderer no longer shows Mat, so the animation has nothing to drive.
		/// </summary>
		public bool MaterialsChanged
		{
			get { return Mesh == null || Mesh.sharedMaterial != Mat; }
		}

		public void DoAnimate(float value)
		{
			if(MaterialsChanged)
				return;
			if(ColorEnabled)
				Mat.color = Color.Lerp(StartColor, EndColor, value);
			if(IntensityEnable)
				Mat.SetFloat(IntensityId, Mathf.Lerp(StartIntensity, EndIntensity, value));
		}
	}
}
