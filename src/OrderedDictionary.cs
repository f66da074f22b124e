using System.Collections;
using System.Collections.Generic;

namespace SysaVo.WinForms.Internal
{
    /// <summary> Encapsulates an IDs collection and provides convinient methods for easy access to this collection.
    /// </summary>
    public abstract class OrderedDictionary<TKey, TValue> : MonitoredCollection<TValue>
    {
        /// <summary>
        /// Maps each item's key to the item so lookups by key skip scanning the list; every
        /// mutating override below keeps it in step with Items.
        /// </summary>
        private Dictionary<TKey, TValue> _ids;

        /// <summary> Default constructor </summary>
        public OrderedDictionary()
        {
            _ids = new Dictionary<TKey, TValue>();
        }

        /// <summary> A constructor providing additional parameters </summary>
        /// <param name="comparer">comparer</param>
        public OrderedDictionary(IEqualityComparer<TKey> comparer)
        {
            _ids = new Dictionary<TKey, TValue>(comparer);
        }

        #region properties

        /// <summary> Provides access to an IDs collection key by key</summary>
        public virtual TValue this[TKey key]
        {
            get
            {
                TValue res;
                if (_ids.TryGetValue(key, out res))
                {
                    return res;
                }
                // A missing key yields default(TValue), null for reference types, rather than
                // throwing, so callers must check the result.
                return default(TValue);
            }
        }

        #endregion

        #region abstract methods

        protected abstract TKey GetKeyFromValue(TValue key);

        #endregion

        #region MonitoredCollection methods overriden

        /// <summary>Removes all items</summary>
        protected override void ClearItems()
        {
            _ids.Clear();
            base.ClearItems();
        }

        /// <summary>Removes a command at a given position</summary>
        protected override void RemoveItem(int index)
        {
            // The key is read from the item before base removal, because afterwards Items[index]
            // refers to a different item.
            _ids.Remove(GetKeyFromValue(this.Items[index]));
            base.RemoveItem(index);
        }

        /// <summary>Replaces a command at a given position</summary>
        protected override void SetItem(int index, TValue item)
        {
            // A null slot has no key to drop, so the old entry is removed only for a non-null
            // item.
            if (this.Items[index] != null)
            {
                _ids.Remove(GetKeyFromValue(this.Items[index]));
            }

            // The indexer assigns rather than adds, so a duplicate key overwrites the map entry
            // silently while the list still holds both items.
            _ids[GetKeyFromValue(item)] = item;
            base.SetItem(index, item);
        }

        protected override void InsertItem(int index, TValue item)
        {
            TKey id = GetKeyFromValue(item);
            // With a key already present, the newer item wins in the map; removing either item
            // later drops the shared key entry.
            _ids[id] = item;
            base.InsertItem(index, item);
        }

        #endregion

        /// <summary>
        /// method should be called to update an ID reference if ID is being changed to allow the collection to update the ID in IDs collection
        /// </summary>
        protected void UpdateIdReference(TKey oldKey, TKey newKey)
        {
            // Throws KeyNotFoundException if oldKey is not present, so call this before the item
            // reports its new key anywhere else.
            TValue item = _ids[oldKey];
            _ids.Remove(oldKey);
            _ids[newKey] = item;
        }

        public bool Contains(TValue item)
        {
            if (item != null)
            {
                // Contains checks the key map first, so an item that matches by key but is a
                // different instance or value reports false.
                if (_ids.TryGetValue(GetKeyFromValue(item), out var existing))
                {
                    return EqualityComparer<TValue>.Default.Equals(item, existing);
                }
                return false;
            }
            // Null items have no key, so they fall back to the list's own linear search.
            return base.Contains(item);
        }
    }
}
