/*
 * Implements the ribbon command handlers that read and toggle the enabled and auto-size flags of
 * the selected diagram items, plus the handlers that read and write the four page margins of the
 * mockup set. Each can-handler folds the selection into one tri-state value through the generic
 * getValueFromSelected helpers. Each execute-handler pushes a new value through the
 * setValueForSelected helpers inside a model transaction. Static helpers compute item, line and
 * whole-diagram bounds, widening rotated items to their enclosing box. GetDiagramImage uses those
 * bounds to lay out a temporary exporting DiagramControl on the image library's dispatcher thread,
 * then renders it, its background and an optional watermark into one bitmap.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;
using Northwoods.GoXam;

namespace Ralbevio.LannoRex.Sketch.UI {
	// interface UI logic for working with a working diagram
	partial class DiagramUI : NotifyPropertyChanged, IInterfaceScope, IWeakEventListener {

		#region Commands
		// enabled state

		bool canToggleEnabled(ICommand command, object parameter) {
			// When the UI is enabled, reports the shared enabled state of the selected non-group
			// items into the checkable parameter: true or false when they all agree, null when
			// they differ. If no selected item exposes the state, the check is cleared and the
			// command is reported unavailable.
			if (Enabled) {
				bool? result;
				if (getValueFromSelectedItems<bool?>(getEnabled, false, out result)) {
					ICheckableCommandParameter cparam = parameter as ICheckableCommandParameter;
					if (cparam != null) {
						cparam.IsChecked = result;
						cparam.Handled = true;
					}
					return true;
				} else {
					ICheckableCommandParameter cparam = parameter as ICheckableCommandParameter;
					if (cparam != null) {
						cparam.IsChecked = false;
						cparam.Handled = true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Returning null for items that are not ICanEnableItem makes the selection helpers treat
		/// them as having no value, so they neither set nor break agreement.
		/// </summary>
		bool? getEnabled(DiagramItem item) {
			ICanEnableItem capable = item as ICanEnableItem;
			if (capable != null) {
				return capable.IsEnabled;
			}
			return null;
		}
		/// <summary>
		/// A null value never changes an item, so a mixed state can't be written back by mistake.
		/// </summary>
		void setEnabled(DiagramItem item, bool? value) {
			ICanEnableItem capable = item as ICanEnableItem;
			if (capable != null && value != null) {
				capable.IsEnabled = value.Value;
			}
		}
		/// <summary>
		/// Returns true whenever the UI is enabled, even if the parameter is not checkable and
		/// nothing was done.
		/// </summary>
		bool executeToggleEnabled(ICommand command, object parameter) {
			if (Enabled) {
				ICheckableCommandParameter cparam = parameter as ICheckableCommandParameter;
				if (cparam != null) {
					// Mixed (null) and unchecked both flip to true, and only checked flips to
					// false; e.g. IsChecked null gives newIsChecked true, so every capable item
					// gets enabled.
					bool newIsChecked = !(cparam.IsChecked ?? false);
					// The commit runs only when at least one setter call was made, so a toggle
					// that changes nothing records no undoable step.
					using (ModelTransaction tx = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
						if (setValueForSelectedItems<bool?>(getEnabled, setEnabled, false, newIsChecked)) {
							tx.Commit();
						}
					}
					// The check follows the requested state whether or not the transaction was
					// committed.
					cparam.IsChecked = newIsChecked;
					cparam.Handled = true;
				}
				return true;
			}
			return false;
		}

		// autosize state

		bool canToggleAutoSize(ICommand command, object parameter) {
			// Same rule as canToggleEnabled, applied to the auto-size flag of IAutoSizeItem items;
			// groups are left out of the scan.
			if (Enabled) {
				bool? result;
				if (getValueFromSelectedItems<bool?>(getAutoSize, false, out result)) {
					ICheckableCommandParameter cparam = parameter as ICheckableCommandParameter;
					if (cparam != null) {
						cparam.IsChecked = result;
						cparam.Handled = true;
					}
					return true;
				} else {
					ICheckableCommandParameter cparam = parameter as ICheckableCommandParameter;
					if (cparam != null) {
						cparam.IsChecked = false;
						cparam.Handled = true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Items without auto-size support return null and are skipped by the selection helpers.
		/// </summary>
		bool? getAutoSize(DiagramItem item) {
			IAutoSizeItem capable = item as IAutoSizeItem;
			if (capable != null) {
				return capable.AutoSize;
			}
			return null;
		}
		/// <summary>
		/// Null leaves the item alone, matching setEnabled.
		/// </summary>
		void setAutoSize(DiagramItem item, bool? value) {
			IAutoSizeItem capable = item as IAutoSizeItem;
			if (capable != null && value != null) {
				capable.AutoSize = value.Value;
			}
		}
		/// <summary>
		/// Same flip and commit rule as executeToggleEnabled, with the auto-size getter and setter.
		/// </summary>
		bool executeToggleAutoSize(ICommand command, object parameter) {
			if (Enabled) {
				ICheckableCommandParameter cparam = parameter as ICheckableCommandParameter;
				if (cparam != null) {
					// e.g. IsChecked true gives false, turning auto-size off on every selected
					// non-group item whose value differs.
					bool newIsChecked = !(cparam.IsChecked ?? false);
					using (ModelTransaction tx = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
						if (setValueForSelectedItems<bool?>(getAutoSize, setAutoSize, false, newIsChecked)) {
							tx.Commit();
						}
					}
					cparam.IsChecked = newIsChecked;
					cparam.Handled = true;
				}
				return true;
			}
			return false;
		}
		#endregion
		#region Utility
		/// <summary>
		/// Scans the selected parts whose data is a DiagramItem, skipping groups unless
		/// includeGroups, and treats a default(T) result as "not applicable". The first non-default
		/// result is kept; a later, different non-default result resets value to default and stops
		/// the scan. Returns true if any non-default result was seen, so true with a default value
		/// means "mixed". With bool?: true, null, true gives true and true; true, false gives null
		/// and true; only nulls gives false.
		/// </summary>
		bool getValueFromSelectedItems<T>(Func<DiagramItem, T> retriever, bool includeGroups, out T value) {
			value = default(T);
			bool foundNonMatch = false;
			foreach (Part part in mDiagramControl.SelectedParts) {
				DiagramItem item = part.Data as DiagramItem;
				if (item != null) {
					if (includeGroups || !(item is DiagramGroup)) {
						T result = retriever(item);
						// For bool? the default is null, so false counts as a real value here, not
						// as "not applicable".
						if (!EqualityComparer<T>.Default.Equals(result, default(T))) {
							if (!foundNonMatch) {
								value = result;
								foundNonMatch = true;
							} else if (!EqualityComparer<T>.Default.Equals(value, result)) {
								value = default(T);
								break;
							}
						}
					}
				}
			}
			return foundNonMatch;
		}
		/// <summary>
		/// Same folding rule as getValueFromSelectedItems, over selected lines only; lines have no
		/// group filter.
		/// </summary>
		bool getValueFromSelectedLines<T>(Func<DiagramLine, T> retriever, out T value) {
			value = default(T);
			bool foundNonMatch = false;
			foreach (Part part in mDiagramControl.SelectedParts) {
				DiagramLine line = part.Data as DiagramLine;
				if (line != null) {
					T result = retriever(line);
					if (!EqualityComparer<T>.Default.Equals(result, default(T))) {
						if (!foundNonMatch) {
							value = result;
							foundNonMatch = true;
						} else if (!EqualityComparer<T>.Default.Equals(value, result)) {
							value = default(T);
							break;
						}
					}
				}
			}
			return foundNonMatch;
		}
		/// <summary>
		/// Merges the item and line results. If only one side found a value, that side's result is
		/// used. If both did, the item value is kept only when it equals the line value, otherwise
		/// it becomes default. e.g. items all true and lines all false give true with null. Items
		/// mixed (default) stay default whatever the lines hold.
		/// </summary>
		bool getValueFromSelectedParts<T>(Func<DiagramItem, T> itemRetriever, Func<DiagramLine, T> lineRetriever, bool includeGroups, out T value) {
			bool result1 = getValueFromSelectedItems<T>(itemRetriever, includeGroups, out value);
			T result2;
			bool result3 = getValueFromSelectedLines<T>(lineRetriever, out result2);
			if (!result1) {
				if (!result3) {
					return false;
				} else {
					value = result2;
					return true;
				}
			} else {
				if (!result3) {
					return true;
				}
				if (!EqualityComparer<T>.Default.Equals(value, result2)) {
					value = default(T);
				}
				return true;
			}
		}
		/// <summary>
		/// Calls the setter on every selected item (groups only if includeGroups) whose current
		/// value differs from newValue. Returns true if the setter was called at least once, which
		/// the toggles use to decide whether to commit.
		/// </summary>
		bool setValueForSelectedItems<T>(Func<DiagramItem, T> retriever, Action<DiagramItem, T> setter, bool includeGroups, T newValue) {
			bool result = false;
			foreach (Part part in mDiagramControl.SelectedParts) {
				DiagramItem item = part.Data as DiagramItem;
				if (item != null ) {
					if (includeGroups || !(item is DiagramGroup)) {
						if (!EqualityComparer<T>.Default.Equals(retriever(item), newValue)) {
							setter(item, newValue);
							result = true;
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Same as setValueForSelectedItems, over selected lines.
		/// </summary>
		bool setValueForSelectedLines<T>(Func<DiagramLine, T> retriever, Action<DiagramLine, T> setter, T newValue) {
			bool result = false;
			foreach (Part part in mDiagramControl.SelectedParts) {
				DiagramLine line = part.Data as DiagramLine;
				if (line != null) {
					if (!EqualityComparer<T>.Default.Equals(retriever(line), newValue)) {
						setter(line, newValue);
						result = true;
					}
				}
			}
			return result;
		}
		bool setValueForSelectedParts<T>(Func<DiagramItem, T> itemRetriever, Action<DiagramItem, T> itemSetter,
				Func<DiagramLine, T> lineRetriever, Action<DiagramLine, T> lineSetter,
				bool includeGroups, T newValue) {
			// The non-short-circuit | makes both passes run; with || the lines would be skipped
			// whenever any item was changed.
			return setValueForSelectedItems<T>(itemRetriever, itemSetter, includeGroups, newValue) | setValueForSelectedLines<T>(lineRetriever, lineSetter, newValue);
		}
		// calculate the bounds of a given diagram item, in image units
		internal static Rect GetDiagramItemExtent(DiagramItem item) {
			// Starts from the unrotated box at Location with Width by Height. A combo box showing
			// its drop-down grows downward: with n text parts as counted by CountMultitextParts,
			// it adds n-1 rows of the measured row height plus 2; with one part or none, it adds
			// 3. e.g. three parts with a measured row height of 18 add 18 × 2 + 2 = 38.
			double top = item.Location.Y;
			double left = item.Location.X;
			double right = left + item.Width;
			double bottom = top + item.Height;
			DiagramComboBox combo = item as DiagramComboBox;
			if (combo != null && combo.ShowDropDown) {
				int extras = DiagramTextHelper.CountMultitextParts(combo.Text) - 1;
				if (extras > 0) {
					FontHeightKey key = new FontHeightKey(combo.FontFamily, combo.FontSize);
					double itemHeight;
					// The row height is measured once per font family and size by laying out a
					// throwaway TextBlock, then served from mComboBoxItemHeightTable. An empty
					// family leaves the TextBlock's default font.
					if (!mComboBoxItemHeightTable.TryGetValue(key, out itemHeight)) {
						TextBlock temp = new TextBlock();
						if (!string.IsNullOrEmpty(combo.FontFamily)) {
							temp.FontFamily = new System.Windows.Media.FontFamily(combo.FontFamily);
						}
						temp.FontSize = combo.FontSize;
						temp.Measure(new Size(0, 0));
						temp.Arrange(new Rect(0, 0, 0, 0));
						temp.UpdateLayout();
						// Each row is the text's laid-out height plus 2.
						itemHeight = temp.ActualHeight + 2.0;
						mComboBoxItemHeightTable.Add(key, itemHeight);
					}
					bottom += (itemHeight * extras) + 2.0;
				} else {
					bottom += 3.0;
				}
			}
			// Replaces the box with the axis-aligned box that encloses it after rotation by
			// item.Angle about its center.
			Rect rotated = getAngleAdjustedRect(left, top, right, bottom, item.Angle);
			left = rotated.Left;
			top = rotated.Top;
			right = rotated.Left + rotated.Width;
			bottom = rotated.Top + rotated.Height;
			return new Rect(left, top, right - left, bottom - top);
		}
		// calculate the bounds of a given line item, in image units
		internal static Rect GetDiagramLineExtent(DiagramLine line) {
			// Takes the minimum and maximum of the line's points. With no points the seeds stay in
			// place, giving a negative width, which the Rect constructor rejects with
			// ArgumentException.
			double top = double.MaxValue;
			double left = double.MaxValue;
			double right = double.MinValue;
			double bottom = double.MinValue;
			foreach (Point point in line.Points) {
				if (point.Y < top) {
					top = point.Y;
				}
				if (point.Y > bottom) {
					bottom = point.Y;
				}
				if (point.X < left) {
					left = point.X;
				}
				if (point.X > right) {
					right = point.X;
				}
			}
			return new Rect(left, top, right - left, bottom - top);
		}
		// calculate the bounds of the items of a given diagram, in image units (points are distance from page edge)
		internal static Rect GetDiagramExtent(DiagramInfo diagram) {
			// A null diagram, or one with no items and no lines, gives an empty rectangle at the
			// origin.
			if (diagram == null || (diagram.Items.Count == 0 && diagram.Lines.Count == 0)) {
				return new Rect(0, 0, 0, 0);
			}
			// Seeding with the extreme doubles lets the first extent set every side.
			double top = double.MaxValue;
			double left = double.MaxValue;
			double right = double.MinValue;
			double bottom = double.MinValue;
			foreach (DiagramItem item in diagram.Items) {
				Rect extent = GetDiagramItemExtent(item);
				if (extent.Top < top) {
					top = extent.Top;
				}
				if (extent.Bottom > bottom) {
					bottom = extent.Bottom;
				}
				if (extent.Left < left) {
					left = extent.Left;
				}
				if (extent.Right > right) {
					right = extent.Right;
				}
			}
			// Each line contributes its whole point extent; the extent is taken once per point, so
			// a line with no points contributes nothing.
			foreach (DiagramLine line in diagram.Lines) {
				foreach (Point point in line.Points) {
					Rect extent = GetDiagramLineExtent(line);
					if (extent.Top < top) {
						top = extent.Top;
					}
					if (extent.Bottom > bottom) {
						bottom = extent.Bottom;
					}
					if (extent.Left < left) {
						left = extent.Left;
					}
					if (extent.Right > right) {
						right = extent.Right;
					}
				}
			}
			return new Rect(left, top, right - left, bottom - top);
		}
		// calculate the bounds of the items of a given diagram, including the DiagramImageMargin, in image units (points are distance from page edge)
		internal static Rect GetDiagramExtentWithMargins(DiagramInfo diagram) {
			// Pads every side by DiagramImageMargin (M): e.g. an extent at (10, 20) of size 100 by
			// 50 becomes (10 - M, 20 - M) of size 100 + 2M by 50 + 2M. An empty diagram gives (-M,
			// -M, 2M, 2M).
			Rect result = GetDiagramExtent(diagram);
			result.Width += DiagramImageMargin * 2.0;
			result.Height += DiagramImageMargin * 2.0;
			result.X -= DiagramImageMargin;
			result.Y -= DiagramImageMargin;
			return result;
		}
		// ditto but returns side-most object as well
		internal static Rect GetDiagramExtentWithMargins(DiagramInfo diagram, out ModelObject leftMost, out ModelObject topMost, out ModelObject rightMost, out ModelObject bottomMost) {
			// Also reports the item or line that set each side. Comparisons are strict, so on a
			// tie the first object in Items, then Lines, wins. An empty diagram returns (0, 0, 2M,
			// 2M) with all four objects null.
			topMost = bottomMost = leftMost = rightMost = null;
			if (diagram == null || (diagram.Items.Count == 0 && diagram.Lines.Count == 0)) {
				return new Rect(0, 0, DiagramImageMargin * 2.0, DiagramImageMargin * 2.0);
			}
			double top = double.MaxValue;
			double left = double.MaxValue;
			double right = double.MinValue;
			double bottom = double.MinValue;
			foreach (DiagramItem item in diagram.Items) {
				Rect extent = GetDiagramItemExtent(item);
				if (extent.Top < top) {
					top = extent.Top;
					topMost = item;
				}
				if (extent.Bottom > bottom) {
					bottom = extent.Bottom;
					bottomMost = item;
				}
				if (extent.Left < left) {
					left = extent.Left;
					leftMost = item;
				}
				if (extent.Right > right) {
					right = extent.Right;
					rightMost = item;
				}
			}
			foreach (DiagramLine line in diagram.Lines) {
				foreach (Point point in line.Points) {
					Rect extent = GetDiagramLineExtent(line);
					if (extent.Top < top) {
						top = extent.Top;
						topMost = line;
					}
					if (extent.Bottom > bottom) {
						bottom = extent.Bottom;
						bottomMost = line;
					}
					if (extent.Left < left) {
						left = extent.Left;
						leftMost = line;
					}
					if (extent.Right > right) {
						right = extent.Right;
						rightMost = line;
					}
				}
			}
			// If a side was never set, for example when the only lines have no points, it
			// collapses onto the opposite side, or onto 0 if neither was set. With nothing at all,
			// the result is (-M, -M, 2M, 2M).
			if (right == double.MinValue) {
				if (left == double.MaxValue) {
					right = left = 0;
				} else {
					right = left;
				}
			}
			if (left == double.MaxValue) {
				left = right;
			}
			if (bottom == double.MinValue) {
				if (top == double.MaxValue) {
					bottom = top = 0;
				} else {
					bottom = top;
				}
			}
			if (top == double.MaxValue) {
				top = bottom;
			}
			// account for margins
			left -= DiagramImageMargin;
			top -= DiagramImageMargin;
			right += DiagramImageMargin;
			bottom += DiagramImageMargin;
			return new Rect(left, top, right - left, bottom - top);
		}
		// get the smallest rectangle that can contain the given according to the given rotation angle
		static Rect getAngleAdjustedRect(double left, double top, double right, double bottom, double angle) {
			// adjust angle to account for coordinates
			angle = 360 - angle; // compensate for coordinate system
			// The angle is mirrored as 360 - angle, then brought into the 0 to 360 range: Angle
			// 315 gives 45, Angle 400 gives -40 and then 320, Angle -30 gives 390 and then 30.
			if (angle < 0) {
				angle = 360 - (-angle % 360);
			} else {
				angle %= 360;
			}
			double width = right - left, height = bottom - top;
			// Multiples of 180 keep the same box. At 90 or 270, width and height swap around the
			// center: a 100 by 40 box at (0, 0) becomes (30, -30) with size 40 by 100.
			if (angle == 0 || angle == 180) {
				return new Rect(left, top, width, height);
			}
			double halfWidth = width / 2.0, halfHeight = height / 2.0;
			Point center = new Point(left + halfWidth, top + halfHeight);
			if (angle == 90 || angle == 270) {
				return new Rect(center.X - halfHeight, center.Y - halfWidth, height, width);
			}
			// base angle of left/top corner
			double leftTopBaseAngle = Math.Atan2(halfHeight, halfWidth) / Math.PI * 180.0;
			// calculate rotated left/top and right/bottom corners
			double theta = (leftTopBaseAngle + angle) % 360;
			double radians = theta / 180 * Math.PI;
			double radius = Math.Sqrt((halfWidth * halfWidth) + (halfHeight * halfHeight));
			Point leftTop = new Point(center.X + (Math.Cos(radians) * radius), center.Y - (Math.Sin(radians) * radius));
			theta = -leftTopBaseAngle + angle;
			if (theta < 0) {
				theta = 360 - (-theta % 360);
			} else {
				theta %= 360;
			}
			radians = theta / 180 * Math.PI;
			Point rightBottom = new Point(center.X + (Math.Cos(radians) * radius), center.Y - (Math.Sin(radians) * radius));
			// now find the rectangle that contains the two rotated points
			double xLeft, xRight, yTop, yBottom;
			// Opposite corners are symmetric about the center, so each quadrant takes two extremes
			// from the rotated corners and mirrors them to get the other two; for instance 2·left
			// + width - x equals 2·center.X - x. For 100 by 40 at angle 45, leftTop is (71.2,
			// -29.5) and rightBottom is (99.5, -1.2), giving the box (0.5, -29.5) with size 99 by
			// 99.
			if (angle <= 180) { // leftTop is to the left, rightBottom is to the right
				if (angle <= 90) { // leftTop is above, rightBottom is below
					yTop = leftTop.Y;
					xLeft = left + left + width - rightBottom.X;
					yBottom = top + height + top - leftTop.Y;
					xRight = rightBottom.X;
				} else {  // leftTop is below, rightBottom is above
					yTop = rightBottom.Y;
					xLeft = leftTop.X;
					yBottom = top + height + top - rightBottom.Y;
					xRight = left + width + left - leftTop.X;
				}
			} else { // rightBottom is to the left, leftTop is to the right
				if (angle <= 270) { // leftTop is below, rightBottom is above
					yTop = top + top + height - leftTop.Y;
					xLeft = rightBottom.X;
					yBottom = leftTop.Y;
					xRight = left + width + left - rightBottom.X;
				} else { // leftTop is above, rightBottom is below
					yTop = top + top + height - rightBottom.Y;
					xLeft = left + left + width - leftTop.X;
					yBottom = rightBottom.Y;
					xRight = leftTop.X;
				}
			}
			return new Rect(xLeft, yTop, xRight - xLeft, yBottom - yTop);
		}
		// calculate the pixel size of a GetDiagramImage call, with the given dpi
		internal static Size GetDiagramImageSize(DiagramInfo diagram, double dpi) {
			// get the scale intended for the image, and the corresponding bounds rectangle
			Rect extent = GetDiagramExtentWithMargins(diagram);
			// adjust dpi if user does not specify it
			if (double.IsNaN(dpi)) {
				dpi = DefaultDpi;
			}
			// The margined extent is rounded up to whole units, then scaled by dpi / DefaultDpi at
			// zoom 1. e.g. a width of 200.3 becomes 201, which is 402 pixels at twice DefaultDpi.
			// The result matches GetDiagramImage when no width or height is given and margins are
			// kept.
			double width = (int)Math.Ceiling(extent.Width);
			double height = (int)Math.Ceiling(extent.Height);
			const double zoom = 1.0;
			return new Size((int)Math.Ceiling(width * zoom * dpi / DefaultDpi), (int)Math.Ceiling(height * zoom * dpi / DefaultDpi));
		}
		// get the image of a diagram, using the given size (which may be NaN) or the default, for the given dpi
		// if the software is not licensed, the image carries an evaluation watermark, unless skipUnlicensedGraphic is true
		// the diagram image is always sized with margin room to display associated errors
		internal static BitmapSource GetDiagramImage(DiagramInfo diagram, double width, double height, double dpi, bool skipUnlicensedGraphic) {
			return GetDiagramImage(diagram, width, height, dpi, skipUnlicensedGraphic, false);
		}
		// ditto, optionally produce exactly-cropped (no margin) image if noMargins is true
		internal static BitmapSource GetDiagramImage(DiagramInfo diagram, double width, double height, double dpi, bool skipUnlicensedGraphic, bool noMargins) {
			if (diagram == null) {
				throw new ArgumentNullException("diagram");
			}
			// get our UI thread if we're not already on it
			if (ImageLibrary.Dispatcher.Thread != Thread.CurrentThread) {
				// Re-enters on the image library's dispatcher thread and blocks until the bitmap
				// is returned, because the WPF elements built below must belong to that thread.
				return (BitmapSource)ImageLibrary.Dispatcher.Invoke(new GetDiagramImageCallback(GetDiagramImage), new object[] { diagram, width, height, dpi, skipUnlicensedGraphic, noMargins });
			}
			// get the scale intended for the image, and the corresponding bounds rectangle
			Rect extent;
			// A tight extent is still kept at least DiagramImageMargin wide and high, so an empty
			// diagram yields a non-empty bitmap.
			if (noMargins) {
				extent = GetDiagramExtent(diagram);
				extent.Width = Math.Max(DiagramImageMargin, extent.Width);
				extent.Height = Math.Max(DiagramImageMargin, extent.Height);
			} else {
				extent = GetDiagramExtentWithMargins(diagram);
			}
			double left = extent.X;
			double top = extent.Y;
			double right = extent.Right;
			double bottom = extent.Bottom;
			// adjust dpi if user does not specify it
			if (double.IsNaN(dpi)) {
				dpi = DefaultDpi;
			}
			double extentWidth = (int)Math.Ceiling(extent.Width);
			double extentHeight = (int)Math.Ceiling(extent.Height);
			// if the user did not specify a width or height, use the extent at full zoom
			double zoom, zoomX, zoomY;
			// NaN means the natural size on that axis. Otherwise the zoom is the requested size
			// over the rounded extent.
			if (double.IsNaN(width)) {
				zoomX = 1.0;
				width = extentWidth;
			} else {
				zoomX = width / extentWidth;
			}
			if (double.IsNaN(height)) {
				zoomY = 1.0;
				height = extentHeight;
			} else {
				zoomY = height / extentHeight;
			}
			// The smaller zoom wins so that the whole diagram fits, and the other axis is padded
			// equally on both sides to center it. e.g. an extent of 200 by 100 requested at 100 by
			// 100 gives zoom 0.5, and the height grows by 50 on each side. A single requested size
			// larger than natural, such as width 400 for 200, keeps zoom 1 and pads instead of
			// enlarging.
			if (zoomX == zoomY) {
				zoom = zoomX;
			} else if (zoomX < zoomY) {
				zoom = zoomX;
				double scaledHeight = extentHeight * zoom;
				double yAdjust = (height - scaledHeight) / zoom / 2.0;
				top -= yAdjust;
				bottom += yAdjust;
				extentHeight = bottom - top;
			} else {
				zoom = zoomY;
				double scaledWidth = extentWidth * zoom;
				double xAdjust = (width - scaledWidth) / zoom / 2.0;
				left -= xAdjust;
				right += xAdjust;
				extentWidth = right - left;
			}
			// create our control
			DiagramControl control = new DiagramControl();
			control.IsExporting = true;
			// update its properties
			control.DiagramInfo = diagram;
			ImageLibrary.FinishImageLoading();
			// force a layout (100x100 image just so the calculations for our image get done properly)
			control.Measure(new Size(100, 100));
			control.Arrange(new Rect(0, 0, 100, 100));
			control.UpdateLayout();
			control.GridPattern = new GridPattern(); // forces replacement of image with grid if so configured
			// If layout produced no panel, an empty BitmapImage is returned instead of a rendered
			// diagram.
			if (control.Panel == null) {
				return new BitmapImage();
			}
			// e.g. an extent width of 201 at zoom 0.5 and DefaultDpi gives ceiling(100.5), which
			// is 101 pixels.
			Size pixelSize = new Size((int)Math.Ceiling(extentWidth * zoom * dpi / DefaultDpi), (int)Math.Ceiling(extentHeight * zoom * dpi / DefaultDpi));
			// create a bitmap out of our control's panel, using the adjusted rectangle
			BitmapSource panelImg = control.Panel.MakeBitmap(pixelSize, DefaultDpi, new Point(left, top), zoom);
			// create a render target to print directly to that can handle our desired resolution
			RenderTargetBitmap resultBmp = new RenderTargetBitmap((int)Math.Ceiling(pixelSize.Width), (int)Math.Ceiling(pixelSize.Height), dpi, dpi, PixelFormats.Pbgra32);
			// fill the diagram area with its background color
			Rectangle bgrect = new Rectangle();
			// Drawing the background first lets the panel's transparent areas show
			// diagram.BackgroundColor.
			bgrect.Fill = new SolidColorBrush(diagram.BackgroundColor);
			bgrect.Measure(pixelSize);
			bgrect.Arrange(new Rect(0, 0, pixelSize.Width, pixelSize.Height));
			bgrect.UpdateLayout();
			resultBmp.Render(bgrect);
			// stick the panel image in an image element
			Image panelImgElement = new Image();
			panelImgElement.Source = panelImg;
			// measure the image so it has a location
			panelImgElement.Measure(pixelSize);
			panelImgElement.Arrange(new Rect(0, 0, pixelSize.Width, pixelSize.Height));
			panelImgElement.UpdateLayout();
			// render the image element into the render target
			resultBmp.Render(panelImgElement);
			// The text uses DiagramImageMargin as its font size and is turned into geometry
			// rotated -45 degrees. Only its outline is kept, so its fill comes from the
			// half-transparent gray brush rather than red.
			if (!skipUnlicensedGraphic && !LicenseUtility.IsLicensed) {
				// stick some generic text on top
				FormattedText text = new FormattedText("Unlicensed Software\r\nEvaluation Use Only", System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
					new Typeface("Tahoma"), DiagramImageMargin, Brushes.Red);
				text.SetFontWeight(FontWeights.Bold);
				Geometry textGeom = text.BuildGeometry(new Point(0, 0));
				RotateTransform xform = new RotateTransform(-45.0);
				textGeom.Transform = xform;
				// build an image with the text geometry set into a half-transparent brush
				panelImgElement = new Image();
				panelImgElement.Source = new DrawingImage(new GeometryDrawing(new SolidColorBrush(Color.FromArgb(128, 128, 128, 128)), null, textGeom));
				// Uniform stretch scales the rotated text to fit the bitmap while keeping its
				// proportions.
				panelImgElement.Stretch = Stretch.Uniform;
				// The layout box is scaled by DefaultDpi / dpi to account for the render target's
				// resolution. e.g. 400 pixels at twice DefaultDpi give a box 200 units wide.
				panelImgElement.Measure(new Size(pixelSize.Width * DefaultDpi / dpi, pixelSize.Height * DefaultDpi / dpi));
				panelImgElement.Arrange(new Rect(0, 0, pixelSize.Width * DefaultDpi / dpi, pixelSize.Height * DefaultDpi / dpi));
				panelImgElement.UpdateLayout();
				// render the image element into the render target
				resultBmp.Render(panelImgElement);
			}
			// detach diagram from our visual target, so that it can be used subsequently
			control.DiagramInfo = null;
			// return the image
			return resultBmp;
		}
		#endregion

		#region Command functions
		// page setup for control
		bool canSetPageMarginLeft(ICommand command, object parameter) {
			// Pushes the current left margin into UpdatedValue so that the ribbon control shows
			// it.
			if (Enabled) {
				NullableDoubleValueCommandParameter doubleParam = parameter as NullableDoubleValueCommandParameter;
				if (doubleParam != null) {
					doubleParam.UpdatedValue = mContext.MockupSet.PageSetup.LeftMargin;
					doubleParam.Handled = true;
					return true;
				}
			}
			return false;
		}
		bool executeSetPageMarginLeft(ICommand command, object parameter) {
			if (Enabled) {
				NullableDoubleValueCommandParameter doubleParam = parameter as NullableDoubleValueCommandParameter;
				// Null values are ignored. The value is rounded to the nearest integer (Math.Round
				// sends halves to even) and kept at least 1: 0.4 becomes 1, 2.5 becomes 2, 3.6
				// becomes 4. UpdatedValue echoes the requested value, not the stored one. The
				// margin is written directly, outside any ModelTransaction.
				if (doubleParam != null && doubleParam.Value.HasValue) {
					mContext.MockupSet.PageSetup.LeftMargin = Math.Max(1, (int)Math.Round(doubleParam.Value.Value));
					doubleParam.UpdatedValue = doubleParam.Value;
					doubleParam.Handled = true;
					return true;
				}
			}
			return false;
		}
		bool canSetPageMarginRight(ICommand command, object parameter) {
			if (Enabled) {
				NullableDoubleValueCommandParameter doubleParam = parameter as NullableDoubleValueCommandParameter;
				if (doubleParam != null) {
					// Shows the current right margin.
					doubleParam.UpdatedValue = mContext.MockupSet.PageSetup.RightMargin;
					doubleParam.Handled = true;
					return true;
				}
			}
			return false;
		}
		bool executeSetPageMarginRight(ICommand command, object parameter) {
			if (Enabled) {
				NullableDoubleValueCommandParameter doubleParam = parameter as NullableDoubleValueCommandParameter;
				// Same rounding and minimum of 1 as the left margin.
				if (doubleParam != null && doubleParam.Value.HasValue) {
					mContext.MockupSet.PageSetup.RightMargin = Math.Max(1, (int)Math.Round(doubleParam.Value.Value));
					doubleParam.UpdatedValue = doubleParam.Value;
					doubleParam.Handled = true;
					return true;
				}
			}
			return false;
		}
		bool canSetPageMarginTop(ICommand command, object parameter) {
			if (Enabled) {
				NullableDoubleValueCommandParameter doubleParam = parameter as NullableDoubleValueCommandParameter;
				if (doubleParam != null) {
					// Shows the current top margin.
					doubleParam.UpdatedValue = mContext.MockupSet.PageSetup.TopMargin;
					doubleParam.Handled = true;
					return true;
				}
			}
			return false;
		}
		bool executeSetPageMarginTop(ICommand command, object parameter) {
			if (Enabled) {
				NullableDoubleValueCommandParameter doubleParam = parameter as NullableDoubleValueCommandParameter;
				// Same rounding and minimum of 1 as the left margin.
				if (doubleParam != null && doubleParam.Value.HasValue) {
					mContext.MockupSet.PageSetup.TopMargin = Math.Max(1, (int)Math.Round(doubleParam.Value.Value));
					doubleParam.UpdatedValue = doubleParam.Value;
					doubleParam.Handled = true;
					return true;
				}
			}
			return false;
		}
		bool canSetPageMarginBottom(ICommand command, object parameter) {
			if (Enabled) {
				NullableDoubleValueCommandParameter doubleParam = parameter as NullableDoubleValueCommandParameter;
				if (doubleParam != null) {
					// Shows the current bottom margin.
					doubleParam.UpdatedValue = mContext.MockupSet.PageSetup.BottomMargin;
					doubleParam.Handled = true;
					return true;
				}
			}
			return false;
		}
		bool executeSetPageMarginBottom(ICommand command, object parameter) {
			if (Enabled) {
				NullableDoubleValueCommandParameter doubleParam = parameter as NullableDoubleValueCommandParameter;
				// Same rounding and minimum of 1 as the left margin.
				if (doubleParam != null && doubleParam.Value.HasValue) {
					mContext.MockupSet.PageSetup.BottomMargin = Math.Max(1, (int)Math.Round(doubleParam.Value.Value));
					doubleParam.UpdatedValue = doubleParam.Value;
					doubleParam.Handled = true;
					return true;
				}
			}
			return false;
		}
		#endregion

	}

}
