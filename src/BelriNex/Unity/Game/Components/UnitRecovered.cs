/*
 * Flashes a unit's meshes when it heals. StartRecovery enables the component and swaps each mesh's
 * shared material for a copy animated between two colours and intensities. Update ping-pongs the
 * animation until the duration ends, then restores the original materials and disables itself.
 * Copies are cached in a static map keyed by the original material, so all instances sharing a
 * material reuse one copy.
 */
using System.Collections.Generic;
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
	public class UnitRecovered : MonoBehaviour
	{
		[Header("Подсветка лечения юнита (что подсвечивать)")]
		public MeshRenderer[] ApplyTo;
		public float HighlightDuration = 1.0f;
		public float HighlightPeriod = 0.4f;
		public float HighlightIntensity1 = 1f;
		public float HighlightIntensity2 = 2.2f;
		public Color HighlightColor1 = Color.white;
		public Color HighlightColor2 = new Color(0.529f, 1f, 0.608f);
		private float _startTime;
		private Material[] _originalMaterials;
		private AnimateMaterial[] _animate;

		public void StartRecovery() {
			// A non-zero start time means an animation is running; calling again only restarts the
			// timer instead of swapping materials twice.
			bool started =  _startTime != 0;
			_startTime = Time.time;
			if (!started) { // ПРадо было запустить анимацию,
				enabled = true;
				SwitchMaterials(true);
			}
		}

		private void SwitchMaterials(bool toRecovery) {
			if (_originalMaterials == null)
				Init();
			for (int i = 0; i < ApplyTo.Length; i++) {
				var mesh = ApplyTo[i];
				if (mesh == null)
					continue;
				if (toRecovery) {
					_animate[i] = CreateAnimate(mesh);
				}
				else {
					mesh.sharedMaterial = _originalMaterials[i];
				}
			}
		}
		
		#region unity

		/// <summary>
		/// Stays idle until StartRecovery turns it on.
		/// </summary>
		public void Start() {
			enabled = false;
		}

		public void Update() {
			float deltaTime =  Time.time - _startTime;
			if (deltaTime < HighlightDuration) {
				// With period 0.4 the factor goes from 0 to 1 in 0.4 s and back by 0.8 s; the
				// default 1 s duration stops at 1 / 0.4 = 2.5, which is 0.5 on the way up.
				float direction = Mathf.PingPong(deltaTime / HighlightPeriod, 1f);
				foreach (var animate in _animate) {
					if (animate != null)
						animate.DoAnimate(direction);
				}
			}
			else
				Done();
		}

		private void Done() {
			_startTime = 0;
			SwitchMaterials(false);
			enabled = false;
		}
		#endregion

		private AnimateMaterial CreateAnimate(MeshRenderer mesh) {
			var originalMaterial = mesh.sharedMaterial;
			// Init has stored a copy for each material found on the meshes at first use.
			var replaceMaterial = ReplaceMaterials[originalMaterial];
			mesh.sharedMaterial = replaceMaterial;
			var animate = new AnimateMaterial () {
				Mesh = mesh,
				Mat = replaceMaterial,
				ColorEnabled = true, 
				StartColor = HighlightColor1, 
				EndColor = HighlightColor2,
				IntensityEnable = true,
				StartIntensity = HighlightIntensity1,
				EndIntensity = HighlightIntensity2
			};
			return animate;
		}

		/// <summary>
		/// Falls back to this object's own MeshRenderer when ApplyTo is empty, and records each
		/// mesh's original material for restoring.
		/// </summary>
		private void Init() {
			if (ApplyTo == null || ApplyTo.Length == 0) {
				var mesh = GetComponent<MeshRenderer>();
				ApplyTo = new[] { mesh };
			}
			_animate = new AnimateMaterial[ApplyTo.Length];

			_originalMaterials = new Material[ApplyTo.Length];
			for (int i = 0; i < ApplyTo.Length; i++) {
				var mesh = ApplyTo[i];
				if (mesh == null) {
					Debug.LogError("UnitRecovered has null apply to at " + this.gameObject, this.gameObject);
					continue;
				}
				var material = mesh.sharedMaterial;
				_originalMaterials[i] = material;
				if (!ReplaceMaterials.ContainsKey(material)) {
					var instance = Instantiate(material);
					instance.name = material.name + "_Recovered";
					instance.CopyPropertiesFromMaterial(material);
					foreach (var shaderKeyword in material.shaderKeywords) {
						instance.EnableKeyword(shaderKeyword);
					}
					ReplaceMaterials.Add(material, instance);
				}
			}
		}
		
		private static readonly Dictionary<Material, Material> ReplaceMaterials = new Dictionary<Material, Material>();
		
	}
}
