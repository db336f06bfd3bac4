/*
 * Presents a flat list of category headers and palette entries as a read-only, observable view
 * that hides entries not matching a search filter and entries under collapsed headers. The full
 * list lives in mRawList, and mIndexes holds, in ascending order, the raw positions now visible;
 * the indexer, Count and enumeration all read through it. SetContents replaces everything and
 * shows every entry. SetFilter rebuilds the visible positions, and IndexUpdater turns the
 * difference into Add and Remove notifications. Header expand and collapse arrive through a weak
 * event manager and insert or remove just that header's entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Collections;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// The IList mutators all throw NotSupportedException, so contents change only through
    /// SetContents and SetFilter.
    /// </summary>
    internal class PaletteItemCollection : Sketch.ObjectModel.NotifyPropertyChanged, IList<object>, INotifyCollectionChanged, IWeakEventListener
    {
        public PaletteItemCollection()
        {
            mRawList = new List<object>();
            mIndexes = new List<int>();
        }

        /// <summary>
        /// Yields every raw entry, including headers and hidden entries, in stored order. As an
        /// iterator it reads mRawList lazily, so calling SetContents during enumeration makes the
        /// List enumerator throw.
        /// </summary>
        public IEnumerable<object> GetRawList()
        {
            foreach (object o in mRawList)
            {
                yield return o;
            }
        }

        /// <summary>
        /// A null filter is searched as an empty string, and matchesFilter treats a null or empty
        /// mFilter as matching everything. Clearing the filter therefore shows every entry under an
        /// expanded header again, along with each header that has entries.
        /// </summary>
        public void SetFilter(string filter)
        {
            mFilter = filter;
            mSearcher = new TextSearcher(mFilter ?? string.Empty, true);
            updateIndexesByFilter();
        }

        public void ClearContents()
        {
            // Empties the palette through SetContents, so header listeners are detached and a
            // Reset is raised.
            SetContents(new object[] { });
        }

        public void SetContents(params object[] items)
        {
            SetContents((IEnumerable)items);
        }

        /// <summary>
        /// Listeners on the old headers are removed before the list is cleared, so expand changes
        /// from discarded headers stop reaching this collection.
        /// </summary>
        public void SetContents(IEnumerable items)
        {
            foreach (object o in mRawList)
            {
                PaletteCategoryHeader header = o as PaletteCategoryHeader;
                if (header != null)
                {
                    IsExpandedChangedEventManager.RemoveListener(header, this);
                }
            }

            mRawList.Clear();
            // The filter is dropped but mSearcher is kept. matchesFilter checks mFilter first, so
            // the old searcher goes unused until SetFilter replaces it.
            mFilter = null;
            if (items != null)
            {
                foreach (object o in items)
                {
                    mRawList.Add(o);
                    PaletteCategoryHeader header = o as PaletteCategoryHeader;
                    if (header != null)
                    {
                        IsExpandedChangedEventManager.AddListener(header, this);
                    }
                }
            }

            // Every raw position becomes visible, including entries under collapsed headers, until
            // the next SetFilter recomputes visibility with the expanded state taken into account.
            mIndexes.Clear();
            for (int i = 0; i < mRawList.Count; ++i)
            {
                mIndexes.Add(i);
            }

            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            // One Reset tells bound views to re-read the whole list instead of receiving per-item
            // events.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Walks mRawList once and builds the sorted list of positions that should be visible. A
        /// header is added lazily, just before its first matching entry, so headers with no matches
        /// disappear; a collapsed header with matches is still shown, but its entries are not.
        /// Entries before any header are shown whenever they match. Example: raw [H1, a, b, H2, c]
        /// with only c matching gives [3, 4], or [3] if H2 is collapsed.
        /// </summary>
        private void updateIndexesByFilter()
        {
            List<int> newIndexes = new List<int>();
            PaletteCategoryHeader header = null;
            // -1 means either that no header has been seen yet or that the current header has
            // already been added.
            int curHeaderIndex = -1;
            for (int i = 0; i < mRawList.Count; ++i)
            {
                PaletteCategoryHeader newHeader = mRawList[i] as PaletteCategoryHeader;
                if (newHeader != null)
                {
                    header = newHeader;
                    curHeaderIndex = i;
                    continue;
                }

                PaletteItem item = mRawList[i] as PaletteItem;
                // Objects that are neither a header nor a PaletteItem arrive here as null and
                // always match.
                bool matchesFilter = this.matchesFilter(item, header);

                if (matchesFilter)
                {
                    if (curHeaderIndex != -1)
                    {
                        newIndexes.Add(curHeaderIndex);
                        curHeaderIndex = -1;
                    }

                    if (header == null || header.IsExpanded)
                    {
                        newIndexes.Add(i);
                    }
                }
            }

            // The new list is ascending because positions were added in raw order, which the merge
            // in IndexUpdater relies on.
            IndexUpdater.UpdateIndexes(this, newIndexes);
        }

        /// <summary>
        /// Turns the collection's current visible positions into a new sorted list in a single
        /// merge pass. It edits mIndexes in place and groups neighbouring insertions, and
        /// neighbouring removals, into one Add or Remove notification each. A fresh instance holds
        /// each pass's cursors, so no state carries over between updates.
        /// </summary>
        private class IndexUpdater
        {
            private IndexUpdater()
            {
            }

            public static void UpdateIndexes(PaletteItemCollection collection, List<int> newIndexes)
            {
                IndexUpdater updater = new IndexUpdater();
                updater.updateIndexes(collection, newIndexes);
            }

            /// <summary>
            /// mOldIndexes is the collection's own mIndexes, not a copy, so each notification is
            /// raised when the list already matches it. Example, going from old [0,1,2,3] to new
            /// [0,2,4]: 0 is kept; 1 is marked removed; reaching 2 raises the removal of raw 1 at
            /// position 1; 3 is marked removed; inserting 4 first raises that removal at position
            /// 2; finally an Add of raw 4 at position 2 leaves [0,2,4].
            /// </summary>
            private void updateIndexes(PaletteItemCollection collection, List<int> newIndexes)
            {
                mCollection = collection;
                mOldIndexes = collection.mIndexes;
                mNewIndexes = newIndexes;
                mFirstAddedIndex = -1;
                mFirstRemovedIndex = -1;
                mOldPosition = 0;
                mNewPosition = 0;

                while (mOldPosition < mOldIndexes.Count && mNewPosition < newIndexes.Count)
                {
                    // A smaller new position is missing from the old list, so it is inserted here.
                    // Any pending removal run is flushed first, so runs never overlap.
                    if (newIndexes[mNewPosition] < mOldIndexes[mOldPosition])
                    {
                        this.finishRemovedIndexes(mOldPosition);
                        mOldIndexes.Insert(mOldPosition, newIndexes[mNewPosition]);
                        if (mFirstAddedIndex == -1)
                        {
                            mFirstAddedIndex = mOldPosition;
                        }
                        mNewPosition++;
                        mOldPosition++;
                    }
                    else if (newIndexes[mNewPosition] > mOldIndexes[mOldPosition])
                    {
                        // An old position smaller than the next new one is no longer visible. It
                        // stays in the list for now and only starts or extends a removal run,
                        // which is flushed when a kept or added position follows.
                        this.finishAddedIndexes(mOldPosition);
                        if(mFirstRemovedIndex == -1)
                        {
                            mFirstRemovedIndex = mOldPosition;
                        }
                        mOldPosition++;
                    }
                    else
                    {
                        // Equal positions stay visible and end both any pending add run and any
                        // pending removal run.
                        this.finishAddedIndexes(mOldPosition);
                        this.finishRemovedIndexes(mOldPosition);
                        mNewPosition++;
                        mOldPosition++;
                    }
                }

                // Old positions left after the new list is used up are all removals; the final
                // flush below raises them.
                while (mOldPosition < mOldIndexes.Count)
                {
                    this.finishAddedIndexes(mOldPosition);
                    if (mFirstRemovedIndex == -1)
                    {
                        mFirstRemovedIndex = mOldPosition;
                    }
                    mOldPosition++;
                }

                // New positions left after the old list is used up are appended at the end.
                while (mNewPosition < mNewIndexes.Count)
                {
                    this.finishRemovedIndexes(mOldPosition);
                    mOldIndexes.Insert(mOldPosition, newIndexes[mNewPosition]);
                    if (mFirstAddedIndex == -1)
                    {
                        mFirstAddedIndex = mOldPosition;
                    }
                    mNewPosition++;
                    mOldPosition++;
                }

                // Flushes whichever run is still open. At most one can be, since starting either
                // kind flushes the other.
                this.finishRemovedIndexes(mOldIndexes.Count);
                this.finishAddedIndexes(mOldIndexes.Count);
            }

            /// <summary>
            /// Raises one Add for the run from mFirstAddedIndex up to endIndex, whose positions are
            /// already in mOldIndexes. A single item uses the single-item constructor; longer runs
            /// pass an array with the starting index.
            /// </summary>
            private void finishAddedIndexes(int endIndex)
            {
                if (mFirstAddedIndex >= 0)
                {
                    int count = endIndex - mFirstAddedIndex;
                    if (count > 0)
                    {
                        mCollection.OnPropertyChanged("Count");
                        mCollection.OnPropertyChanged("Item[]");

                        if (count == 1)
                        {
                            mCollection.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, mCollection.mRawList[mOldIndexes[mFirstAddedIndex]], mFirstAddedIndex));
                        }
                        else
                        {
                            object[] items = new object[count];
                            for (int i = 0; i < items.Length; ++i)
                            {
                                items[i] = mCollection.mRawList[mOldIndexes[mFirstAddedIndex + i]];
                            }
                            mCollection.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, mFirstAddedIndex));
                        }
                    }

                    mFirstAddedIndex = -1;
                }
            }

            /// <summary>
            /// Captures the run's items before removing their positions from mOldIndexes, so the
            /// Remove notification raised at the run's start can carry them.
            /// </summary>
            private void finishRemovedIndexes(int endIndex)
            {
                if (mFirstRemovedIndex >= 0)
                {
                    int count = endIndex - mFirstRemovedIndex;
                    if (count > 0)
                    {
                        if (count == 1)
                        {
                            object item = mCollection.mRawList[mOldIndexes[mFirstRemovedIndex]];
                            mOldIndexes.RemoveAt(mFirstRemovedIndex);

                            mCollection.OnPropertyChanged("Count");
                            mCollection.OnPropertyChanged("Item[]");
                            mCollection.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, mFirstRemovedIndex));
                        }
                        else
                        {
                            object[] removedItems = new object[count];
                            for (int i = 0; i < removedItems.Length; ++i)
                            {
                                removedItems[i] = mCollection.mRawList[mOldIndexes[mFirstRemovedIndex + i]];
                            }
                            mOldIndexes.RemoveRange(mFirstRemovedIndex, count);

                            mCollection.OnPropertyChanged("Count");
                            mCollection.OnPropertyChanged("Item[]");
                            mCollection.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems, mFirstRemovedIndex));
                        }

                        // The removed entries sat before the cursor, so the cursor moves back by
                        // their number to keep pointing at the same old position. Example:
                        // removing one entry while at position 2 puts the cursor at 1.
                        mOldPosition -= count;
                    }
                    mFirstRemovedIndex = -1;
                }
            }

            private PaletteItemCollection mCollection;
            private List<int> mOldIndexes;
            private List<int> mNewIndexes;
            private int mFirstAddedIndex;
            private int mFirstRemovedIndex;
            private int mOldPosition;
            private int mNewPosition;
        }

        /// <summary>
        /// An empty filter, a missing searcher, a non-PaletteItem or an unnamed entry always counts
        /// as a match. Otherwise a fresh multi-matcher is given the entry name and, when there is a
        /// header, its category name, and the matcher's Matches result decides.
        /// </summary>
        private bool matchesFilter(PaletteItem item, PaletteCategoryHeader header)
        {
            if (string.IsNullOrEmpty(mFilter) || mSearcher == null || item == null || string.IsNullOrEmpty(item.Name))
            {
                return true;
            }
            IMultiTextMatcher matcher = mSearcher.CreateMultiMatcher();
            matcher.AddMatchText(item.Name);
            if(header != null)
            {
                matcher.AddMatchText(header.CategoryName);
            }
            return matcher.Matches;
        }

        /// <summary>
        /// Handles expand and collapse from headers in mRawList by editing mIndexes directly and
        /// raising a single Add or Remove, instead of rerunning the filter. It returns true for
        /// this manager's events and false for any other, as IWeakEventListener expects.
        /// </summary>
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(IsExpandedChangedEventManager))
            {
                int index = mRawList.IndexOf(sender);
                PaletteCategoryHeader header = sender as PaletteCategoryHeader;
                if (header != null)
                {
                    if (index >= 0)
                    {
                        if (header.IsExpanded)
                        {
                            // New entries go right after the header's visible position. The loop
                            // scans raw entries up to the next header and inserts each accepted
                            // one in order, so the raised Add covers one contiguous block starting
                            // at curIndex.
                            int curIndex = mIndexes.IndexOf(index) + 1;
                            int rawListIndex = index + 1;
                            int newCount = 0;
                            List<object> newItems = new List<object>();

                            while (rawListIndex < mRawList.Count)
                            {
                                if (mRawList[rawListIndex] is PaletteCategoryHeader)
                                {
                                    break;
                                }
                                PaletteItem item = mRawList[rawListIndex] as PaletteItem;
                                if (matchesFilter(item, header))
                                {
                                    newItems.Add(item);
                                    mIndexes.Insert(curIndex + newCount, rawListIndex);
                                    newCount++;
                                }
                                rawListIndex++;
                            }

                            if (newItems.Count > 0)
                            {
                                this.OnPropertyChanged("Count");
                                this.OnPropertyChanged("Item[]");
                                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems.ToArray(), curIndex));
                            }
                        }
                        else
                        {
                            int curIndex = mIndexes.IndexOf(index) + 1;
                            if (curIndex != -1)
                            {
                                // Scans raw entries after the header, up to the next header, and
                                // removes those that are visible. curRawIndex stays put after a
                                // removal because the next visible entry slides into that slot,
                                // and mIndexes being sorted keeps the two cursors in step.
                                int rawListIndex = index + 1;
                                int curRawIndex = curIndex;
                                List<object> removeItems = new List<object>();
                                while (rawListIndex < mRawList.Count)
                                {
                                    if (mRawList[rawListIndex] is PaletteCategoryHeader || curRawIndex >= mIndexes.Count)
                                    {
                                        break;
                                    }
                                    if (mIndexes[curRawIndex] == rawListIndex)
                                    {
                                        removeItems.Add(mRawList[rawListIndex]);
                                        mIndexes.RemoveAt(curRawIndex);
                                    }
                                    ++rawListIndex;
                                }
                                if (removeItems.Count > 0)
                                {
                                    this.OnPropertyChanged("Count");
                                    this.OnPropertyChanged("Item[]");
                                    // The removed entries were contiguous right after the header,
                                    // so one Remove at curIndex describes them all.
                                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removeItems.ToArray(), curIndex));
                                }
                            }
                        }
                    }
                }

                return true;
            }
            return false;
        }

        #region IEnumerable<object> Members

        /// <summary>
        /// Maps a visible position to its raw entry; an index at or above Count makes the inner
        /// list throw.
        /// </summary>
        public object this[int index]
        {
            get { return mRawList[mIndexes[index]]; }
        }

        /// <summary>
        /// A linear search by reference over visible entries only, so hidden entries report -1 and
        /// Contains returns false for them.
        /// </summary>
        public int IndexOf(object item)
        {
            for(int i = 0; i < Count; ++i)
            {
                if(this[i] == item)
                {
                    return i;
                }
            }
            return -1;
        }

        void IList<object>.Insert(int index, object item)
        {
            throw new NotSupportedException();
        }

        void IList<object>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        object IList<object>.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        void ICollection<object>.Add(object item)
        {
            throw new NotSupportedException();
        }

        void ICollection<object>.Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(object item)
        {
            return this.IndexOf(item) >= 0;
        }

        /// <summary>
        /// Copies the visible entries by enumerating this collection into a temporary list.
        /// </summary>
        public void CopyTo(object[] array, int arrayIndex)
        {
            new List<object>(this).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return mIndexes.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        bool ICollection<object>.Remove(object item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Enumerates visible entries lazily, so changing mIndexes during the loop makes the List
        /// enumerator throw.
        /// </summary>
        public IEnumerator<object> GetEnumerator()
        {
            foreach (int index in mIndexes)
            {
                yield return mRawList[index];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// All raw entries, both headers and palette items in display order, including hidden ones.
        /// </summary>
        private List<object> mRawList;
        /// <summary>
        /// Ascending raw positions of the visible entries, with no duplicates; the merge and the
        /// expand and collapse handlers assume both.
        /// </summary>
        private List<int> mIndexes;
        private string mFilter;
        private TextSearcher mSearcher;

        #region INotifyCollectionChanged Members

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        /// <summary>
        /// A WPF weak event manager for the header IsExpandedChanged event, so headers do not keep
        /// the collection alive through an event handler.
        /// </summary>
        private class IsExpandedChangedEventManager : WeakEventManager
        {
            /// <summary>
            /// Creates and registers the manager on first use; later calls get the registered
            /// instance.
            /// </summary>
            private static IsExpandedChangedEventManager CurrentManager
            {
                get
                {
                    Type managerType = typeof(IsExpandedChangedEventManager);
                    IsExpandedChangedEventManager manager = GetCurrentManager(managerType) as IsExpandedChangedEventManager;
                    if (manager == null)
                    {
                        manager = new IsExpandedChangedEventManager();
                        SetCurrentManager(managerType, manager);
                    }

                    return manager;
                }
            }

            public static void AddListener(PaletteCategoryHeader source, IWeakEventListener listener)
            {
                CurrentManager.ProtectedAddListener(source, listener);
            }

            public static void RemoveListener(PaletteCategoryHeader source, IWeakEventListener listener)
            {
                CurrentManager.ProtectedRemoveListener(source, listener);
            }

            /// <summary>
            /// WeakEventManager calls this when the first listener for a header is added, and calls
            /// StopListening when the last one is removed.
            /// </summary>
            protected override void StartListening(object source)
            {
                ((PaletteCategoryHeader)source).IsExpandedChanged += OnIsExpandedChanged;
            }

            protected override void StopListening(object source)
            {
                ((PaletteCategoryHeader)source).IsExpandedChanged -= OnIsExpandedChanged;
            }

            private void OnIsExpandedChanged(object sender, EventArgs e)
            {
                this.DeliverEvent(sender, e);
            }
        }
    }
}
