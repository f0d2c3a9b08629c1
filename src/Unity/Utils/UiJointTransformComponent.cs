using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// Keeps a UI element on the screen point of a place in the world: the owner's position plus
	/// GlobalOffsetPosition, or GlobalOffsetPosition alone without an owner. The element hides
	/// while disabled or behind the camera, and scales with the distance.
	/// </summary>
	public class UiJointTransformComponent : IComponent, IUpdatableComponent
	{
		/// <summary>
		/// Scale as a straight line between two distances, held at the ends.
		/// </summary>
		public class ScaleByDistance
		{
			public float MinDistance;
			public float ScaleOnMinDistance;
			public float MaxDistance;
			public float ScaleOnMaxDistance;

			public float CalcScale(float distance)
			{
				var t = Mathf.InverseLerp(MinDistance, MaxDistance, distance);
				return Mathf.Lerp(ScaleOnMinDistance, ScaleOnMaxDistance, t);
			}
		}

		public static readonly ScaleByDistance DefaultScaleIconByDistance = new ScaleByDistance
		{
			MinDistance = 15f,
			ScaleOnMinDistance = 1f,
			MaxDistance = 60f,
			ScaleOnMaxDistance = 0.6f,
		};

		public Transform OwnerTransform;
		public RectTransform UiComponent;
		public Vector3 GlobalOffsetPosition;
		public ScaleByDistance ScaleIconByDistance = DefaultScaleIconByDistance;
		/// <summary>
		/// The camera distance the scale was last set for; 0 forces a new scale.
		/// </summary>
		public float LastDistance;
		/// <summary>
		/// How far the world point is pulled toward the camera, so the element is not covered by
		/// its own model.
		/// </summary>
		public float OffsetFromCamera = 1f;

		private bool _enabled = true;

		public UiJointTransformComponent(Transform ownerTransform, RectTransform uiComponent, Vector3 globalOffsetPosition)
		{
			OwnerTransform = ownerTransform;
			UiComponent = uiComponent;
			GlobalOffsetPosition = globalOffsetPosition;
		}

		/// <summary>
		/// Fixed in the world at worldPosition.
		/// </summary>
		public UiJointTransformComponent(Vector3 worldPosition, RectTransform uiComponent) : this(null, uiComponent, worldPosition)
		{
		}

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				if(!value)
					SetVisible(false);
			}
		}

		protected virtual Vector3 JointWorldPosition
		{
			get { return OwnerTransform != null ? OwnerTransform.position + GlobalOffsetPosition : GlobalOffsetPosition; }
		}

		public virtual void Update()
		{
			var camera = Camera.main;
			if(!_enabled || UiComponent == null || camera == null)
				return;

			var world = JointWorldPosition;
			if(OffsetFromCamera != 0)
			{
				var toCamera = camera.transform.position - world;
				world += toCamera.normalized * Mathf.Min(OffsetFromCamera, toCamera.magnitude);
			}
			var screen = camera.WorldToScreenPoint(world);
			if(screen.z <= 0)
			{
				SetVisible(false);
				return;
			}
			SetVisible(true);
			if(ScaleIconByDistance != null && Mathf.Abs(LastDistance - screen.z) > 0.01f)
			{
				LastDistance = screen.z;
				var scale = ScaleIconByDistance.CalcScale(screen.z);
				UiComponent.localScale = new Vector3(scale, scale, scale);
			}
			UiComponent.position = new Vector3(screen.x, screen.y, 0);
		}

		private void SetVisible(bool value)
		{
			if(UiComponent != null && UiComponent.gameObject.activeSelf != value)
				UiComponent.gameObject.SetActive(value);
		}
	}
}
