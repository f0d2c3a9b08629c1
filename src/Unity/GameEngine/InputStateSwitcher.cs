/*
 * Decides whether a touch sequence is a click or the start of a move, and hands control to another
 * input state when it is not a click. The first Began touch is stored. An Ended touch fires the
 * click callback. A second finger, or a move beyond the click area, replaces the scene's input
 * state with the move state and replays the stored touch to it. An optional timeout, checked in
 * Update, switches to a separate state instead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
	public class InputStateSwitcher : IInputState
	{
		readonly SceneBase _scene;
		readonly System.Action<Vector2> _click;
		readonly IInputState _timeoutState;
		readonly IInputState _inputStateMove;
		readonly float _timeout;

		Touch _initial;
		bool _inited;
		bool _finished;

		public InputStateSwitcher(SceneBase scene, System.Action<Vector2> clickAction, 
			IInputState inputStateMove, IInputState inputStateTimeout = null, float timeout = 0)
		{
			_scene = scene;
			_click = clickAction;
			_inputStateMove = inputStateMove;
			if(timeout > 0)
			{
				// _timeout holds an absolute unscaled time; left at zero it disables the check in
				// Update.
				_timeout = Time.unscaledTime + timeout;
				_timeoutState = inputStateTimeout;
			}
		}

		public bool OnTouch(IList<Touch> touches)
		{
			if(_finished)
				return false;

			if(touches.Count > 1)
				return SwitchTo(_inputStateMove, touches);

			var t = touches[0];

			if(!_inited)
			{
				if(t.Phase == TouchPhase.Began)
				{
					_inited = true;
					_initial = t;
				}
			}
			else
			{
				if(t.Phase == TouchPhase.Ended)
				{
					Click(t.Position);
					return false;
				} 
				if (t.Phase == TouchPhase.Moved)
				{
					var limit = UiEngine.ClickArea();
					// Squared distances avoid a square root; with a click area of 12 pixels, a
					// move of 13 pixels (169 > 144) switches to the move state.
					if((t.Position - _initial.Position).sqrMagnitude > limit * limit)
						return SwitchTo(_inputStateMove, touches);
				}
			}

			return true;
		}

		void Click(Vector2 position)
		{
			if(_click != null)
				_click(position);
			
			_finished = true;
		}

		public void Update()
		{
			if(_timeout > 0 && _timeout <= Time.unscaledTime)
				SwitchTo(_timeoutState);
		}

		bool SwitchTo(IInputState inputState)
		{
			_finished = true;
			_scene.SetInputState(inputState);
			return inputState != null && inputState.OnTouch(new List<Touch> { _initial });
		}

		bool SwitchTo(IInputState inputState, IList<Touch> touches)
		{
			_finished = true;
			_scene.SetInputState(inputState);
			if(inputState == null)
				return false;

			// When a touch began here, the new state first sees that stored Began touch so it
			// starts its own sequence, then the current touches; false from either ends the
			// sequence.
			return _inited ? inputState.OnTouch(new List<Touch> { _initial }) && inputState.OnTouch(touches) : inputState.OnTouch(touches);
		}
	}
}
