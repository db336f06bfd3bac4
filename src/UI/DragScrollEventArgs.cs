/*
 * Reports the mouse position for a drag-scroll notification. Because it derives from
 * CancelEventArgs, a handler can set Cancel for the raiser to read back.
 */
using System.Windows;
using System.ComponentModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Provides data for <see cref="Ribbon.DragScroll"/> and <see cref="IconBar.DragScroll"/>.
	/// </summary>
	internal class DragScrollEventArgs : CancelEventArgs
	{
		private Point mMousePosition;

		/// <summary>
		/// Instantiates a new <see cref="DragScrollEventArgs"/>.
		/// </summary>
		public DragScrollEventArgs(Point mousePosition)
		{
			this.mMousePosition = mousePosition;
		}

		/// <summary>
		/// Gets the mouse position.
		/// </summary>
		public Point MousePosition
		{
			get { return this.mMousePosition; }
		}
	}
}
