/*
 * Describes a drop on a list: the data, the insertion parent, both insertion indexes, the effects
 * and the indicator type in use. Only Effects is writable, so a handler can report back to the
 * raiser which effect it applied.
 */
using System;
using System.Windows;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Provides data for <see cref="ListBox.ItemDropping"/>.
	/// </summary>
	internal class DropEventArgs : EventArgs
	{
		private IDataObject mDataObject;
		private object mInsertionParent;
		private int mOverInsertionIndex;
		private int mBetweenInsertionIndex;
		private DragDropEffects mEffects;
		private DropIndicatorType mIndicatorType;

		/// <summary>
		/// Instantiates a new <see cref="DropEventArgs"/>.
		/// </summary>
		public DropEventArgs(IDataObject dataObject, object insertionParent, int overInsertionIndex, int betweenInsertionIndex, DragDropEffects effects, DropIndicatorType indicatorType)
		{
			// The data object is required; insertionParent may be null and the indexes are not
			// range checked.
			if (dataObject == null)
				throw new ArgumentNullException("dataObject");

			this.mDataObject = dataObject;
			this.mInsertionParent = insertionParent;
			this.mOverInsertionIndex = overInsertionIndex;
			this.mBetweenInsertionIndex = betweenInsertionIndex;
			this.mEffects = effects;
			this.mIndicatorType = indicatorType;
		}

		/// <summary>
		/// Gets the dropped data.
		/// </summary>
		public System.Windows.IDataObject Data
		{
			get { return this.mDataObject; }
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
		/// Gets the type of insertion indicator in use.
		/// </summary>
		public DropIndicatorType IndicatorType
		{
			get { return this.mIndicatorType; }
		}

		/// <summary>
		/// Gets the drag and drop effects.
		/// </summary>
		public DragDropEffects Effects
		{
			get { return this.mEffects; }
			// The only setter, letting a handler change the outcome, for example from Move to
			// Copy, for the raiser to read after handlers run.
			set { this.mEffects = value; }
		}
	}
}
