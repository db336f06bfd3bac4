/*
 * Stores items under a two-part key, a string ID type plus a 64-bit ID value, and exposes them
 * through the standard IDictionary<IdPair, TItem> contract. Items live in an outer table keyed by
 * ID type, each holding an inner table keyed by ID value. Every public entry point routes through
 * getIdTable, which maps a null type to an empty string, so null and empty types always share one
 * inner table. A running count is kept beside the tables, and inner tables are dropped once
 * emptied. The Keys and Values views read the owner's tables directly, so they always reflect its
 * current contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
    /// <summary>
    /// A dictionary which stores items by identifier pairs (an ID type and an ID value).
    /// </summary>
    /// <typeparam name="TItem">The type of the items stored in the dictionary.</typeparam>
    public sealed class IdentifiedObjectDictionary<TItem> : IDictionary<IdPair, TItem>
    {
        #region Fields

        /// <summary>
        /// Outer table from ID type to an inner table from ID value to item. A null type is never
        /// stored as a key; getIdTable always substitutes an empty string first.
        /// </summary>
        private Dictionary<string, Dictionary<long, TItem>> mTypeTable;
        /// <summary>
        /// Total number of items across all inner tables, kept by hand so Count need not add up
        /// every inner table. Add, Remove, the indexer setter and Clear are the only places that
        /// change it, and each must stay in step with the tables.
        /// </summary>
        private int mCount;
        /// <summary>
        /// Both views are created on first use and then reused, since each holds nothing but a
        /// reference back to this dictionary.
        /// </summary>
        private KeyCollection mKeyCollection;
        private ValueCollection mValueCollection;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentifiedObjectDictionary&lt;TItem&gt;"/> class.
        /// </summary>
        public IdentifiedObjectDictionary()
        {
            mTypeTable = new Dictionary<string, Dictionary<long, TItem>>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Finds the inner table for a type, returning null when none exists and create is false.
        /// With create true, a missing table is made and registered first, so the caller always
        /// gets a table it can write to.
        /// </summary>
        private Dictionary<long, TItem> getIdTable(string idType, bool create)
        {
            Dictionary<long, TItem> idTable;
            // Null is read as an empty string here and again when adding, which is why Add(null,
            // 5, x) and ContainsId(String.Empty, 5) refer to the same entry.
            if (!mTypeTable.TryGetValue(idType ?? String.Empty, out idTable))
            {
                if (create == true)
                {
                    idTable = new Dictionary<long, TItem>();
                    mTypeTable.Add(idType ?? String.Empty, idTable);
                }
            }
            return idTable;
        }

        /// <summary>
        /// Associates an item with an ID.  The item will be stored using the type and value passed.
        /// </summary>
        /// <param name="idType">The type of the ID to associate the item with.  If null, it will be treated as an empty string.</param>
        /// <param name="idValue">The value of the ID to associate the item with.</param>
        /// <param name="value">The item to associate with the given ID.</param>
        public void Add(string idType, long idValue, TItem value)
        {
            // Dictionary.Add throws ArgumentException on a duplicate value before mCount++ runs,
            // so the count is left correct. For a type that is new, the inner table is created and
            // kept even though the add that follows cannot then be a duplicate.
            getIdTable(idType, create: true).Add(idValue, value);
            mCount++;
        }

        /// <summary>
        /// Determines whether the dictionary contains the identifier passed.
        /// </summary>
        /// <param name="idType">The type of the ID to check for.  If null, it will be treated as an empty string.</param>
        /// <param name="idValue">The value of the ID to check for.</param>
        /// <returns>Returns true if the identifier pair is found in the dictionary, otherwise returns false.</returns>
        public bool ContainsId(string idType, long idValue)
        {
            Dictionary<long, TItem> idTable = getIdTable(idType, create: false);
            // A type with no inner table cannot hold the value, so there is no lookup to do.
            return idTable != null && idTable.ContainsKey(idValue);
        }

        /// <summary>
        /// Removes the identifier (and any associated item) passed.
        /// </summary>
        /// <param name="idType">The type of the ID to remove.  If null, it will be treated as an empty string.</param>
        /// <param name="idValue">The value of the ID to remove.</param>
        /// <returns>Returns true if successful, otherwise false.</returns>
        public bool Remove(string idType, long idValue)
        {
            Dictionary<long, TItem> idTable = getIdTable(idType, create: false);
            // The inner table is looked up without creating one, so removing from an unknown type
            // adds nothing to the outer table.
            if (idTable != null && idTable.Remove(idValue) == true)
            {
                // An inner table left empty is removed from the outer table. Enumeration therefore
                // never visits empty types, and a type reappears only when an item is added to it
                // again.
                if (idTable.Count == 0)
                {
                    mTypeTable.Remove(idType ?? String.Empty);
                }
                mCount--;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the item associated with an ID's type and value.
        /// </summary>
        /// <param name="idType">The type of the ID to lookup the item associated with.  If null, it will be treated as an empty string.</param>
        /// <param name="idValue">The value of the ID to lookup the item associated with.</param>
        /// <param name="item">Receives the found item.  If the pair does not exist in the dictionary, a default value will be stored in this parameter.</param>
        /// <returns>Returns true if the pair was found in the dictionary or false if the pair was not found.</returns>
        public bool TryGetValue(string idType, long idValue, out TItem item)
        {
            // A missing type and a missing value both give false with item set to default(TItem),
            // so callers cannot tell the two cases apart.
            Dictionary<long, TItem> idTable = getIdTable(idType, create: false);
            if (idTable != null)
            {
                return idTable.TryGetValue(idValue, out item);
            }
            item = default(TItem);
            return false;
        }

        /// <summary>
        /// Gets or sets the item associated with an ID's type and value.  If setting an item for an ID already in the dictionary, the value will be overwritten.  If setting an item for an ID which does not already exist in the dictionary, a new ID will be added along with the item.
        /// </summary>
        public TItem this[string idType, long idValue]
        {
            get
            {
                // A missing type ends in the KeyNotFoundException below, and a missing value
                // throws the same exception from the inner dictionary's indexer, so the getter
                // never returns a default value.
                Dictionary<long, TItem> idTable = getIdTable(idType, create: false);
                if (idTable != null)
                {
                    return idTable[idValue];
                }
                throw new KeyNotFoundException();
            }
            set
            {
                // The setter creates the inner table if needed. It counts the entry only when the
                // value was not already present, so overwriting an existing item leaves Count
                // unchanged.
                Dictionary<long, TItem> idTable = getIdTable(idType, create: true);
                if (!idTable.ContainsKey(idValue))
                {
                    mCount++;
                }
                idTable[idValue] = value;
            }
        }

        #endregion

        #region IDictionary<IdPair, TItem> Members

        /// <summary>
        /// Associates an item with an ID.  The item will be stored using the type and value from the identifier pair passed.
        /// </summary>
        /// <param name="key">The identifier pair of the ID to associate the item with.</param>
        /// <param name="value">The item to associate with the given ID.</param>
        /// <exception cref="ArgumentException">An item with the same key already exists in this dictionary.</exception>
        public void Add(IdPair key, TItem value)
        {
            // The IdPair overloads unpack the pair and delegate, so null-type handling and
            // counting are shared with the string/long overloads.
            Add(key.IdType, key.Value, value);
        }

        /// <summary>
        /// Determines whether the dictionary contains an identifier pair.
        /// </summary>
        /// <param name="key">The identifier pair to check for.</param>
        /// <returns>Returns true if the item is found in the dictionary, otherwise returns false.</returns>
        public bool ContainsKey(IdPair key)
        {
            return ContainsId(key.IdType, key.Value);
        }

        /// <summary>
        /// Removes an identifier (and any associated item) from the dictionary stored using the identifier pair passed.
        /// </summary>
        /// <param name="key">The identifier pair of the ID to remove.</param>
        /// <returns>Returns true if successful, otherwise false.</returns>
        public bool Remove(IdPair key)
        {
            return Remove(key.IdType, key.Value);
        }

        /// <summary>
        /// Gets the item associated with an identifier pair.
        /// </summary>
        /// <param name="key">The identifier pair to lookup the item associated with.</param>
        /// <param name="value">Receives the found item.  If the identifier does not exist in the dictionary, a default value will be stored in this parameter.</param>
        /// <returns>Returns true if the identifier pair was found in the dictionary or false if the pair was not found.</returns>
        public bool TryGetValue(IdPair key, out TItem value)
        {
            return TryGetValue(key.IdType, key.Value, out value);
        }

        /// <summary>
        /// Gets or sets the item associated with an identifier pair.  If setting an item for an ID already in the dictionary, the value will be overwritten.  If setting an item for an ID which does not already exist in the dictionary, a new ID will be added along with the item.
        /// </summary>
        public TItem this[IdPair key]
        {
            get
            {
                return this[key.IdType, key.Value];
            }
            set
            {
                this[key.IdType, key.Value] = value;
            }
        }

        /// <summary>
        /// Gets a collection containing the identifier pairs for the items stored in the collection.
        /// </summary>
        public ICollection<IdPair> Keys
        {
            get
            {
                // The same view instance is returned on every call; it is live, not a snapshot.
                if (mKeyCollection == null)
                {
                    mKeyCollection = new KeyCollection(this);
                }
                return mKeyCollection;
            }
        }

        /// <summary>
        /// Gets a collection containing the items stored in the collection.
        /// </summary>
        public ICollection<TItem> Values
        {
            get
            {
                if (mValueCollection == null)
                {
                    mValueCollection = new ValueCollection(this);
                }
                return mValueCollection;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<IdPair,TItem>> Members

        /// <summary>
        /// Goes through Add, so a duplicate key throws ArgumentException as for the public
        /// overload.
        /// </summary>
        void ICollection<KeyValuePair<IdPair, TItem>>.Add(KeyValuePair<IdPair, TItem> item)
        {
            Add(item.Key.IdType, item.Key.Value, item.Value);
        }

        /// <summary>
        /// Removes all entries from the dictionary.
        /// </summary>
        public void Clear()
        {
            // Dropping the outer table discards every inner table at once; the count is reset to
            // match.
            mTypeTable.Clear();
            mCount = 0;
        }

        /// <summary>
        /// The key must be present and the stored value must equal the given one under
        /// EqualityComparer&lt;TItem&gt;.Default. For example, key ("Screen", 3) mapped to A makes
        /// Contains(("Screen", 3), B) false.
        /// </summary>
        bool ICollection<KeyValuePair<IdPair, TItem>>.Contains(KeyValuePair<IdPair, TItem> item)
        {
            Dictionary<long, TItem> idTable = getIdTable(item.Key.IdType, create: false);
            if (idTable != null)
            {
                TItem sourceValue;
                if (idTable.TryGetValue(item.Key.Value, out sourceValue))
                {
                    return EqualityComparer<TItem>.Default.Equals(sourceValue, item.Value);
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the number of entries in the dictionary.
        /// </summary>
        public int Count
        {
            get { return mCount; }
        }

        bool ICollection<KeyValuePair<IdPair, TItem>>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes only when both key and value match, then calls Remove(string, long), so the
        /// count update and empty-table pruning happen in one place.
        /// </summary>
        bool ICollection<KeyValuePair<IdPair, TItem>>.Remove(KeyValuePair<IdPair, TItem> item)
        {
            Dictionary<long, TItem> idTable = getIdTable(item.Key.IdType, create: false);
            if (idTable != null)
            {
                TItem sourceValue;
                if (idTable.TryGetValue(item.Key.Value, out sourceValue) && EqualityComparer<TItem>.Default.Equals(sourceValue, item.Value))
                {
                    return Remove(item.Key.IdType, item.Key.Value);
                }
            }
            return false;
        }

        /// <summary>
        /// Checks run before any element is written, so a rejected call leaves the array untouched.
        /// </summary>
        void ICollection<KeyValuePair<IdPair, TItem>>.CopyTo(KeyValuePair<IdPair, TItem>[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException("arrayIndex", (object)arrayIndex, Ralbevio.LannoRex.Sketch.Properties.Resources.ArgumentOutOfRangeException_MustBeNonNegative);
            }
            if (array.Rank > 1)
            {
                throw new ArgumentException((Resources.ArgumentException_ArrayMustBeSingleDimensional), "array");
            }
            // Requires room for every entry from arrayIndex onward. For example, with 3 entries
            // and arrayIndex 2, the array needs at least 5 slots, and a length of 4 throws.
            if (arrayIndex + mCount > array.Length)
            {
                throw new ArgumentException((Resources.ArgumentException_NotEnoughSpaceFromIndexInArray));
            }

            // Entries are written grouped by type, in the order the outer and inner Dictionary
            // instances enumerate, which matches GetEnumerator's order.
            foreach (KeyValuePair<string, Dictionary<long, TItem>> typePair in mTypeTable)
            {
                foreach (KeyValuePair<long, TItem> idPair in typePair.Value)
                {
                    array[arrayIndex++] = new KeyValuePair<IdPair, TItem>(new IdPair(typePair.Key, idPair.Key), idPair.Value);
                }
            }
        }

        #endregion

        #region IEnumerable<KeyValuePair<IdPair,TItem>> Members

        /// <summary>
        /// Gets an enumerator which iterates over each item in the collection.
        /// </summary>
        /// <returns>Returns an enumerator which iterates over each item in the collection.</returns>
        public IEnumerator<KeyValuePair<IdPair, TItem>> GetEnumerator()
        {
            // Keys are rebuilt from the stored type string, so an item added with a null type
            // comes back with IdType set to an empty string. Changing the dictionary while this
            // enumeration is in progress makes the underlying Dictionary enumerator throw
            // InvalidOperationException.
            foreach (var tablePair in mTypeTable)
            {
                foreach (var pair in tablePair.Value)
                {
                    yield return new KeyValuePair<IdPair, TItem>(new IdPair(tablePair.Key, pair.Key), pair.Value);
                }
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Classes

        /// <summary>
        /// Read-only live view of the keys; every member reads the owner's fields at call time.
        /// </summary>
        private class KeyCollection : ICollection<IdPair>
        {
            #region Fields

            private IdentifiedObjectDictionary<TItem> mOwner;

            #endregion

            #region Constructors

            public KeyCollection(IdentifiedObjectDictionary<TItem> owner)
            {
                mOwner = owner;
            }

            #endregion

            #region ICollection<IdPair> Members

            /// <summary>
            /// Uses the owner's hashed lookup instead of scanning the keys.
            /// </summary>
            public bool Contains(IdPair item)
            {
                return mOwner.ContainsKey(item);
            }

            public void CopyTo(IdPair[] array, int arrayIndex)
            {
                if (array == null)
                {
                    throw new ArgumentNullException("array");
                }
                if (arrayIndex < 0)
                {
                    throw new ArgumentOutOfRangeException("arrayIndex", (object)arrayIndex, Ralbevio.LannoRex.Sketch.Properties.Resources.ArgumentOutOfRangeException_MustBeNonNegative);
                }
                if (array.Rank > 1)
                {
                    throw new ArgumentException((Resources.ArgumentException_ArrayMustBeSingleDimensional), "array");
                }
                // Uses the same space check as the owner's CopyTo, based on the owner's current
                // count.
                if (arrayIndex + mOwner.mCount > array.Length)
                {
                    throw new ArgumentException((Resources.ArgumentException_NotEnoughSpaceFromIndexInArray));
                }

                foreach (KeyValuePair<string, Dictionary<long, TItem>> typePair in mOwner.mTypeTable)
                {
                    foreach (KeyValuePair<long, TItem> idPair in typePair.Value)
                    {
                        array[arrayIndex++] = new IdPair(typePair.Key, idPair.Key);
                    }
                }
            }

            public int Count
            {
                get { return mOwner.Count; }
            }

            /// <summary>
            /// Add, Clear and Remove on this view always throw NotSupportedException; changes must
            /// go through the dictionary itself.
            /// </summary>
            public bool IsReadOnly
            {
                get { return true; }
            }

            public void Add(IdPair item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Remove(IdPair item)
            {
                throw new NotSupportedException();
            }

            #endregion

            #region IEnumerable<IdPair> Members

            public IEnumerator<IdPair> GetEnumerator()
            {
                foreach (var tablePair in mOwner.mTypeTable)
                {
                    foreach (var pair in tablePair.Value)
                    {
                        yield return new IdPair(tablePair.Key, pair.Key);
                    }
                }
            }

            #endregion

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// Read-only live view of the items, in the same grouped order as the keys.
        /// </summary>
        private class ValueCollection : ICollection<TItem>
        {
            #region Fields

            private IdentifiedObjectDictionary<TItem> mOwner;

            #endregion

            #region Constructors

            public ValueCollection(IdentifiedObjectDictionary<TItem> owner)
            {
                mOwner = owner;
            }

            #endregion

            #region ICollection<TItem> Members

            /// <summary>
            /// Values are not indexed, so this scans every item and compares with
            /// EqualityComparer&lt;TItem&gt;.Default; the cost grows with the total item count.
            /// </summary>
            public bool Contains(TItem item)
            {
                foreach (TItem existingItem in this)
                {
                    if (EqualityComparer<TItem>.Default.Equals(item, existingItem))
                    {
                        return true;
                    }
                }
                return false;
            }

            public void CopyTo(TItem[] array, int arrayIndex)
            {
                if (array == null)
                {
                    throw new ArgumentNullException("array");
                }
                if (arrayIndex < 0)
                {
                    throw new ArgumentOutOfRangeException("arrayIndex", (object)arrayIndex, Ralbevio.LannoRex.Sketch.Properties.Resources.ArgumentOutOfRangeException_MustBeNonNegative);
                }
                if (array.Rank > 1)
                {
                    throw new ArgumentException((Resources.ArgumentException_ArrayMustBeSingleDimensional), "array");
                }
                if (arrayIndex + mOwner.mCount > array.Length)
                {
                    throw new ArgumentException((Resources.ArgumentException_NotEnoughSpaceFromIndexInArray));
                }

                // Walks each inner table's values in turn, writing items in the same grouped order
                // used by the enumerators.
                foreach (Dictionary<long, TItem> idTable in mOwner.mTypeTable.Values)
                {
                    foreach (TItem item in idTable.Values)
                    {
                        array[arrayIndex++] = item;
                    }
                }
            }

            public int Count
            {
                get { return mOwner.Count; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public void Add(TItem item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Remove(TItem item)
            {
                throw new NotSupportedException();
            }

            #endregion

            #region IEnumerable<TItem> Members

            /// <summary>
            /// Like the owner's enumerator, this fails if the dictionary changes while it is being
            /// enumerated.
            /// </summary>
            public IEnumerator<TItem> GetEnumerator()
            {
                foreach (Dictionary<long, TItem> idTable in mOwner.mTypeTable.Values)
                {
                    foreach (TItem item in idTable.Values)
                    {
                        yield return item;
                    }
                }
            }

            #endregion

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }

        #endregion
    }
}
