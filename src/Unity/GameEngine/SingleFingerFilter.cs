/*
 * Adapts multi-touch input to a single-finger handler. The first finger seen beginning is locked
 * in, and only its Began, Moved and Ended touches are forwarded as down, up and move calls. The
 * result is false if any forwarded call returns false, which makes SceneBase drop this state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
	public interface ISingleFingerInput
	{
		bool TouchDown(Vector2 position);
		bool TouchUp(Vector2 position);
		bool TouchMove(Vector2 position);

		void Update();
	}

	public class SingleFingerFilter : IInputState
	{
		int? _finger;
		readonly ISingleFingerInput _impl;

		public SingleFingerFilter(ISingleFingerInput impl)
		{
			_impl = impl;
		}

		public bool OnTouch(IList<Touch> touches)
		{
			bool success = true;
			foreach(var t in touches)
			{
				// The lock is never released, so other fingers stay ignored until the scene
				// replaces this state.
				if (!_finger.HasValue && t.Phase == TouchPhase.Began)
					_finger = t.Finger;

				if(_finger.HasValue && _finger.Value == t.Finger)
				{
					switch(t.Phase)
					{
						case TouchPhase.Began:
							success &= _impl.TouchDown(t.Position);
							break;
						case TouchPhase.Ended:
							success &= _impl.TouchUp(t.Position);
							break;
						case TouchPhase.Moved:
							success &= _impl.TouchMove(t.Position);
							break;
					}
				}
			}

			return success;
		}

		public void Update()
		{
			_impl.Update();
		}
	}
}
