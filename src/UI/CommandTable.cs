/*
 * Maps each command to the pair of methods that answer it: one says whether the command can run,
 * the other runs it. Both get the command and its parameter and return bool. A command the table
 * does not hold can neither run nor be executed here.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Answers whether a command can run now.
	/// </summary>
	internal delegate bool CanExecuteCommandHandler(ICommand command, object parameter);

	/// <summary>
	/// Runs a command; returns <c>true</c> if it was carried out.
	/// </summary>
	internal delegate bool ExecuteCommandHandler(ICommand command, object parameter);

	/// <summary>
	/// A lookup from command to its can-execute and execute handlers.
	/// </summary>
	internal class CommandTable
	{
		private Dictionary<ICommand, Entry> mEntries = new Dictionary<ICommand, Entry>();

		/// <summary>
		/// Registers the handler pair for a command; a later registration of the same command
		/// replaces the earlier one.
		/// </summary>
		public void AddCommand(ICommand command, CanExecuteCommandHandler canExecute, ExecuteCommandHandler execute)
		{
			mEntries[command] = new Entry(canExecute, execute);
		}

		/// <summary>
		/// The commands this table answers.
		/// </summary>
		public ICollection<ICommand> HandledCommands
		{
			get { return mEntries.Keys; }
		}

		/// <summary>
		/// Asks the command's can-execute handler; <c>false</c> for a command not in the table.
		/// </summary>
		public bool CanExecuteCommand(ICommand command, object parameter)
		{
			Entry entry;
			if (command == null || !mEntries.TryGetValue(command, out entry) || entry.CanExecute == null)
				return false;
			return entry.CanExecute(command, parameter);
		}

		/// <summary>
		/// Runs the command's execute handler and returns its result; <c>false</c> for a command
		/// not in the table.
		/// </summary>
		public bool ExecuteCommand(ICommand command, object parameter)
		{
			Entry entry;
			if (command == null || !mEntries.TryGetValue(command, out entry) || entry.Execute == null)
				return false;
			return entry.Execute(command, parameter);
		}

		private class Entry
		{
			public readonly CanExecuteCommandHandler CanExecute;
			public readonly ExecuteCommandHandler Execute;

			public Entry(CanExecuteCommandHandler canExecute, ExecuteCommandHandler execute)
			{
				CanExecute = canExecute;
				Execute = execute;
			}
		}
	}
}
