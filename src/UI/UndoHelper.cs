/*
 * Converts a diagram's undo history into detached stored entries and later rebuilds real edits
 * from them. CreateUnlinkedUndoHistory closes any open transactions, turns each compound edit into
 * a stored entry through createStoredEntry, and records the current undo position.
 * RelinkUndoHistory replaces the manager's list with edits rebuilt against a given control and
 * restores that position. Inside compound edits, runs of plain property changes are gathered per
 * property and data item. Each run is written out as one change, from the first old value to the
 * last new value.
 */
using System;
using System.Collections.Generic;
using Northwoods.GoXam.Elements;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Model;
using Northwoods.GoXam.Shapes;
using System.Windows.Controls;
using Northwoods.GoXam;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal static class UndoHelper
	{
		internal static UnlinkedUndoHistory CreateUnlinkedUndoHistory(DiagramControl control)
		{
			// Switching to the default tool first ends any tool activity. The loop then commits
			// every open transaction level, so two nested transactions mean two commits, and no
			// half-finished edit is left outside CompoundEdits.
			control.CurrentTool = control.DefaultTool;
			var undoMgr = control.Model.UndoManager;
			while (undoMgr.TransactionLevel > 0)
				undoMgr.CommitTransaction(undoMgr.CurrentTransactionName);
			// The array stays index-aligned with CompoundEdits, so UndoEditIndex still names the
			// same step in the stored copy.
			var entries = new IStoredUndoEntry[undoMgr.CompoundEdits.Count];
			for (var i = 0; i < entries.Length; i++)
				entries[i] = createStoredEntry(undoMgr.CompoundEdits[i]);
			return new UnlinkedUndoHistory(entries, undoMgr.UndoEditIndex);
		}

		internal static void RelinkUndoHistory(DiagramControl control, UnlinkedUndoHistory history)
		{
			control.CurrentTool = control.DefaultTool;
			var undoMgr = control.Model.UndoManager;
			while (undoMgr.TransactionLevel > 0)
				undoMgr.CommitTransaction(undoMgr.CurrentTransactionName);
			// Existing history is discarded, not merged. Entries are added in saved order so the
			// saved edit index lines up again, and the manager must be a CustomUndoManager or the
			// cast throws when the index is restored.
			undoMgr.CompoundEdits.Clear();
			foreach (var entry in history.Entries)
				undoMgr.CompoundEdits.Add(entry.ReconstructEdit(control));
			((CustomUndoManager)undoMgr).SetEditIndex(history.EditIndex);
		}

		/// <summary>
		/// Dispatches on the runtime edit type, and compound edits call back here through
		/// createStoredCompoundEdit for their children. Any other type throws
		/// InvalidOperationException, which aborts the whole capture.
		/// </summary>
		private static IStoredUndoEntry createStoredEntry(IUndoableEdit edit)
		{
			var compoundEdit = edit as UndoManager.CompoundEdit;
			if (compoundEdit != null)
				return createStoredCompoundEdit(compoundEdit);
			var modelChangeEvent = edit as ModelChangedEventArgs;
			if (modelChangeEvent != null)
				return createStoredModelChange(modelChangeEvent);
			var partOrderEvent = edit as SetPartOrderEdit;
			if (partOrderEvent != null)
				return createStoredOrderChanged(partOrderEvent);
			throw new InvalidOperationException("Unknown edit type: " + edit.GetType().ToString());
		}

		private static IStoredUndoEntry createStoredOrderChanged(SetPartOrderEdit edit)
		{
			return new StoredPartOrderEdit(edit.OldIndex, edit.NewIndex, edit.IsLine);
		}

		/// <summary>
		/// Picks the smallest record that keeps every field in use. No change kind and no params
		/// means a plain property change. An empty property name with no params keeps the change
		/// kind. Anything else copies every field.
		/// </summary>
		private static IStoredUndoEntry createStoredModelChange(ModelChangedEventArgs edit)
		{
			if (edit.Change == ModelChange.None && edit.OldParam == null && edit.NewParam == null)
				return new StoredSimplePropertyChange(edit.PropertyName, edit.Data, edit.OldValue, edit.NewValue);
			if (string.IsNullOrEmpty(edit.PropertyName) && edit.OldParam == null && edit.NewParam == null)
				return new StoredSimpleModelChange(edit.Data, edit.Change, edit.OldValue, edit.NewValue);
			return new StoredModelChange(edit);
		}

		private static IStoredUndoEntry createStoredCompoundEdit(UndoManager.CompoundEdit edit)
		{
			// The first table holds the earliest change for each property and data pair, and the
			// last table holds the latest change after it.
			var firstPropertyChangeTable = new Dictionary<PropertyChangeKey, ModelChangedEventArgs>();
			var lastPropertyChangeTable = new Dictionary<PropertyChangeKey, ModelChangedEventArgs>();
			var entryList = new List<IStoredUndoEntry>();
			for (var i = 0; i < edit.Edits.Count; i++)
			{
				var changeEdit = edit.Edits[i] as ModelChangedEventArgs;
				// Only plain property changes on a non-null item are gathered, and they are held
				// until a different kind of edit arrives or the loop ends.
				if (changeEdit != null && changeEdit.Change == ModelChange.None && changeEdit.PropertyName != null &&
					changeEdit.Data != null && changeEdit.OldParam == null && changeEdit.NewParam == null)
				{
					var key = new PropertyChangeKey(changeEdit.PropertyName, changeEdit.Data);
					if (firstPropertyChangeTable.ContainsKey(key))
						lastPropertyChangeTable[key] = changeEdit;
					else
						firstPropertyChangeTable[key] = changeEdit;
				}
				else
				{
					// Held property changes are flushed before the other edit so they stay ahead
					// of it. Example: Width 10→20 and then Width 20→30 on one node, followed by an
					// insert, are stored as Width 10→30 and then the insert.
					processProperties(entryList, edit, firstPropertyChangeTable, lastPropertyChangeTable);
					entryList.Add(createStoredEntry(edit.Edits[i]));
				}
			}
			// Flushes any changes still held after the last edit.
			processProperties(entryList, edit, firstPropertyChangeTable, lastPropertyChangeTable);
			return new StoredCompoundEdit(entryList, edit.Name);
		}

		/// <summary>
		/// A dictionary key that pairs a property name with its data item. Names are compared by
		/// value and data by reference.
		/// </summary>
		private struct PropertyChangeKey : IEquatable<PropertyChangeKey>
		{
			private string mPropertyName;
			private object mData;

			public PropertyChangeKey(string propertyName, object data)
			{
				mPropertyName = propertyName;
				mData = data;
			}

			public override int GetHashCode()
			{
				return mPropertyName.GetHashCode() ^ mData.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				return obj is PropertyChangeKey && this.Equals((PropertyChangeKey)obj);
			}

			public bool Equals(PropertyChangeKey other)
			{
				return other.mPropertyName == mPropertyName && other.mData == mData;
			}
		}
	
		/// <summary>
		/// Emits one stored change per key, running from the first event's old value to the last
		/// event's new value. A key seen only once uses the first event's own values. Both tables
		/// are then emptied for the next run.
		/// </summary>
		private static void processProperties(List<IStoredUndoEntry> list, UndoManager.CompoundEdit edit,
			Dictionary<PropertyChangeKey, ModelChangedEventArgs> firstPropertyChangeTable,
			Dictionary<PropertyChangeKey, ModelChangedEventArgs> lastPropertyChangeTable)
		{
			ModelChangedEventArgs firstEvent, lastEvent;
			foreach (var pair in firstPropertyChangeTable)
			{
				firstEvent = pair.Value;
				if (!lastPropertyChangeTable.TryGetValue(pair.Key, out lastEvent))
					lastEvent = firstEvent;
				list.Add(new StoredSimplePropertyChange(firstEvent.PropertyName, firstEvent.Data, firstEvent.OldValue, lastEvent.NewValue));
			}
			firstPropertyChangeTable.Clear();
			lastPropertyChangeTable.Clear();
		}

		private class StoredPartOrderEdit : IStoredUndoEntry
		{
			private int mOldIndex, mNewIndex;
			private bool mIsLine;

			public StoredPartOrderEdit(int oldIndex, int newIndex, bool isLine) 
			{
				mOldIndex = oldIndex;
				mNewIndex = newIndex;
				mIsLine = isLine;
			}
			
			/// <summary>
			/// Rebuilds the reorder edit bound to the target control rather than the control it
			/// came from.
			/// </summary>
			public IUndoableEdit ReconstructEdit(DiagramControl target)
			{
				return new SetPartOrderEdit(target, mOldIndex, mNewIndex, mIsLine);
			}
		}

		private class StoredSimplePropertyChange : IStoredUndoEntry
		{
			private string mPropertyName;
			private object mData, mOldValue, mNewValue;

			public StoredSimplePropertyChange(string propertyName, object data, object oldValue, object newValue)
			{
				mPropertyName = propertyName;
				mData = data;
				mOldValue = oldValue;
				mNewValue = newValue;
			}
			
			public IUndoableEdit ReconstructEdit(DiagramControl target)
			{
				// Model comes from the target control, so the rebuilt change applies to that
				// diagram's model.
				return new ModelChangedEventArgs(mPropertyName, mData, mOldValue, mNewValue)
				{
					Model = target.Model,
					Change = ModelChange.None
				};
			}
		}

		private class StoredSimpleModelChange : IStoredUndoEntry
		{
			private object mData, mOldValue, mNewValue;
			private ModelChange mChangeType;

			public StoredSimpleModelChange(object data, ModelChange changeType, object oldValue, object newValue)
			{
				mData = data;
				mChangeType = changeType;
				mOldValue = oldValue;
				mNewValue = newValue;
			}
			
			public IUndoableEdit ReconstructEdit(DiagramControl target)
			{
				// Uses an empty property name, matching the case chosen when this entry was
				// created.
				return new ModelChangedEventArgs(string.Empty, mData, mOldValue, mNewValue)
				{
					Model = target.Model,
					Change = mChangeType
				};
			}
		}

		private class StoredModelChange : IStoredUndoEntry
		{
			private string mPropertyName;
			private object mData, mOldValue, mNewValue, mOldParam, mNewParam;
			private ModelChange mChangeType;

			public StoredModelChange(ModelChangedEventArgs e)
			{
				mPropertyName = e.PropertyName;
				mData = e.Data;
				mChangeType = e.Change;
				mOldValue = e.OldValue;
				mNewValue = e.NewValue;
				mOldParam = e.OldParam;
				mNewParam = e.NewParam;
			}
			
			public IUndoableEdit ReconstructEdit(DiagramControl target)
			{
				return new ModelChangedEventArgs(mPropertyName, mData, mOldValue, mNewValue)
				{
					Model = target.Model,
					Change = mChangeType,
					OldParam = mOldParam,
					NewParam = mNewParam
				};
			}
		}

		private class StoredCompoundEdit : IStoredUndoEntry
		{
			private IStoredUndoEntry[] mEntries;
			private string mName;

			public StoredCompoundEdit(List<IStoredUndoEntry> entries, string name)
			{
				// ToArray copies the list, so later changes to the caller's list do not reach the
				// stored entries.
				mEntries = entries.ToArray();
				mName = name;
			}
			
			public IUndoableEdit ReconstructEdit(DiagramControl target)
			{
				var cEdit = new UndoManager.CompoundEdit();
				for (var i = 0; i < mEntries.Length; i++)
					cEdit.Edits.Add(mEntries[i].ReconstructEdit(target));
				cEdit.Name = mName;
				// The edit is marked complete because it is rebuilt whole rather than recorded
				// live.
				cEdit.IsComplete = true;
				return cEdit;
			}
		}
	}
}
