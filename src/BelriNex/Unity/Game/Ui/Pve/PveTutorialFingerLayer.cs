/*
 * Tutorial hint that moves a finger along the map path from the ship's position to a target cell.
 * ShowPath finds the path and starts a loop: the finger appears on the first cell, steps cell by
 * cell as Update advances progress, hides on the last cell, then appears at the start again. The
 * finger animation controller reports when its appear and hide animations finish, and those
 * callbacks drive the state changes. Each frame UpdateFingerPos projects the interpolated world
 * point to the screen. IsCorrectPath lets callers check a player's chosen path against the drawn
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Pve;
using UnityEngine;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveTutorialFingerLayer : UiLayerBase
	{
		public GameObject Finger;
		public float MaxSpeed = 2.5f;
		public float MinSpeed = 0.5f;
		/// <summary>
		/// Cells from start to target; fewer than two cells leaves nothing to animate.
		/// </summary>
		private readonly IList<Vector> _drawPath = new List<Vector>();
		private int _index;
		private float _percent;
		private Vector3 _posFrom;
		private Vector3 _posTo;
		private Camera _cam;
		private float _speed;
		private PveFingerAnimationController _fingerController;
		private FingerState _currentState;
		private enum FingerState
		{
			Appear,
			Move,
			Disapper,
			Invisible
		}

		public Vector PathTo { get; private set; }

		public void Awake()
		{
			_fingerController = Finger.GetComponent<PveFingerAnimationController>();
			_fingerController.Init(OnFingerAppeared, OnFingerDissapeared);
		}

		public PveMap Map { get { return Share.User.Pve.Map; } }

		public void ShowPath(Vector pathTo)
		{
			PathTo = pathTo;
			Reset();
			Vector start = Map.Path.Position;
			bool pathFound = Map.FindPath(_drawPath, start, pathTo);
			if (!pathFound || _drawPath.Count == 0)
			{
				UnityEngine.Debug.LogError("FindPath error from=" + start + " to=" + pathTo);
				Active = false;
				SetFingerState(FingerState.Invisible);
				return;
			}
			// Speed grows with path length up to three cells: with the defaults, 1 cell gives 0.5,
			// 2 cells give 1.5, and 3 or more give 2.5.
			_speed = MinSpeed + (MaxSpeed - MinSpeed)*((Mathf.Min(_drawPath.Count, 3) - 1)*0.5f);
			Active = true;
			// Appear starts the show animation; NextStep pins the finger on the first cell until
			// OnFingerAppeared switches to Move.
			SetFingerState(FingerState.Appear);
			NextStep();
		}

		public void Reset()
		{
			_percent = 1f;
			_drawPath.Clear();
			Finger.SetActive(false);
			Active = false;
			SetFingerState(FingerState.Invisible);
		}

		/// <summary>
		/// Accepts any non-empty path while nothing is drawn. Otherwise the path must end on the
		/// drawn target, and every cell before its last must be revealed and empty; the cells in
		/// between need not match the drawn ones.
		/// </summary>
		public bool IsCorrectPath(IList<Vector> path)
		{
			if (path == null || path.Count == 0)
				return false;
			if (_drawPath.Count == 0)
				return true;
			if (path[path.Count - 1] != _drawPath[_drawPath.Count - 1])
				return false;
			PveMap map = Map;
			for (int i = path.Count - 2; i >= 0; i--)
			{
				Vector cell = path[i];
				if (map.Revealed(cell) && map[cell].Content == null)
					continue;
				return false;
			}
			return true;
		}

		public void Update()
		{
			if (_currentState == FingerState.Move)
			{
				_percent += Time.deltaTime*_speed;
				if (_percent >= 1)
				{
					// Carries the overshoot into the next segment; e.g. progress 1.3 starts the
					// next cell at 0.3, and the modulo keeps it below one after a long frame.
					NextStep((_percent - 1) % 1);
				}
			}
			UpdateFingerPos();
		}

		/// <summary>
		/// In Appear it resets to the first cell; in Move it advances one cell. In Appear and
		/// Disapper both ends are the same cell, so the finger stays still while animating.
		/// </summary>
		private void NextStep(float startPercent = 0)
		{
			if (_drawPath.Count < 2)
			{
				SetFingerState(FingerState.Invisible);
				return;
			}

			if (_currentState == FingerState.Appear)
				_index = 0;
			else if (_currentState == FingerState.Move)
			{
				++_index;
				// With no next cell the finger hides here, and the hide callback restarts the loop
				// from Appear.
				if (_index + 1 >= _drawPath.Count)
				{
					SetFingerState(FingerState.Disapper);
				}
			}
			_posFrom = ViewPve.CellCenter2View(_drawPath[_index]);
			_posTo = _currentState == FingerState.Disapper || _currentState == FingerState.Appear
				? _posFrom
				: ViewPve.CellCenter2View(_drawPath[_index + 1]);
			_percent = startPercent;
			UpdateFingerPos();
		}

		private void UpdateFingerPos()
		{
			if (_cam == null)
				_cam = Camera.main;
			var pos = Vector3.Lerp(_posFrom, _posTo, _percent);
			Vector3 screenPos = _cam.WorldToScreenPoint(pos);
			// Points behind the camera project with negative z and are skipped, so the finger
			// keeps its last position.
			if (screenPos.z > 0)
			{
				screenPos.z = 0;
				Finger.transform.position = screenPos;
			}
		}

		private void OnFingerAppeared()
		{
			// Set to -1 so that the increment in NextStep lands on the first cell.
			_index = -1;
			SetFingerState(FingerState.Move);
			NextStep();
		}

		private void OnFingerDissapeared()
		{
			SetFingerState(FingerState.Appear);
			NextStep();
		}

		private void SetFingerState(FingerState state)
		{
			_currentState = state;
			switch (state)
			{
				case FingerState.Appear:
					// A path too short to animate falls through to Invisible instead of showing.
					if (_drawPath.Count < 2)
						SetFingerState(FingerState.Invisible);
					else
						_fingerController.Show();
					break;
				case FingerState.Move:
					break;
				case FingerState.Disapper:
					_fingerController.Hide();
					break;
				case FingerState.Invisible:
					Finger.SetActive(false);
					break;
			}
		}
	}
}
