/*
 * Event data holding one selected item, set once at construction and read-only afterwards; any
 * object, including null, is accepted.
 */
using System;
using System.Windows;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class ItemSelectedEventArgs : EventArgs
	{
		private object mSelectedItem;
		public ItemSelectedEventArgs(object selectedItem)
		{
			mSelectedItem = selectedItem;
		}

		public object SelectedItem
		{
			get { return mSelectedItem; }
		}
	}
}
