/*
 * Event data naming a command that was executed and its parameter: CommandUtility's name for the
 * existing CustomCommandEventArgs.
 */
using System.Windows.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Names an executed command and its parameter.
	/// </summary>
	internal class CommandEventArgs : CustomCommandEventArgs
	{
		public CommandEventArgs(ICommand command, object parameter)
			: base(command, parameter)
		{
		}
	}
}
