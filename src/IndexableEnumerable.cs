/*
 * Adapts an array or a list, generic or not, to IIndexableEnumerable<T>, so callers get a count,
 * typed and untyped indexing, and enumeration through one interface. Each factory picks a private
 * wrapper that only keeps a reference to the source, so later changes to the source show through
 * the wrapper.
 */
using System.Collections;
using System.Collections.Generic;


// ReSharper disable once CheckNamespace
namespace SysaVo.WinForms.Internal
{
    public static class IndexableEnumerable<T>
    {
        public static IIndexableEnumerable<T> FromArray(T[] array)
        {
            // An array converts to IList<T>, so arrays reuse the typed list wrapper.
            return new ListEnumerable(array);
        }

        public static IIndexableEnumerable<T> FromList(IList<T> list)
        {
            return new ListEnumerable(list);
        }

        public static IIndexableEnumerable<T> FromList(IList list)
        {
            // Items are cast to T only when read, so an item of the wrong type fails at that read
            // rather than here.
            return new UntypedListEnumerable(list);
        }

        sealed class ListEnumerable : IIndexableEnumerable<T>
        {
            private IList<T> _list;
            public ListEnumerable(IList<T> list)
            {
                _list = list;
            }

            int IIndexableEnumerable<T>.Count => _list.Count;

            public IEnumerator<T> GetEnumerator()
            {
                return _list.GetEnumerator();
            }

            T IIndexableEnumerable<T>.this[int index] => _list[index];

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable) _list).GetEnumerator();
            }

            object IIndexableEnumerable.this[int index] => _list[index];
        }

        sealed class UntypedListEnumerable : IIndexableEnumerable<T>
        {
            private IList _list;
            public UntypedListEnumerable(IList array)
            {
                _list = array;
            }

            int IIndexableEnumerable<T>.Count => _list.Count;

            public IEnumerator<T> GetEnumerator()
            {
                // Each item is cast only when enumeration reaches it.
                foreach (var item in _list)
                {
                    yield return (T) item;
                }
            }

            T IIndexableEnumerable<T>.this[int index] => (T) _list[index];

            IEnumerator IEnumerable.GetEnumerator()
            {
                // Yields the list's items as stored, without the cast to T.
                return _list.GetEnumerator();
            }

            object IIndexableEnumerable.this[int index] => _list[index];
        }
    }
}
