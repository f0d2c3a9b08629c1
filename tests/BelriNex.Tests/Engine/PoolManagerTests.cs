/*
 * Checks that PoolManager reuses GameObjects made from a prefab. Objects handed out are active and
 * may be put under any parent. On return they are deactivated and taken off that parent, and the
 * next request for the same prefab gets the same object back. GetPooledObject gives a wrapper
 * whose Destroy returns the object, and AllChildrenToPool returns only children that came from the
 * pool.
 */
using Unity.Utils;
using UnityEngine;
using Xunit;

namespace BelriNex.Tests.Engine
{
    [Collection("Engine")]
    public class PoolManagerTests
    {
        public PoolManagerTests()
        {
            UnityEngine.Engine.Reset();
        }

        [Fact]
        public void ReturnedObjectIsHandedOutAgain()
        {
            var pool = new PoolManager(new GameObject("Pool").transform);
            var prefab = new GameObject("Icon");
            var list = new GameObject("List");

            var icon = pool.GetFromPool(prefab);
            icon.transform.SetParent(list.transform, false);
            pool.ReturnToPool(icon);

            Assert.False(icon.activeSelf);
            // Returning detaches the icon from the list, so the list's child count drops back to
            // zero.
            Assert.Equal(0, list.transform.childCount);
            var again = pool.GetFromPool(prefab);
            Assert.Same(icon, again);
            Assert.True(again.activeSelf);
        }

        [Fact]
        public void PooledObjectReturnedTwiceIsFreeOnce()
        {
            var pool = new PoolManager(new GameObject("Pool").transform);
            var prefab = new GameObject("Icon");

            var pooled = pool.GetPooledObject(prefab);
            // If the second Destroy counted again, the two requests below would both receive this
            // one object. NotSame shows it is handed out once and a new object is made for the
            // other request.
            pooled.Destroy();
            pooled.Destroy();

            Assert.NotSame(pool.GetFromPool(prefab), pool.GetFromPool(prefab));
        }

        [Fact]
        public void AllChildrenToPoolLeavesOtherChildren()
        {
            var pool = new PoolManager(new GameObject("Pool").transform);
            var prefab = new GameObject("Row");
            var list = new GameObject("List");
            // Header is made directly, not from the pool, so AllChildrenToPool must leave it where
            // it is.
            new GameObject("Header").transform.SetParent(list.transform, false);
            pool.GetFromPool(prefab).transform.SetParent(list.transform, false);
            pool.GetFromPool(prefab).transform.SetParent(list.transform, false);

            pool.AllChildrenToPool(list.transform);

            Assert.Equal(1, list.transform.childCount);
            Assert.Equal("Header", list.transform.GetChild(0).name);
        }
    }
}
