/*
 * Base for the serializable audio tables. Init walks Entries once, keeps the first entry for each
 * id and lets the subclass store it. ClipInfo runs Init before every lookup, so callers need no
 * separate setup.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using JetBrains.Annotations;
using UnityEngine;

namespace BelriNex.Unity.Game.Audio {
	[System.Serializable]
	public abstract class AudioEntriesCollection<T> where T : AudioConfigEntryBase {
	    public T[] Entries;
	    public T Default;

		private bool _inited = false;
		private readonly HashSet<int> _storedIds = new HashSet<int>();

	    private bool CheckStored(int id) {
		    if (_storedIds.Contains(id)) {
			    // Duplicates of id 0 are dropped silently, while any other repeated id logs a
			    // warning and the later entry is ignored.
			    if (id != 0) {
			        Debug.LogWarningFormat("Collection already has item with id {0}", id);
			    }

			    return false;
		    }

		    _storedIds.Add(id);
			return true;
	    }

		protected abstract int GetId(T entry);
		protected abstract void StoreEntry(T entry);

	    public virtual void Init() {
			if (_inited) {
				return;
			}
			
			foreach (var entry in Entries) {
				if (entry != null && CheckStored(GetId(entry))) {
					StoreEntry(entry);
				}
			}

			_inited = true;
		}

		/// <summary>
		/// defValue is taken by ref, so the value read after Init() is the one a subclass Init just
		/// assigned, not the null it held before the first lookup.
		/// </summary>
		protected AudioClipInfo ClipInfo<TKey>(Dictionary<TKey, AudioClipInfo> dic, TKey id, ref AudioClipInfo defValue) {
		    Init();
            return dic.GetOrDefault(id, defValue);
		}
	}
}
