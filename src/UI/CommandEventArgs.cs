/*
 * Event data naming a command that was executed and its parameter.
 */
using System;
using System.Windows.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Names an executed command and its parameter.
	/// </summary>
	internal class CommandEventArgs : EventArgs
	{
		private ICommand mCommand;
		private object mParameter;

		public CommandEventArgs(ICommand command, object parameter)
		{
			mCommand = command;
			mParameter = parameter;
		}

		/// <summary>The executed command.</summary>
		public ICommand Command { get { return mCommand; } }

		/// <summary>The parameter it was executed with.</summary>
		public object Parameter { get { return mParameter; } }
	}
}
