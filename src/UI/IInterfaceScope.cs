/*
 * A scope of the user interface (a window, a diagram editor) that can answer and carry out
 * commands. A CommandTunneler offers each command to its scopes in turn.
 */
using System.Windows.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A part of the user interface that answers and executes commands.
	/// </summary>
	internal interface IInterfaceScope
	{
		/// <summary>
		/// Returns whether this scope can execute the command now.
		/// </summary>
		bool CanExecuteCommand(ICommand command, object parameter);

		/// <summary>
		/// Executes the command; returns <c>true</c> if it was carried out.
		/// </summary>
		bool ExecuteCommand(ICommand command, object parameter);

		/// <summary>
		/// Returns whether this scope is the last one the command is offered to.
		/// </summary>
		bool IsFinalInterfaceScope(ICommand command);
	}
}
