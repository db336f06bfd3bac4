/*
 * Implements the diagram's command handlers, each as a can/execute pair. Every handler first
 * checks Enabled and usually the current selection of mDiagramControl. Edits to the model run
 * inside a ModelTransaction named after the command, and most handlers commit it only when
 * something actually changed. Copy serializes the selected items and lines into a DiagramFragment
 * stored on the clipboard under DiagramFragmentClipboardDataType; paste prefers a clipboard image,
 * otherwise deserializes that fragment, moves it to a new position, rebuilds group membership and
 * selects the result. Bring-to-front flattens selected groups into their members, reorders the
 * topmost nodes and the links, and then invalidates the ordered layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Northwoods.GoXam;
using Northwoods.GoXam.Layout;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using Northwoods.GoXam.Model;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.Properties;
using System.Xml;
using System.Windows.Media.Imaging;
using System.IO;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;
using System.Threading;
using System.ComponentModel;

namespace Ralbevio.LannoRex.Sketch.UI {
	/// <summary>
	/// Manages the UI of the diagram.
	/// </summary>
	internal partial class DiagramUI : NotifyPropertyChanged, IInterfaceScope, IWeakEventListener {

		#region Command handlers

		#region Exported image size commands

		/// <summary>
		/// Clearing pixel height and percent size leaves the width as the only sizing rule. The
		/// twips value is converted to inches, then multiplied by DefaultDpi, rounded and clamped
		/// to at least 1 pixel. For example, 1440 twips is 1 inch, which gives 96 pixels if
		/// DefaultDpi is 96.
		/// </summary>
		private bool executeSetExportedImageWidthInTwips(ICommand command, object parameter) {
			if (Enabled) {
				NullableDoubleValueCommandParameter valueparameter = parameter as NullableDoubleValueCommandParameter;
				// A null Value means the box was left empty; the method then returns false and
				// changes nothing.
				if (valueparameter != null && valueparameter.Value != null) {
					using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
						Diagram.SetPixelHeight = null;
						Diagram.SetPercentSize = null;
						double inches = MeasureHelper.Convert(valueparameter.Value.Value, MeasureUnit.Twips, MeasureUnit.Inches);
						Diagram.SetPixelWidth = Math.Max(1, (int)Math.Round(inches * DefaultDpi));
						transaction.Commit();
					}
					// The accepted value is written back to the parameter, and Handled is set so
					// the caller knows the input was consumed.
					valueparameter.UpdatedValue = valueparameter.Value;
					valueparameter.Handled = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills the height box from the current export height: the pixel height divided by
		/// DefaultDpi gives inches, which are converted to twips. For example, 192 pixels at 96 dpi
		/// is 2 inches, or 2880 twips. The method returns true whenever the parameter has the
		/// expected type.
		/// </summary>
		private bool canSetExportedImageHeightInTwips(ICommand command, object parameter) {
			if (Enabled) {
				NullableDoubleValueCommandParameter valueparameter = parameter as NullableDoubleValueCommandParameter;
				if (valueparameter != null) {
					double aggregrateValue = MeasureHelper.Convert(getExportedImageHeight() / DefaultDpi, MeasureUnit.Inches, MeasureUnit.Twips);
					valueparameter.UpdatedValue = aggregrateValue;
					valueparameter.Handled = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same as the width setter, but here only the pixel height remains set, and width and
		/// percent size are cleared.
		/// </summary>
		private bool executeSetExportedImageHeightInTwips(ICommand command, object parameter) {
			if (Enabled) {
				NullableDoubleValueCommandParameter valueparameter = parameter as NullableDoubleValueCommandParameter;
				if (valueparameter != null && valueparameter.Value != null) {
					using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
						Diagram.SetPixelWidth = null;
						Diagram.SetPercentSize = null;
						double inches = MeasureHelper.Convert(valueparameter.Value.Value, MeasureUnit.Twips, MeasureUnit.Inches);
						Diagram.SetPixelHeight = Math.Max(1, (int)Math.Round(inches * DefaultDpi));
						transaction.Commit();
					}
					valueparameter.UpdatedValue = valueparameter.Value;
					valueparameter.Handled = true;
					return true;
				}
			}
			return false;
		}

		private bool canResetExportedImageSize(ICommand command, object parameter) {
			if (Enabled) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Drops both pixel sizes and sets the percent size back to 1.
		/// </summary>
		private bool executeResetExportedImageSize(ICommand command, object parameter) {
			if (Enabled) {
				using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
					Diagram.SetPixelWidth = null;
					Diagram.SetPixelHeight = null;
					Diagram.SetPercentSize = 1;
					transaction.Commit();
				}
				return true;
			}
			return false;
		}

		#endregion

		#region Format painter and clear command

		/// <summary>
		/// Reports the checked state so the toggle shows whether painting is active. The command
		/// also stays enabled while painting, so it can be switched off even with an empty
		/// selection.
		/// </summary>
		private bool canFormatPainter(ICommand command, object parameter) {
			if (Enabled) {
				ICheckableCommandParameter checkableCommandParameter = parameter as ICheckableCommandParameter;
				if (checkableCommandParameter != null) {
					checkableCommandParameter.IsChecked = mIsFormatPainting;
					checkableCommandParameter.Handled = true;
				}
				return mIsFormatPainting || mDiagramControl.SelectedParts.Count > 0;
			}
			return false;
		}

		/// <summary>
		/// Toggles format painting: it starts when idle, and otherwise stops through
		/// StopFormatPainter(false).
		/// </summary>
		private bool executeFormatPainter(ICommand command, object parameter) {
			if (Enabled) {
				if (!mIsFormatPainting) {
					startFormatPainter();
				}
				else {
					StopFormatPainter(false);
				}
			}
			return false;
		}

		private bool canClearFormatting(ICommand command, object parameter) {
			return Enabled && mDiagramControl.SelectedParts.Count > 0;
		}

		/// <summary>
		/// For each selected model object, the main window supplies a prototype. The
		/// format-painting helpers then copy that prototype's formatting onto the single part. The
		/// one-element arrays are reused on every pass because those helpers take arrays. Parts
		/// without a prototype are skipped, and the transaction is committed only if at least one
		/// part was repainted.
		/// </summary>
		private bool executeClearFormatting(ICommand command, object parameter) {
			if (Enabled && mDiagramControl.SelectedParts.Count > 0) {
				ModelObject[] prototypes = new ModelObject[1];
				Part[] selectedPart = new Part[1];
				using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
					bool anyChanged = false;
					foreach (Part part in mDiagramControl.SelectedParts) {
						ModelObject item = part.Data as ModelObject;
						if (item != null) {
							ModelObject prototype = mContext.GetMainWindow().GetPrototypeForItem(item);
							if (prototype != null) {
								prototypes[0] = prototype;
								selectedPart[0] = part;
								Dictionary<string, ModelChangedEventArgs> allArgs;
								Dictionary<string, ModelChangedEventArgs> styleArgs;
								prepareFormatPaintingTables(prototypes, mDiagramControl, out allArgs, out styleArgs);
								applyFormatPainting(selectedPart, mDiagramControl, allArgs, styleArgs);
								anyChanged = true;
							}
						}
					}
					if (anyChanged) {
						transaction.Commit();
					}
				}
			}
			return false;
		}

		#endregion

		#region Cut, Copy, Paste, Paste Image commands

		private bool canCut(ICommand command, object parameter) {
			return Enabled && mDiagramControl.SelectedParts.Count > 0;
		}

		/// <summary>
		/// A cut is a copy followed by a delete. Delete runs only when copyDiagramSelection reports
		/// that it wrote a fragment, so a selection holding neither items nor lines is left in
		/// place.
		/// </summary>
		private bool executeCut(ICommand command, object parameter) {
			if (Enabled) {
				if (mDiagramControl.CommandHandler.CanCut()) {
					if (copyDiagramSelection()) {
						mDiagramControl.CommandHandler.Delete();
					}
				}
			}
			return false;
		}

		private bool canCopy(ICommand command, object parameter) {
			return Enabled && mDiagramControl.SelectedParts.Count > 0;
		}

		private bool executeCopy(ICommand command, object parameter) {
			if (Enabled) {
				if (mDiagramControl.CommandHandler.CanCopy()) {
					copyDiagramSelection();
				}
			}
			return false;
		}

		private bool canDelete(ICommand command, object parameter) {
			return Enabled && mDiagramControl.SelectedParts.Count > 0;
		}

		private bool executeDelete(ICommand command, object parameter) {
			if (Enabled) {
				mDiagramControl.CommandHandler.Delete();
				return true;
			}
			return false;
		}

		private bool canSelectAll(ICommand command, object parameter) {
			return Enabled;
		}

		private bool executeSelectAll(ICommand command, object parameter) {
			if (Enabled) {
				mDiagramControl.CommandHandler.SelectAll();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Paste is enabled when the clipboard holds either the diagram fragment format or an
		/// image.
		/// </summary>
		private bool canPaste(ICommand command, object parameter) {
			return Enabled && (Clipboard.ContainsData(DiagramFragmentClipboardDataType) || canPasteImage());
		}

		/// <summary>
		/// When the clipboard holds both an image and a fragment, the image wins.
		/// </summary>
		private bool executePaste(ICommand command, object parameter) {
			if (Enabled) {
				if (canPasteImage()) {
					BitmapSource image = getImageFromClipboard();
					if (image != null) {
						DiagramImage newItem = new DiagramImage(Diagram);
						DiagramItem parentGroup;
						// The position is computed before the transaction starts;
						// GetNewItemPosition also returns any group the new item should join.
						newItem.Location = GetNewItemPosition(newItem, out parentGroup).TopLeft;
						using (ModelTransaction transaction = mDiagramControl.CreateTransaction(Resources.Diagram_Edit_PasteImage)) {
							mDiagramControl.Model.AddNode(newItem);
							mDiagramControl.ApplyAutoStyle(newItem);
							// The image's pixel size becomes the item's size, and each dimension
							// falls back to the palette default when it is zero.
							if (image.PixelWidth > 0) {
								newItem.Width = image.PixelWidth;
							}
							else {
								newItem.Width = DiagramWindow.PaletteItemWidth;
							}
							if (image.PixelHeight > 0) {
								newItem.Height = image.PixelHeight;
							}
							else {
								newItem.Height = DiagramWindow.PaletteItemHeight;
							}
							newItem.Image = image;
							// Membership is recorded on both sides: the child stores the group id,
							// and the group lists the child id.
							if (parentGroup != null) {
								newItem.ParentGroupId = parentGroup.Id;
								parentGroup.SubitemIds.Add(newItem.Id);
							}
							transaction.Commit();
						}
						// The node is created explicitly after the commit so that it can be
						// selected and focused straight away.
						Node node = mDiagramControl.PartManager.AddNodeForData(newItem, mDiagramControl.Model);
						if (node != null) {
							mDiagramControl.SelectedPart = node;
							mDiagramControl.Focus();
						}
					}
				}
				else if (Clipboard.ContainsData(DiagramFragmentClipboardDataType)) {
					byte[] fragmentData;
					try {
						// An OutOfMemoryException while reading the clipboard is treated as having
						// nothing to paste.
						fragmentData = Clipboard.GetData(DiagramFragmentClipboardDataType) as byte[];
					}
					catch (OutOfMemoryException) {
						fragmentData = null;
					}
					if (fragmentData != null) {
						DiagramFragment fragment = null;
						// Data that fails to parse raises one of the caught exceptions and is
						// silently ignored, so fragment stays null and nothing is pasted.
						try {
							fragment = DiagramFragment.CreateFromData(fragmentData, Diagram);
						}
						catch (InvalidOperationException) { }
						catch (XmlException) { }
						catch (IOException) { }
						catch (FormatException) { }
						catch (ArgumentException) { }

						if (fragment != null) {
							pasteFragment(fragment);
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Finds the smallest X and Y over non-group item locations and all line points, then
		/// shifts everything by (new location minus that minimum), so the fragment's top-left
		/// corner lands at the new position. For example, items at (120,80) and (200,150) pasted at
		/// (10,10) end up at (10,10) and (90,80). Group locations are excluded from the minimum but
		/// still shifted.
		/// </summary>
		private void pasteFragment(DiagramFragment fragment) {
			double minX = double.MaxValue, minY = double.MaxValue;
			// firstItem ends as the last non-group item in the fragment, and it is what
			// GetNewItemPosition measures.
			DiagramItem firstItem = null;
			foreach (DiagramItem item in fragment.Items) {
				if (!(item is DiagramGroup)) {
					firstItem = item;
					if (item.Location.X < minX) {
						minX = item.Location.X;
					}
					if (item.Location.Y < minY) {
						minY = item.Location.Y;
					}
				}
			}
			foreach (DiagramLine line in fragment.Lines) {
				foreach (Point point in line.Points) {
					if (point.X < minX) {
						minX = point.X;
					}
					if (point.Y < minY) {
						minY = point.Y;
					}
				}
			}
			DiagramItem parentGroup;
			Point newItemLocation = GetNewItemPosition(firstItem, out parentGroup).TopLeft;
			try {
				// Auto styling is suspended for the whole paste and resumed in the finally block,
				// so an exception cannot leave it switched off.
				mDiagramControl.SuspendAutoStyling();
				using (ModelTransaction transaction = mDiagramControl.CreateTransaction(Resources.Diagram_Edit_Paste)) {
					// The first pass adds the nodes with no membership: each item's old parent id
					// is saved in itemsById and then cleared, and group subitem lists are emptied.
					// Membership is rebuilt only after every item is in the model.
					Dictionary<long, long> itemsById = new Dictionary<long, long>();
					foreach (DiagramItem item in fragment.Items) {
						item.Location = new Point(item.Location.X - minX + newItemLocation.X, item.Location.Y - minY + newItemLocation.Y);
						if (item.ParentGroupId != 0) {
							itemsById.Add(item.Id, item.ParentGroupId);
							item.ParentGroupId = 0;
						}
						if (item.IsGroup) {
							item.SubitemIds.Clear();
						}
						mDiagramControl.Model.AddNode(item);
					}
					// Items that had a parent look up that group id in Diagram.Items and stay
					// ungrouped if it is missing. Items without a parent join the drop-target
					// group, if there is one.
					foreach (DiagramItem item in fragment.Items) {
						long groupId;
						DiagramItem group;
						if (itemsById.TryGetValue(item.Id, out groupId)) {
							if (!Diagram.Items.TryGetById(groupId, out group)) {
								group = null;
							}
						}
						else {
							group = parentGroup;
						}
						if (group != null) {
							item.ParentGroupId = group.Id;
							group.SubitemIds.Add(item.Id);
						}
					}
					foreach (DiagramLine line in fragment.Lines) {
						// Line points receive the same offset as the items, so lines keep their
						// position relative to the pasted shapes.
						Point[] points = new Point[line.Points.Count];
						for (int i = 0; i < points.Length; i++) {
							points[i] = new Point(line.Points[i].X - minX + newItemLocation.X, line.Points[i].Y - minY + newItemLocation.Y);
						}
						line.Points = new PointList(points);
						((GraphLinksModel<DiagramItem, long, string, DiagramLine>)mDiagramControl.Model).AddLink(line);
					}
					transaction.Commit();
				}
				// Only items whose parent equals the drop-target group id (or 0 when there is
				// none) get nodes added here and become part of the new selection, along with
				// every pasted line.
				List<Part> parts = new List<Part>();
				foreach (DiagramItem item in fragment.Items) {
					if (item.ParentGroupId == (parentGroup == null ? 0 : parentGroup.Id)) {
						parts.Add(mDiagramControl.PartManager.AddNodeForData(item, mDiagramControl.Model));
					}
				}
				foreach (DiagramLine line in fragment.Lines) {
					Link link = mDiagramControl.PartManager.AddLinkForData(line, mDiagramControl.Model);
					// The link route is set from the shifted stored points so that the pasted line
					// keeps its shape.
					if (link.Route != null) {
						link.Route.Points = line.Points;
					}
					parts.Add(link);
				}
				mDiagramControl.SelectedParts.Clear();
				foreach (Part part in parts) {
					mDiagramControl.SelectedParts.Add(part);
				}
			}
			finally {
				mDiagramControl.ResumeAutoStyling();
			}
		}

		/// <summary>
		/// Splits the selection into items and lines and ignores any other part data. It returns
		/// true only when a fragment was written to the clipboard, and executeCut depends on that
		/// result.
		/// </summary>
		private bool copyDiagramSelection() {
			List<DiagramItem> items = new List<DiagramItem>();
			List<DiagramLine> lines = new List<DiagramLine>();
			foreach (Part part in mDiagramControl.SelectedParts) {
				DiagramItem item = part.Data as DiagramItem;
				if (item != null) {
					items.Add(item);
				}
				else {
					DiagramLine line = part.Data as DiagramLine;
					if (line != null) {
						lines.Add(line);
					}
				}
			}
			if (items.Count > 0 || lines.Count > 0) {
				DiagramFragment fragment = new DiagramFragment(Diagram);
				foreach (DiagramItem item in items) {
					fragment.AddItem(item);
				}
				foreach (DiagramLine line in lines) {
					fragment.AddLine(line);
				}
				Clipboard.SetData(DiagramFragmentClipboardDataType, fragment.GetSerializedData());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Enabled when at least one selected part holds an IImageItem and the clipboard reports an
		/// image.
		/// </summary>
		private bool canSetImageFromClipboard(ICommand command, object parameter) {
			if (Enabled) {
				foreach (Part part in mDiagramControl.SelectedParts) {
					if (part.Data is IImageItem) {
						return canPasteImage();
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Applies the same image to every selected IImageItem through setValueForSelectedItems and
		/// commits only if something changed. The method returns true whenever the clipboard
		/// reported an image, even if reading it then gave null.
		/// </summary>
		private bool executeSetImageFromClipboard(ICommand command, object parameter) {
			if (Enabled) {
				if (canPasteImage()) {
					BitmapSource image = getImageFromClipboard();
					if (image != null) {
						ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command));
						using (transaction) {
							bool changed = this.setValueForSelectedItems<System.Windows.Media.ImageSource>(getImage, (item, value) => {
								IImageItem imageItem = item as IImageItem;
								if (imageItem != null) {
									imageItem.Image = image;
								}
							}, false, image);
							if (changed) {
								transaction.Commit();
							}
						}
					}
					return true;
				}
			}
			return false;
		}
		#region PasteImage
		/// <summary>
		/// Tries up to five times and sleeps 50 ms after each Win32Exception from a busy clipboard.
		/// After five failures, about 250 ms in total, it reports that there is no image.
		/// </summary>
		private bool canPasteImage() {
			int retryCount = 5;
			while (retryCount > 0) {
				retryCount--;
				bool result;
				try {
					result = Clipboard.ContainsImage();
				}
				catch (Win32Exception) {
					Thread.Sleep(50); continue;
				}
				return result;

			}
			return false;
		}

		private BitmapSource getImageFromClipboard() {
			for (int retryCount = 5; retryCount > 0; retryCount--) {
				try {
					// nb:  Clipboard.GetImage() fails for alpha channels.  So we only use Clipboard.ContainsImage()
					//  and then turn around and Clipboard.GetImage() before doing our own decoding.
					if (Clipboard.ContainsImage()) {
						// The image is read through the Windows Forms clipboard and then
						// re-encoded below for WPF.
						using (System.Drawing.Image clipboardImage = System.Windows.Forms.Clipboard.GetImage()) {
							if (clipboardImage != null) {
								// convert System.Drawing.Image to BitmapSource
								using (MemoryStream bmpStream = new MemoryStream()) {
									// The image is saved as PNG into memory and decoded with the WPF
									// decoder. BitmapCacheOption.OnLoad makes the decoder read the
									// whole stream right away, so the frame stays usable after the
									// using block disposes the stream.
									clipboardImage.Save(bmpStream, System.Drawing.Imaging.ImageFormat.Png);
									bmpStream.Seek(0, SeekOrigin.Begin);
									PngBitmapDecoder decoder = new PngBitmapDecoder(bmpStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
									return decoder.Frames[0]; // use the first frame
								}
							}
						}
					}
				} catch (Win32Exception) { 	// download or delay copy can cause Clipboard access exceptions.  Just try again after a short delay
					Thread.Sleep(50); 
				}
			}
			// This is reached when the clipboard has no image, GetImage gave null, or all five
			// attempts failed.
			return null;
		} 
		#endregion // PasteImage
		#endregion // copy/paste/paste image

		#region Selection ordering

		/// <summary>
		/// The selection is expanded into non-group parts, and a node is kept only if no ancestor's
		/// node, found by walking ParentGroupId upward, is also in the expanded set. The walk stops
		/// at a parent that is missing from the items table. The callbacks then reorder the nodes
		/// and links. The method returns true only when a callback reported a change and an ordered
		/// layer was found to invalidate.
		/// </summary>
		private bool changeSelectionOrder(Func<DiagramControl, IEnumerable<Node>, bool> itemCallback, Func<DiagramControl, IEnumerable<Link>, bool> lineCallback) {
			HashSet<Part> expandedParts = new HashSet<Part>(expandExplicitGroups(mDiagramControl.SelectedParts));
			HashSet<Node> nodes = new HashSet<Node>();
			HashSet<Link> links = new HashSet<Link>();
			foreach (Part part in expandedParts) {
				Node node = part as Node;
				if (node != null) {
					DiagramItem item = (DiagramItem)node.Data;
					bool isTopSelectedItem = true;
					while (item.ParentGroupId != 0) {
						DiagramItem parent;
						if (!mDiagramControl.DiagramInfo.Items.TryGetById(item.ParentGroupId, out parent)) {
							break;
						}
						else if (expandedParts.Contains(mDiagramControl.PartManager.FindNodeForData(parent, mDiagramControl.Model))) {
							isTopSelectedItem = false;
							break;
						}
						item = parent;
					}
					if (isTopSelectedItem) {
						nodes.Add(node);
					}
				}
				else {
					Link link = part as Link;
					if (link != null) {
						links.Add(link);
					}
				}
			}
			// Only the first OrderedNodeLayer found among the nodes is invalidated, and likewise
			// for links below.
			OrderedNodeLayer nodeLayer = null;
			if (itemCallback(mDiagramControl, nodes)) {
				foreach (Node node in nodes) {
					OrderedNodeLayer layer = node.Layer as OrderedNodeLayer;
					if (layer != null) {
						nodeLayer = layer;
						break;
					}
				}
			}
			OrderedLinkLayer lineLayer = null;
			if (lineCallback(mDiagramControl, links)) {
				foreach (Link link in links) {
					OrderedLinkLayer layer = link.Layer as OrderedLinkLayer;
					if (layer != null) {
						lineLayer = layer;
						break;
					}
				}
			}
			if (nodeLayer != null) {
				nodeLayer.InvalidateOrder();
			}
			if (lineLayer != null) {
				lineLayer.InvalidateOrder();
			}
			return nodeLayer != null || lineLayer != null;
		}

		/// <summary>
		/// A lazy recursive iterator that replaces each group with its members in Diagram.Items
		/// order and never yields the group itself. Member ids that are not found are skipped, and
		/// the array is trimmed before sorting. For example, a group listing ids 7 then 3, where 3
		/// sits at index 2 and 7 at index 5, yields 3 then 7.
		/// </summary>
		private IEnumerable<Part> expandExplicitGroups(IEnumerable<Part> parts) {
			foreach (Part part in parts) {
				DiagramGroup group = part.Data as DiagramGroup;
				if (group != null) {
					KeyValuePair<int, Part>[] subitems = new KeyValuePair<int, Part>[group.SubitemIds.Count];
					int subitemIndex = 0;
					foreach (long itemId in group.SubitemIds) {
						DiagramItem item;
						if (Diagram.Items.TryGetById(itemId, out item)) {
							subitems[subitemIndex++] = new KeyValuePair<int, Part>(Diagram.Items.IndexOf(item), mDiagramControl.PartManager.FindNodeForData(item, mDiagramControl.Model));
						}
					}
					if (subitemIndex < subitems.Length) {
						Array.Resize(ref subitems, subitemIndex);
					}
					Array.Sort(subitems, (x, y) => x.Key.CompareTo(y.Key));
					foreach (Part subitemPart in expandExplicitGroups(subitems.Select(v => v.Value))) {
						yield return subitemPart;
					}
				}
				else {
					yield return part;
				}
			}
		}

		/// <summary>
		/// The command is enabled only if every selected part passes its callback with its current
		/// table index. A part missing from its table (index -1) or a failing callback disables it,
		/// and groups are checked member by member. Note that the parameter order puts lines before
		/// items.
		/// </summary>
		private bool canChangeSelectionOrder(Func<DiagramLine, int, bool> lineCallback, Func<DiagramItem, int, bool> itemCallback) {
			if (Enabled) {
				if (mDiagramControl.SelectedParts.Count > 0) {
					IndexingObservableCollectionTable<DiagramLine> lineTable = mDiagramControl.DiagramInfo.Lines;
					IndexingObservableCollectionTable<DiagramItem> itemTable = mDiagramControl.DiagramInfo.Items;
					foreach (Part part in mDiagramControl.SelectedParts) {
						if (part is Link) {
							DiagramLine line = (DiagramLine)part.Data;
							int oldIndex = lineTable.IndexOf(line);
							if (oldIndex == -1 || !lineCallback(line, oldIndex)) {
								return false;
							}
						}
						else {
							DiagramItem item = (DiagramItem)part.Data;
							DiagramGroup group = item as DiagramGroup;
							if (group != null) {
								if (!canChangeSelectionOrderForGroup(itemTable, group, itemCallback)) {
									return false;
								}
							}
							else {
								int oldIndex = itemTable.IndexOf(item);
								if (oldIndex == -1 || !itemCallback(item, oldIndex)) {
									return false;
								}
							}
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Recurses through nested groups. Subitems not found in Diagram.Items are skipped rather
		/// than failing, so an empty group passes.
		/// </summary>
		private bool canChangeSelectionOrderForGroup(IndexingObservableCollectionTable<DiagramItem> items, DiagramGroup group, Func<DiagramItem, int, bool> itemCallback) {
			foreach (long subitemId in group.SubitemIds) {
				DiagramItem subitem;
				if (Diagram.Items.TryGetById(subitemId, out subitem)) {
					DiagramGroup subgroup = subitem as DiagramGroup;
					if (subgroup != null) {
						if (!canChangeSelectionOrderForGroup(items, subgroup, itemCallback)) {
							return false;
						}
					}
					else {
						int subitemIndex = items.IndexOf(subitem);
						if (subitemIndex == -1 || !itemCallback(subitem, subitemIndex)) {
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// One line or item already at or above its front index, as given by OrderHelper, disables
		/// the whole command.
		/// </summary>
		private bool canBringToFront(ICommand command, object parameter) {
			return canChangeSelectionOrder(delegate(DiagramLine line, int oldIndex) { return oldIndex < OrderHelper.GetFrontLineIndex(mDiagramControl.DiagramInfo, line); }, delegate(DiagramItem item, int oldIndex) { return oldIndex < OrderHelper.GetFrontItemIndex(mDiagramControl.DiagramInfo, item); });
		}

		/// <summary>
		/// Returns true for any non-empty selection even if nothing moved; the transaction is
		/// committed only when changeSelectionOrder reports that it invalidated a layer.
		/// </summary>
		private bool executeBringToFront(ICommand command, object parameter) {
			if (Enabled) {
				if (mDiagramControl.SelectedParts.Count > 0) {
					ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command));
					using (transaction) {
						if (changeSelectionOrder(OrderHelper.BringToFront, OrderHelper.BringToFront)) {
							transaction.Commit();
						}
					}
					return true;
				}
			}
			return false;
		}

		#endregion

		#endregion
	}
}
