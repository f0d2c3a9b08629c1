using System.Collections.Generic;

namespace Unity.Utils
{
	/// <summary>
	/// The parts of one object, found by type. Removing a part destroys it when asked and it is an
	/// IDestroyableComponent.
	/// </summary>
	public class Container<T> where T : class
	{
		private readonly List<T> _items;

		public Container()
		{
			_items = new List<T>();
		}

		public Container(int capacity)
		{
			_items = new List<T>(capacity);
		}

		public TItem Add<TItem>(TItem item) where TItem : T
		{
			_items.Add(item);
			return item;
		}

		/// <summary>
		/// Adds item unless it is null; returns it either way.
		/// </summary>
		public TItem CheckedAdd<TItem>(TItem item) where TItem : class, T
		{
			if(item != null)
				_items.Add(item);
			return item;
		}

		/// <summary>
		/// The first part of type TItem, or null.
		/// </summary>
		public TItem Get<TItem>() where TItem : class
		{
			for(var i = 0; i < _items.Count; i++)
			{
				var item = _items[i] as TItem;
				if(item != null)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Fills result, after clearing it, with every part of type TItem.
		/// </summary>
		public void GetAllOf<TItem>(List<TItem> result) where TItem : class
		{
			result.Clear();
			for(var i = 0; i < _items.Count; i++)
			{
				var item = _items[i] as TItem;
				if(item != null)
					result.Add(item);
			}
		}

		public IEnumerable<TItem> AllOf<TItem>() where TItem : class
		{
			var result = new List<TItem>();
			GetAllOf(result);
			return result;
		}

		public bool Remove(T item, bool destroy)
		{
			if(!_items.Remove(item))
				return false;
			if(destroy)
				Destroy(item);
			return true;
		}

		public void RemoveAllOf<TItem>(bool destroy = true) where TItem : class
		{
			foreach(var item in AllOf<TItem>())
				Remove(item as T, destroy);
		}

		/// <summary>
		/// Destroys every part, last added first, and empties the container.
		/// </summary>
		public void DestroyAll()
		{
			for(var i = _items.Count - 1; i >= 0; i--)
				Destroy(_items[i]);
			_items.Clear();
		}

		private static void Destroy(T item)
		{
			var destroyable = item as IDestroyableComponent;
			if(destroyable != null)
				destroyable.Destroy();
		}
	}

	public static class ContainerUtils
	{
		/// <summary>
		/// Destroys the parts of every container in the list; null entries are skipped. The list
		/// itself is left as it is.
		/// </summary>
		public static void DestroyAll<T>(this IList<Container<T>> containers) where T : class
		{
			for(var i = 0; i < containers.Count; i++)
			{
				if(containers[i] != null)
					containers[i].DestroyAll();
			}
		}
	}
}
