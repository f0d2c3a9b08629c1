/*
 * Navigation holds no state, and Update does nothing. The nested Cell stores building ids. Its
 * List method appends each id whose bit is still clear in a shared mask and then sets that bit, so
 * an id listed in several cells is collected once. Example: id 37 uses word 1, bit 5.
 */
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.User;

// ReSharper disable once CheckNamespace
namespace BelriNex.Model.Battle
{
    public class Navigation
    {
        public Navigation()
        {
        }

        public void Update(Size size, IEnumerable<IBuilding> source)
        {
        }

        private class Cell
        {
            private readonly List<int> _buildings = new List<int>();

            public Cell()
            {
            }

            public void Add(int building)
            {
                _buildings.Add(building);
            }

            public void List(List<int> result, uint[] mask)
            {
                for (var i = 0; i != _buildings.Count; i++)
                {
                    var id = _buildings[i];
                    var cell = id >> 5;
                    var bit = (1u << (id & 31));
                    // No such building in mask
                    if ((mask[cell] & bit) == 0)
                    {
                        mask[cell] ^= bit;
                        result.Add(id);
                    }
                }
            }
        }
    }
}
