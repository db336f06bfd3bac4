/*
 * The observable list behind a diagram's item and line tables. Besides the list it keeps an index
 * from Id to element, updated on every insert, remove, replace and clear. With item monitoring on,
 * it also listens to its elements: a changed Id re-indexes the element, and every property change
 * is passed on as ItemPropertyChanged so that undo can record it. An Id changed without notice
 * (undo writes it directly) is caught on lookup and the index is rebuilt. Clearing is raised before
 * the elements are removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	/// <summary>
	/// An observable collection whose edits undo can record and replay.
	/// </summary>
	internal interface IDiagramUndoableObservableCollection : IList, INotifyCollectionChanged
	{
		/// <summary>
		/// Raised before the collection is cleared, while it still holds its elements.
		/// </summary>
		event EventHandler Clearing;

		/// <summary>
		/// Raised when an element of the collection raises PropertyChanged.
		/// </summary>
		event PropertyChangedEventHandler ItemPropertyChanged;
	}

	/// <summary>
	/// An observable list of identified objects that can be looked up by Id.
	/// </summary>
	public class IndexingObservableCollectionTable<T> : ObservableCollection<T>, IDiagramUndoableObservableCollection
		where T : class, IIdentifiedObject, INotifyPropertyChanged
	{
		private Dictionary<long, T> mIndex = new Dictionary<long, T>();
		private bool mMonitorItems;

		/// <summary>
		/// Creates an empty table; <paramref name="monitorItems"/> makes it follow its elements'
		/// property changes (Id changes and ItemPropertyChanged).
		/// </summary>
		public IndexingObservableCollectionTable(bool monitorItems)
		{
			mMonitorItems = monitorItems;
		}

		/// <summary>
		/// Raised before the table is cleared.
		/// </summary>
		public event EventHandler Clearing;

		/// <summary>
		/// Raised when an element raises PropertyChanged (only with item monitoring on).
		/// </summary>
		public event PropertyChangedEventHandler ItemPropertyChanged;

		/// <summary>
		/// Returns the element with the Id; throws KeyNotFoundException when there is none.
		/// </summary>
		public T GetById(long id)
		{
			T item;
			if (!TryGetById(id, out item))
				throw new KeyNotFoundException();
			return item;
		}

		/// <summary>
		/// Looks up the element with the Id.
		/// </summary>
		public bool TryGetById(long id, out T item)
		{
			if (!mIndex.TryGetValue(id, out item) || item.Id != id)
			{
				// An element's Id may have been changed without notice (undo and redo write it
				// directly), leaving it under its old Id; the index is rebuilt from the list.
				mIndex.Clear();
				foreach (T element in this)
					if (element != null)
						mIndex[element.Id] = element;
				mIndex.TryGetValue(id, out item);
			}
			return item != null;
		}

		/// <summary>
		/// Tells whether an element has the Id.
		/// </summary>
		public bool ContainsId(long id)
		{
			T item;
			return TryGetById(id, out item);
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			attach(item);
		}

		protected override void RemoveItem(int index)
		{
			T item = this[index];
			base.RemoveItem(index);
			detach(item);
		}

		protected override void SetItem(int index, T item)
		{
			T oldItem = this[index];
			base.SetItem(index, item);
			detach(oldItem);
			attach(item);
		}

		protected override void ClearItems()
		{
			EventHandler clearing = Clearing;
			if (clearing != null)
				clearing(this, EventArgs.Empty);
			foreach (T item in this)
				detach(item);
			mIndex.Clear();
			base.ClearItems();
		}

		private void attach(T item)
		{
			if (item == null)
				return;
			mIndex[item.Id] = item;
			if (mMonitorItems)
				item.PropertyChanged += item_PropertyChanged;
		}

		private void detach(T item)
		{
			if (item == null)
				return;
			removeFromIndex(item);
			if (mMonitorItems)
				item.PropertyChanged -= item_PropertyChanged;
		}

		/// <summary>
		/// Removes the index entry of the element, found by its Id or else by search.
		/// </summary>
		private void removeFromIndex(T item)
		{
			T indexed;
			if (mIndex.TryGetValue(item.Id, out indexed) && indexed == item)
			{
				mIndex.Remove(item.Id);
				return;
			}
			foreach (KeyValuePair<long, T> pair in mIndex)
			{
				if (pair.Value == item)
				{
					mIndex.Remove(pair.Key);
					return;
				}
			}
		}

		private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			T item = sender as T;
			if (item != null && e.PropertyName == "Id")
			{
				removeFromIndex(item);
				mIndex[item.Id] = item;
			}
			PropertyChangedEventHandler handler = ItemPropertyChanged;
			if (handler != null)
				handler(this, e);
		}
	}
}
