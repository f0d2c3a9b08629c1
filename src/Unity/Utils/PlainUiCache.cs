using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Utils
{
	/// <summary>
	/// Reuses UI items across refills: LoopBegin starts a pass, LoopGet hands out the next item
	/// (made by the factory when the cache runs short) re-initialised, LoopEnd hides the items the pass left
	/// unused. Count is the number handed out in the pass.
	/// </summary>
	public class PlainUiCache<T> where T : Component, IUiCacheable
	{
		private readonly Func<int, T> _create;
		private readonly List<T> _items = new List<T>();

		public PlainUiCache(Func<int, T> create)
		{
			_create = create;
		}

		public int Count { get; private set; }

		public void LoopBegin()
		{
			Count = 0;
		}

		public T LoopGet()
		{
			if(Count == _items.Count)
				_items.Add(_create(Count));
			var item = _items[Count++];
			item.gameObject.SetActive(true);
			item.Reinit();
			return item;
		}

		public void LoopEnd()
		{
			for(var i = Count; i < _items.Count; i++)
				_items[i].gameObject.SetActive(false);
		}
	}
}
