/*
 * Shows up to four direction arrows on a PVE cell. UpdateArrows moves the group to the cell and
 * toggles each arrow. Update pulses the arrows outward and back, and scales them in whenever they
 * reappear after all were hidden. ApplyClick maps a clicked collider to an arrow index. Awake
 * builds the arrays that the other methods use.
 */
using Common.Geometry;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Pve
{
	public class PveArrows : MonoBehaviour
	{
		public GameObject RightArrow;
		public GameObject UpArrow;
		public GameObject DownArrow;
		public GameObject LeftArrow;

		public float MaxWiggle = 0.8f;
		public float ScaleDuration = 0.5f;
		public float Speed = 1f;

		private GameObject[] _arrows;
		private Vector3[] _origPosition;
		private Collider[] _colliders;
		private bool _lastAllInvisible = true;
		private float _startScaleTime;

		public void UpdateArrows(Vector pos, bool showRight, bool showUp, bool showDown, bool showLeft)
		{
			transform.localPosition = ViewPve.CellCenter2View(pos);

			RightArrow.SetActive(showRight);
			UpArrow.SetActive(showUp);
			LeftArrow.SetActive(showLeft);
			DownArrow.SetActive(showDown);

			var allInvisible = !showRight && !showUp && !showLeft && !showDown;
			// The pop-in starts only on the change from all hidden to at least one shown.
			if (_lastAllInvisible && !allInvisible)
			{
				_startScaleTime = Time.time;
			}

			_lastAllInvisible = allInvisible;
		}

		/// <summary>
		/// Index follows Awake's order, 0 Right, 1 Up, 2 Down and 3 Left, or -1 for a collider that
		/// is not an arrow.
		/// </summary>
		public int ApplyClick(Collider col)
		{
			for (var i = 0; i < _colliders.Length; i++)
			{
				if (_colliders[i] == col)
				{
					return i;
				}
			}

			return -1;
		}

		public void Awake()
		{
			_arrows = new[]
				      	{
				      		RightArrow,
				      		UpArrow,
				      		DownArrow,
				      		LeftArrow
				      	};

			_origPosition = new[]
				      	{
				      		RightArrow.transform.localPosition,
				      		UpArrow.transform.localPosition,
				      		DownArrow.transform.localPosition,
				      		LeftArrow.transform.localPosition
				      	};

			_colliders = new Collider[_arrows.Length];

			for (var i = 0; i < _arrows.Length; i++)
			{
				_colliders[i] = _arrows[i].GetComponentInChildren<Collider>();
				// All arrows start hidden, matching the initial _lastAllInvisible of true.
				_arrows[i].SetActive(false);
			}
		}

		public void Update()
		{
			var scale = Vector3.one;

			// A positive start time marks a running scale-in.
			var scaling = _startScaleTime > 0;
			if (scaling)
			{
				var percent = (Time.time - _startScaleTime) / ScaleDuration;
				// Mathf.Lerp clamps, so the scale never exceeds 1. With ScaleDuration 0.5, a
				// quarter second in gives 0.5.
				var value = Mathf.Lerp(0, 1, percent);
				scale = new Vector3(value, value, value);
				if (percent >= 1)
				{
					_startScaleTime = 0;
				}
			}

			// A sine offset of at most MaxWiggle at Speed radians per second, shared by all
			// arrows.
			var wigglePosition = Mathf.Sin(Time.time * Speed) * MaxWiggle;

			for (var i = 0; i < _arrows.Length; i++)
			{
				var tr = _arrows[i].transform;

				var orig = _origPosition[i];

				// Adding on the positive side and subtracting on the negative side moves every
				// arrow away from or toward the center together. An axis at exactly zero stays
				// fixed.
				if (orig.x > 0)
				{
					orig.x += wigglePosition;
				}
				else if(orig.x < 0)
				{
					orig.x -= wigglePosition;
				}

				if (orig.z > 0)
				{
					orig.z += wigglePosition;
				}
				else if(orig.z < 0)
				{
					orig.z -= wigglePosition;
				}

				tr.localPosition = orig;

				// Scale is written only while scaling; the final frame writes 1 before scaling
				// stops.
				if (scaling)
				{
					tr.localScale = scale;
				}
			}

		}
	}
}
