/*
 * An ObjectComponent that can be marked dead once. Marking it dead starts the model's
 * IRemovableModel removal, and NeedDestroyContainer reports when the container may be removed.
 */
using Unity.Utils;
using UnityEngine;
using Utils = Unity.Utils.Utils;

namespace BelriNex.Unity.Game.Components
{
	public class ObjectComponentWithDeath : ObjectComponent, IShowDeath
	{
		private bool _death;
		private IRemovableModel _deathAnimation;

		public ObjectComponentWithDeath(string name, GameObject source = null) : base(name, source)
		{
		}

		public bool Death
		{
			get { return _death; }
			set
			{
				// Only a false-to-true change acts; setting false later is ignored, so death is
				// one-way.
				if (value && !_death)
				{
					_death = true;
					AnimateDeath();
				}
			}
		}

		public bool NeedDestroyContainer
		{
			// True once dead and either no removal component was found, including when the model
			// was null, or its removal has finished.
			get { return _death && (_deathAnimation == null || _deathAnimation.RemoveDone); }
		}

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void PrepareForBattle()
		{
		}

		protected virtual void AnimateDeath()
		{
			if (Model == null)
			{
				return;
			}

			_deathAnimation = Model.GetComponent<IRemovableModel>();
			if (_deathAnimation != null)
			{
				_deathAnimation.DoRemove();
			}
		}
	}
}
