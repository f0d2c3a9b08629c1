/*
 * Editor context-menu tool that fills this object with child UI Images along the attached Bezier
 * spline. It first deletes every existing child. It then walks the curve parameter from 0 to 1,
 * placing an image at each step. A distance table built from the spline turns each step of
 * Distance into the next parameter, so images sit about equally far apart along the curve.
 */
using System;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
	[RequireComponent(typeof(BezierSpline))]
	public class SplinePoints : MonoBehaviour
	{
		public Sprite Image;
		public float Distance = 10;

		[ContextMenu("Update")]
		public void RecreateImages()
		{
			var spline = GetComponent<BezierSpline>();
			if (spline == null)
				throw new ArgumentException("Need component BezierSpline");
			if (Distance <= 0)
				throw new ArgumentException("Distance must be > 0");

			ClearChildrens();

			var points = spline.Points;
			if (points == null || points.Length < 4)
				throw new ArgumentException("Need bezier points");

			var distTable = new CurveDistanceTable();
			// Samples the curve at ten times the control-point count; for example, 4 points give
			// 40 samples.
			distTable.Init(points.Length * 10, spline.GetPoint);

			int n = 0;
			float t = 0;
			// Stops once t passes 1. The 1000-point cap ends the loop if the steps are too small
			// to make progress.
			while (t <= 1f)
			{
				CreateImageAt(spline.GetPoint(t));
				t = distTable.GetTimeMoveByDist(t, Distance);

				Debug.Log(n + ". t=" + t);
				if (++n >= 1000)
					throw new Exception("Too much points!");
			}
		}

		private void ClearChildrens()
		{
			var x = transform;
			int n = x.childCount;
			// Destroys from the last child down, so the remaining indices stay valid.
			// DestroyImmediate removes children at once, which matters because CreateImageAt
			// numbers names by childCount.
			while (n-- > 0)
			{
				DestroyImmediate(x.GetChild(n).gameObject);
			}
		}

		private void CreateImageAt(Vector3 worldPos)
		{
			// With no children left the first image is named "(1)", the next "(2)", and so on.
			var num = transform.childCount + 1;
			var name = Image == null ? "point" : Image.name;
			var obj = new GameObject(name + " (" + num + ")");
			obj.transform.SetParent(transform, false);

			// Converts the spline's world point into this object's space and zeroes z, so images
			// lie flat in the UI plane.
			var pos = transform.InverseTransformPoint(worldPos);
			pos.z = 0;
			obj.transform.localPosition = pos;
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one;

			var img = obj.AddComponent<Image>();
			img.raycastTarget = false;
			if (Image != null)
			{
				img.sprite = Image;
				img.SetNativeSize();
			}
		}
	}
}
