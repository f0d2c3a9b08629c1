using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.Utils
{
	/// <summary>
	/// Pools of prefab instances, one per prefab. Free instances wait inactive under the pool's
	/// parent; taken ones are handed out active and come back through ReturnToPool.
	/// </summary>
	public class PoolManager
	{
		private readonly Transform _root;
		private readonly Dictionary<GameObject, PoolOne> _pools = new Dictionary<GameObject, PoolOne>();
		/// <summary>
		/// The pool of every instance the pools made, free or taken.
		/// </summary>
		private readonly Dictionary<GameObject, PoolOne> _owners = new Dictionary<GameObject, PoolOne>();
		private readonly HashSet<GameObject> _taken = new HashSet<GameObject>();

		public PoolManager(Transform root)
		{
			_root = root;
		}

		/// <summary>
		/// Makes the pool for prefab with count free instances under parent (the manager's root
		/// when null). An existing pool for the prefab is returned, grown to count if smaller.
		/// </summary>
		public PoolOne CreatePool(GameObject prefab, int count = 0, Transform parent = null)
		{
			PoolOne pool;
			if(!_pools.TryGetValue(prefab, out pool))
			{
				pool = new PoolOne(this, prefab, parent != null ? parent : _root);
				_pools.Add(prefab, pool);
			}
			pool.Grow(count);
			return pool;
		}

		public IEnumerable<GameObject> AllPrefabs()
		{
			return _pools.Keys;
		}

		/// <summary>
		/// Takes an instance of prefab; an empty pool first grows by increasePoolIfEmpty (at
		/// least one).
		/// </summary>
		public GameObject GetFromPool(GameObject prefab, int increasePoolIfEmpty = 0)
		{
			return CreatePool(prefab).GetFromPool(increasePoolIfEmpty);
		}

		public PooledObject GetPooledObject(GameObject prefab, int increasePoolIfEmpty = 0)
		{
			return CreatePool(prefab).GetPooledObject(increasePoolIfEmpty);
		}

		/// <summary>
		/// Gives obj back to its pool and switches it off. With reparent it also moves back under
		/// the pool's parent. An object already back is left alone; one that no pool made is
		/// destroyed.
		/// </summary>
		public void ReturnToPool(GameObject obj, bool reparent = true, bool worldPositionStays = false)
		{
			PoolOne pool;
			if(!_owners.TryGetValue(obj, out pool))
			{
				Debug.LogWarningFormat("Object {0} was not made by a pool; destroyed", obj.name);
				Object.Destroy(obj);
			}
			else if(_taken.Remove(obj))
			{
				pool.Put(obj, reparent, worldPositionStays);
			}
		}

		/// <summary>
		/// Returns every child of parent that a pool handed out; other children stay.
		/// </summary>
		public void AllChildrenToPool(Transform parent, bool reparent = true, bool worldPositionStays = false)
		{
			TailChildrenToPool(parent, 0, reparent, worldPositionStays);
		}

		/// <summary>
		/// Like AllChildrenToPool for the children from index keep on.
		/// </summary>
		public void TailChildrenToPool(Transform parent, int keep, bool reparent = true, bool worldPositionStays = false)
		{
			for(var i = parent.childCount - 1; i >= keep; --i)
			{
				var child = parent.GetChild(i).gameObject;
				if(_taken.Contains(child))
					ReturnToPool(child, reparent, worldPositionStays);
			}
		}

		public void ReturnAllToPool()
		{
			foreach(var obj in new List<GameObject>(_taken))
				ReturnToPool(obj);
		}

		/// <summary>
		/// Destroys every instance, free or taken, and forgets the pools.
		/// </summary>
		public void Clear()
		{
			foreach(var obj in _owners.Keys)
				Object.Destroy(obj);
			_owners.Clear();
			_taken.Clear();
			_pools.Clear();
		}

		public class PoolOne
		{
			private readonly PoolManager _manager;
			private readonly GameObject _prefab;
			private readonly Transform _parent;
			private readonly Stack<GameObject> _free = new Stack<GameObject>();
			private int _total;

			internal PoolOne(PoolManager manager, GameObject prefab, Transform parent)
			{
				_manager = manager;
				_prefab = prefab;
				_parent = parent;
			}

			public GameObject GetFromPool(int increasePoolIfEmpty = 0)
			{
				if(_free.Count == 0)
					Add(Mathf.Max(1, increasePoolIfEmpty));
				var obj = _free.Pop();
				obj.SetActive(true);
				_manager._taken.Add(obj);
				return obj;
			}

			public PooledObject GetPooledObject(int increasePoolIfEmpty = 0)
			{
				return new PooledObject(GetFromPool(increasePoolIfEmpty), _manager);
			}

			/// <summary>
			/// Makes or destroys free instances until the pool holds size in all; taken ones are
			/// never destroyed.
			/// </summary>
			public void SetPoolSize(int size)
			{
				Grow(size);
				while(_total > size && _free.Count > 0)
				{
					var obj = _free.Pop();
					_manager._owners.Remove(obj);
					Object.Destroy(obj);
					_total--;
				}
			}

			internal void Grow(int size)
			{
				if(_total < size)
					Add(size - _total);
			}

			internal void Put(GameObject obj, bool reparent, bool worldPositionStays)
			{
				obj.SetActive(false);
				if(reparent)
					obj.transform.SetParent(_parent, worldPositionStays);
				_free.Push(obj);
			}

			private void Add(int count)
			{
				for(var i = 0; i < count; i++)
				{
					var obj = Object.Instantiate(_prefab, _parent, false);
					obj.name = _prefab.name;
					obj.SetActive(false);
					_manager._owners.Add(obj, this);
					_free.Push(obj);
					_total++;
				}
			}
		}

		/// <summary>
		/// An instance taken from a pool; Destroy gives it back.
		/// </summary>
		public struct PooledObject
		{
			private readonly GameObject _model;
			private readonly PoolManager _manager;

			public PooledObject(GameObject model, PoolManager manager)
			{
				_model = model;
				_manager = manager;
			}

			public GameObject Model
			{
				get { return _model; }
			}

			public void Destroy()
			{
				if(Model != null)
					_manager.ReturnToPool(Model);
			}
		}
	}
}
