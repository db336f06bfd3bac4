/*
 * Helpers shared by the command code: pack paths for command images, gesture collections, the
 * display text of a command (used as the name of undo steps), the labels of the standard WPF
 * commands, and an event that reports every executed command.
 */
using System;
using System.Windows.Documents;
using System.Windows.Input;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Static helpers for commands.
	/// </summary>
	internal static class CommandUtility
	{
		private static readonly string mResourcePrefix = "pack://application:,,,/" + typeof(CommandUtility).Assembly.GetName().Name + ";component";

		/// <summary>
		/// Raised after any routed command was executed in a window that reports it.
		/// </summary>
		public static event EventHandler<CommandEventArgs> CommandExecuted;

		/// <summary>
		/// Turns a path relative to this assembly's resources (e.g. "/Images/Commands/Cut.png")
		/// into a pack URI string.
		/// </summary>
		public static string MakeResourcePath(string relativePath)
		{
			if (string.IsNullOrEmpty(relativePath))
				return relativePath;
			if (!relativePath.StartsWith("/", StringComparison.Ordinal))
				relativePath = "/" + relativePath;
			return mResourcePrefix + relativePath;
		}

		/// <summary>
		/// Wraps gestures in an <see cref="InputGestureCollection"/>.
		/// </summary>
		public static InputGestureCollection Gestures(InputGesture[] gestures)
		{
			return new InputGestureCollection(gestures);
		}

		/// <summary>
		/// The display text of a command: the text of a RoutedUICommand (for a standard command,
		/// the label RegisterStandardCommands gave it), else the name of a RoutedCommand, else an
		/// empty string.
		/// </summary>
		public static string GetCommandText(ICommand command)
		{
			RoutedUICommand uiCommand = command as RoutedUICommand;
			if (uiCommand != null)
				return uiCommand.Text;
			RoutedCommand routedCommand = command as RoutedCommand;
			if (routedCommand != null)
				return routedCommand.Name;
			return string.Empty;
		}

		/// <summary>
		/// Gives the standard application and editing commands the program uses their label.
		/// Safe to call more than once.
		/// </summary>
		public static void RegisterStandardCommands()
		{
			register(ApplicationCommands.New, Resources.ApplicationCommands_New_Name);
			register(ApplicationCommands.Open, Resources.ApplicationCommands_Open_Name);
			register(ApplicationCommands.Save, Resources.ApplicationCommands_Save_Name);
			register(ApplicationCommands.SaveAs, Resources.ApplicationCommands_SaveAs_Name);
			register(ApplicationCommands.Close, Resources.ApplicationCommands_Close_Name);
			register(ApplicationCommands.Print, Resources.ApplicationCommands_Print_Name);
			register(ApplicationCommands.PrintPreview, Resources.ApplicationCommands_PrintPreview_Name);
			register(ApplicationCommands.Undo, Resources.ApplicationCommands_Undo_Name);
			register(ApplicationCommands.Redo, Resources.ApplicationCommands_Redo_Name);
			register(ApplicationCommands.Cut, Resources.ApplicationCommands_Cut_Name);
			register(ApplicationCommands.Copy, Resources.ApplicationCommands_Copy_Name);
			register(ApplicationCommands.Paste, Resources.ApplicationCommands_Paste_Name);
			register(ApplicationCommands.Find, Resources.ApplicationCommands_Find_Name);
			register(ApplicationCommands.Replace, Resources.ApplicationCommands_Replace_Name);
			register(ApplicationCommands.Properties, Resources.ApplicationCommands_Properties_Name);
			register(ApplicationCommands.Help, Resources.ApplicationCommands_Help_Name);
			register(EditingCommands.ToggleBold, Resources.EditingCommands_ToggleBold_Name);
			register(EditingCommands.ToggleItalic, Resources.EditingCommands_ToggleItalic_Name);
			register(EditingCommands.ToggleUnderline, Resources.EditingCommands_ToggleUnderline_Name);
			register(EditingCommands.ToggleSubscript, Resources.EditingCommands_ToggleSubscript_Name);
			register(EditingCommands.ToggleSuperscript, Resources.EditingCommands_ToggleSuperscript_Name);
			register(EditingCommands.AlignLeft, Resources.EditingCommands_AlignLeft_Name);
			register(EditingCommands.AlignCenter, Resources.EditingCommands_AlignCenter_Name);
			register(EditingCommands.AlignRight, Resources.EditingCommands_AlignRight_Name);
			register(EditingCommands.AlignJustify, Resources.EditingCommands_AlignJustify_Name);
			register(EditingCommands.IncreaseFontSize, Resources.EditingCommands_IncreaseFontSize_Name);
			register(EditingCommands.DecreaseFontSize, Resources.EditingCommands_DecreaseFontSize_Name);
		}

		/// <summary>
		/// Raises <see cref="CommandExecuted"/> for an executed command.
		/// </summary>
		public static void NotifyCommandExecuted(ICommand command, object parameter)
		{
			EventHandler<CommandEventArgs> handler = CommandExecuted;
			if (handler != null)
				handler(null, new CommandEventArgs(command, parameter));
		}

		/// <summary>
		/// Sets the command's text to the label, so menus, buttons and undo steps show it.
		/// </summary>
		private static void register(RoutedUICommand command, string label)
		{
			if (!string.IsNullOrEmpty(label))
				command.Text = label;
		}
	}
}
