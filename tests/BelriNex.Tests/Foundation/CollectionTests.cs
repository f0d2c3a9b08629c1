/*
 * Checks three foundation collections. Deque keeps its order through removals at the front and
 * many additions at the back. LookBackHeap pops keys by priority after one priority is lowered.
 * MiniJSON round-trips nested values in both compact and pretty form and returns null for
 * malformed input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Common.Nexus.MiniJSON;
using Xunit;

namespace BelriNex.Tests.Foundation
{
    public class CollectionTests
    {
        [Fact]
        public void DequeKeepsOrderAcrossWrapAndGrowth()
        {
            var deque = new Deque<int>();
            for (var i = 0; i < 3; i++) deque.AddToBack(i);
            // Removing from the front before adding seven more moves the start of the items away
            // from the beginning while the back keeps growing.
            deque.RemoveFromFront();
            for (var i = 3; i < 10; i++) deque.AddToBack(i);
            // Remove of a middle item returns true, and the items after it close the gap in order.
            Assert.True(deque.Remove(5));
            Assert.Equal(new[] { 1, 2, 3, 4, 6, 7, 8, 9 }, deque.ToArray());
            Assert.Equal(1, deque[0]);
            Assert.Equal(9, deque.Back());
        }

        [Fact]
        public void LookBackHeapPopsByKeyAfterLoweringOne()
        {
            var heap = new LookBackHeap(0);
            heap.Reset(5);
            heap.Push(0, 50);
            heap.Push(1, 20);
            heap.Push(2, 40);
            heap.Push(3, 30);
            // Item 2's priority drops from 40 to 10, so the pops go 2 (10), 1 (20), 3 (30), 0
            // (50).
            heap.ShiftUp(2, 10);
            var order = new List<int>();
            while (heap.Count > 0) order.Add(heap.PopMin());
            Assert.Equal(new[] { 2, 1, 3, 0 }, order);
        }

        [Fact]
        public void JsonRoundTripsPlainObjects()
        {
            var value = new Dictionary<string, object>
            {
                { "name", "a \"quoted\"\nline" },
                { "buildings", new List<object> { 1L, -2.5, true, null, new Dictionary<string, object> { { "x", 3L } } } },
            };
            foreach (var pretty in new[] { false, true })
            {
                var back = (Dictionary<string, object>) Json.Deserialize(Json.Serialize(value, pretty));
                Assert.Equal("a \"quoted\"\nline", back["name"]);
                var list = (List<object>) back["buildings"];
                // Whole numbers come back as long and others as double, so the expected values use
                // 1L and -2.5.
                Assert.Equal(new object[] { 1L, -2.5, true, null }, list.Take(4).ToArray());
                Assert.Equal(3L, ((Dictionary<string, object>) list[4])["x"]);
            }
            // Malformed JSON makes Deserialize return null instead of throwing.
            Assert.Null(Json.Deserialize("{\"a\": }"));
        }
    }
}
