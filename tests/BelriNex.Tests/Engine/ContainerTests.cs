/*
 * Checks Container<IComponent>. It covers adding parts and getting them back by concrete type, and
 * collecting every part of an interface into a caller's list. It also covers removing parts with
 * or without calling Destroy, and CheckedAdd ignoring null. Part counts Destroy and Update calls
 * so the tests can see what reached it; OtherPart implements only IComponent.
 */
using System.Collections.Generic;
using Unity.Utils;
using Xunit;

namespace BelriNex.Tests.Engine
{
    public class ContainerTests
    {
        private class Part : IComponent, IDestroyableComponent, IUpdatableComponent
        {
            public bool Destroyed;
            public int Updates;
            public void Destroy() { Destroyed = true; }
            public void Update() { Updates++; }
        }

        private class OtherPart : IComponent
        {
        }

        [Fact]
        public void FindsPartsByType()
        {
            var container = new Container<IComponent>();
            var other = container.Add(new OtherPart());
            var part = container.Add(new Part());
            var updatable = new List<IUpdatableComponent> { new Part() };

            // The list starts with an unrelated Part, yet afterwards holds only the container's
            // Part, so GetAllOf replaces the list's contents rather than appending to them.
            container.GetAllOf(updatable);

            Assert.Same(part, container.Get<Part>());
            Assert.Same(other, container.Get<OtherPart>());
            Assert.Equal(new IUpdatableComponent[] { part }, updatable);
        }

        [Fact]
        public void RemovingDestroysOnlyWhenAsked()
        {
            var container = new Container<IComponent>();
            var kept = container.Add(new Part());
            // Passing false removes the part without calling its Destroy; the default call below
            // does destroy.
            container.RemoveAllOf<Part>(false);
            var destroyed = container.Add(new Part());
            container.RemoveAllOf<Part>();

            Assert.False(kept.Destroyed);
            Assert.True(destroyed.Destroyed);
            // Once no Part is left, Get returns null instead of throwing.
            Assert.Null(container.Get<Part>());
        }

        [Fact]
        public void CheckedAddSkipsNull()
        {
            var container = new Container<IComponent>();
            Assert.Null(container.CheckedAdd((Part)null));
            Assert.Empty(container.AllOf<IComponent>());
        }
    }
}
