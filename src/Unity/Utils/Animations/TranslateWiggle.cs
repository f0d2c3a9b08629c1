using UnityEngine;

namespace Unity.Utils.Animations
{
	/// <summary>
	/// Moves the object to and fro around where it started, by Amplitude once every Period
	/// seconds.
	/// </summary>
	public class TranslateWiggle : MonoBehaviour
	{
		public Vector3 Amplitude = new Vector3(0f, 0.1f, 0f);
		public float Period = 2f;

		private Vector3 _start;

		public void Awake()
		{
			_start = transform.localPosition;
		}

		public void OnDisable()
		{
			transform.localPosition = _start;
		}

		public void Update()
		{
			var phase = Period > 0 ? Time.time / Period * 2f * Mathf.PI : 0f;
			transform.localPosition = _start + Amplitude * Mathf.Sin(phase);
		}
	}
}
