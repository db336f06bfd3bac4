/*
 * A ribbon control that runs its command itself and reports it through an event, so the diagram
 * editor can carry the command out.
 */
using System;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A control that raises its own command execution.
	/// </summary>
	internal interface ICustomCommandControl
	{
		/// <summary>Raised when the control's command should be executed.</summary>
		event EventHandler<CustomCommandEventArgs> Executed;
	}
}
