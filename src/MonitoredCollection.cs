using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;


// ReSharper disable once CheckNamespace
namespace SysaVo.WinForms.Internal
{
    /// <summary>
    /// Collection that raises <see cref="CollectionChanged"/> notifications when its items change.
    /// </summary>
    public class MonitoredCollection<T> : TraceableCollection<T>, IIndexableEnumerable<T>
    {
        /// <summary>
        /// Set while an item is being replaced through the indexer.
        /// </summary>
        public bool IsReplacing;

        /// <inheritdoc cref="CollectionChanged"/>
        private ListChangedEventHandler _collectionChanged;
        /// <summary>
        /// Thread-safe event for collection changing.
        /// </summary>
        /// <remarks>
        /// Uses <see cref="Interlocked.CompareExchange{T}(ref T, T, T)"/>.
        /// </remarks>
        public event ListChangedEventHandler CollectionChanged
        {
            add
            {
                // Lock-free subscribe: build the combined delegate from a snapshot, then publish
                // it only if the field still holds that snapshot. Otherwise retry from the value
                // another thread stored.
                var old = _collectionChanged;
                var source = old;
                do 
                {
                    if (source != old)
                    {
                        old = source;
                    }

                    var replace = (ListChangedEventHandler) Delegate.Combine(old, value);
                    // CompareExchange returns the value it found. If that differs from the
                    // snapshot, the loop repeats so no concurrent subscription is lost.
                    source = Interlocked.CompareExchange(ref _collectionChanged, replace, old);
                } 
                while (source != old);
            }
            remove
            {
                var old = _collectionChanged;
                var source = old;
                do
                {
                    if (source != old)
                    {
                        old = source;
                    }

                    // Removal uses the same retry loop. Delegate.Remove leaves the list unchanged
                    // when the handler was never added.
                    var replace = (ListChangedEventHandler) Delegate.Remove(old, value);
                    source = Interlocked.CompareExchange(ref _collectionChanged, replace, old);
                } 
                while (source != old);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            // The base list is updated before notifying, so handlers see the new item already at
            // the reported index.
            base.InsertItem(index, item);

            OnCollectionChanged(new ListChangedEventArgs(
                ListChangedType.ItemAdded, index));
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);

            OnCollectionChanged(new ListChangedEventArgs(
                ListChangedType.ItemChanged, index));
        }

        protected override void RemoveItem(int index)
        {
            var _ = this[index];
            base.RemoveItem(index);

            OnCollectionChanged(new ListChangedEventArgs(
                ListChangedType.ItemDeleted, index));
        }

        protected override void ClearItems()
        {
            base.ClearItems();

            // A clear reports Reset with index -1 rather than one deletion per item.
            OnCollectionChanged(new ListChangedEventArgs(
                ListChangedType.Reset, -1));
        }

        protected virtual void OnCollectionChanged(ListChangedEventArgs e)
        {
            // Without subscribers there is nothing to invoke, because the field stays null. The
            // field is read once, so a handler removed meanwhile on another thread leaves no null.
            var handler = _collectionChanged;
            if (handler is null)
            {
                return;
            }

            handler(this, e);
        }

        /// <summary>
        /// Replacement runs as a removal followed by an insertion, so listeners receive ItemDeleted
        /// and then ItemAdded at the same index rather than ItemChanged. IsReplacing is true during
        /// both notifications.
        /// </summary>
        public new T this[int index]
        {
            get => base[index];
            set
            {
                IsReplacing = true;
                try
                {
                    RemoveAt(index);
                    Insert(index, value);
                }
                finally
                {
                    IsReplacing = false;
                }
            }
        }

        /// <summary>
        /// Each item goes through Add, so a range of n items raises n ItemAdded notifications. An
        /// empty sequence raises none.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            foreach (var item in collection)
            {
                Add(item);
            }
        }
    }
}
