/*
 * Flags naming the special contexts of the diagram editor that contextual ribbon tab groups are
 * bound to.
 */
using System;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// The special contexts active in a diagram editor; combined as flags.
	/// </summary>
	[Flags]
	public enum DiagramSpecialContexts
	{
		/// <summary>No special context is active.</summary>
		None = 0
	}
}
