/*
 * Tells the source list which drag-and-drop effects a completed drop produced, as a value fixed at
 * construction.
 */
using System;
using System.Windows;
using Diag = System.Diagnostics;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Provides data for <see cref="ListBox.ItemDroppedFrom"/>.
	/// </summary>
	/// <remarks>
	/// Because a <b>Drop</b> is always restricted to a known state, this class doesn't have
	/// a setter for a HandledToo, similar to <see cref="DropEventArgs"/>.
	/// </remarks>
	internal class DroppedFromEventArgs : EventArgs
	{
		private DragDropEffects mEffects;

		/// <summary>
		/// Instantiates a new <see cref="DroppedFromEventArgs"/>.
		/// </summary>
		public DroppedFromEventArgs(DragDropEffects effects)
		{
			// There is no setter, unlike DropEventArgs, because the drop has already finished.
			this.mEffects = effects;
		}

		/// <summary>
		/// Gets the drag and drop effects.
		/// </summary>
		public DragDropEffects Effects
		{
			get { return this.mEffects; }
		}
	}
}
