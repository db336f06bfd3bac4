/*
 * Event data for the start of an in-place edit in a list box: the item, its container and the
 * control that edits it (null when none was found).
 */
using System;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Raised when an in-place edit of a list box item has started.
	/// </summary>
	internal class ListBoxEditStartedEventArgs : EventArgs
	{
		private object mItem;
		private ListBoxItem mListBoxItem;
		private object mEditControl;

		public ListBoxEditStartedEventArgs(object item, ListBoxItem listBoxItem, object editControl)
		{
			mItem = item;
			mListBoxItem = listBoxItem;
			mEditControl = editControl;
		}

		/// <summary>The item being edited.</summary>
		public object Item { get { return mItem; } }

		/// <summary>The container of the item.</summary>
		public ListBoxItem ListBoxItem { get { return mListBoxItem; } }

		/// <summary>The control that edits the item, or null.</summary>
		public object EditControl { get { return mEditControl; } }
	}
}
