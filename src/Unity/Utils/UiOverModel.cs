using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// A pooled icon held over the top of a model. Without a model it sits at WorldPosition.
	/// Destroy gives the icon back to its pool.
	/// </summary>
	public class UiOverModel : UiJointTransformComponent, IDestroyableComponent
	{
		private readonly PoolManager.PooledObject _icon;
		private bool _needOffset = true;

		public UiOverModel(GameObject model, PoolManager.PooledObject icon)
			: base(model != null ? model.transform : null, icon.Model != null ? icon.Model.transform as RectTransform : null, Vector3.zero)
		{
			_icon = icon;
			LocalOffsetBoundsScale = 1f;
		}

		public Vector3 WorldPosition { get; set; }

		/// <summary>
		/// The share of the model's height above its pivot that the icon is raised by.
		/// </summary>
		public float LocalOffsetBoundsScale { get; set; }

		protected override Vector3 JointWorldPosition
		{
			get { return (OwnerTransform != null ? OwnerTransform.position : WorldPosition) + GlobalOffsetPosition; }
		}

		/// <summary>
		/// Asks for the offset to be measured again on the next Update.
		/// </summary>
		public void NeedUpdateOffsetPosition()
		{
			_needOffset = true;
		}

		/// <summary>
		/// Measures GlobalOffsetPosition from the model; false when it can't yet, so it is tried
		/// again next Update. By default the icon goes to the top centre of the model's bounds,
		/// scaled by LocalOffsetBoundsScale.
		/// </summary>
		protected virtual bool CalcLocalOffsetPosition()
		{
			if(OwnerTransform == null)
			{
				GlobalOffsetPosition = Vector3.zero;
				return true;
			}
			var bounds = Utils.CalcBounds(OwnerTransform.gameObject);
			if(bounds.size == Vector3.zero)
				return false;
			var top = new Vector3(bounds.center.x, bounds.max.y, bounds.center.z) - OwnerTransform.position;
			top.y *= LocalOffsetBoundsScale;
			GlobalOffsetPosition = top;
			return true;
		}

		public override void Update()
		{
			if(_needOffset && Enabled && CalcLocalOffsetPosition())
				_needOffset = false;
			base.Update();
		}

		public virtual void Destroy()
		{
			Enabled = false;
			_icon.Destroy();
		}
	}
}
