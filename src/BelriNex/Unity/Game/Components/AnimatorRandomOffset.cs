/*
 * Once, in Start, sets an optional animator offset and a speed scale drawn from 0.8 to 1.2, then
 * disables itself.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	[RequireComponent(typeof (Animator))]
	public class AnimatorRandomOffset : MonoBehaviour
	{
		public string FloatOffsetName;
		public string FloatSpeedScaleName;
		private static float _pseudoRandom = 0;
		public void Start()
		{
			var animator = GetComponent<Animator>();
			if (!string.IsNullOrEmpty(FloatOffsetName))
			{
				if (_pseudoRandom == 0)
				{
					_pseudoRandom = Random.value;
				}
				else
				{
					// The offset sequence is shared by all instances: 0.5 is followed by 0.227,
					// then 0.954. If it ever lands on exactly 0, the next value is drawn at
					// random.
					_pseudoRandom = (_pseudoRandom + 0.727f) % 1;
				}
				animator.SetFloat(FloatOffsetName, _pseudoRandom);
			}
			if (!string.IsNullOrEmpty(FloatSpeedScaleName))
			{
				animator.SetFloat(FloatSpeedScaleName, Random.Range(0.8f, 1.2f));
			}
			enabled = false;
		}
	}
}
