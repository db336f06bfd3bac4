/*
 * A read-only, filtered view over a list of library images for a gallery. SetContents replaces the
 * full list and clears the filter, SetFilter sets the search text, and both rebuild the list of
 * visible positions. The rebuild compares the old and new visible positions and raises a Remove or
 * Add event for each changed run, so bound controls can update in place. When an addition brings
 * in a category that was not shown before, the whole batch is replaced by one Reset. The mutating
 * IList members throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;

using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class LIbraryImageCollection : NotifyPropertyChanged, IList<ImageSource>, INotifyCollectionChanged
	{
		/// <summary>
		/// Every image given to SetContents, in order, including those the filter hides.
		/// </summary>
		private List<ImageSource> mRawList;

		/// <summary>
		/// Ascending positions in mRawList of the visible images; Count, the indexer and
		/// enumeration all read through this list.
		/// </summary>
		private List<int> mIndexes;
		private string mFilter;
		private TextSearcher mSearcher;

		public LIbraryImageCollection()
		{
			mRawList = new List<ImageSource>();
			mIndexes = new List<int>();
		}

		/// <summary>
		/// The searcher is replaced before reset so that matchesFilter uses the new text; a null
		/// filter is searched as empty text.
		/// </summary>
		public void SetFilter(string filter)
		{
			mFilter = filter;
			mSearcher = new TextSearcher(mFilter ?? String.Empty, true);
			reset();
		}

		public void SetContents(params ImageSource[] items)
		{
			SetContents((IEnumerable<ImageSource>)items);
		}

		/// <summary>
		/// The filter is cleared but the old searcher is kept; matchesFilter ignores it while the
		/// filter is empty.
		/// </summary>
		public void SetContents(IEnumerable<ImageSource> items)
		{
			// The visible positions refer to the old list, so the view is emptied before the list
			// is replaced.
			if (mIndexes.Count > 0)
			{
				mIndexes = new List<int>();
				OnPropertyChanged("Count");
				OnPropertyChanged("Item[]");
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}

			mRawList.Clear();
			mFilter = null;

			if (items != null)
			{
				foreach (ImageSource item in items)
				{
					mRawList.Add(item);
				}
			}

			reset();
		}

		private void reset()
		{
			List<int> newIndexes = new List<int>();

			for (int i = 0; i < mRawList.Count; i++)
			{
				ImageSource image = mRawList[i];

				// With an empty filter every entry passes, null ones included, because
				// matchesFilter then returns true.
				if ((image != null && String.IsNullOrEmpty(mFilter)) || matchesFilter(image))
				{
					newIndexes.Add(i);
				}
			}

			// Events are raised only when the visible positions differ in count or in some entry.
			bool raiseCollectionChanged = newIndexes.Count != mIndexes.Count;
			if (!raiseCollectionChanged)
			{
				for (int i = 0; i < newIndexes.Count; i++)
				{
					if (newIndexes[i] != mIndexes[i])
					{
						raiseCollectionChanged = true;
						break;
					}
				}
			}

			if (raiseCollectionChanged)
			{
				List<int> oldIndexes = mIndexes;
				mIndexes = newIndexes;

				if (newIndexes.Count != oldIndexes.Count)
				{
					OnPropertyChanged("Count");
				}

				OnPropertyChanged("Item[]");

				// Both lists are ascending, so they are walked together like a merge. The offset
				// counts how far earlier events have shifted the view, so each Remove index
				// matches the list as it stands at that point. Example: old [0,1,2,3] and new
				// [0,2,4]: 0 matches; 1 is removed at index 1 and offset becomes -1; 2 matches; 3
				// is removed at index 3-1=2; then 4 is added at index 2.
				List<NotifyCollectionChangedEventArgs> batch = new List<NotifyCollectionChangedEventArgs>();

				int o = 0;
				int n = 0;
				int offset = 0;
				while (o < oldIndexes.Count && n < newIndexes.Count)
				{
					// Old positions below the next new one are no longer visible and are consumed
					// as one removal run.
					if (newIndexes[n] > oldIndexes[o])
					{
						int first = o;
						int number = 0;
						do
						{
							o++;
							number++;
						}
						while (o < oldIndexes.Count && newIndexes[n] > oldIndexes[o]);

						if (number == 1)
						{
							batch.Add(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, mRawList[oldIndexes[first]], first + offset));
						}
						else
						{
							batch.Add(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, getLinearSet(oldIndexes, first, number), first + offset));
						}

						offset -= number;
					}

					// New positions below the next old one were not visible before; they are
					// consumed as one addition run, indexed by their place in the new list.
					if (o < oldIndexes.Count && oldIndexes[o] > newIndexes[n])
					{
						int first = n;
						int number = 0;
						do
						{
							n++;
							number++;
						}
						while (n < newIndexes.Count && oldIndexes[o] > newIndexes[n]);

						if (number == 1)
						{
							batch.Add(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, mRawList[newIndexes[first]], first));
						}
						else
						{
							batch.Add(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, getLinearSet(newIndexes, first, number), first));
						}

						offset += number;
					}

					// A position present in both lists stays, so both cursors advance.
					if (o < oldIndexes.Count && n < newIndexes.Count && oldIndexes[o] == newIndexes[n])
					{
						o++;
						n++;
					}
				}

				// Old positions left over after the new list is exhausted are removed as one
				// trailing run.
				if (o < oldIndexes.Count)
				{
					int first = o;
					int number = oldIndexes.Count - o;
					if (number == 1)
					{
						batch.Add(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, mRawList[oldIndexes[first]], first + offset));
					}
					else
					{
						batch.Add(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, getLinearSet(oldIndexes, first, number), first + offset));
					}

					offset -= number;
				}

				// New positions beyond the end of the old list are appended as one run.
				if (n < newIndexes.Count)
				{
					int first = n;
					int number = newIndexes.Count - n;
					if (number == 1)
					{
						batch.Add(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, mRawList[newIndexes[first]], first));
					}
					else
					{
						batch.Add(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, getLinearSet(newIndexes, first, number), first));
					}

					offset += number;
				}

				// Adding an item of a category that was not shown before requires a reset of the gallery
				HashSet<string> categories = null;
				foreach (NotifyCollectionChangedEventArgs args in batch)
				{
					if (args.Action == NotifyCollectionChangedAction.Add)
					{
						// The categories shown before the change are gathered only once, and only
						// if the batch contains an addition.
						if (categories == null)
						{
							categories = new HashSet<string>();
							foreach (int index in oldIndexes)
							{
								categories.Add(ImageLibrary.GetLibraryCategory(mRawList[index]));
							}
						}

						bool reset = false;
						foreach (ImageSource item in args.NewItems)
						{
							if (!categories.Contains(ImageLibrary.GetLibraryCategory(item)))
							{
								// Both loops must stop right after this, because the batch being
								// enumerated has just been replaced.
								batch.Clear();
								batch.Add(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
								reset = true;
								break;
							}
						}

						if (reset)
						{
							break;
						}
					}
				}

				foreach (NotifyCollectionChangedEventArgs args in batch)
				{
					OnCollectionChanged(args);
				}
			}
		}

		/// <summary>
		/// Copies count images, starting at the given index in a position list, to form the item
		/// list of a multi-item event.
		/// </summary>
		private IList getLinearSet(List<int> indexes, int index, int count)
		{
			object[] set = new object[count];
			for (int i = 0; i < set.Length; i++)
			{
				set[i] = mRawList[indexes[index + i]];
			}

			return set;
		}

		/// <summary>
		/// Feeds the matcher the image's name, then its category, then its tags, and stops adding
		/// tags once CanMatch turns false; the result is the matcher's Matches.
		/// </summary>
		private bool matchesFilter(ImageSource item)
		{
			if (String.IsNullOrEmpty(mFilter) || mSearcher == null)
			{
				return true;
			}

			IMultiTextMatcher matcher = mSearcher.CreateMultiMatcher();

			matcher.AddMatchText(ImageLibrary.GetLibraryName(item));
			matcher.AddMatchText(ImageLibrary.GetLibraryCategory(item));

			foreach (string tag in ImageLibrary.GetLibraryTagList(item))
			{
				if (!matcher.CanMatch)
				{
					break;
				}

				matcher.AddMatchText(tag);
			}

			return matcher.Matches;
		}

		public ImageSource this[int index]
		{
			get { return mRawList[mIndexes[index]]; }
		}

		/// <summary>
		/// Linear search by reference over the visible items, so the index returned is in the
		/// filtered view, not in mRawList.
		/// </summary>
		public int IndexOf(ImageSource item)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i] == item)
				{
					return i;
				}
			}

			return -1;
		}
		void IList<ImageSource>.Insert(int index, ImageSource item)
		{
			throw new NotSupportedException();
		}
		void IList<ImageSource>.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}
		ImageSource IList<ImageSource>.this[int index]
		{
			get { return this[index]; }
			set { throw new NotSupportedException(); }
		}

		void ICollection<ImageSource>.Add(ImageSource item)
		{
			throw new NotSupportedException();
		}

		void ICollection<ImageSource>.Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(ImageSource item)
		{
			return IndexOf(item) >= 0;
		}

		/// <summary>
		/// Copies only the visible items, through a temporary list built by enumeration.
		/// </summary>
		public void CopyTo(ImageSource[] array, int arrayIndex)
		{
			new List<ImageSource>(this).CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return mIndexes.Count; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		bool ICollection<ImageSource>.Remove(ImageSource item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Yields the visible images in the order of their positions.
		/// </summary>
		public IEnumerator<ImageSource> GetEnumerator()
		{
			foreach (int index in mIndexes)
			{
				yield return mRawList[index];
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (CollectionChanged != null)
			{
				CollectionChanged(this, e);
			}
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;
	}
}
