/*
 * Each holder maps an int key to its Prev and Next neighbor holders.
 */
using System.Collections.Generic;

namespace Common.Nexus {
    public interface IMultiLinkedListElementHolder<T> {
        Dictionary<int, PrevNext<T>> GetMultiListElement();
    }

    public struct PrevNext<T> {
        internal IMultiLinkedListElementHolder<T> Prev, Next;
    }
}
