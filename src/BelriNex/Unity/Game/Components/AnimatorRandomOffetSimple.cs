/*
 * Each time the component is enabled, writes Random.value to the animator float named by
 * FloatOffsetName, looking up the Animator once and caching it.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	[RequireComponent(typeof (Animator))]
	public class AnimatorRandomOffetSimple : MonoBehaviour
	{
		public string FloatOffsetName;
		private Animator _animator;

		public void OnEnable()
		{
			if (_animator == null) 
				_animator = GetComponent<Animator>();
			SetRandomOffset();
		}

		private void SetRandomOffset()
		{
			if (_animator != null)
			{
				_animator.SetFloat(FloatOffsetName, Random.value);
			}
		}
	}
}
