/*
 * Holds the produced weapons of one WeaponType. Entries are kept sorted by DescriptionId with at
 * most one entry per id, and entries whose count reaches zero are dropped. Weight is the total
 * weight held. Locked is weight kept counted in Weight after units left through a lockSpace
 * change; Unlock frees one unit of it at a time and ReleaseLocked frees all of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public class WeaponList : IEnumerable<ProducedWeapon>
    {
        readonly List<ProducedWeapon> _list = new List<ProducedWeapon>();
        readonly ILogger _log;

        IEnumerator<ProducedWeapon> IEnumerable<ProducedWeapon>.GetEnumerator() { return _list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _list.GetEnumerator(); }

        public WeaponList(ILogger log, WeaponType type)
        {
            _log = log;
            Type = type;
        }

        public int Weight { get; private set; }
        public WeaponType Type { get; private set; }
        public int Count { get { return _list.Count; } }
        public int Locked { get; private set; }
        public ProducedWeapon this[int i] { get { return _list[i]; } }

        /// <summary>
        /// The weight change is the unit weight times count. With weight 5 and count -3, lockSpace
        /// true raises Locked by 15 and leaves Weight unchanged; lockSpace false lowers Weight by
        /// 15.
        /// </summary>
        public void Change(Config.Config config, int id, int count, bool lockSpace)
        {
            var weightChange = config.WeaponWeight(Type, id) * count;
            if (lockSpace)
                Locked -= weightChange;
            else
                Weight += weightChange;
            var row = -1;
            var addRow = 0;
            // A single pass finds a matching entry and, because the list is sorted, counts the
            // entries with smaller ids; when there is no match, that count is the insertion index
            // that keeps the order.
            for (var i = 0; i != _list.Count; ++i)
            {
                if (_list[i].DescriptionId == id)
                {
                    row = i;
                    var newCount = _list[i].Count + count;
                    if (newCount < 0)
                        _log.Error("Change to negative count {4}.{3}: {0} + {1} => {2}", _list[i].Count, count, newCount, id, Type);
                    // A result below zero is logged and then clamped to zero, which removes the
                    // entry below.
                    _list[i] = new ProducedWeapon(id, Math.Max(newCount, 0));
                    break;
                }
                if (_list[i].DescriptionId < id)
                    ++addRow;
            }

            if (row == -1)
            {
                // Only a positive count creates a new entry; a zero or negative count for an
                // absent id just logs.
                if (count > 0)
                    _list.Insert(addRow, new ProducedWeapon(id, count));
                else
                    _log.Error("Add units with negative count {0}: {1}", id, count);
            }
            else if (_list[row].Count == 0)
                _list.RemoveAt(row);
        }

        public void Clear()
        {
            Weight = 0;
            _list.Clear();
            Locked = 0;
        }

        /// <summary>
        /// Returns 0 for an id with no entry.
        /// </summary>
        public int CountProduced(int id)
        {
            for (var i = 0; i != _list.Count; ++i)
            {
                var w = _list[i];
                if (w.DescriptionId == id)
                    return w.Count;
            }
            return 0;
        }

        public void ReleaseLocked()
        {
            // All locked weight leaves Weight at once, so that space becomes free capacity again.
            Weight -= Locked;
            Locked = 0;
        }

        /// <summary>
        /// Frees one unit's weight from both Locked and Weight. It throws when less than one unit's
        /// weight is locked; for example, Locked 3 and weight 5 throws.
        /// </summary>
        public void Unlock(Config.Config config, int id)
        {
            var weight = config.WeaponWeight(Type, id);
            if (weight <= Locked)
            {
                Locked -= weight;
                Weight -= weight;
            }
            else
                throw new Exception(string.Format("Unlock more than locked: {0}, {1} ({2})", Locked, weight, id));
        }
    }
}
