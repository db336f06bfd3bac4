/*
 * Starts drag-and-drop from the items of a list. When the left button is pressed on an item and
 * the mouse then moves beyond the system drag distance, QueryBeginDrag asks for the data and the
 * allowed effects; a drag starts only if a handler allowed some effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Turns mouse drags on list items into drag-and-drop operations.
	/// </summary>
	internal class ListDragController
	{
		private ItemsControl mList;
		private bool mAllowDrag;
		private Point? mDragStart;

		/// <summary>
		/// Attaches to <paramref name="list"/>. Items are dragged out only when
		/// <paramref name="allowDrag"/> is true; <paramref name="allowDrop"/> sets whether the list
		/// accepts drops.
		/// </summary>
		public ListDragController(ItemsControl list, bool allowDrag, bool allowDrop)
		{
			if (list == null)
				throw new ArgumentNullException("list");
			mList = list;
			mAllowDrag = allowDrag;
			mList.AllowDrop = allowDrop;
			mList.PreviewMouseLeftButtonDown += list_PreviewMouseLeftButtonDown;
			mList.PreviewMouseMove += list_PreviewMouseMove;
			mList.PreviewMouseLeftButtonUp += list_PreviewMouseLeftButtonUp;
		}

		/// <summary>
		/// Raised when a drag is about to start; handlers put the data into
		/// <see cref="BeginDragEventArgs.Data"/> and set the allowed effects.
		/// </summary>
		public event EventHandler<BeginDragEventArgs> QueryBeginDrag;

		private void list_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DependencyObject hit = e.OriginalSource as DependencyObject;
			mDragStart = null;
			if (mAllowDrag && hit != null && ItemsControl.ContainerFromElement(mList, hit) != null)
				mDragStart = e.GetPosition(mList);
		}

		private void list_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			mDragStart = null;
		}

		private void list_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (mDragStart == null)
				return;
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				mDragStart = null;
				return;
			}
			Vector moved = e.GetPosition(mList) - mDragStart.Value;
			if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
				Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;
			mDragStart = null;

			BeginDragEventArgs args = new BeginDragEventArgs(new DataObject());
			EventHandler<BeginDragEventArgs> handler = QueryBeginDrag;
			if (handler != null)
				handler(this, args);
			if (args.AllowedEffects != DragDropEffects.None)
				DragDrop.DoDragDrop(mList, args.Data, args.AllowedEffects);
		}
	}
}
