/*
 * Implements the CanExecute and Execute handlers behind the formatting commands for whatever is
 * selected in the diagram control. Each CanExecute handler reads one property across the selection
 * through getValueFromSelectedItems or getValueFromSelectedParts. It writes the result back into
 * the ribbon's command parameter as a check state, value or brush, marks the parameter Handled,
 * and its boolean result decides whether the control is enabled. Each Execute handler opens a
 * ModelTransaction named by CommandUtility.GetCommandText and applies the new value through a
 * matching getter/setter pair, usually committing only when the helper returns true. The getters
 * return null, and the setters do nothing, for items that lack the relevant interface, so mixed
 * selections pass through without error.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Ralbevio.LannoRex.Sketch;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;
using Northwoods.GoXam.Model;
using System.Windows.Ink;
using Northwoods.GoXam;

using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace Ralbevio.LannoRex.Sketch.UI
{
    partial class DiagramUI : IInterfaceScope, System.Windows.IWeakEventListener
    {

        #region Actions

        // execute methods

        private bool executeSizeToImage(System.Windows.Input.ICommand command, object parameter)
        {
            // The transaction is opened inside the loop, so selecting three qualifying images
            // produces three separate undo steps rather than one.
            if (Enabled)
            {
                foreach (Part itemPart in mDiagramControl.SelectedParts)
                {
                    DiagramImage image = itemPart.Data as DiagramImage;

                    // Skips parts whose data is not a DiagramImage, images with no source, a zero
                    // or NaN natural width or height, and images contained in ImageLibrary.Images.
                    // NaN is tested with double.IsNaN because NaN never compares equal to
                    // anything.
                    if (image != null && image.Image != null &&
                        !(image.Image.Width == 0 || double.IsNaN(image.Image.Width)) &&
                        !(image.Image.Height == 0 || double.IsNaN(image.Image.Height)) &&
                        !(ImageLibrary.Images.Contains(image.Image)))
                    {
                        using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                        {
                            // Copies the source image's dimensions onto the element, e.g. a 320 by
                            // 200 source makes the element 320 by 200 whatever its current size.
                            image.Width = image.Image.Width;
                            image.Height = image.Image.Height;
                            diagramTransaction.Commit();
                        }
                    }
                }
            }

            return false;
        }

        // CanExecute methods

        private bool canSetOpacity(ICommand command, object parameter)
        {
            if (Enabled)
            {
                // Only the NullableDoubleValueCommandParameter form is handled; any other
                // parameter leaves the command disabled.
                NullableDoubleValueCommandParameter doubleValueParameter = parameter as NullableDoubleValueCommandParameter;
                if (doubleValueParameter != null)
                {
                    double? opacity;
                    // Uses the Parts variant with separate getters for DiagramItem and
                    // DiagramLine, so both lines and items contribute to the opacity the control
                    // shows.
                    bool mixed = getValueFromSelectedParts<double?>(getOpacity, getOpacity, false, out opacity);

                    // The value read from the selection, possibly null, goes back to the control
                    // as UpdatedValue, while the helper's boolean result becomes the enabled
                    // state.
                    doubleValueParameter.UpdatedValue = opacity;
                    doubleValueParameter.Handled = true;

                    return mixed;
                }
            }

            return false;
        }

        /// <summary>
        /// Two getter overloads exist so the helper can take one delegate per element kind; the
        /// compiler picks the overload that matches the delegate type the helper expects.
        /// </summary>
        private double? getOpacity(DiagramItem item)
        {
            return item.Opacity;
        }

        private double? getOpacity(DiagramLine line)
        {
            return line.Opacity;
        }

        /// <summary>
        /// A null opacity is ignored and the item keeps its current value.
        /// </summary>
        private void setOpacity(DiagramItem item, double? opacity)
        {
            if (opacity.HasValue)
                item.Opacity = opacity.Value;
        }

        private void setOpacity(DiagramLine line, double? opacity)
        {
            if (opacity.HasValue)
                line.Opacity = opacity.Value;
        }

        // Execute methods

        private bool executeSetOpacity(ICommand command, object parameter)
        {
            if (Enabled)
            {
                NullableDoubleValueCommandParameter doubleValueParameter = parameter as NullableDoubleValueCommandParameter;
                if (doubleValueParameter != null)
                {
                    // With no value in the parameter, nothing is applied and the method returns
                    // false.
                    if (doubleValueParameter.Value.HasValue)
                    {
                        using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                        {
                            // Both the item and the line accessor pairs are passed, so items and
                            // lines in the same selection all receive the new opacity. When the
                            // helper returns false, the using block disposes the transaction
                            // without committing it.
                            if (setValueForSelectedParts(getOpacity, setOpacity, getOpacity, setOpacity, false, doubleValueParameter.Value))
                                diagramTransaction.Commit();
                        }

                        // Echoes the requested value back even when no element changed, so the
                        // control keeps showing what was entered.
                        doubleValueParameter.UpdatedValue = doubleValueParameter.Value;
                        doubleValueParameter.Handled = true;

                        return true;
                    }
                }
            }

            return false;
        }

        ////////////////////////////////////
        // ImageSize Property


        // CanExecute method

        private bool canSetImageSize(ICommand command, object parameter)
        {
            int? imageSize;

            // The enabled state comes straight from the helper. The check state is computed only
            // when the helper returns true.
            if (Enabled && getValueFromSelectedItems(getImageSize, false, out imageSize))
            {
                ICheckableCommandParameter checkableParameter = parameter as ICheckableCommandParameter;
                if (checkableParameter != null)
                {
                    // Each size option carries its size as an int Tag. For Tag 2 and a shared
                    // image size of 2 the option shows checked; a null size leaves every option
                    // unchecked.
                    if (checkableParameter.Tag is int)
                    {
                        int size = (int)checkableParameter.Tag;

                        checkableParameter.IsChecked = imageSize.HasValue && imageSize == size;
                        checkableParameter.Handled = true;
                    }
                }

                // Returns true even when the parameter is not checkable or its Tag is not an int,
                // so such controls stay enabled.
                return true;
            }

            return false;
        }

        // Execute method

        private bool executeSetImageSize(ICommand command, object parameter)
        {
            if (Enabled)
            {
                ICheckableCommandParameter checkableParameter = parameter as ICheckableCommandParameter;
                if (checkableParameter != null)
                {
                    if (checkableParameter.Tag is int)
                    {
                        int imageSize = (int)checkableParameter.Tag;

                        using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                        {
                            // The Tag size goes to every selected item implementing
                            // IImageSizeItem; setImageSize skips all other items.
                            if (setValueForSelectedItems(getImageSize, setImageSize, false, imageSize))
                                diagramTransaction.Commit();
                        }

                        checkableParameter.Handled = true;

                        return true;
                    }
                }
            }

            return false;
        }

        ////////////////////////////////////
        // Get/Set methods

        private int? getImageSize(DiagramItem item)
        {
            // Items without IImageSizeItem yield null, which is how they are reported to the
            // selection helpers as lacking the property.
            IImageSizeItem imageSizeItem = item as IImageSizeItem;

            if (imageSizeItem != null)
                return imageSizeItem.ImageSize;

            return null;
        }

        private void setImageSize(DiagramItem item, int? value)
        {
            IImageSizeItem imageSizeItem = item as IImageSizeItem;

            if (imageSizeItem != null && value.HasValue)
                imageSizeItem.ImageSize = value.Value;
        }

        ////////////////////////////////////
        // ImageAlignment Property


        // CanExecute method

        private bool canSetImageAlignment(ICommand command, object parameter)
        {
            if (Enabled)
            {
                // alignment holds the value shared by the selection and first records whether any
                // alignment item was seen. Both support flags are taken from the first such item
                // only.
                ImageAlignment? alignment = null;
                bool first = false;
                bool supportsHorizontal = false;
                bool supportsVertical = false;

                foreach (Part itemPart in mDiagramControl.SelectedParts)
                {
                    IImageAlignmentItem imageItem = itemPart.Data as IImageAlignmentItem;

                    // Groups are left out of this check even when they implement
                    // IImageAlignmentItem.
                    if (imageItem != null && !(imageItem is DiagramGroup)) // do we want group support
                    {
                        // The first alignment item found sets the baseline that every later item
                        // is compared against.
                        if (!first)
                        {
                            first = true;

                            if (imageItem.SupportsHorizontalImageAlignments) supportsHorizontal = true;
                            if (imageItem.SupportsVerticalImageAlignments) supportsVertical = true;

                            alignment = imageItem.ImageAlignment;
                        }
                        else
                        {
                            // A later item with a different alignment clears the shared value and
                            // ends the scan. For example, Left followed by Top yields null, so no
                            // alignment option shows checked.
                            if (imageItem.ImageAlignment != alignment.Value)
                            {
                                alignment = null;
                                break;
                            }
                        }
                    }
                }

                // With no alignment item in the selection, first stays false and the command is
                // disabled.
                if (first)
                {
                    ICheckableCommandParameter checkableParameter = parameter as ICheckableCommandParameter;
                    if (checkableParameter != null)
                    {
                        if (checkableParameter.Tag is ImageAlignment)
                        {
                            ImageAlignment commandAlignment = (ImageAlignment)checkableParameter.Tag;

                            checkableParameter.IsChecked = alignment.HasValue && alignment.Value == commandAlignment;
                            checkableParameter.Handled = true;

                            // Left and Right count as horizontal and every other value as
                            // vertical. For example, Tag Left is enabled only if the first
                            // alignment item supports horizontal alignments.
                            if (commandAlignment == ImageAlignment.Left || commandAlignment == ImageAlignment.Right)
                                return supportsHorizontal;
                            else
                                return supportsVertical;
                        }
                    }

                    // A non-checkable parameter, or a Tag that is not an ImageAlignment, still
                    // enables the command.
                    return true;
                }
            }

            return false;
        }

        // Execute method

        private bool executeSetImageAlignment(ICommand command, object parameter)
        {
            if (Enabled)
            {
                ICheckableCommandParameter checkableParameter = parameter as ICheckableCommandParameter;
                if (checkableParameter != null)
                {
                    if (checkableParameter.Tag is ImageAlignment)
                    {
                        ImageAlignment imageAlignment = (ImageAlignment)checkableParameter.Tag;

                        using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                        {
                            // setImageAlignment skips items that don't support the requested axis.
                            // If no item changes, the helper returns false and the transaction is
                            // disposed uncommitted.
                            if (setValueForSelectedItems(getImageAlignment, setImageAlignment, false, imageAlignment))
                                diagramTransaction.Commit();
                        }

                        checkableParameter.Handled = true;

                        return true;
                    }
                }
            }

            return false;
        }

        ////////////////////////////////////
        // Get/Set methods

        private ImageAlignment? getImageAlignment(DiagramItem item)
        {
            IImageAlignmentItem imageAlignItem = item as IImageAlignmentItem;

            if (imageAlignItem != null)
                return imageAlignItem.ImageAlignment;

            return null;
        }

        private void setImageAlignment(DiagramItem item, ImageAlignment? value)
        {
            IImageAlignmentItem imageAlignItem = item as IImageAlignmentItem;

            if (imageAlignItem != null && value.HasValue)
            {
                bool isSupported;

                // Uses the same split as canSetImageAlignment: Left and Right need horizontal
                // support and anything else needs vertical support. For example, Top on an item
                // that supports only horizontal alignments is ignored.
                switch (value.Value)
                {
                    case ImageAlignment.Left:
                    case ImageAlignment.Right:
                        isSupported = imageAlignItem.SupportsHorizontalImageAlignments;
                        break;
                    default:
                        isSupported = imageAlignItem.SupportsVerticalImageAlignments;
                        break;
                }

                if (isSupported)
                    imageAlignItem.ImageAlignment = value.Value;
            }
        }

        //////////////////////////////////////////////
        // Value

        // CanExecute and Execute methods

        private bool canSetValue(ICommand command, object parameter)
        {
            if (Enabled)
            {
                NullableDoubleValueCommandParameter doubleValueParameter = parameter as NullableDoubleValueCommandParameter;
                if (doubleValueParameter != null)
                {
                    double? value;
                    // Unlike opacity, only items are consulted, through IValueItem; lines do not
                    // contribute.
                    bool mixed = getValueFromSelectedItems(getValue, false, out value);

                    doubleValueParameter.UpdatedValue = value;
                    doubleValueParameter.Handled = true;

                    return mixed;
                }
            }

            return false;
        }

        // Execute methods

        private bool executeSetValue(ICommand command, object parameter)
        {
            if (Enabled)
            {
                NullableDoubleValueCommandParameter doubleValueParameter = parameter as NullableDoubleValueCommandParameter;
                if (doubleValueParameter != null)
                {
                    if (doubleValueParameter.Value.HasValue)
                    {
                        using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                        {
                            // Only items implementing IValueItem receive the value; setValue
                            // ignores everything else.
                            if (setValueForSelectedItems(getValue, setValue, false, doubleValueParameter.Value))
                                diagramTransaction.Commit();
                        }

                        doubleValueParameter.UpdatedValue = doubleValueParameter.Value;
                        doubleValueParameter.Handled = true;

                        return true;
                    }
                }
            }

            return false;
        }

        // Get/Set methods

        private double? getValue(DiagramItem item)
        {
            // Items without IValueItem yield null.
            IValueItem valueItem = item as IValueItem;

            if (valueItem != null)
                return valueItem.Value;

            return null;
        }

        private void setValue(DiagramItem item, double? value)
        {
            IValueItem valueItem = item as IValueItem;

            if (valueItem != null && value.HasValue)
                valueItem.Value = value.Value;
        }


        ////////////////////////////////////
        // SecondaryColor for Current

        // CanExecute method

        private bool canSetCurrentSecondaryColor(ICommand command, object parameter)
        {
            if (Enabled)
            {
                Color? secondaryColor;
                // The enabled state depends only on the helper's result over ISecondaryColorItem;
                // the colour it reads is discarded.
                return getValueFromSelectedItems(getSecondaryColor, false, out secondaryColor);
            }

            return false;
        }

        // Execute method

        private bool executeSetCurrentSecondaryColor(ICommand command, object parameter)
        {
            // The colour comes from the brush stored on DiagramCommands.SetCurrentSecondaryColor,
            // not from the parameter. With no current brush the command does nothing and returns
            // false.
            SolidColorBrush currentBrush = DiagramCommands.SetCurrentSecondaryColor.CurrentBrush;

            if (Enabled && currentBrush != null)
            {
                using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                {
                    // The inline setter reads value.Value without a HasValue check. The value
                    // passed in is always a Color, so it is never null here.
                    bool changed = setValueForSelectedItems(getSecondaryColor, (item, value) =>
                    {
                        ISecondaryColorItem colorItem = item as ISecondaryColorItem;
                        if (colorItem != null)
                            colorItem.SecondaryColor = value.Value;
                    }, false, currentBrush.Color);

                    if (changed)
                        diagramTransaction.Commit();
                }

                return true;
            }

            return false;
        }

        ////////////////////////////////////
        // SecondaryColor Property

        // CanExecute method

        private bool canSetSpecificSecondaryColor(ICommand command, object parameter)
        {
            if (Enabled)
            {
                Color? secondaryColor;
                if (getValueFromSelectedItems(getSecondaryColor, false, out secondaryColor))
                {
                    BrushValueCommandParameter brushParameter = parameter as BrushValueCommandParameter;
                    if (brushParameter != null)
                    {
                        // The shared colour is wrapped in a new SolidColorBrush for the control. A
                        // null colour sets UpdatedValue to null, so the control receives no brush.
                        if (secondaryColor.HasValue)
                            brushParameter.UpdatedValue = new SolidColorBrush(secondaryColor.Value);
                        else
                            brushParameter.UpdatedValue = null;
                        brushParameter.Handled = true;
                    }

                    return true;
                }
            }

            return false;
        }

        private Color? getSecondaryColor(DiagramItem item)
        {
            // Items without ISecondaryColorItem yield null. This getter is shared by all four
            // secondary-colour handlers.
            ISecondaryColorItem secondaryColorItem = item as ISecondaryColorItem;

            if (secondaryColorItem != null)
                return secondaryColorItem.SecondaryColor;

            return null;
        }

        // Execute method

        private bool executeSetSpecificSecondaryColor(ICommand command, object parameter)
        {
            BrushValueCommandParameter brushParameter = parameter as BrushValueCommandParameter;

            // Only Update actions are applied; any other ValueCommandParameterAction falls through
            // and returns false.
            if (Enabled && brushParameter != null && brushParameter.Action == ValueCommandParameterAction.Update)
            {
                SolidColorBrush brush = brushParameter.Value as SolidColorBrush;
                // Brushes that are not SolidColorBrush, such as gradient brushes, are rejected
                // because each item stores a single Color.
                if (brush == null)
                    return false;

                using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                {
                    bool changed = setValueForSelectedItems(getSecondaryColor, (item, value) =>
                    {
                        ISecondaryColorItem colorItem = item as ISecondaryColorItem;
                        if (colorItem != null)
                            colorItem.SecondaryColor = value.Value;
                    }, false, brush.Color);

                    // Handled is set before the commit check, so the parameter is marked handled
                    // even when no item changed.
                    brushParameter.Handled = true;

                    // Update the current brush
                    if (DiagramCommands.SetCurrentSecondaryColor.CurrentBrush != brush)
                        DiagramCommands.SetCurrentSecondaryColor.CurrentBrush = brush;

                    if (changed)
                        diagramTransaction.Commit();
                }

                return true;
            }

            return false;
        }

        // Command method

        private bool canChooseSecondaryColor(ICommand command, object parameter)
        {
            if (Enabled)
            {
                Color? secondaryColor;
                return getValueFromSelectedItems(getSecondaryColor, false, out secondaryColor);
            }

            return false;
        }

        private bool executeChooseSecondaryColor(ICommand command, object parameter)
        {
            if (Enabled)
            {
                ColorPickerDialog dialog = new ColorPickerDialog();

                Color? secondaryColor;
                // The helper's return value is ignored here. The colour read only seeds the dialog
                // and falls back to DiagramUIElement.DefaultSecondaryColor when the selection
                // yields null.
                getValueFromSelectedItems(getSecondaryColor, false, out secondaryColor);

                dialog.Color = dialog.InitialColor = secondaryColor ?? DiagramUIElement.DefaultSecondaryColor;
                // Lets the picker offer the alpha channel, so a partly transparent secondary
                // colour can be chosen.
                dialog.ShowTransparency = true;

                // ShowDialog returns a nullable bool, so it is compared with true. On false or
                // null no transaction is opened, and the method still returns true.
                if (mContext.ShowDialog(dialog) == true)
                {
                    using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                    {
                        bool changed = setValueForSelectedItems(getSecondaryColor, (item, value) =>
                        {
                            ISecondaryColorItem colorItem = item as ISecondaryColorItem;
                            if (colorItem != null)
                                colorItem.SecondaryColor = value.Value;
                        }, false, dialog.Color);

                        // Update current brush and add recent
                        SolidColorBrush brush = new SolidColorBrush(dialog.Color);

                        if (DiagramCommands.SetCurrentSecondaryColor.CurrentBrush != brush)
                        {
                            // The chosen colour becomes the current secondary brush and is added
                            // to the recent brushes, so executeSetCurrentSecondaryColor applies
                            // the same colour the next time it runs.
                            DiagramCommands.SetCurrentSecondaryColor.CurrentBrush = brush;
                            DiagramCommands.SetCurrentSecondaryColor.AddRecentBrush(brush);
                        }

                        if (changed)
                            diagramTransaction.Commit();
                    }
                }

                return true;
            }

            return false;
        }


        ////////////////////////////////////
        // Selected Property and Check

        // CanExecute method

        private bool canToggleSelected(ICommand command, object parameter)
        {
            if (Enabled)
            {
                bool? isSelected;
                // When the helper returns true, the shared IsSelected value, which may be null, is
                // passed straight through as the check state.
                if (getValueFromSelectedItems(getSelected, false, out isSelected))
                {
                    ICheckableCommandParameter checkableParameter = parameter as ICheckableCommandParameter;
                    if (checkableParameter != null)
                    {
                        checkableParameter.IsChecked = isSelected;
                        checkableParameter.Handled = true;
                    }

                    return true;
                }
                else
                {
                    // Just disable if no true
                    ICheckableCommandParameter checkableParameter = parameter as ICheckableCommandParameter;
                    // Otherwise the check mark is cleared explicitly, and the method falls through
                    // to return false, which disables the command.
                    if (checkableParameter != null)
                    {
                        checkableParameter.IsChecked = false;
                        checkableParameter.Handled = true;
                    }
                }
            }

            return false;
        }

        private bool? getSelected(DiagramItem item)
        {
            // This reads the item's own IsSelected property through ISelectableItem. It is
            // separate from membership in mDiagramControl.SelectedParts, which only decides which
            // items are visited.
            ISelectableItem selectableItem = item as ISelectableItem;

            if (selectableItem != null)
                return selectableItem.IsSelected;

            return null;
        }

        private void setSelected(DiagramItem item, bool? value)
        {
            ISelectableItem selectableItem = item as ISelectableItem;

            if (selectableItem != null && value.HasValue)
                selectableItem.IsSelected = value.Value;
        }

        // Execute method

        private bool executeToggleSelected(ICommand command, object parameter)
        {
            if (Enabled)
            {
                ICheckableCommandParameter checkableParameter = parameter as ICheckableCommandParameter;
                if (checkableParameter != null)
                {
                    // The new state inverts the current check state, with null treated as
                    // unchecked: null or false gives true, and true gives false.
                    bool isSelected = !(checkableParameter.IsChecked ?? false);

                    using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                    {
                        // Only items implementing ISelectableItem are changed, through
                        // setSelected.
                        if (setValueForSelectedItems(getSelected, setSelected, false, isSelected))
                            diagramTransaction.Commit();
                    }

                    // The parameter's check state is set to the new value immediately instead of
                    // waiting for the next CanExecute query.
                    checkableParameter.IsChecked = isSelected;
                    checkableParameter.Handled = true;
                }

                return true;
            }

            return false;
        }


        ////////////////////////////////////
        // IsDesaturated Property and Check

        // CanExecute method

        private bool canToggleIsDesaturated(ICommand command, object parameter)
        {
            if (Enabled)
            {
                bool? isDesaturated;
                // Same pattern as canToggleSelected, applied to IDesaturatedItem.IsDesaturated.
                if (getValueFromSelectedItems(getIsDesaturated, false, out isDesaturated))
                {
                    ICheckableCommandParameter checkableParameter = parameter as ICheckableCommandParameter;
                    if (checkableParameter != null)
                    {
                        checkableParameter.IsChecked = isDesaturated;
                        checkableParameter.Handled = true;
                    }

                    return true;
                }
                else
                {
                    // Just disable if no true
                    ICheckableCommandParameter checkableParameter = parameter as ICheckableCommandParameter;
                    if (checkableParameter != null)
                    {
                        checkableParameter.IsChecked = false;
                        checkableParameter.Handled = true;
                    }
                }
            }

            return false;
        }

        private bool? getIsDesaturated(DiagramItem item)
        {
            // Items without IDesaturatedItem yield null, and setIsDesaturated leaves them
            // untouched.
            IDesaturatedItem desaturatedItem = item as IDesaturatedItem;

            if (desaturatedItem != null)
                return desaturatedItem.IsDesaturated;

            return null;
        }

        private void setIsDesaturated(DiagramItem item, bool? value)
        {
            IDesaturatedItem desaturatedItem = item as IDesaturatedItem;

            if (desaturatedItem != null && value.HasValue)
                desaturatedItem.IsDesaturated = value.Value;
        }

        // Execute method

        private bool executeToggleIsDesaturated(ICommand command, object paramter)
        {
            if (Enabled)
            {
                ICheckableCommandParameter checkableParameter = paramter as ICheckableCommandParameter;
                if (checkableParameter != null)
                {
                    // Inverts the current check state with null treated as unchecked, so an
                    // unchecked or indeterminate control turns desaturation on.
                    bool isDesaturated = !(checkableParameter.IsChecked ?? false);

                    using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                    {
                        if (setValueForSelectedItems(getIsDesaturated, setIsDesaturated, false, isDesaturated))
                            diagramTransaction.Commit();
                    }

                    // The control's check state is updated immediately, whether or not the
                    // transaction committed.
                    checkableParameter.IsChecked = isDesaturated;
                    checkableParameter.Handled = true;

                    return true;
                }
            }

            return false;
        }


        ////////////////////////////////////
        // ResetToDefaultStyle command

        // CanExecute method

        private bool canResetToDefaultStyle(ICommand command, object parameter)
        {
            // Enabled for any non-empty selection, whatever kind of parts it contains.
            return Enabled && mDiagramControl.SelectedParts.Count > 0;
        }

        // Execute method

        private bool executeResetToDefaultStyle(ICommand command, object paramter)
        {
            if (Enabled)
            {
                using (ModelTransaction diagramTransaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                {
                    foreach (var itemPart in mDiagramControl.SelectedParts)
                    {
                        // Both DiagramItem and DiagramLine data qualify; part data of any other
                        // type is skipped.
                        object item = itemPart.Data as DiagramItem;
                        if (item == null)
                            item = itemPart.Data as DiagramLine;

                        if (item != null)
                        {
                            // StyleHelper maps the element to the type whose fresh instance
                            // supplies the default values.
                            Type itemType = StyleHelper.GetTypeForObject(item);
                            
                            try
                            {
                                // The type needs a public constructor taking the diagram's
                                // DiagramInfo. If construction or any property copy throws, the
                                // exception is swallowed and that item's remaining properties are
                                // skipped, while the other selected items are still processed.
                                object defaultItem = Activator.CreateInstance(itemType, mDiagramControl.DiagramInfo);

                                if (defaultItem != null)
                                {
                                    // Only public instance properties marked with
                                    // StylingAttribute, inherited attributes included, are copied.
                                    // Width and Height are excluded so the element keeps its size.
                                    foreach (PropertyInfo property in itemType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                                    {
                                        object[] styleAttributes = property.GetCustomAttributes(typeof(StylingAttribute), true);

                                        if (styleAttributes != null && styleAttributes.Length > 0 && !(property.Name == "Width" || property.Name == "Height"))
                                        {
                                            object value = property.GetValue(defaultItem, null);

                                            // A null default is not copied, so a property whose
                                            // default is null keeps its current value.
                                            if (value != null)
                                            {
                                                property.SetValue(item, value, null);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Commits whether or not any property was copied.
                    diagramTransaction.Commit();
                }
            }

            return false;
        }
        #endregion
    }
}
