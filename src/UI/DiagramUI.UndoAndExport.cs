/*
 * Implements the diagram editor's command handlers as pairs of can/execute methods, each returning
 * false when the control is not Enabled. Undo and redo step the model's UndoManager along its
 * CompoundEdits list to a chosen edit. Every exported image is rendered through GetDiagramImage,
 * whether it is copied, saved, e-mailed, printed or written into the all-mockups HTML page. The
 * single-image paths size that image from one of three mutually exclusive settings on Diagram:
 * SetPixelWidth, SetPixelHeight or SetPercentSize. Commands that change those settings or the
 * diagram properties wrap the change in a ModelTransaction named after the command, so each
 * becomes one undoable step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using Northwoods.GoXam;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Model;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.Properties;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace Ralbevio.LannoRex.Sketch.UI {
	partial class DiagramUI {
		#region RedoCommand
		/// <summary>
		/// Redoes one step and returns true only when something was redone, so a false result tells
		/// the caller that the command did nothing.
		/// </summary>
		private bool executeRedo(ICommand command, object parameter) {
			if (!Enabled) {
				return false;
			}

			var manager = mDiagramControl.Model.UndoManager;
			if (manager.CanRedo()) {
				manager.Redo();
				return true;
			}
			return false;
		}
		#endregion	// RedoCommand

		#region UndoTo/RedoTo Commands
		/// <summary>
		/// Test if the undo command manager can undo to the given point
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		private bool canUndoTo(ICommand command, object parameter) {
			// The target edit qualifies only when it is in CompoundEdits and its index is at or
			// below UndoEditIndex, that is, among the edits that can still be undone. A parameter
			// that is not an IUndoableEdit, such as null, disables the command.
			if (Enabled) {
				var compoundEdit = parameter as IUndoableEdit;
				if (compoundEdit != null) {
					var manager = mDiagramControl.Model.UndoManager;
					if (manager.CanUndo() && (manager.CompoundEdits.IndexOf(compoundEdit) <= manager.UndoEditIndex) && (manager.CompoundEdits.IndexOf(compoundEdit) >= 0)) {
						return true;
					}
				}
			}
			return false; ;
		}

		/// <summary>
		/// Undoes4to a given point
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		private bool executeUndoTo(ICommand command, object parameter) {
			if (!Enabled) {
				return false;
			}

			var compoundEdit = parameter as IUndoableEdit;
			if (compoundEdit != null) {
				var manager = mDiagramControl.Model.UndoManager;
				// IndexOf is checked again on each pass, so Undo repeats until UndoEditIndex has
				// moved below the target's index, and the target edit itself is undone too.
				// Example: with edits 0 to 4 and UndoEditIndex at 4, a target at index 2 keeps
				// undoing and stops once UndoEditIndex falls below 2. An edit that is not in the
				// list gives -1 and causes no undo, yet the method still returns true.
				while (manager.CanUndo() && (manager.CompoundEdits.IndexOf(compoundEdit) <= manager.UndoEditIndex) && (manager.CompoundEdits.IndexOf(compoundEdit) >= 0)) {
					manager.Undo();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Test if the undo command manager can redo to the given point
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		private bool canRedoTo(ICommand command, object parameter) {
			if (Enabled) {
				var compoundEdit = parameter as IUndoableEdit;
				if (compoundEdit != null) {
					var manager = mDiagramControl.Model.UndoManager;
					// Mirrors canUndoTo: the target must lie above UndoEditIndex, among the edits
					// that were undone and can be reapplied.
					if (manager.CanRedo() && (manager.CompoundEdits.IndexOf(compoundEdit) > manager.UndoEditIndex) && (manager.CompoundEdits.IndexOf(compoundEdit) >= 0)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Redoes to a given point
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		private bool executeRedoTo(ICommand command, object parameter) {
			if (!Enabled) {
				return false;
			}
			var compoundEdit = parameter as IUndoableEdit;
			if (compoundEdit != null) {
				var manager = mDiagramControl.Model.UndoManager;
				// Redo repeats until UndoEditIndex reaches the target's index, so the target is
				// the last edit reapplied. Example: with UndoEditIndex at 1 and a target at index
				// 3, redo runs while 3 is greater than UndoEditIndex and stops once the index
				// reaches 3.
				while (manager.CanRedo() && (manager.CompoundEdits.IndexOf(compoundEdit) > manager.UndoEditIndex) && (manager.CompoundEdits.IndexOf(compoundEdit) >= 0)) {
					manager.Redo();
				}
				return true;
			}
			return false;
		}
		#endregion	// UndoTo/RedoTo Commands
		
		#region DiagramPropertiesCommand
		private bool canDiagramProperties(ICommand command, object parameter) {
			return Enabled;
		}

		private bool executeDiagramProperties(ICommand command, object parameter) {
			if (Enabled) {
				// The dialog edits Diagram directly, and the transaction opened next groups
				// whatever it changes under the command's text.
				var dialog = new DiagramPropertiesDialog(Diagram);
				using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
					// Commit happens only on an OK result. A cancelled dialog leaves the
					// transaction uncommitted and the user's default settings unchanged.
					if (mContext.ShowDialog(dialog) == true) {
						transaction.Commit();

						// Remember these settings for next time
						Settings.Default.DefaultSnapMode = Diagram.SnapMode;
						Settings.Default.DefaultShowGrid = Diagram.ShowGrid;
						Settings.Default.DefaultGridSize = Diagram.GridSize;
						Settings.Default.DefaultEnableAutoStyles = Diagram.EnableAutoStyling;
					}
				}
				return true;
			}
			return false;
		}
		#endregion	// DiagramPropertiesCommand

		#region CopyEntireDiagramCommand
		/// <summary>
		/// Picks the export size from the first setting present, in the order SetPixelWidth,
		/// SetPixelHeight, SetPercentSize, and derives the other side from the diagram's aspect
		/// ratio. Example: SetPixelWidth 800 on a diagram 400 wide and 300 high gives scale 2 and
		/// an 800 by 600 image. With nothing set, the scale is 1.0, which is the diagram's own
		/// size. Math.Max(1, ...) keeps an empty diagram with zero width or height from causing a
		/// division by zero.
		/// </summary>
		private BitmapSource getExportImage() {
			double imageWidth;
			double imageHeight;
			if (Diagram.SetPixelWidth != null) {
				imageWidth = Diagram.SetPixelWidth.Value;
				double scale = Diagram.SetPixelWidth.Value / Math.Max(1, mDiagramControl.DiagramWidth);
				imageHeight = mDiagramControl.DiagramHeight * scale;
			}
			else if (Diagram.SetPixelHeight != null) {
				imageHeight = Diagram.SetPixelHeight.Value;
				double scale = Diagram.SetPixelHeight.Value / Math.Max(1, mDiagramControl.DiagramHeight);
				imageWidth = mDiagramControl.DiagramWidth * scale;
			}
			else {
				var scale = (Diagram.SetPercentSize != null) ? Diagram.SetPercentSize.Value : 1.0;
				imageWidth = mDiagramControl.DiagramWidth * scale;
				imageHeight = mDiagramControl.DiagramHeight * scale;
			}
			return GetDiagramImage(Diagram, imageWidth, imageHeight, double.NaN, false);
		}

		private bool canCopyEntireDiagram(ICommand command, object parameter) {
			return Enabled;
		}

		private bool executeCopyEntireDiagram(ICommand command, object parameter) {
			if (Enabled) {
				// Actual data copy
				Clipboard.SetImage(getExportImage());
				return true;
			}
			return false;
		}
		#endregion	// CopyEntireDiagramCommand

		#region ExportAllMockupsCommand
		private bool canExportAllMockups(ICommand command, object parameter) {
			return Enabled;
		}

		private bool executeExportAllMockups(ICommand command, object parameter) {
			if (Enabled) {
				// A Windows Forms folder picker is shown through mContext and preset to the folder
				// from this mockup set's last successful export.
				using (var dialog = new System.Windows.Forms.FolderBrowserDialog()) {
					dialog.Description = Resources.ExportAll_BrowseFolderDescription;
					if (!string.IsNullOrEmpty(mContext.MockupSet.ExportAllPath)) {
						dialog.SelectedPath = mContext.MockupSet.ExportAllPath;
					}
					if (mContext.ShowDialog(dialog) == true) {
						// First get a file name for the .html file we're going to generate
						string exportName;
						// The page is named after the mockup set's file name without its
						// extension, or after a resource default for an unsaved set. It is written
						// to the same folder as the images.
						if (!string.IsNullOrEmpty(mContext.MockupSetFileName)) {
							exportName = Path.GetFileNameWithoutExtension(mContext.MockupSetFileName);
						}
						else {
							exportName = Resources.ExportAll_DefaultHtmlFileName;
						}
						string htmlPath = Path.Combine(dialog.SelectedPath, exportName + ".html");

						// Generate each export file
						Exception exception = null;
						var diagramFiles = new List<KeyValuePair<string, DiagramInfo>>();
						try {
							// The HTML file is created first and held open through the loop, but
							// it is written only after every image succeeds. Any failure below
							// therefore leaves it for the cleanup path to delete.
							using (var htmlStream = File.Open(htmlPath, FileMode.Create, FileAccess.Write, FileShare.None)) {
								for (var mockupIndex = 0; mockupIndex < mContext.MockupSet.Diagrams.Count; mockupIndex++) {
									var diagramInfo = mContext.MockupSet.Diagrams[mockupIndex];
									// Names are stripped of invalid file name characters. An empty
									// or all-invalid name falls back to a numbered default built
									// from mockupIndex + 1, so the first mockup in the list would
									// be number 1.
									var diagramName = cleanupFileName(diagramInfo.Name);
									if(!string.IsNullOrEmpty(diagramName)) {
										exportName = diagramName;
									} else {
										exportName = string.Format(CultureInfo.CurrentCulture, Resources.ExportAll_DefaultMockupFileNameFormat, mockupIndex + 1);
									}
									string imagePath = Path.Combine(dialog.SelectedPath, exportName + ".png");
									// A name an earlier page of this export took (case aside, as on
									// Windows) gets the next free numbered name instead.
									if (diagramFiles.Exists(pair => string.Equals(pair.Key, imagePath, StringComparison.OrdinalIgnoreCase))) {
										imagePath = getUniqueFileName(dialog.SelectedPath, ".png", exportName);
									}
									if (File.Exists(imagePath)) {
										File.Delete(imagePath);
									}
									using (var diagramStream = File.Open(imagePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
										// The path is recorded before encoding begins, so a
										// failure partway through still has this file's partial
										// output deleted during cleanup.
										diagramFiles.Add(new KeyValuePair<string, DiagramInfo>(imagePath, diagramInfo));

										var image = GetDiagramImage(diagramInfo, double.NaN, double.NaN, double.NaN, false);

										// Write as PNG
										var bitmapEncoder = new PngBitmapEncoder();
										bitmapEncoder.Frames.Add(BitmapFrame.Create(image));
										bitmapEncoder.Save(diagramStream);
									}
								}

								// Export our arrows overlay
								var arrowsImage = Resources.arrows05;
								// The overlay is written beside the images under a fixed name. It
								// is not added to diagramFiles, so the failure cleanup below
								// leaves it in place.
								arrowsImage.Save(Path.Combine(dialog.SelectedPath, "arrows05.png"));

								// Generate .html file
								writeMockupHtml(htmlStream, diagramFiles);

								// Remember export path
								mContext.MockupSet.ExportAllPath = dialog.SelectedPath;
							}
						}
						catch (IOException ex) {
							exception = ex;
						}
						catch (System.Security.SecurityException ex) {
							exception = ex;
						}
						catch (UnauthorizedAccessException ex) {
							exception = ex;
						}
						catch (ArgumentException ex) {
							exception = ex;
						}
						// Only the four exception types above are caught. On any of them, every
						// recorded image and the HTML page are deleted on a best-effort basis and
						// the message is shown. Other exception types propagate out of the
						// command, and ExportAllPath is updated only on the success path.
						if (exception != null) {
							foreach(var pair in diagramFiles) {
								deleteFile(pair.Key);
							}
							deleteFile(htmlPath);
							mContext.MessageBox(string.Format(CultureInfo.CurrentCulture, Resources.ExportAllMockups_ErrorFormat, exception.Message), Resources.DialogTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}
						else {
							// Launch html in a browser
							try {
								// On success the page is opened with the shell's default handler.
								// Launch failures are ignored, and the exported files stay in
								// place.
								Process.Start(htmlPath);
							}
							catch (ArgumentException) {
							}
							catch (Win32Exception) {
							}
							catch (ObjectDisposedException) {
							}
							catch (InvalidOperationException) {
							}
						}
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fills a resource template by plain text substitution. [ProjectName] becomes the
		/// HTML-encoded mockup set name, and [Images] becomes one formatted entry per exported
		/// file, in export order. Disposing the StreamWriter also closes htmlStream, so nothing can
		/// be written to that stream afterward.
		/// </summary>
		private void writeMockupHtml(FileStream htmlStream, List<KeyValuePair<string, DiagramInfo>> diagramFiles) {
			using (var writer = new StreamWriter(htmlStream)) {
				var html = Resources.ExportAll_Html;
				html = html.Replace("[ProjectName]", HttpUtility.HtmlEncode(mContext.GetUserVisibleMockupSetName()));

				var images = "";
				string name;
				foreach (var pair in diagramFiles) {
					if(!string.IsNullOrEmpty(pair.Value.Name)) {
						name = HttpUtility.HtmlEncode(pair.Value.Name);
					}
					else {
						name = Resources.ExportAllMockups_UnnamedMockupName;
					}
						
					// The file name is URL-encoded, and the plus signs that UrlEncode produces for
					// spaces are rewritten as %20. A literal plus in the name is already encoded
					// as %2B, so this replacement only affects spaces. Example: "Login Screen.png"
					// becomes "Login+Screen.png" and then "Login%20Screen.png".
					images += string.Format(CultureInfo.InvariantCulture, Resources.ExportAll_HtmlMockupFormat, name, HttpUtility.UrlEncode(Path.GetFileName(pair.Key)).Replace("+", "%20"));
				}
				html = html.Replace("[Images]", images);

				writer.Write(html);
			}
		}

		/// <summary>
		/// Swallows the usual file errors, so one undeletable file does not stop the cleanup loop
		/// from removing the rest.
		/// </summary>
		private void deleteFile(string path) {
			try {
				File.Delete(path);
			}
			catch (ArgumentException) {
			}
			catch (IOException) {
			}
			catch (System.Security.SecurityException) {
			}
			catch (UnauthorizedAccessException) {
			}
		}

		// Remove evil characters from a file name
		public static string cleanupFileName(string name) {
			// A null name returns null. Invalid characters are dropped, not replaced. The
			// StringBuilder is created only at the first invalid character, so a name without any
			// is returned as the same instance. Example: for "a/b:c", "a" is appended at index 1
			// and "b" at index 3, with copyStart moving past each one. The tail "c" is appended
			// after the loop, giving "abc". A name made only of invalid characters yields an empty
			// string.
			if(name == null) {
				return null;
			}
			StringBuilder newName = null;
			int copyStart = 0;
			for(int i = 0; i < name.Length; i++) {
				if(!isLegalFileNaCharacter(name[i])) {
					if(newName == null) {
						newName = new StringBuilder(name.Length);
					}
					newName.Append(name, copyStart, i - copyStart);
					copyStart = i + 1;
				}
			}
			if((newName != null) && (copyStart < name.Length)) {
				newName.Append(name, copyStart, name.Length - copyStart);
			}

			return (newName != null) ? newName.ToString() : name;
		}

		// Return true if the character can appear in a file name... in theory.
		// It doesn't guarantee it's safe on all operating systems or file systems.
		public static bool isLegalFileNaCharacter(char character) {
			// The set from Path.GetInvalidFileNameChars is built on first use and cached in a
			// static field, so each later check is a single hash lookup.
			if(mInvalidFileNameCharacters == null) {
				mInvalidFileNameCharacters = new HashSet<char>(Path.GetInvalidFileNameChars());
			}
			return !mInvalidFileNameCharacters.Contains(character);
		}

		/// <summary>
		/// Returns the full path of the first candidate that does not exist. The first candidate is
		/// the root name itself, followed by the resource format applied to the root and a counter
		/// starting at 2, so the first clash is numbered 2.
		/// </summary>
		private string getUniqueFileName(string folder, string extension, string rootFileName) {
			var fileName = rootFileName;
			int uniquifier = 1;
			string filePath;
			while(File.Exists(filePath = Path.Combine(folder, fileName + extension))) {
				++uniquifier;
				fileName = string.Format(CultureInfo.InvariantCulture, Resources.ExportAll_UniqueFileNameFormat, rootFileName, uniquifier);
			}
			return filePath;
		}
		#endregion	//ExportAllMockupsCommand

		#region SendAsImageCommand
		private bool canSendAsImage(ICommand command, object parameter) {
			return Enabled;
		}

		private bool executeSendAsImage(ICommand command, object parameter) {
			if (Enabled) {
				try {
					var name = Resources.Diagram_DefaultFileName;

					// Save diagram to a temp file
					var filePath = MapiUtility.GetUniqueTempName(string.Format(CultureInfo.InvariantCulture, "{0}.png", name));
					using (var stream = System.IO.File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None)) {
						var image = getExportImage();

						// Write as PNG
						var bitmapEncoder = new PngBitmapEncoder();
						bitmapEncoder.Frames.Add(BitmapFrame.Create(image));
						bitmapEncoder.Save(stream);
					}

					// This is a bit of a hack. File.Open doesn't seem to guarantee that the file
					// is in a readable state so we're giving lower priority code a chance to
					// finish before we try reading the file.
					Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));

					// Send email
					if (!MapiUtility.SendMail(name, filePath)) {
						// A failed send is turned into an exception, so it shares the catch below
						// and its error message.
						throw new InvalidOperationException(Resources.SpecCommands_SendEmailError);
					}
					return true;
				}
				catch(Exception ex) {
					// Apart from the three rethrown types, every exception is reported to the
					// user, and the method still returns true, marking the command as handled.
					if ((ex is OutOfMemoryException) || (ex is System.Threading.ThreadAbortException) || (ex is StackOverflowException)) { 
						// Don't handle the more severe cases
						throw;
					}
					mContext.MessageBox(string.Format(CultureInfo.CurrentCulture, Resources.Document_ExportError, ex.Message));
					return true;
				}
			}
			return false;
		}
		#endregion	//SendAsImageCommand

		#region SaveImageAsCommand
		private bool canSaveImageAs(ICommand command, object parameter) {
			return Enabled;
		}

		private bool executeSaveImageAs(ICommand command, object parameter) {
			if (Enabled) {
				// The default name formats Diagram_DefaultFileName with the mockup set's visible
				// name. Whatever filter is chosen, the output is always encoded as PNG.
				var defaultName = string.Format(CultureInfo.CurrentCulture, Resources.Diagram_DefaultFileName, mContext.GetUserVisibleMockupSetName());
				var dialog = new SaveFileDialog();
				dialog.Filter = Resources.Diagram_ExportFilter;
				dialog.DefaultExt = "png";
				dialog.FileName = defaultName;
				if (mContext.ShowDialog(dialog) == true) {
					try {
						// Only errors during open, render and encode are caught here. A cancelled
						// dialog falls through to return false.
						using (var stream = System.IO.File.Open(dialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
							var image = getExportImage();

							// Write as PNG
							var bitmapEncoder = new PngBitmapEncoder();
							bitmapEncoder.Frames.Add(BitmapFrame.Create(image));
							bitmapEncoder.Save(stream);
						}
						return true;
					}
					catch (Exception ex) {
						if ((ex is OutOfMemoryException) || (ex is System.Threading.ThreadAbortException) || (ex is StackOverflowException)) { 
							// Don't handle the more severe cases
							throw;
						}
						mContext.MessageBox(string.Format(CultureInfo.CurrentCulture, Resources.Document_ExportError, ex.Message));
						return true;
					}
				}
			}
			return false;
		}
		#endregion	//SaveImageAsCommand

		#region PrintCommand
		private bool canPrint(ICommand command, object parameter) {
			return Enabled;
		}

		private bool executePrint(ICommand command, object parameter) {
			if (Enabled) {
				PrintingHelper.PrintImage(mContext, GetDiagramImage(Diagram, double.NaN, double.NaN, 300, false, true), true);
			}
			return false;
		}
		#endregion	//PrintCommand

		#region PrintPreviewCommand
		private bool canPrintPreview(ICommand command, object parameter) {
			return Enabled;
		}

		private bool executePrintPreview(ICommand command, object parameter) {
			if (Enabled) {
				PrintingHelper.PrintPreviewImage(mContext, GetDiagramImage(Diagram, double.NaN, double.NaN, 300, false, true), true);
			}
			return false;
		}
		#endregion	// PrintPreviewCommand

		#region SetExportedDimensionToWidth
		/// <summary>
		/// Besides enabling the command, this syncs the ribbon toggle: it is checked exactly when
		/// SetPixelWidth is the active mode, and Handled marks the state as supplied.
		/// </summary>
		private bool canSetExportedDimensionToWidth(ICommand command, object parameter) {
			if (Enabled) {
				var iCheckableCommandParameter = parameter as ICheckableCommandParameter;
				if (iCheckableCommandParameter != null) {
					iCheckableCommandParameter.IsChecked = (Diagram.SetPixelWidth != null);
					iCheckableCommandParameter.Handled = true;
				}

				return true;
			}
			return false;
		}

		private bool executeSetExportedDimensionToWidth(ICommand command, object parameter) {
			if (Enabled) {
				var iCheckableCommandParameter = parameter as ICheckableCommandParameter;
				if (iCheckableCommandParameter != null) {
					// Nothing happens when the toggle is already checked. Otherwise the current
					// effective width is read before any field is cleared, so the exported size
					// stays the same while the mode changes. Example: SetPercentSize 0.5 on a
					// diagram 400 wide becomes SetPixelWidth 200. Clearing the other two fields
					// keeps the modes exclusive, which getExportImage relies on because it checks
					// width first.
					if (iCheckableCommandParameter.IsChecked != true) {
						using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
							double imageWidth = getExportedImageWidth();

							Diagram.SetPercentSize = null;
							Diagram.SetPixelHeight = null;
							Diagram.SetPixelWidth = imageWidth;
							transaction.Commit();
						}
						iCheckableCommandParameter.IsChecked = true;
						iCheckableCommandParameter.Handled = true;
					}
				}
				return true;
			}
			return false;
		}
		#endregion	// SetExportedDimensionToWidth

		#region SetExportedDimensionToHeight
		private bool canSetExportedDimensionToHeight(ICommand command, object parameter) {
			if (Enabled) {
				var iCheckableCommandParameter = parameter as ICheckableCommandParameter;
				if (iCheckableCommandParameter != null) {
					iCheckableCommandParameter.IsChecked = (Diagram.SetPixelHeight != null);
					iCheckableCommandParameter.Handled = true;
				}

				return true;
			}
			return false;
		}

		private bool executeSetExportedDimensionToHeight(ICommand command, object parameter) {
			if (Enabled) {
				var iCheckableCommandParameter = parameter as ICheckableCommandParameter;
				if (iCheckableCommandParameter != null) {
					// Same pattern as the width toggle: the effective height is captured first,
					// then the other two modes are cleared so that only SetPixelHeight remains.
					if (iCheckableCommandParameter.IsChecked != true) {
						using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
							double imageHeight = getExportedImageHeight();

							Diagram.SetPercentSize = null;
							Diagram.SetPixelWidth = null;
							Diagram.SetPixelHeight = imageHeight;
							transaction.Commit();
						}
						iCheckableCommandParameter.IsChecked = true;
						iCheckableCommandParameter.Handled = true;
					}
				}
				return true;
			}
			return false;
		}
		#endregion	// SetExportedDimensionToHeight

		#region SetExportedDimensionToPercent
		private bool canSetExportedDimensionToPercent(ICommand command, object parameter) {
			if (Enabled) {
				var iCheckableCommandParameter = parameter as ICheckableCommandParameter;
				if (iCheckableCommandParameter != null) {
					iCheckableCommandParameter.IsChecked = (Diagram.SetPercentSize != null);
					iCheckableCommandParameter.Handled = true;
				}

				return true;
			}
			return false;
		}

		private bool executeSetExportedDimensionToPercent(ICommand command, object parameter) {
			if (Enabled) {
				var iCheckableCommandParameter = parameter as ICheckableCommandParameter;
				if (iCheckableCommandParameter != null) {
					// The current size is converted to a scale factor before the pixel settings
					// are cleared. For example, SetPixelHeight 600 on a diagram 300 high becomes
					// SetPercentSize 2.0.
					if (iCheckableCommandParameter.IsChecked != true) {
						using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
							double scale = getExportedImageSizePercent();

							Diagram.SetPixelWidth = null;
							Diagram.SetPixelHeight = null;
							Diagram.SetPercentSize = scale;
							transaction.Commit();
						}
						iCheckableCommandParameter.IsChecked = true;
						iCheckableCommandParameter.Handled = true;
					}
				}
				return true;
			}
			return false;
		}
		#endregion	// SetExportedDimensionToPercent

		/// <summary>
		/// Computes the width that getExportImage would render, using the same precedence. When a
		/// height is fixed, the width follows by the height ratio. Example: SetPixelHeight 150 on a
		/// 400 by 300 diagram gives scale 0.5 and a width of 200.
		/// </summary>
		private double getExportedImageWidth() {
			double scale;
			if (Diagram.SetPixelWidth != null) {
				return Diagram.SetPixelWidth.Value;
			}
			else if (Diagram.SetPixelHeight != null) {
				scale = Diagram.SetPixelHeight.Value / Math.Max(1, mDiagramControl.DiagramHeight);
			}
			else {
				scale = (Diagram.SetPercentSize != null) ? Diagram.SetPercentSize.Value : 1.0;
			}
			return mDiagramControl.DiagramWidth * scale;
		}

		/// <summary>
		/// Height counterpart of the method above, checking SetPixelHeight first. A fixed width of
		/// 800 on a 400 by 300 diagram gives scale 2 and a height of 600.
		/// </summary>
		private double getExportedImageHeight() {
			double scale;
			if(Diagram.SetPixelHeight != null) {
				return Diagram.SetPixelHeight.Value;
			}
			else if(Diagram.SetPixelWidth != null) {
				scale = Diagram.SetPixelWidth.Value / Math.Max(1, mDiagramControl.DiagramWidth);
			}
			else {
				scale = (Diagram.SetPercentSize != null) ? Diagram.SetPercentSize.Value : 1.0;
			}
			return mDiagramControl.DiagramHeight * scale;
		}

		/// <summary>
		/// Returns a scale factor, where 1.0 means actual size, not a number out of 100. It checks
		/// the settings in a different order from the two methods above, which gives the same
		/// result as long as at most one setting is set.
		/// </summary>
		private double getExportedImageSizePercent() {
			if(Diagram.SetPercentSize != null) {
				return Diagram.SetPercentSize.Value;
			}
			else if(Diagram.SetPixelHeight != null) {
				return Diagram.SetPixelHeight.Value / Math.Max(1, mDiagramControl.DiagramHeight);
			}
			else if(Diagram.SetPixelWidth != null) {
				return Diagram.SetPixelWidth.Value / Math.Max(1, mDiagramControl.DiagramWidth);
			}
			return 1.0;
		}

		#region SetExportedImageWidthCommand
		private bool canSetExportedImageWidth(ICommand command, object parameter) {
			if (Enabled) {
				var commandParameter = parameter as NullableDoubleValueCommandParameter;
				if (commandParameter != null) {
					// The field shows the effective width even when another mode is active, so in
					// percent mode it displays the derived pixel width.
					commandParameter.UpdatedValue = getExportedImageWidth();
					commandParameter.Handled = true;
					return true;
				}
			}
			return false;
		}

		private bool executeSetExportedImageWidth(ICommand command, object parameter) {
			if (Enabled) {
				var commandParameter = parameter as NullableDoubleValueCommandParameter;
				if (commandParameter != null) {
					if(commandParameter.Value != null) {
						using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
							Diagram.SetPixelHeight = null;
							Diagram.SetPercentSize = null;
							// The entered value is rounded to whole pixels and held to at least 1,
							// so 799.6 becomes 800, and 0.3 or a negative entry becomes 1.
							// Clearing the other modes also moves the ribbon toggles to width
							// mode.
							Diagram.SetPixelWidth = Math.Max(1, (int)Math.Round(commandParameter.Value.Value));
							transaction.Commit();
						}
						commandParameter.UpdatedValue = commandParameter.Value;
						commandParameter.Handled = true;
						return true;
					}
				}
			}
			return false;
		}
		#endregion	//SetExportedImageWidthCommand

		#region SetExportedImageHeightCommand
		private bool canSetExportedImageHeight(ICommand command, object parameter) {
			if (Enabled) {
				var commandParameter = parameter as NullableDoubleValueCommandParameter;
				if (commandParameter != null) {
					// Reports the effective height, derived from the width or the scale when
					// height mode is not active.
					commandParameter.UpdatedValue = getExportedImageHeight();
					commandParameter.Handled = true;
					return true;
				}
			}
			return false;
		}

		private bool executeSetExportedImageHeight(ICommand command, object parameter) {
			if (Enabled) {
				var commandParameter = parameter as NullableDoubleValueCommandParameter;
				if (commandParameter != null) {
					if(commandParameter.Value != null) {
						using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
							Diagram.SetPixelWidth = null;
							Diagram.SetPercentSize = null;
							// Rounded and floored at 1 pixel like the width, so 0.4 becomes 1.
							Diagram.SetPixelHeight = Math.Max(1, (int)Math.Round(commandParameter.Value.Value));
							transaction.Commit();
						}
						commandParameter.UpdatedValue = commandParameter.Value;
						commandParameter.Handled = true;
						return true;
					}
				}
			}
			return false;
		}
		#endregion	//SetExportedImageHeightCommand

		#region SetExportedImageSizePercentCommand
		private bool canSetExportedImageSizePercent(ICommand command, object parameter) {
			if(Enabled) {
				var commandParameter = parameter as NullableDoubleValueCommandParameter;
				if(commandParameter != null) {
					commandParameter.UpdatedValue = getExportedImageSizePercent();
					commandParameter.Handled = true;
					return true;
				}
			}
			return false;
		}

		private bool executeSetExportedImageSizePercent(ICommand command, object parameter) {
			if(Enabled) {
				var commandParameter = parameter as NullableDoubleValueCommandParameter;
				if(commandParameter != null) {
					if(commandParameter.Value != null) {
						using(ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
							Diagram.SetPixelWidth = null;
							Diagram.SetPixelHeight = null;
							// The scale is clamped to the range 0 to 10 without rounding, so 12.5
							// becomes 10 and -1 becomes 0.
							Diagram.SetPercentSize = Math.Max(0, Math.Min(10, commandParameter.Value.Value));
							transaction.Commit();
						}
						commandParameter.UpdatedValue = commandParameter.Value;
						commandParameter.Handled = true;
						return true;
					}
				}
			}
			return false;
		}
		#endregion

		#region SetExportedImageWidthInTwipsCommand
		private bool canSetExportedImageWidthInTwips(ICommand command, object parameter) {
			if (Enabled) {
				var commandParameter = parameter as NullableDoubleValueCommandParameter;
				if (commandParameter != null) {
					// Converts the effective pixel width to twips. Dividing by DefaultDpi gives
					// inches, and MeasureHelper then scales inches to twips at 1440 per inch.
					commandParameter.UpdatedValue = MeasureHelper.Convert(getExportedImageWidth() / DefaultDpi, MeasureUnit.Inches, MeasureUnit.Twips);
					commandParameter.Handled = true;
					return true;
				}
			}
			return false;
		}
		#endregion	//SetExportedImageWidthInTwipsCommand
	}
}
