/*
 * Swaps a building's mesh renderers onto shared highlight copies of their materials and pulses
 * colour and intensity while a selection state is active. Setting State runs StateChanged. On
 * first use it calls Init, which records the original materials and creates one "_Selected" clone
 * per distinct original, held in a static dictionary shared by all instances. StateChanged then
 * gives each renderer either its original or its clone and builds an AnimateMaterial for it.
 * Update drives those animations with a ping-pong value and rebuilds everything when an animation
 * reports its materials changed; the component stays enabled only while animations exist.
 */
using System;
using System.Collections.Generic;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Components
{
	public class BuildingHighlight : MonoBehaviour, IBuildingHighlight
	{
		#region Interface

		/// <summary>
		/// Seconds for one leg of the ping-pong: the value goes from 0 to 1 in 0.8 s and back in
		/// another 0.8 s.
		/// </summary>
		public const float HighlightDuration = 0.8f;
		public static readonly Color NormalColor = Color.white;
		public static readonly Color NewColor = Color.green;
		public static readonly Color HighlightColor = new Color(0.7f, 0.7f, 0.7f, 1f);
		public static readonly Color WrongColor = Color.red;

		[Header("Подсветка выделенного здания (что выделять)")]
		public MeshRenderer[] ApplyTo;

		#endregion

		#region State vars

		private SelectionState _state;
		private Material[] _originalMaterials;
		private AnimateMaterial[] _animate;
		/// <summary>
		/// Keyed by original material, so every building using the same material gets the same
		/// single clone.
		/// </summary>
		private static readonly Dictionary<Material, Material> ReplaceMaterials = new Dictionary<Material, Material>();

		#endregion

		#region State

		public SelectionState State
		{
			get { return _state; }
			set
			{
				// Writing the current state again does nothing, which is why Update passes through
				// None to force a rebuild.
				if (value != _state)
				{
					_state = value;
					StateChanged();
				}
			}
		}

		private void StateChanged()
		{
			if (_originalMaterials == null)
				_originalMaterials = Init();

			MeshRenderer[] mesh = GetMesh();
			// For None the array stays null, so the loop below only restores materials and the
			// component is then disabled.
			_animate = State == SelectionState.None ? null : new AnimateMaterial[mesh.Length];
			for (int i = 0; i < mesh.Length; i++)
			{
				MeshRenderer renderer = mesh[i];
				// The clone is looked up before the switch, so the original must already be a key
				// here; Init adds it for each non-null renderer.
				Material materialFrom = ReplaceMaterials[_originalMaterials[i]];
				AnimateMaterial animate;

				switch (State)
				{
					case SelectionState.None:
						materialFrom = _originalMaterials[i];
						animate = null;
						break;

					case SelectionState.Ok:
						// Example: an original intensity of 2 makes the animation run from 3 down
						// to 1.0 as the ping-pong value goes from 0 to 1.
						float startIntensity = _originalMaterials[i].GetFloat(ShaderConstants.MaterialIntensityId);
						animate = new AnimateMaterial
						{
							Mesh = renderer,
							Mat = materialFrom,
							ColorEnabled = true,
							StartColor = NormalColor,
							EndColor = HighlightColor,
							IntensityEnable = true,
							StartIntensity = startIntensity * 1.5f,
							EndIntensity = 1.0f
						};
						break;

					case SelectionState.Bad:
						animate = new AnimateMaterial
						{
							Mesh = renderer,
							Mat = materialFrom,
							ColorEnabled = true,
							StartColor = WrongColor,
							EndColor = WrongColor
						};
						break;

					case SelectionState.New:
						animate = new AnimateMaterial
						{
							Mesh = renderer,
							Mat = materialFrom,
							ColorEnabled = true,
							StartColor = NormalColor,
							EndColor = NewColor
						};
						break;

					default:
						throw new Exception("Undefined SelectionState=" + State);
				}
				// Renderers that share an original material all end up on the same clone instance.
				renderer.sharedMaterial = materialFrom;
				if (_animate != null)
					_animate[i] = animate;
			}

			// A disabled MonoBehaviour gets no Update calls, so idle buildings cost nothing per
			// frame.
			enabled = _animate != null;
		}

		/// <summary>
		/// Returns an array parallel to GetMesh(); a null renderer logs an error and leaves a null
		/// slot.
		/// </summary>
		private Material[] Init()
		{
			MeshRenderer[] mesh = GetMesh();
			var result = new Material[mesh.Length];
			for (int i = 0; i < mesh.Length; i++)
			{
				MeshRenderer renderer = mesh[i];
				if (renderer == null)
				{
					Debug.LogError("BuildingHighlight has null apply to at " + gameObject.FullName(), gameObject);
					continue;
				}

				Material originalMaterial = renderer.sharedMaterial;
				result[i] = originalMaterial;

				if (!ReplaceMaterials.ContainsKey(originalMaterial))
				{
					var replaceMaterial = Instantiate(originalMaterial);
					replaceMaterial.name = originalMaterial.name + "_Selected";
					replaceMaterial.CopyPropertiesFromMaterial(originalMaterial);
					foreach (string kw in originalMaterial.shaderKeywords)
					{
						replaceMaterial.EnableKeyword(kw);
					}
					ReplaceMaterials.Add(originalMaterial, replaceMaterial);
				}
			}
			return result;
		}
		
		#endregion

		public void Update()
		{
			if (_animate == null)
				return;

			float v = Mathf.PingPong(Time.time / HighlightDuration, 1.0f);
			bool needInit = false;
			foreach (AnimateMaterial animate in _animate)
			{
				if (animate != null)
				{
					if (animate.MaterialsChanged)
						needInit = true;

					animate.DoAnimate(v);
				}
			}

			// The setter ignores writes of the same state, so the state goes through None first.
			// Clearing _originalMaterials makes the next StateChanged call Init again and rebuild
			// the animations.
			if (needInit)
			{
				SelectionState tmp = State;
				State = SelectionState.None;
				_originalMaterials = null;
				State = tmp;
			}
		}

		/// <summary>
		/// Falls back to this object's own MeshRenderer and stores it in ApplyTo, so later calls
		/// reuse it.
		/// </summary>
		private MeshRenderer[] GetMesh()
		{
			if (ApplyTo == null || ApplyTo.Length == 0)
				ApplyTo = new[] { GetComponent<MeshRenderer>() };

			return ApplyTo;
		}
	}
}
