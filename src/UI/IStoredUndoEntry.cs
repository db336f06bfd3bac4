/*
 * A detached form of one undo step that survives the diagram control it came from, and is turned
 * back into a GoXam edit against another control.
 */
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A stored undo step.
	/// </summary>
	internal interface IStoredUndoEntry
	{
		/// <summary>
		/// Rebuilds the edit against <paramref name="target"/>.
		/// </summary>
		IUndoableEdit ReconstructEdit(DiagramControl target);
	}
}
