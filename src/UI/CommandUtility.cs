/*
 * Helpers shared by the command code: pack paths for command images, gesture collections, the
 * display text of a command (used as the name of undo steps), the labels of the standard WPF
 * commands, and an event that reports every executed command.
 */
using System;
using System.Collections.Generic;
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
		private static readonly Dictionary<ICommand, StandardCommandInfo> mStandardCommands = new Dictionary<ICommand, StandardCommandInfo>();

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
		/// The display text of a command: a registered standard label, else the text of a
		/// RoutedUICommand, else the name of a RoutedCommand, else an empty string.
		/// </summary>
		public static string GetCommandText(ICommand command)
		{
			StandardCommandInfo info;
			if (command != null && mStandardCommands.TryGetValue(command, out info))
				return info.Label;
			RoutedUICommand uiCommand = command as RoutedUICommand;
			if (uiCommand != null)
				return uiCommand.Text;
			RoutedCommand routedCommand = command as RoutedCommand;
			if (routedCommand != null)
				return routedCommand.Name;
			return string.Empty;
		}

		/// <summary>
		/// Gives the standard application and editing commands the program uses their label,
		/// description, gestures and image paths. Safe to call more than once.
		/// </summary>
		public static void RegisterStandardCommands()
		{
			register(ApplicationCommands.New, Resources.ApplicationCommands_New_Name, Resources.ApplicationCommands_New_Description, "New");
			register(ApplicationCommands.Open, Resources.ApplicationCommands_Open_Name, Resources.ApplicationCommands_Open_Description, "Open");
			register(ApplicationCommands.Save, Resources.ApplicationCommands_Save_Name, Resources.ApplicationCommands_Save_Description, "Save");
			register(ApplicationCommands.SaveAs, Resources.ApplicationCommands_SaveAs_Name, Resources.ApplicationCommands_SaveAs_Description, "SaveAs");
			register(ApplicationCommands.Close, Resources.ApplicationCommands_Close_Name, Resources.ApplicationCommands_Close_Description, "Close");
			register(ApplicationCommands.Print, Resources.ApplicationCommands_Print_Name, Resources.ApplicationCommands_Print_Description, "Print");
			register(ApplicationCommands.PrintPreview, Resources.ApplicationCommands_PrintPreview_Name, Resources.ApplicationCommands_PrintPreview_Description, "PrintPreview");
			register(ApplicationCommands.Undo, Resources.ApplicationCommands_Undo_Name, Resources.ApplicationCommands_Undo_Description, "Undo");
			register(ApplicationCommands.Redo, Resources.ApplicationCommands_Redo_Name, Resources.ApplicationCommands_Redo_Description, "Redo");
			register(ApplicationCommands.Cut, Resources.ApplicationCommands_Cut_Name, Resources.ApplicationCommands_Cut_Description, "Cut");
			register(ApplicationCommands.Copy, Resources.ApplicationCommands_Copy_Name, Resources.ApplicationCommands_Copy_Description, "Copy");
			register(ApplicationCommands.Paste, Resources.ApplicationCommands_Paste_Name, Resources.ApplicationCommands_Paste_Description, "Paste");
			register(ApplicationCommands.Find, Resources.ApplicationCommands_Find_Name, Resources.ApplicationCommands_Find_Description, "Find");
			register(ApplicationCommands.Replace, Resources.ApplicationCommands_Replace_Name, Resources.ApplicationCommands_Replace_Description, "Replace");
			register(ApplicationCommands.Properties, Resources.ApplicationCommands_Properties_Name, Resources.ApplicationCommands_Properties_Description, "Properties");
			register(ApplicationCommands.Help, Resources.ApplicationCommands_Help_Name, Resources.ApplicationCommands_Help_Description, "Help");
			register(EditingCommands.ToggleBold, Resources.EditingCommands_ToggleBold_Name, Resources.EditingCommands_ToggleBold_Description, "Bold");
			register(EditingCommands.ToggleItalic, Resources.EditingCommands_ToggleItalic_Name, Resources.EditingCommands_ToggleItalic_Description, "Italic");
			register(EditingCommands.ToggleUnderline, Resources.EditingCommands_ToggleUnderline_Name, Resources.EditingCommands_ToggleUnderline_Description, "Underline");
			register(EditingCommands.ToggleSubscript, Resources.EditingCommands_ToggleSubscript_Name, Resources.EditingCommands_ToggleSubscript_Description, "Subscript");
			register(EditingCommands.ToggleSuperscript, Resources.EditingCommands_ToggleSuperscript_Name, Resources.EditingCommands_ToggleSuperscript_Description, "Superscript");
			register(EditingCommands.AlignLeft, Resources.EditingCommands_AlignLeft_Name, Resources.EditingCommands_AlignLeft_Description, "AlignLeft");
			register(EditingCommands.AlignCenter, Resources.EditingCommands_AlignCenter_Name, Resources.EditingCommands_AlignCenter_Description, "AlignCenter");
			register(EditingCommands.AlignRight, Resources.EditingCommands_AlignRight_Name, Resources.EditingCommands_AlignRight_Description, "AlignRight");
			register(EditingCommands.AlignJustify, Resources.EditingCommands_AlignJustify_Name, Resources.EditingCommands_AlignJustify_Description, "AlignJustify");
			register(EditingCommands.IncreaseFontSize, Resources.EditingCommands_IncreaseFontSize_Name, Resources.EditingCommands_IncreaseFontSize_Description, "IncreaseFontSize");
			register(EditingCommands.DecreaseFontSize, Resources.EditingCommands_DecreaseFontSize_Name, Resources.EditingCommands_DecreaseFontSize_Description, "DecreaseFontSize");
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
		/// Sets the command's text to the label (so menus and buttons show it) and records its
		/// description, gestures and the two image paths ("name32.png" large, "name.png" small).
		/// </summary>
		private static void register(RoutedUICommand command, string label, string description, string imageName)
		{
			if (!string.IsNullOrEmpty(label))
				command.Text = label;
			mStandardCommands[command] = new StandardCommandInfo(
				label ?? command.Text,
				description,
				command.InputGestures,
				MakeResourcePath("/Images/Commands/" + imageName + "32.png"),
				MakeResourcePath("/Images/Commands/" + imageName + ".png"));
		}

		/// <summary>
		/// The ribbon presentation recorded for a standard command.
		/// </summary>
		private class StandardCommandInfo
		{
			public readonly string Label;
			public readonly string Description;
			public readonly InputGestureCollection Gestures;
			public readonly string ImageSourceLarge;
			public readonly string ImageSourceSmall;

			public StandardCommandInfo(string label, string description, InputGestureCollection gestures, string imageSourceLarge, string imageSourceSmall)
			{
				Label = label;
				Description = description;
				Gestures = gestures;
				ImageSourceLarge = imageSourceLarge;
				ImageSourceSmall = imageSourceSmall;
			}
		}
	}
}
