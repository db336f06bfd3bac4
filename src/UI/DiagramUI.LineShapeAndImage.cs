/*
 * Ribbon command handlers on DiagramUI read and change the outline colour, line weight, line
 * style, arrowheads, curvature, shape type and image of the diagram's selected parts. Most
 * settings come as a can/execute pair. The can handler asks a shared selection helper for the
 * current value through a small getter and writes it into the command parameter's UpdatedValue.
 * The execute handler opens a transaction named from the command text and passes the same getter
 * with a setter delegate to the matching set helper. It commits only when that helper returns
 * true. Every handler checks Enabled first and returns false when it is off or when the parameter
 * cannot be used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;

using Northwoods.GoXam;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Model;

using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;

namespace Ralbevio.LannoRex.Sketch.UI {
    /// <summary>
    /// Provides operations to the GoXam framework for getting and setting
    /// properties, using ModelTransactions to support undo/redo.
    /// </summary>
    partial class DiagramUI : NotifyPropertyChanged, IInterfaceScope, System.Windows.IWeakEventListener
    {
        /// <summary>
        /// Shows the Color selection dialog box and applies the chosen outline color to the selected parts.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool executeChooseOutlineColor(System.Windows.Input.ICommand command, object parameter)
        {
            // When Enabled is false this returns false without showing anything; otherwise it
            // returns true whether or not the dialog is confirmed and whether or not anything
            // changes.
            if (Enabled) {
                ColorPickerDialog dlg = new ColorPickerDialog();
                Color? currentColor;
                // The selection's current outline colour seeds the dialog. The one name
                // getOutlineColor is passed for both the item and the line delegate, and C#
                // resolves it against each delegate parameter type, as with getLineWeight below.
                // The boolean result is ignored here, so only the out value is used.
                this.getValueFromSelectedParts(getOutlineColor, getOutlineColor, false, out currentColor);
                // A null colour from the helper falls back to black, and InitialColor copies
                // whatever colour the dialog starts with.
                dlg.Color = currentColor ?? Colors.Black;
                dlg.InitialColor = dlg.Color;
                dlg.ShowTransparency = true;

                // Only a result of exactly true applies the colour; a false or null result leaves
                // the selection untouched but still returns true.
                bool? result = mContext.ShowDialog(dlg);
                if (result == true) {
                    // The command text becomes the transaction name, so the whole recolour is one
                    // named step.
                    using (var tx = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                        // The item setter skips items that do not implement IBorderColorItem,
                        // while every line gets its Color set. The returned flag decides below
                        // whether the transaction is committed.
                        bool needsCommit = this.setValueForSelectedParts(
                            getOutlineColor,
                            delegate(DiagramItem item, Color? value) {
                                IBorderColorItem borderedItem = item as IBorderColorItem;
                                if (borderedItem != null) {
                                    borderedItem.BorderColor = value.Value;
                                }
                            }, 
                            getOutlineColor,
                            delegate(DiagramLine line, Color? value) {
                                line.Color = value.Value;
                            },
                            false,
                            dlg.Color);

                        //..Report the last brush that was used via DiagramCommands.SetCurrentOutlineColor
                        SolidColorBrush brush = new SolidColorBrush(dlg.Color);
                        // This block sits before the needsCommit check. The chosen colour is
                        // therefore stored as the current brush and added to the recent brushes
                        // even when no selected part changed.
                        if (DiagramCommands.SetCurrentOutlineColor.CurrentBrush != brush) {
                            DiagramCommands.SetCurrentOutlineColor.CurrentBrush = brush;
                            DiagramCommands.SetCurrentOutlineColor.AddRecentBrush(brush);
                        }

                        // Without a commit, the using block disposes the transaction uncommitted.
                        if (needsCommit)
                            tx.Commit();
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the current LineWeight can be obtained from each DiagramLine and DiagramWire in selection
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool canSetLineWeight(System.Windows.Input.ICommand command, object parameter)
        {
            // thickness receives the selection's weight from the helper. When the helper returns
            // false, the command reports itself disabled and the parameter is left as it was.
            double? thickness;
            if (Enabled && getValueFromSelectedParts(getLineWeight, getLineWeight, false, out thickness)) {

                // Only Actipro object value parameters get an UpdatedValue; with any other
                // parameter the command still reports itself enabled.
                var p = parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ObjectValueCommandParameter;
                if (p != null) {
                    if (thickness.HasValue) {
                        p.UpdatedValue = thickness.Value;
                    }
                    else {
                        // A null thickness clears UpdatedValue instead of leaving an earlier value
                        // in place.
                        p.UpdatedValue = null;
                    }
                    p.Handled = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// This is the item getter: only a DiagramBorderedItem has a weight. A bordered item with
        /// BorderThickness 2 yields 2.0, and any other item yields null.
        /// </summary>
        private double? getLineWeight(DiagramItem item)
        {
            DiagramBorderedItem borderedItem = item as DiagramBorderedItem;
            return borderedItem != null ? (double?)borderedItem.BorderThickness : null;
        }

        /// <summary>
        /// This is the line getter: every DiagramLine has a Thickness, so it never returns null.
        /// </summary>
        private double? getLineWeight(DiagramLine line)
        {
            return (double?)line.Thickness;
        }

        /// <summary>
        /// Changes the <see cref="DiagramBorderedItem.BorderThickness"/> to reflect the selected value range for each
        /// selected Part.
        /// </summary>
        /// <param name="command">The X.LineWeight command.</param>
        /// <param name="parameter">
        ///     The ValueCommandParameter received when a LineWeightGallery item is clicked. This
        ///     parameter is be updated to set Handled = true to show that our event handler executed.
        /// </param>
        /// <returns>true if the parameter is of the right type</returns>
        private bool executeSetLineWeight(System.Windows.Input.ICommand command, object parameter)
        {
            var p = parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ObjectValueCommandParameter;
            // Only an Execute action whose value is a double is applied; any other action or value
            // type changes nothing and returns false.
            if (Enabled && p != null && p.Action == ActiproSoftware.Windows.Controls.Ribbon.Input.ValueCommandParameterAction.Execute && p.Value is double) {

                double thickness = (double)p.Value;

                using (var tx = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                    // The two getLineWeight overloads are passed with the setters, which write
                    // BorderThickness on bordered items and Thickness on lines. For example,
                    // choosing 3 with a bordered item and a line selected sets both to 3.
                    bool needsCommit = this.setValueForSelectedParts(
                        getLineWeight,
                        delegate(DiagramItem item, double? value) {
                            DiagramBorderedItem borderedItem = item as DiagramBorderedItem;
                            if (borderedItem != null) {
                                borderedItem.BorderThickness = value.Value;
                            }
                        },
                        getLineWeight,
                        delegate(DiagramLine line, double? value) {
                            line.Thickness = value.Value;
                        },
                        false,
                        thickness);

                    // Handled is set even when nothing changed and no commit follows.
                    p.Handled = true;
                    if (needsCommit)
                        tx.Commit();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the current LineStyle can be obtained from the selection
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool canSetLineStyle(System.Windows.Input.ICommand command, object parameter)
        {
            LineStyle? value;
            // This works like canSetLineWeight, but the value is a LineStyle, read through the
            // getLineStyle overloads.
            if (Enabled && getValueFromSelectedParts(getLineStyle, getLineStyle, false, out value)) {

                var p = parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ObjectValueCommandParameter;
                if (p != null) {
                    if (value.HasValue) {
                        p.UpdatedValue = value.Value;
                    }
                    else {
                        p.UpdatedValue = null;
                    }
                    p.Handled = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// This mirrors getLineWeight: BorderStyle for bordered items and null for all other items.
        /// </summary>
        private LineStyle? getLineStyle(DiagramItem item)
        {
            DiagramBorderedItem borderedItem = item as DiagramBorderedItem;
            return borderedItem != null ? (LineStyle?)borderedItem.BorderStyle : null;
        }

        /// <summary>
        /// Every line has a Style, so this always yields a value.
        /// </summary>
        private LineStyle? getLineStyle(DiagramLine line)
        {
            return (LineStyle?)line.Style;
        }

        /// <summary>
        /// Changes the <see cref="DiagramBorderedItem.BorderStyle"/> and <see cref="DiagramLine.Style"/> to reflect the
        /// selected value for each selected Part.
        /// </summary>
        /// <param name="command">The X.LineStyle command.</param>
        /// <param name="parameter">The ValueCommandParameter received when a LineStyleGallery item is clicked. This
        /// parameter is be updated to set Handled = true to show that our event handler executed.</param>
        /// <returns>true if the parameter is of the right type</returns>
        private bool executeSetLineStyle(System.Windows.Input.ICommand command, object parameter)
        {
            var p = parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ObjectValueCommandParameter;
            // Only an Execute action whose value is a LineStyle is applied; otherwise nothing
            // changes and false is returned.
            if (Enabled && p != null && p.Action == ActiproSoftware.Windows.Controls.Ribbon.Input.ValueCommandParameterAction.Execute && p.Value is LineStyle) {

                LineStyle lineStyle = (LineStyle)p.Value;

                using (var tx = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                    // Bordered items take the style as BorderStyle and lines take it as Style; the
                    // item setter leaves items without a border alone.
                    bool needsCommit = this.setValueForSelectedParts(
                        getLineStyle, 
                        delegate(DiagramItem item, LineStyle? value) {
                            DiagramBorderedItem borderedItem = item as DiagramBorderedItem;
                            if (borderedItem != null) {
                                borderedItem.BorderStyle = value.Value;
                            }
                        }, 
                        getLineStyle, 
                        delegate(DiagramLine line, LineStyle? value) {
                            line.Style = value.Value;
                        },
                        false,
                        lineStyle);

                    p.Handled = true;
                    if (needsCommit)
                        tx.Commit();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the current Arrowheads can be obtained from the selection
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool canSetLineArrowheads(System.Windows.Input.ICommand command, object parameter)
        {
            ArrowheadSetup? setup;
            // Arrowheads live only on lines, so the lines-only helper is called with a single line
            // getter.
            if (Enabled && this.getValueFromSelectedLines(getLineArrowheads, out setup)) {

                var p = parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ObjectValueCommandParameter;
                if (p != null) {
                    if (setup.HasValue) {
                        p.UpdatedValue = setup.Value;
                    }
                    else {
                        p.UpdatedValue = null;
                    }
                    p.Handled = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both ends' arrowheads and directions are packed into one ArrowheadSetup, so a single
        /// gallery value stands for all four properties. For a line it is never null.
        /// </summary>
        private ArrowheadSetup? getLineArrowheads(DiagramLine line)
        {
            return new ArrowheadSetup(line.FromArrowhead, line.ToArrowhead, line.FromArrowDirection, line.ToArrowDirection);
        }

        /// <summary>
        /// Changes the <see cref="DiagramLine.FromArrowhead"/> and <see cref="DiagramLine.ToArrowhead"/> properties
        /// to reflect the selected value for each selected line.
        /// </summary>
        /// <param name="command">The X.LineArrowheads command.</param>
        /// <param name="parameter">The ValueCommandParameter received when a LineArrowheadsGallery item is clicked. This
        /// parameter is be updated to set Handled = true to show that our event handler executed.</param>
        /// <returns>true if the parameter is of the right type</returns>
        private bool executeSetLineArrowheads(System.Windows.Input.ICommand command, object parameter)
        {
            var p = parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ObjectValueCommandParameter;
            // Only an Execute action carrying an ArrowheadSetup is applied; anything else returns
            // false.
            if (Enabled && p != null && p.Action == ActiproSoftware.Windows.Controls.Ribbon.Input.ValueCommandParameterAction.Execute && p.Value is ArrowheadSetup) {

                ArrowheadSetup value = (ArrowheadSetup)p.Value;

                using (var tx = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                    // All four fields are copied from the one setup, so applying a gallery item
                    // replaces the arrowheads and directions at both ends together.
                    bool needsCommit = this.setValueForSelectedLines(
                        getLineArrowheads,
                        delegate(DiagramLine line, ArrowheadSetup? setup) {
                            ArrowheadSetup setup2 = setup.Value;
                            line.FromArrowhead = setup2.FromArrowhead;
                            line.ToArrowhead = setup2.ToArrowhead;
                            line.FromArrowDirection = setup2.FromDirection;
                            line.ToArrowDirection = setup2.ToDirection;
                        },
                        value);

                    p.Handled = true;
                    if (needsCommit)
                        tx.Commit();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the current line curvature can be obtained from the selection
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool canSetLineCurvature(System.Windows.Input.ICommand command, object parameter)
        {
            LineType? option;
            // Curvature is read as each selected line's LineType through the lines-only helper.
            if (Enabled && this.getValueFromSelectedLines(getLineType, out option)) {

                var p = parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ObjectValueCommandParameter;
                if (p != null) {
                    if (option.HasValue) {
                        p.UpdatedValue = option.Value;
                    }
                    else {
                        p.UpdatedValue = null;
                    }
                    p.Handled = true;
                }
                return true;
            }
            return false;
        }

        private LineType? getLineType(DiagramLine line)
        {
            return line.LineType;
        }

        /// <summary>
        /// Changes the <see cref="DiagramLine.LineType"/> property
        /// to reflect the selected value for each selected line.
        /// </summary>
        /// <param name="command">The X.LineCurvature command.</param>
        /// <param name="parameter">The ValueCommandParameter received when a line curvature item is clicked. This
        /// parameter is be updated to set Handled = true to show that our event handler executed.</param>
        /// <returns>true if the parameter is of the right type</returns>
        private bool executeSetLineCurvature(System.Windows.Input.ICommand command, object parameter)
        {
            var p = parameter as ActiproSoftware.Windows.Controls.Ribbon.Input.ObjectValueCommandParameter;
            if (Enabled && p != null && p.Action == ActiproSoftware.Windows.Controls.Ribbon.Input.ValueCommandParameterAction.Execute && p.Value is LineType) {

                LineType value = (LineType)p.Value;

                // This handler walks the selection itself instead of using a set helper, because
                // it needs both the Link and its DiagramLine data to flag the route.
                using (var tx = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                    bool needsCommit = false;
                    // The chosen type is stored on the control before the loop. It is therefore
                    // kept even when nothing is selected or every line already has it.
                    mDiagramControl.LastSelectedLineType = value;
                    foreach (Part part in mDiagramControl.SelectedParts) {
                        // Parts that are not Links, and Links whose Data is not a DiagramLine, are
                        // skipped; nodes in the selection play no part here.
                        Link link = part as Link;
                        DiagramLine line = (link != null ? link.Data : null) as DiagramLine;
                        if (link != null && line != null) {

                            // Only lines whose type differs are changed, so needsCommit stays
                            // false when every selected line already uses the value. For example,
                            // with three lines selected and one of them different, one line is
                            // updated and the transaction commits.
                            if (line.LineType != value) {
                                line.LineType = value;
                                // Only a route that is a CustomRoute gets NeedsReset after the
                                // type change; routes of other types get no flag.
                                CustomRoute route = link.Route as CustomRoute;
                                if (route != null) {
                                    route.NeedsReset = true;
                                }
                                needsCommit = true;
                            }
                        }
                    }

                    p.Handled = true;
                    if (needsCommit)
                        tx.Commit();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the current shape can be obtained from the selection
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool canSetShape(System.Windows.Input.ICommand command, object parameter)
        {
            Shape? option;
            // Shape exists only on items, so the items-only helper is used with getShape.
            if (Enabled && this.getValueFromSelectedItems(getShape, false, out option)) {

                // The shape gallery uses its own ShapePaletteItemInfoCommandParameter rather than
                // the Actipro object parameter.
                var p = parameter as ShapePaletteItemInfoCommandParameter;
                if (p != null) {
                    if (option.HasValue) {
                        ShapePaletteItemInfo item = null;
                        // The palette entry is found by linear search for the first
                        // ShapePaletteItemInfo whose Shape equals the selection's shape. If none
                        // matches, item stays null and UpdatedValue becomes null, just as when
                        // there is no value.
                        foreach (ShapePaletteItemInfo shapeInfo in DiagramWindow.PaletteShapes) {
                            if (shapeInfo.Shape == option.Value) {
                                item = shapeInfo;
                                break;
                            }
                        }
                        p.UpdatedValue = item;
                    }
                    else {
                        p.UpdatedValue = null;
                    }
                    p.Handled = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only DiagramShape items carry a Shape; other items yield null.
        /// </summary>
        private Shape? getShape(DiagramItem item)
        {
            DiagramShape shapeItem = item as DiagramShape;
            return shapeItem != null ? (Shape?)shapeItem.Shape : null;
        }

        /// <summary>
        /// Changes the <see cref="DiagramShape.Shape"/> property
        /// to reflect the selected value for each selected shape.
        /// </summary>
        /// <param name="command">The X.SetShape command.</param>
        /// <param name="parameter">The ShapePaletteItemInfoCommandParameter received when a shape item is clicked. This
        /// parameter is be updated to set Handled = true to show that our event handler executed.</param>
        /// <returns>true if the parameter is of the right type</returns>
        private bool executeSetShape(System.Windows.Input.ICommand command, object parameter)
        {
            var p = parameter as ShapePaletteItemInfoCommandParameter;
            // p.Value must be a non-null palette entry, and its Shape is what gets applied.
            if (Enabled && p != null && p.Action == ActiproSoftware.Windows.Controls.Ribbon.Input.ValueCommandParameterAction.Execute && p.Value != null) {

                Shape value = p.Value.Shape;
                using (var tx = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                    // This set collects the ids of shapes that reached the setter; it is used
                    // after the update to find links attached to them.
                    HashSet<long> changedIds = new HashSet<long>();
                    bool needsCommit = this.setValueForSelectedItems(
                        getShape,
                        delegate(DiagramItem item, Shape? val) {
                            DiagramShape shapeItem = item as DiagramShape;
                            if (shapeItem != null) {
                                shapeItem.Shape = value;
                                changedIds.Add(shapeItem.Id);
                            }
                        },
                        false,
                        value);
                    p.Handled = true;
                    // Links are refreshed only when a commit will follow. The walk runs before
                    // Commit, still inside the using block.
                    if (needsCommit) {

                        //..Call this for any relationships attached to items that have changed shape.
                        foreach (Link link in mDiagramControl.Links) {
                            // Every link in the control is checked, not only selected ones; a link
                            // counts when its DiagramLine starts or ends at a changed id. For
                            // example, if shapes 7 and 9 changed, a line from 7 to 12 is
                            // invalidated and a line from 12 to 15 is not.
                            DiagramLine line = link.Data as DiagramLine;
                            if (line != null) {
                                if (changedIds.Contains(line.FromItemId) || changedIds.Contains(line.ToItemId)) {
                                    link.InvalidateRelationships();
                                }
                            }
                        }

                        tx.Commit();
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the current image can be obtained from the selection
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool canSetImage(System.Windows.Input.ICommand command, object parameter)
        {
            ImageSource option;
            if (Enabled) {
                // When the helper reads a value, the gallery is only given an image that
                // ImageLibrary.GetLibraryName names. A null image, or one it returns null for, is
                // reported as null.
                if (this.getValueFromSelectedItems(getImage, false, out option)) {

                    var p = parameter as ImageSourceCommandParameter;
                    if (p != null) {
                        if (option != null && ImageLibrary.GetLibraryName(option) != null) {
                            p.UpdatedValue = option;
                        }
                        else {
                            p.UpdatedValue = null;
                        }
                        p.Handled = true;
                    }
                    return true;
                }
                // When the helper returns false, the command still reports itself enabled if any
                // selected part holds an IImageItem, but the parameter is left untouched.
                foreach (Part part in mDiagramControl.SelectedParts) {
                    if (part.Data is IImageItem)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Image is read from any IImageItem; other items and image items without an image both
        /// yield null.
        /// </summary>
        private ImageSource getImage(DiagramItem item)
        {
            IImageItem imageItem = item as IImageItem;
            return imageItem != null ? imageItem.Image : null;
        }

        /// <summary>
        /// Changes the <see cref="IImageItem.Image"/> property
        /// to reflect the selected value for each selected diagram image.
        /// </summary>
        /// <param name="command">The X.SetImage command.</param>
        /// <param name="parameter">The ImageSourceCommandParameter received when a button is clicked. This
        /// parameter is be updated to set Handled = true to show that our event handler executed.</param>
        /// <returns>true if the parameter is of the right type</returns>
        private bool executeSetImage(System.Windows.Input.ICommand command, object parameter)
        {
            var p = parameter as ImageSourceCommandParameter;
            // Unlike executeSetShape, this handler does not check p.Value, so whatever ImageSource
            // the parameter carries, null included, is handed on.
            if (Enabled && p != null && p.Action == ActiproSoftware.Windows.Controls.Ribbon.Input.ValueCommandParameterAction.Execute) {

                ImageSource image = p.Value;
                using (var tx = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {

                    bool needsCommit = this.setValueForSelectedItems(
                        getImage,
                        delegate(DiagramItem item, ImageSource value) {
                            IImageItem imageItem = item as IImageItem;
                            if (imageItem != null) {
                                imageItem.Image = image;
                            }
                        },
                        false,
                        image);

                    p.Handled = true;
                    if (needsCommit)
                        tx.Commit();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the current diagram image can be selected by the user.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool canChooseImage(System.Windows.Input.ICommand command, object parameter)
        {
            // The command is enabled as soon as one selected part's Data implements IImageItem; an
            // empty selection gives false.
            if (Enabled) {
                foreach (Part part in mDiagramControl.SelectedParts) {
                    if (part.Data is IImageItem)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lets the user pick an image file and sets the <see cref="IImageItem.Image"/> property
        /// of each selected diagram image to its first frame.
        /// </summary>
        /// <param name="command">The X.ChooseImage command.</param>
        /// <param name="parameter">Not used.</param>
        /// <returns>true if the command was handled</returns>
        private bool executeChooseImage(System.Windows.Input.ICommand command, object parameter)
        {
            if (Enabled) {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Filter = "Image files (*.bmp;*.gif;*.ico;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.wmp)|*.bmp;*.gif;*.ico;*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.wmp|All files (*.*)|*.*";

                bool? result = mContext.ShowDialog(dlg);
                // This is the same as result == true: a false or null result skips loading, but
                // the method still returns true.
                if (result.HasValue && result.GetValueOrDefault()) {
                    try {
                        //..Read the first image frame
                        using (Stream stream = System.IO.File.Open(dlg.FileName, FileMode.Open, FileAccess.Read)) {
                            // BitmapCacheOption.OnLoad makes the decoder read all pixel data
                            // during Create, so the frame stays usable after the stream is closed.
                            System.Windows.Media.Imaging.BitmapDecoder decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(stream, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                            // A file with no usable frame changes nothing and shows no message.
                            // Only the first frame is used, so later frames of a multi-frame file
                            // are dropped.
                            if (decoder != null && decoder.Frames != null && decoder.Frames.Count > 0 && decoder.Frames[0] != null) {
                                ImageSource image = decoder.Frames[0];

                                // The transaction is created inside the stream's using block, so
                                // the file stays open until the selection has been updated.
                                using (var tx = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {

                                    // This is the same items-only update as in executeSetImage,
                                    // but here the setter assigns its value argument, which
                                    // carries the decoded frame.
                                    bool needsCommit = this.setValueForSelectedItems(
                                        getImage,
                                        delegate(DiagramItem item, ImageSource value) {
                                            IImageItem imageItem = item as IImageItem;
                                            if (imageItem != null) {
                                                imageItem.Image = value;
                                            }
                                        },
                                        false,
                                        image);

                                    if (needsCommit)
                                        tx.Commit();
                                }
                            }
                        }
                    }
                    catch (Exception) {
                        // Any exception from opening the file, decoding it or updating the
                        // selection lands here and is reported with one invalid-image message. The
                        // method still returns true.
                        mContext.MessageBox(Sketch.Properties.Resources.DocumentEditor_InvalidImage, Sketch.Properties.Resources.DialogTitle, MessageBoxButton.OK);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the selected diagram image can be sized to its image.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private bool canSizeToImage(System.Windows.Input.ICommand command, object parameter)
        {
            if (Enabled) {
                foreach (Part part in mDiagramControl.SelectedParts) {
                    // Only the first selected DiagramImage decides the result; parts that are not
                    // a DiagramImage are skipped.
                    DiagramImage diagramItem = part.Data as DiagramImage;
                    if (diagramItem != null) {
                        // This is true only for an image whose width and height are both non-zero
                        // and not NaN, and which is not in ImageLibrary.Images. For example, a
                        // selection of a shape, then an image of width 0, then a valid image
                        // yields false, because the loop returns at the second part.
                        return (diagramItem.Image != null &&
                                diagramItem.Image.Width != 0 &&
                                !double.IsNaN(diagramItem.Image.Width) &&
                                diagramItem.Image.Height != 0 &&
                                !double.IsNaN(diagramItem.Image.Height) &&
                                !ImageLibrary.Images.Contains(diagramItem.Image));
                    }
                }
            }
            // This is reached when the handler is disabled or when no DiagramImage is selected.
            return false;
        }
    }
}
