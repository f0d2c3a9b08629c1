using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.Utils
{
	/// <summary>
	/// Helpers over the scene graph, bounds and UI elements.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// The path of names from the top object down, as "Root/Child/obj".
		/// </summary>
		public static string FullName(this GameObject obj)
		{
			if(obj == null)
				return "null";
			var sb = new StringBuilder(obj.name);
			for(var t = obj.transform.parent; t != null; t = t.parent)
				sb.Insert(0, t.name + "/");
			return sb.ToString();
		}

		/// <summary>
		/// World bounds of all renderers under obj; an empty box at its position when it has none.
		/// </summary>
		public static Bounds CalcBounds(this GameObject obj)
		{
			return Encapsulate(obj, obj.GetComponentsInChildren<Renderer>());
		}

		/// <summary>
		/// Like CalcBounds over mesh renderers only, so particles and sprites do not widen it.
		/// </summary>
		public static Bounds CalcBigBoundOnlyMeshRender(this GameObject obj)
		{
			return Encapsulate(obj, obj.GetComponentsInChildren<MeshRenderer>());
		}

		private static Bounds Encapsulate<T>(GameObject obj, T[] renderers) where T : Renderer
		{
			if(renderers.Length == 0)
				return new Bounds(obj.transform.position, Vector3.zero);
			var bounds = renderers[0].bounds;
			for(var i = 1; i < renderers.Length; i++)
				bounds.Encapsulate(renderers[i].bounds);
			return bounds;
		}

		/// <summary>
		/// Components of type T on root and below, inactive objects included, in hierarchy order.
		/// </summary>
		public static T[] ComponentInAllChildren<T>(this GameObject root) where T : Component
		{
			return root.GetComponentsInChildren<T>(true);
		}

		/// <summary>
		/// The first object named name below obj, searched depth first; null when there is none.
		/// </summary>
		public static GameObject FindRecursive(this GameObject obj, string name)
		{
			var t = obj.transform;
			for(var i = 0; i < t.childCount; i++)
			{
				var child = t.GetChild(i).gameObject;
				if(child.name == name)
					return child;
				var found = FindRecursive(child, name);
				if(found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The first T on obj or below, inactive objects included.
		/// </summary>
		public static T FindComponentRecursive<T>(this GameObject obj) where T : Component
		{
			return obj.GetComponentInChildren<T>(true);
		}

		public static T FindComponentRecursive<T>(this Component component) where T : Component
		{
			return FindComponentRecursive<T>(component.gameObject);
		}

		public static void DestroyAllChildren(this Transform parent)
		{
			for(var i = parent.childCount - 1; i >= 0; i--)
				Object.Destroy(parent.GetChild(i).gameObject);
		}

		public static RectTransform RectTransform(this Component component)
		{
			return component.transform as RectTransform;
		}

		public static RectTransform RectTransform(this GameObject obj)
		{
			return obj.transform as RectTransform;
		}

		public static T[] ComponentInAllChildren<T>(this Component root) where T : Component
		{
			return root.gameObject.ComponentInAllChildren<T>();
		}

		/// <summary>
		/// World y of the top edge of the object's rect.
		/// </summary>
		public static float TopWorld(this GameObject obj)
		{
			var corners = new Vector3[4];
			obj.RectTransform().GetWorldCorners(corners);
			return Mathf.Max(corners[1].y, corners[2].y);
		}

		/// <summary>
		/// World point in the middle of the object's rect.
		/// </summary>
		public static Vector3 CenterWorld(this GameObject obj)
		{
			var corners = new Vector3[4];
			obj.RectTransform().GetWorldCorners(corners);
			return (corners[0] + corners[2]) * 0.5f;
		}

		public static float Clamp01(this float value)
		{
			return Mathf.Clamp01(value);
		}

		/// <summary>
		/// Puts obj and everything below it in the engine layer.
		/// </summary>
		public static void SetLayer(this GameObject obj, int layer)
		{
			obj.layer = layer;
			var t = obj.transform;
			for(var i = 0; i < t.childCount; i++)
				SetLayer(t.GetChild(i).gameObject, layer);
		}

		/// <summary>
		/// Resets the model's placement and measures its bounds relative to its pivot, for
		/// InscribeInParent.
		/// </summary>
		public static Bounds PrepareForInscription(this GameObject model)
		{
			var t = model.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			var bounds = CalcBounds(model);
			bounds.center -= t.position;
			return bounds;
		}

		/// <summary>
		/// Scales the model so bounds fit the parent RectTransform, and centres it there.
		/// </summary>
		public static void InscribeInParent(this GameObject model, Bounds bounds)
		{
			var parent = model.transform.parent as RectTransform;
			if(parent == null)
				return;
			var size = parent.rect.size;
			var extent = Mathf.Max(bounds.size.x, bounds.size.y, bounds.size.z);
			var scale = extent > 0 ? Mathf.Min(size.x, size.y) / extent : 1f;
			model.transform.localScale = new Vector3(scale, scale, scale);
			model.transform.localPosition = (Vector3)parent.rect.center - bounds.center * scale;
		}

		/// <summary>
		/// A tab shows its "Active" child when selected and its "Inactive" child otherwise.
		/// </summary>
		public static void ChangeTabView(Component tab, bool selected)
		{
			var active = FindRecursive(tab.gameObject, "Active");
			if(active != null)
				active.SetActive(selected);
			var inactive = FindRecursive(tab.gameObject, "Inactive");
			if(inactive != null)
				inactive.SetActive(!selected);
		}
	}

	public static class RectTransformExtensions
	{
		/// <summary>
		/// The size on the screen in pixels, canvas scaling included.
		/// </summary>
		public static Vector2 GetSize(this RectTransform rect)
		{
			var scale = rect.lossyScale;
			return new Vector2(rect.rect.width * scale.x, rect.rect.height * scale.y);
		}

		public static float GetWidth(this RectTransform rect)
		{
			return rect.rect.width;
		}

		public static float GetHeight(this RectTransform rect)
		{
			return rect.rect.height;
		}

		public static void SetSize(this RectTransform rect, Vector2 size)
		{
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
		}

		public static void SetHeight(this RectTransform rect, float height)
		{
			rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		}

		/// <summary>
		/// Moves the pivot without moving the rect.
		/// </summary>
		public static void SetPositionOfPivot(this RectTransform rect, Vector2 pivot)
		{
			var size = rect.rect.size;
			var shift = pivot - rect.pivot;
			rect.pivot = pivot;
			rect.anchoredPosition += new Vector2(shift.x * size.x, shift.y * size.y);
		}
	}
}
