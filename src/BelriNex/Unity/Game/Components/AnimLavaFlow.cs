/*
 * Plays a one-shot lava flow on a mesh renderer by driving two material float properties through a
 * fixed table of keyframes. StartLavaFlowAnim builds that table and the material instance on first
 * use, shows the renderer and rewinds the cursor. Update then either snaps to the current keyframe
 * when its segment ends or interpolates toward it from the previous one. After the last keyframe
 * it hides the renderer and sets _startTime to 0, which marks the animation idle. OnDestroy
 * destroys the material instance taken from Target.material.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class AnimLavaFlow : MonoBehaviour
	{
		private const string LavaFlowKeyMin = "_VisRampMin";
		private const string LavaFlowKeyMax = "_VisRampMax";
		private const string FloatOffsetName = "DefOffset";

		public MeshRenderer Target;
		public float StartFadeDuration = 1f;
		public float Duration = 2f;
		public float EndFadeDuration = 1f;

		/// <summary>
		/// Built once, on the first StartLavaFlowAnim, so later changes to the three duration
		/// fields are not picked up.
		/// </summary>
		private StateOne[] _states;
		private int _stateIndex;
		/// <summary>
		/// Zero or less means idle, and Update returns at once.
		/// </summary>
		private float _startTime;
		private float _duration;
		private Material _mat;

		public void StartLavaFlowAnim()
		{
			if (Target == null) 
				return;
			if (_states == null)
			{
				_states = Init();
				_mat = Target.material;
			}
			Target.enabled = true;
			_stateIndex = 0;
			_startTime = Time.time;
			_duration = 0;
			// Runs one step now: keyframe 0 (1, 1.5) is applied at once and the first fade is
			// armed with StartFadeDuration.
			Update();
		}

		public void Start()
		{
			if (Target == null)
				enabled = false;
			else
				Target.enabled = false;
		}

		public void OnEnable()
		{
			SetRandomOffset();
		}

		private void SetRandomOffset()
		{
			var animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetFloat(FloatOffsetName, Random.value);
			}
		}

		public void OnDestroy()
		{
			if (_mat != null)
			{
				Destroy(_mat);
				_mat = null;
			}
			_states = null;
		}

		public void Update()
		{
			if (_startTime <= 0f) 
				return;

			// With _duration 2 and 0.5 s elapsed, proc is 0.25. A zero duration gives 1, so that
			// keyframe is snapped on the next Update.
			var proc = Mathf.Clamp01(_duration > 0f 
				? (Time.time - _startTime) / _duration 
				: 1f);
			// Keyframe 0 has no predecessor to interpolate from, so it is always snapped.
			if (proc >= 1 || _stateIndex == 0)
			{
				_mat.SetFloat(LavaFlowKeyMin, _states[_stateIndex].Min);
				_mat.SetFloat(LavaFlowKeyMax, _states[_stateIndex].Max);
				_stateIndex++;
				if (_stateIndex >= _states.Length)
				{
					_startTime = 0;
					Target.enabled = false;
				}
				else
				{
					_startTime = Time.time;
					_duration = _states[_stateIndex].Duration;
				}
			}
			else
			{
				// For keyframes 1 to 2 both ends are (-0.5, 0), so the values hold steady for
				// Duration seconds.
				_mat.SetFloat(LavaFlowKeyMin, Mathf.Lerp(_states[_stateIndex - 1].Min, _states[_stateIndex].Min, proc));
				_mat.SetFloat(LavaFlowKeyMax, Mathf.Lerp(_states[_stateIndex - 1].Max, _states[_stateIndex].Max, proc));
			}
		}

		/// <summary>
		/// Each Duration is the time taken to reach that keyframe from the one before it, so a 0
		/// entry is a jump.
		/// </summary>
		private StateOne[] Init()
		{
			return new[]
			{
				new StateOne {Min = 1f, Max = 1.5f, Duration = 0f},
				new StateOne {Min = -0.5f, Max = 0f, Duration = StartFadeDuration},
				new StateOne {Min = -0.5f, Max = 0f, Duration = Duration},
				new StateOne {Min = 1.5f, Max = 1f, Duration = 0f},
				new StateOne {Min = 0f, Max = -0.5f, Duration = EndFadeDuration},
			};
		}

		private struct StateOne
		{
			public float Min;
			public float Max;
			public float Duration;
		}
	}
}
