/*
 * Carries the position and value of one collection item as event data; both are set once by the
 * constructor, and the private setters keep them read-only to handlers.
 */
using System;


// ReSharper disable once CheckNamespace
namespace SysaVo.WinForms.Internal
{
    public class CollectionItemChangedEventArgs<T> : EventArgs
    {
        private T _item;
        public T Item 
        {
            get => _item;
            private set => _item = value; 
        }

        private int _index;
        public int Index
        {
            get => _index;
            private set => _index = value;
        }

        public CollectionItemChangedEventArgs(int index, T item)
        {
            Index = index;
            Item = item;
        }
    }
}
