/*
 * Passes a command from an outer interface scope to an inner one: the outer scope is asked first,
 * and unless it answers the command or is the final scope for it, the inner scope is asked next.
 * It also serves routed CanExecute and Executed events this way.
 */
using System.Windows.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Offers commands to an outer scope and then to an inner scope.
	/// </summary>
	internal class CommandTunneler
	{
		private IInterfaceScope mOuter;
		private IInterfaceScope mInner;

		/// <summary>
		/// Creates a tunneler over two scopes; either may be null.
		/// </summary>
		public CommandTunneler(IInterfaceScope outer, IInterfaceScope inner)
		{
			mOuter = outer;
			mInner = inner;
		}

		/// <summary>
		/// Returns <c>true</c> if a scope on the way in can execute the command.
		/// </summary>
		public bool CanExecuteCommand(ICommand command, object parameter)
		{
			if (mOuter != null)
			{
				if (mOuter.CanExecuteCommand(command, parameter))
					return true;
				if (mOuter.IsFinalInterfaceScope(command))
					return false;
			}
			return mInner != null && mInner.CanExecuteCommand(command, parameter);
		}

		/// <summary>
		/// Executes the command in the first scope on the way in that carries it out; returns
		/// <c>false</c> if none did (for Save: saving failed or was cancelled).
		/// </summary>
		public bool ExecuteCommand(ICommand command, object parameter)
		{
			if (mOuter != null)
			{
				if (mOuter.ExecuteCommand(command, parameter))
					return true;
				if (mOuter.IsFinalInterfaceScope(command))
					return false;
			}
			return mInner != null && mInner.ExecuteCommand(command, parameter);
		}

		/// <summary>
		/// Answers a routed CanExecute query; a command a scope can execute is marked handled.
		/// </summary>
		public void ProcessCanExecute(CanExecuteRoutedEventArgs e)
		{
			if (CanExecuteCommand(e.Command, e.Parameter))
			{
				e.CanExecute = true;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Carries out a routed command; it is marked handled when a scope executed it.
		/// </summary>
		public void ProcessExecute(ExecutedRoutedEventArgs e)
		{
			if (ExecuteCommand(e.Command, e.Parameter))
				e.Handled = true;
		}
	}
}
