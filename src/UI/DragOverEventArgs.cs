/*
 * Carries the state of a drag over a list to event handlers. That state is the dragged data, the
 * sources, the allowed and current effects, the insertion parent, two insertion indexes and the
 * item under the pointer. Every value is fixed at construction and exposed read-only, so handlers
 * can inspect the drag but cannot change its effect through this object.
 */
using System;
using System.Windows;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Provides data for <see cref="ListBox.ItemDragOver"/>.
	/// </summary>
	internal class DragOverEventArgs : EventArgs
	{
		private IDataObject mData;
		private DragDropEffects mAllowedEffects;
		private DragDropEffects mEffects;
		private object mInsertionParent;
		/// <summary>
		/// Kept separate from mBetweenInsertionIndex, and each is stored exactly as passed, with no
		/// range check.
		/// </summary>
		private int mOverInsertionIndex;
		private int mBetweenInsertionIndex;
		private object mSource;
		private object mOriginalSource;
		private object mDraggedOverItem;

		/// <summary>
		/// Instantiates a new <see cref="DragOverEventArgs"/>.
		/// </summary>
		public DragOverEventArgs(IDataObject data, object source, object originalSource, DragDropEffects allowedEffects, DragDropEffects effects, object insertionParent, int overInsertionIndex, int betweenInsertionIndex, object draggedOverItem)
		{
			// Unlike DropEventArgs, no argument is checked, so data and every object argument may
			// be null.
			this.mData = data;
			this.mSource = source;
			this.mOriginalSource = originalSource;
			this.mInsertionParent = insertionParent;
			this.mOverInsertionIndex = overInsertionIndex;
			this.mBetweenInsertionIndex = betweenInsertionIndex;
			this.mAllowedEffects = allowedEffects;
			this.mEffects = effects;
			this.mDraggedOverItem = draggedOverItem;
		}

		/// <summary>
		/// Gets the source of the event.
		/// </summary>
		public object Source
		{
			get { return this.mSource; }
		}

		/// <summary>
		/// Gets the original source of the event.
		/// </summary>
		public object OriginalSource
		{
			get { return this.mOriginalSource; }
		}

		/// <summary>
		/// Gets the dragged data.
		/// </summary>
		public System.Windows.IDataObject Data
		{
			get { return this.mData; }
		}

		/// <summary>
		/// Gets the allowed drag and drop effects.
		/// </summary>
		public DragDropEffects AllowedEffects
		{
			get { return this.mAllowedEffects; }
		}

		/// <summary>
		/// Gets the drag and drop effects.
		/// </summary>
		public DragDropEffects Effects
		{
			// Read-only here, in contrast to DropEventArgs.Effects, which handlers may set.
			get { return this.mEffects; }
		}

		/// <summary>
		/// Gets the effect insertion parent.
		/// </summary>
		public object InsertionParent
		{
			get { return this.mInsertionParent; }
		}

		/// <summary>
		/// Gets the index about the insertion indicator.
		/// </summary>
		public int OverInsertionIndex
		{
			get { return this.mOverInsertionIndex; }
		}

		/// <summary>
		/// Gets the index between the insertion indicator.
		/// </summary>
		public int BetweenInsertionIndex
		{
			get { return this.mBetweenInsertionIndex; }
		}

		/// <summary>
		/// Gets the item over which the drag was performed.
		/// </summary>
		public object DraggedOverItem
		{
			get { return this.mDraggedOverItem; }
		}
	}
}
