/*
 * The diagram's undo manager. It can put the undo position back after a saved history was
 * refilled into CompoundEdits (see UndoHelper.RelinkUndoHistory).
 */
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// An undo manager whose undo position can be restored.
	/// </summary>
	internal class CustomUndoManager : UndoManager
	{
		/// <summary>
		/// Sets the index of the edit that Undo would undo next (-1: nothing to undo).
		/// </summary>
		public void SetEditIndex(int index)
		{
			UndoEditIndex = index;
		}
	}
}
