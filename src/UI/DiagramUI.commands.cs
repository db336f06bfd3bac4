/*
 * Wires the editor's commands to handler pairs and implements the file, undo, nudge, options and
 * help commands. initializeCommands first removes the diagram control's own bindings for commands
 * that mCommandTable takes over. It then registers a can/execute pair for each command; both
 * methods return bool and receive the command and its parameter. File commands go through
 * mContext, which closes, opens, saves and checks for autosave copies, and reports failures in
 * message boxes. Edit commands change the data of mDiagramControl's selected parts inside a model
 * transaction, which is committed only when a helper reports a modified object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using ActiproSoftware.Windows.DocumentManagement;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Microsoft.Win32;
using Northwoods.GoXam;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Model;
using Northwoods.GoXam.Tool;

namespace Ralbevio.LannoRex.Sketch.UI
{
	partial class DiagramUI : IInterfaceScope
	{
		/// <summary>
		/// The removal loop must run before the registrations below. Otherwise the diagram control
		/// keeps its own bindings for SaveAs, Print, PrintPreview, Cut, Copy and Paste alongside
		/// the command table's handlers for the same commands.
		/// </summary>
		private void initializeCommands()
		{
			// These commands are handled by the command table instead of the diagram control
			HashSet<ICommand> replacedCommands = new HashSet<ICommand>( new ICommand[]
				{
					ApplicationCommands.SaveAs,
					ApplicationCommands.Print,
					ApplicationCommands.PrintPreview,
					ApplicationCommands.Cut,
					ApplicationCommands.Copy,
					ApplicationCommands.Paste
				} );
			// Walks backwards so that RemoveAt never shifts an entry not yet visited. With five
			// bindings, removing index 3 leaves indices 0 to 2 where they were. A forward loop
			// would skip the entry that slides into a removed slot.
			for ( int index = mDiagramControl.CommandBindings.Count - 1; index >= 0; index-- )
			{
				if ( replacedCommands.Contains( mDiagramControl.CommandBindings[index].Command ) )
				{
					mDiagramControl.CommandBindings.RemoveAt( index );
				}
			}

			// Each registration pairs a query method with an execute method. Both return bool and
			// get the command and its parameter, so one pair can serve several commands.
			mCommandTable.AddCommand( DiagramCommands.Undo, canUndo, executeUndo );
			mCommandTable.AddCommand( DiagramCommands.Redo, canRedo, executeRedo );
			mCommandTable.AddCommand( DiagramCommands.UndoTo, canUndoTo, executeUndoTo );
			mCommandTable.AddCommand( DiagramCommands.RedoTo, canRedoTo, executeRedoTo );
			mCommandTable.AddCommand( DiagramCommands.CopyEntireDiagram, canCopyEntireDiagram, executeCopyEntireDiagram );
			mCommandTable.AddCommand( DiagramCommands.ExportAllMockups, canExportAllMockups, executeExportAllMockups );
			mCommandTable.AddCommand( DiagramCommands.SendAsImage, canSendAsImage, executeSendAsImage );
			mCommandTable.AddCommand( DiagramCommands.DiagramProperties, canDiagramProperties, executeDiagramProperties );
			mCommandTable.AddCommand( DiagramCommands.SaveImageAs, canSaveImageAs, executeSaveImageAs );
			// These five commands and SaveAs were stripped from the diagram control above, so from
			// here on only these handlers answer them.
			mCommandTable.AddCommand( ApplicationCommands.Print, canPrint, executePrint );
			mCommandTable.AddCommand( ApplicationCommands.PrintPreview, canPrintPreview, executePrintPreview );
			mCommandTable.AddCommand( ApplicationCommands.Cut, canCut, executeCut );
			mCommandTable.AddCommand( ApplicationCommands.Copy, canCopy, executeCopy );
			mCommandTable.AddCommand( ApplicationCommands.Paste, canPaste, executePaste );
			mCommandTable.AddCommand( DiagramCommands.FormatPainter, canFormatPainter, executeFormatPainter );
			mCommandTable.AddCommand( DiagramCommands.ClearFormatting, canClearFormatting, executeClearFormatting );
			mCommandTable.AddCommand( DiagramCommands.BringToFront, canBringToFront, executeBringToFront );
			mCommandTable.AddCommand( DiagramCommands.BringForward, canBringForward, executeBringForward );
			mCommandTable.AddCommand( DiagramCommands.SendToBack, canSendToBack, executeSendToBack );
			mCommandTable.AddCommand( DiagramCommands.SendBackward, canSendBackward, executeSendBackward );
			// All six align commands share one pair. Only the command argument passed to
			// canAlignParts and executeAlignParts tells them apart.
			mCommandTable.AddCommand( DiagramCommands.AlignLefts, canAlignParts, executeAlignParts );
			mCommandTable.AddCommand( DiagramCommands.AlignCenters, canAlignParts, executeAlignParts );
			mCommandTable.AddCommand( DiagramCommands.AlignRights, canAlignParts, executeAlignParts );
			mCommandTable.AddCommand( DiagramCommands.AlignTops, canAlignParts, executeAlignParts );
			mCommandTable.AddCommand( DiagramCommands.AlignMiddles, canAlignParts, executeAlignParts );
			mCommandTable.AddCommand( DiagramCommands.AlignBottoms, canAlignParts, executeAlignParts );
			mCommandTable.AddCommand( DiagramCommands.DistributeHorizontally, canDistributeHorizontally, executeDistributeHorizontally );
			mCommandTable.AddCommand( DiagramCommands.DistributeVertically, canDistributeVertically, executeDistributeVertically );
			// Width, height and full size matching share one pair, just as the align commands do.
			mCommandTable.AddCommand( DiagramCommands.MakeSameWidth, canMakeSameSize, executeMakeSameSize );
			mCommandTable.AddCommand( DiagramCommands.MakeSameHeight, canMakeSameSize, executeMakeSameSize );
			mCommandTable.AddCommand( DiagramCommands.MakeSameSize, canMakeSameSize, executeMakeSameSize );
			mCommandTable.AddCommand( DiagramCommands.ToggleGridlines, canToggleGridlines, executeToggleGridlines );
			mCommandTable.AddCommand( DiagramCommands.ToggleSnapToGrid, canToggleSnapToGrid, executeToggleSnapToGrid );
			mCommandTable.AddCommand( DiagramCommands.ToggleSnaplines, canToggleSnaplines, executeToggleSnaplines );
			mCommandTable.AddCommand( DiagramCommands.Group, canGroup, executeGroup );
			mCommandTable.AddCommand( DiagramCommands.Ungroup, canUngroup, executeUngroup );
			mCommandTable.AddCommand( DiagramCommands.AlignContent, canAlignContent, executeAlignContent );
			mCommandTable.AddCommand( ApplicationCommands.Properties, canApplicationProperties, executeApplicationProperties );
			mCommandTable.AddCommand( DiagramCommands.SetFontFamily, canSetFontFamily, executeSetFontFamily );
			mCommandTable.AddCommand( DiagramCommands.SetFontSize, canSetFontSize, executeSetFontSize );
			mCommandTable.AddCommand( EditingCommands.ToggleBold, canToggleBold, executeToggleBold );
			mCommandTable.AddCommand( EditingCommands.ToggleItalic, canToggleItalic, executeToggleItalic );
			mCommandTable.AddCommand( EditingCommands.ToggleUnderline, canToggleUnderline, executeToggleUnderline );
			mCommandTable.AddCommand( DiagramCommands.SetCurrentTextColor, canSetCurrentTextColor, executeSetCurrentTextColor );
			mCommandTable.AddCommand( DiagramCommands.SetSpecificTextColor, canSetSpecificTextColor, executeSetSpecificTextColor );
			mCommandTable.AddCommand( DiagramCommands.ChooseTextColor, canChooseTextColor, executeChooseTextColor );
			mCommandTable.AddCommand( DiagramCommands.SetCurrentFillColor, canSetCurrentFillColor, executeSetCurrentFillColor );
			mCommandTable.AddCommand( DiagramCommands.SetSpecificFillColor, canSetSpecificFillColor, executeSetSpecificFillColor );
			mCommandTable.AddCommand( DiagramCommands.ChooseFillColor, canChooseFillColor, executeChooseFillColor );
			mCommandTable.AddCommand( DiagramCommands.SetCurrentOutlineColor, canSetCurrentOutlineColor, executeSetCurrentOutlineColor );
			mCommandTable.AddCommand( DiagramCommands.SetSpecificOutlineColor, canSetSpecificOutlineColor, executeSetSpecificOutlineColor );
			mCommandTable.AddCommand( DiagramCommands.ChooseOutlineColor, canChooseOutlineColor, executeChooseOutlineColor );
			mCommandTable.AddCommand( DiagramCommands.SetLineWeight, canSetLineWeight, executeSetLineWeight );
			mCommandTable.AddCommand( DiagramCommands.SetLineStyle, canSetLineStyle, executeSetLineStyle );
			mCommandTable.AddCommand( DiagramCommands.SetLineArrowheads, canSetLineArrowheads, executeSetLineArrowheads );
			mCommandTable.AddCommand( DiagramCommands.SetLineCurvature, canSetLineCurvature, executeSetLineCurvature );
			mCommandTable.AddCommand( DiagramCommands.SetShape, canSetShape, executeSetShape );
			mCommandTable.AddCommand( DiagramCommands.SetOpacity, canSetOpacity, executeSetOpacity );
			mCommandTable.AddCommand( DiagramCommands.SetValue, canSetValue, executeSetValue );
			mCommandTable.AddCommand( DiagramCommands.SetImage, canSetImage, executeSetImage );
			mCommandTable.AddCommand( DiagramCommands.ChooseImage, canChooseImage, executeChooseImage );
			mCommandTable.AddCommand( DiagramCommands.SizeToImage, canSizeToImage, executeSizeToImage );
			mCommandTable.AddCommand( DiagramCommands.SetImageSize, canSetImageSize, executeSetImageSize );
			mCommandTable.AddCommand( DiagramCommands.SetImagePlacement, canSetImageAlignment, executeSetImageAlignment );
			mCommandTable.AddCommand( DiagramCommands.SetImageFromClipboard, canSetImageFromClipboard, executeSetImageFromClipboard );
			mCommandTable.AddCommand( DiagramCommands.ToggleSelected, canToggleSelected, executeToggleSelected );
			mCommandTable.AddCommand( DiagramCommands.ToggleEnabled, canToggleEnabled, executeToggleEnabled );
			mCommandTable.AddCommand( DiagramCommands.ToggleIsDesaturated, canToggleIsDesaturated, executeToggleIsDesaturated );
			mCommandTable.AddCommand( DiagramCommands.ResetToDefaultStyle, canResetToDefaultStyle, executeResetToDefaultStyle );
			mCommandTable.AddCommand( DiagramCommands.ToggleAutoSize, canToggleAutoSize, executeToggleAutoSize );
			mCommandTable.AddCommand( DiagramCommands.SetCurrentSecondaryColor, canSetCurrentSecondaryColor, executeSetCurrentSecondaryColor );
			mCommandTable.AddCommand( DiagramCommands.SetSpecificSecondaryColor, canSetSpecificSecondaryColor, executeSetSpecificSecondaryColor );
			mCommandTable.AddCommand( DiagramCommands.ChooseSecondaryColor, canChooseSecondaryColor, executeChooseSecondaryColor );
			mCommandTable.AddCommand( DiagramCommands.Nudge, canNudge, executeNudge );
			mCommandTable.AddCommand( DiagramCommands.NudgeSize, canNudgeSize, executeNudgeSize );
			mCommandTable.AddCommand( ApplicationCommands.New, canNew, executeNew );
			mCommandTable.AddCommand( ApplicationCommands.Open, canOpen, executeOpen );
			mCommandTable.AddCommand( ApplicationCommands.Save, canSave, executeSave );
			mCommandTable.AddCommand( ApplicationCommands.SaveAs, canSaveAs, executeSaveAs );
			mCommandTable.AddCommand( ApplicationCommands.Close, canClose, executeClose );
			mCommandTable.AddCommand( ApplicationCommands.Help, canHelp, executeHelp );
			mCommandTable.AddCommand( DiagramCommands.Exit, canExit, executeExit );
			mCommandTable.AddCommand( DiagramCommands.SetExportedDimensionToWidth, canSetExportedDimensionToWidth, executeSetExportedDimensionToWidth );
			mCommandTable.AddCommand( DiagramCommands.SetExportedDimensionToHeight, canSetExportedDimensionToHeight, executeSetExportedDimensionToHeight );
			mCommandTable.AddCommand( DiagramCommands.SetExportedDimensionToPercent, canSetExportedDimensionToPercent, executeSetExportedDimensionToPercent );
			mCommandTable.AddCommand( DiagramCommands.SetExportedImageWidth, canSetExportedImageWidth, executeSetExportedImageWidth );
			mCommandTable.AddCommand( DiagramCommands.SetExportedImageHeight, canSetExportedImageHeight, executeSetExportedImageHeight );
			mCommandTable.AddCommand( DiagramCommands.SetExportedImageSizePercent, canSetExportedImageSizePercent, executeSetExportedImageSizePercent );
			mCommandTable.AddCommand( DiagramCommands.SetExportedImageWidthInTwips, canSetExportedImageWidthInTwips, executeSetExportedImageWidthInTwips );
			mCommandTable.AddCommand( DiagramCommands.SetExportedImageHeightInTwips, canSetExportedImageHeightInTwips, executeSetExportedImageHeightInTwips );
			mCommandTable.AddCommand( DiagramCommands.ResetExportedImageSize, canResetExportedImageSize, executeResetExportedImageSize );
			mCommandTable.AddCommand( DiagramCommands.SetPageMarginLeft, canSetPageMarginLeft, executeSetPageMarginLeft );
			mCommandTable.AddCommand( DiagramCommands.SetPageMarginRight, canSetPageMarginRight, executeSetPageMarginRight );
			mCommandTable.AddCommand( DiagramCommands.SetPageMarginTop, canSetPageMarginTop, executeSetPageMarginTop );
			mCommandTable.AddCommand( DiagramCommands.SetPageMarginBottom, canSetPageMarginBottom, executeSetPageMarginBottom );
			mCommandTable.AddCommand( DiagramCommands.SetPageOrientationPortrait, canSetPageOrientationPortrait, executeSetPageOrientationPortrait );
			mCommandTable.AddCommand( DiagramCommands.SetPageOrientationLandscape, canSetPageOrientationLandscape, executeSetPageOrientationLandscape );
			mCommandTable.AddCommand( DiagramCommands.SetPaperSize, canSetPaperSize, executeSetPaperSize );
			mCommandTable.AddCommand( DiagramCommands.ShowPaperSizeDialog, canShowPaperSizeDialog, executeShowPaperSizeDialog );
			mCommandTable.AddCommand( ApplicationCommands.Delete, canDelete, executeDelete );
			mCommandTable.AddCommand( ApplicationCommands.SelectAll, canSelectAll, executeSelectAll );
			mCommandTable.AddCommand( DiagramCommands.DiagramOptions, canApplicationProperties, executeApplicationProperties );
			mCommandTable.AddCommand( DiagramCommands.CloseWithoutSave, canClose, executeCloseWithoutSave );
		}

		/// <summary>
		/// The options dialog is available in every state, even with no mockup set loaded.
		/// </summary>
		private bool canApplicationProperties( ICommand command, object parameter )
		{
			return true;
		}
		private bool executeApplicationProperties( ICommand command, object parameter )
		{
			// The window is built with the shared context and shown through mContext.ShowDialog.
			// The command reports itself handled whatever the dialog returns.
			Window optionWindow = new OptionsWindow(mContext);
			mContext.ShowDialog(optionWindow);
			return true;
		}
		private bool canNudge( ICommand command, object parameter )
		{
			// Needs the editor enabled and at least one selected part. The parameter is not
			// checked here, so a non-Point parameter can pass this check and still make
			// executeNudge return false.
			if ( Enabled && mDiagramControl.SelectedParts.Count > 0 )
			{
				return true;
			}
			return false;
		}
		private bool executeNudge( ICommand command, object parameter )
		{
			// The parameter must be a Point, which is handed unchanged to movePartRelative as the
			// offset for every selected part.
			if ( Enabled && mDiagramControl.SelectedParts.Count > 0 && parameter is Point )
			{
				// Starts null and is passed by ref, so movePartRelative can create the set when it
				// first records a change. If no part reports a change, the set stays null or empty
				// and the transaction is disposed without Commit.
				HashSet<Object> modifiedObjects = null;
				Point offset = (Point) parameter;
				using ( ModelTransaction transaction = mDiagramControl.CreateTransaction( CommandUtility.GetCommandText( command ) ) )
				{
					foreach ( Part part in mDiagramControl.SelectedParts )
					{
						// Passes the part's model data, not the Part itself, so the move happens
						// in the model under the open transaction.
						movePartRelative( part.Data, offset, ref modifiedObjects );
					}
					if ( modifiedObjects != null && modifiedObjects.Count > 0 )
					{
						transaction.Commit();
					}
				}
				// Reports the command handled even when no part changed, because the selection and
				// parameter were valid.
				return true;
			}
			return false;
		}
		private bool canNudgeSize( ICommand command, object parameter )
		{
			if ( Enabled && mDiagramControl.SelectedParts.Count > 0 )
			{
				return true;
			}
			return false;
		}
		private bool executeNudgeSize( ICommand command, object parameter )
		{
			// Same contract as executeNudge: enabled, a non-empty selection and a Point parameter.
			// Here the Point goes to resizePartRelative for each part.
			if ( Enabled && mDiagramControl.SelectedParts.Count > 0 && parameter is Point )
			{
				HashSet<Object> modifiedObjects = null;
				Point offset = (Point) parameter;
				using ( ModelTransaction transaction = mDiagramControl.CreateTransaction( CommandUtility.GetCommandText( command ) ) )
				{
					foreach ( Part part in mDiagramControl.SelectedParts )
					{
						resizePartRelative( part.Data, offset, ref modifiedObjects );
					}
					// Commits one transaction for the whole selection, so a single undo reverts
					// the resize of every selected part together.
					if ( modifiedObjects != null && modifiedObjects.Count > 0 )
					{
						transaction.Commit();
					}
				}
				return true;
			}
			return false;
		}

		private bool canNew( ICommand command, object parameter )
		{
			return true;
		}
		private bool executeNew( ICommand command, object parameter )
		{
			// The current set is closed first. If CloseMockupSet returns false, no new set is
			// created and the command reports failure.
			if ( mContext.CloseMockupSet() )
			{
				// A non-empty string parameter is treated as a path to open, with the second
				// argument true as in the accepted-autosave branch of executeOpen. ForceDirty then
				// runs whether or not the open succeeded.
				String filePath = parameter as String;
				if ( !String.IsNullOrEmpty( filePath ) )
				{
					Exception ex;
					// A failed open shows a message only when an exception came back. A false
					// result with a null exception is silent.
					if ( !mContext.TryOpenMockupSetFile( filePath, true, out ex ) && ex != null )
					{
						mContext.MessageBox( String.Format( CultureInfo.CurrentCulture, Properties.Resources.Diagram_ErrorOpening, ex.Message ), Properties.Resources.DialogTitle );
					}
					mContext.ForceDirty();
				}
				else
				{
					// Create a blank mockup set
					MockupSet mockupSet = new MockupSet();
					// A blank set always starts with exactly one diagram, named from the
					// resources.
					mockupSet.Diagrams.Add( new DiagramInfo() { Name = Properties.Resources.NewMockup_Name } );
					mContext.OpenMockupSet( mockupSet );
				}
				return true;
			}
			return false;
		}

		private bool canOpen( ICommand command, object parameter )
		{
			// Opening is gated only by the license check, not by Enabled, so it works with no set
			// loaded.
			return LicenseUtility.CanOperate;
		}
		private bool executeOpen( ICommand command, object parameter )
		{
			// Repeats the license check, so invoking the execute handler directly still does
			// nothing when the check fails.
			if ( LicenseUtility.CanOperate == false )
			{
				return false;
			}

			// The file name is resolved in order: a string parameter, then the Location of an
			// IDocumentReference, then an OpenFileDialog prefilled with the current file name. If
			// the dialog is cancelled, fileName stays null and the method returns false.
			String fileName = parameter as String;
			if ( fileName == null )
			{
				IDocumentReference documentReference = parameter as IDocumentReference;
				if ( documentReference != null )
				{
					fileName = documentReference.Location.OriginalString;
				}
				else
				{
					OpenFileDialog dialog = new OpenFileDialog();
					dialog.FileName = mContext.MockupSetFileName;
					dialog.Filter = Properties.Resources.File_ProjectDialogFilter;
					if ( dialog.ShowDialog() == true )
					{
						fileName = dialog.FileName;
					}
				}
			}
			if ( !String.IsNullOrEmpty( fileName ) )
			{
				// CanOpenFile is skipped when the chosen path names the file already open.
				// GetFullPath resolves relative names first, so "a.smp" matches "C:\work\a.smp"
				// when the current directory is C:\work. The comparison is an exact,
				// case-sensitive string compare.
				if ( String.IsNullOrEmpty( mContext.MockupSetFileName )
					|| Path.GetFullPath( fileName ) != Path.GetFullPath( mContext.MockupSetFileName ) )
				{
					Exception ex;
					if ( !ApplicationContext.CanOpenFile( fileName, out ex ) )
					{
						mContext.MessageBox( String.Format( CultureInfo.CurrentCulture, Properties.Resources.Diagram_ErrorOpening, ex.Message ), Properties.Resources.DialogTitle );
						// Returns true after the error message, so a file that fails CanOpenFile
						// counts as a handled command.
						return true;
					}
				}
				Exception ex2 = null;
				// A non-empty result is the path of an autosave copy for this file, and it makes
				// the user choose between the copy and the saved file.
				String autoSaveFile = mContext.CheckAutoSave( fileName );
				if ( !String.IsNullOrEmpty( autoSaveFile ) )
				{
					if ( mContext.MessageBox( Properties.Resources.Diagram_OpenAutoSavePrompt, Properties.Resources.DialogTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning ) == MessageBoxResult.Yes )
					{
						// An accepted copy is opened with the second argument true. If a set then
						// exists, ForceDirty marks it changed so the recovered content counts as
						// unsaved.
						if ( !mContext.TryOpenMockupSetFile( autoSaveFile, true, out ex2 ) && ex2 != null )
						{
							mContext.MessageBox( String.Format( CultureInfo.CurrentCulture, Properties.Resources.Diagram_ErrorOpening, ex2.Message ), Properties.Resources.DialogTitle );
						}
						else if ( mContext.MockupSet != null )
						{
							mContext.ForceDirty();
						}
					}
					else
					{
						// Declining shows a message with the autosave path and then opens the
						// saved file with the second argument false.
						mContext.MessageBox( String.Format( CultureInfo.CurrentCulture, Properties.Resources.Diagram_IgnoreAutoSavePromptFormat, autoSaveFile ), Properties.Resources.DialogTitle );
						if ( !mContext.TryOpenMockupSetFile( fileName, false, out ex2 ) )
						{
							if ( ex2 != null )
							{
								mContext.MessageBox( String.Format( CultureInfo.CurrentCulture, Properties.Resources.Diagram_ErrorOpening, ex2.Message ), Properties.Resources.DialogTitle );
							}
						}
					}
				}
				else
				{
					// With no autosave copy, the file opens normally. As elsewhere, an error is
					// shown only when an exception is returned.
					if ( !mContext.TryOpenMockupSetFile( fileName, false, out ex2 ) )
					{
						if ( ex2 != null )
						{
							mContext.MessageBox( String.Format( CultureInfo.CurrentCulture, Properties.Resources.Diagram_ErrorOpening, ex2.Message ), Properties.Resources.DialogTitle );
						}
					}
				}
				// Reports handled whenever a file name was resolved, whatever the outcome of the
				// open.
				return true;
			}
			return false;
		}

		private bool canClose( ICommand command, object parameter )
		{
			// Close is offered only while a mockup set is loaded.
			return mContext.MockupSet != null;
		}
		private bool executeClose( ICommand command, object parameter )
		{
			// Passes on CloseMockupSet's result, so a close that does not complete reports the
			// command as not handled.
			return mContext.CloseMockupSet();
		}
		private bool executeCloseWithoutSave( ICommand command, object parameter )
		{
			// The changes are dropped first, so closing does not ask to save them.
			mContext.DiscardChanges();
			return mContext.CloseMockupSet();
		}

		private bool canHelp( ICommand command, object parameter )
		{
			return true;
		}
		private bool executeHelp( ICommand command, object parameter )
		{
			// The help file is expected beside the executing assembly. HtmlHelp is called with the
			// desktop window as owner to show the table of contents, and the command always
			// reports success without checking that the file exists.
			String chmFile = Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "LannoRex.Sketch.chm" );
			NativeMethods.HtmlHelp( NativeMethods.GetDesktopWindow(), chmFile, NativeMethods.HtmlHelpCommand.DisplayTableOfContents, null );
			return true;
		}

		private bool canSave( ICommand command, object parameter )
		{
			// Save and Save As are both available only while the editor is Enabled.
			return Enabled;
		}
		private bool executeSave( ICommand command, object parameter )
		{
			// A set that has never been saved has no file name, so Save falls back to the Save As
			// dialog. Cancelling that dialog returns false and saves nothing.
			String fileName = mContext.MockupSetFileName;
			if ( String.IsNullOrEmpty( fileName ) )
			{
				if ( tryGetDiagramFileName( out fileName ) == false )
				{
					return false;
				}
			}
			Exception ex;
			// A failed save shows a message only when an exception is returned. The command still
			// reports handled.
			if ( !mContext.TrySaveMockupSet( fileName, out ex ) && ex != null )
			{
				mContext.MessageBox( String.Format( CultureInfo.CurrentCulture, Properties.Resources.Diagram_ErrorSaving, ex.Message ), Properties.Resources.DialogTitle );
			}
			return true;
		}

		private bool canSaveAs( ICommand command, object parameter )
		{
			return Enabled;
		}
		private bool executeSaveAs( ICommand command, object parameter )
		{
			String fileName;
			// Save As always prompts, even when the set already has a file name.
			if ( tryGetDiagramFileName( out fileName ) == false )
			{
				return false;
			}
			Exception ex;
			if ( !mContext.TrySaveMockupSet( fileName, out ex ) && ex != null )
			{
				mContext.MessageBox( String.Format( CultureInfo.CurrentCulture, Properties.Resources.Diagram_ErrorSaving, ex.Message ), Properties.Resources.DialogTitle );
			}
			return true;
		}

		private bool canExit( ICommand command, object parameter )
		{
			return true;
		}
		private bool executeExit( ICommand command, object parameter )
		{
			// Shutdown is left to the context. The command reports handled whether or not the exit
			// goes ahead.
			mContext.Exit();
			return true;
		}

		/// <summary>
		/// Shows a save dialog prefilled with the current file name when there is one. It returns
		/// true with the chosen path, or false with a null path when the user cancels.
		/// </summary>
		private bool tryGetDiagramFileName( out String fileName )
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = Properties.Resources.File_ProjectDialogFilter;
			dialog.ValidateNames = true;
			// Because the dialog's AddExtension defaults to true, a typed name with no extension
			// gets ".smp" appended, so "draft" becomes "draft.smp".
			dialog.DefaultExt = "smp";
			if ( String.IsNullOrEmpty( mContext.MockupSetFileName ) == false )
			{
				dialog.FileName = mContext.MockupSetFileName;
			}
			if ( dialog.ShowDialog() == true )
			{
				fileName = dialog.FileName;
				return true;
			}
			else
			{
				fileName = null;
				return false;
			}
		}

		private bool canUndo( ICommand command, object parameter )
		{
			// Undo is offered only while the editor is Enabled and the model's undo manager has
			// something to undo.
			return Enabled && mDiagramControl.Model.UndoManager.CanUndo();
		}
		private bool executeUndo( ICommand command, object parameter )
		{
			// Re-checks Enabled and CanUndo before undoing. A direct call with nothing to undo
			// returns false instead of calling Undo.
			if ( !Enabled )
			{
				return false;
			}
			UndoManager undoManager = mDiagramControl.Model.UndoManager;
			if ( undoManager.CanUndo() )
			{
				undoManager.Undo();
				return true;
			}
			return false;
		}

		private bool canRedo( ICommand command, object parameter )
		{
			// Mirrors canUndo, using the same Enabled gate and the model's undo manager for redo.
			return Enabled && mDiagramControl.Model.UndoManager.CanRedo();
		}
	}
}
