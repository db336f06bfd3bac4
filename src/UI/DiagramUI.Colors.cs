/*
 * Applies underline and text, fill and outline colours to the current diagram selection from
 * ribbon commands. Each colour family has four handlers: an enable check, a handler that applies
 * the current swatch, a handler for a chosen swatch that also reports the selection's colour back
 * to the gallery, and a colour-picker handler. Every execute path opens a model transaction named
 * after the command text. It writes through setValueForSelectedParts (items and lines) or
 * setValueForSelectedItems (items only, for fill) and commits only when that call returns true.
 * The per-type getters return null for parts that lack the feature, and the setter lambdas skip
 * those parts.
 */
using System;
using System.Xaml;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using Microsoft.Win32;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using Northwoods.GoXam.Tool;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using FontStyles = Ralbevio.LannoRex.Sketch.ObjectModel.FontStyles;


namespace Ralbevio.LannoRex.Sketch.UI {
    internal partial class DiagramUI : NotifyPropertyChanged, IInterfaceScope, IWeakEventListener {

        /// <summary>
        /// Flips underline on the selection, using the checkbox state carried by the parameter as
        /// the old value. A parameter that is not checkable still returns true but changes nothing.
        /// </summary>
        bool executeToggleUnderline(ICommand command, object parameter) {
            if (Enabled) {
                ICheckableCommandParameter p = parameter as ICheckableCommandParameter;
                if (p != null) {
                    // A null IsChecked counts as unchecked, so an indeterminate checkbox turns
                    // underline on: null gives false, and negating that gives true.
                    bool newvalue = !(p.IsChecked ?? false);
                    using (ModelTransaction t = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                        if (setValueForSelectedParts<bool?>(
                            getIsUnderline,
                            (item, value) => {
                                // Items whose TextSupport lacks FontStyle are left as they are.
                                // The check needs all FontStyle bits, not just any of them.
                                if ((item.TextSupport & TextSupportModes.FontStyle) == TextSupportModes.FontStyle)
                                    item.FontStyles = value ?? false ? item.FontStyles | FontStyles.Underline
                                        : item.FontStyles & ~FontStyles.Underline;
                            },
                            getIsUnderline,
                            (line, value) => {
                                line.FontStyles = value ?? false ? line.FontStyles | FontStyles.Underline
                                    : line.FontStyles & ~FontStyles.Underline;
                            },
                            false,
                            newvalue))
                            t.Commit();
                    }
                    // The checkbox is updated after the transaction is disposed, even when nothing
                    // was committed, so it always shows the requested state.
                    p.IsChecked = newvalue;
                    p.Handled = true;
                }
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// The command is enabled only when Enabled is set and the read-back over items and lines
        /// returns true. The colour it reads is discarded here.
        /// </summary>
        bool canSetCurrentTextColor(ICommand command, object parameter) {
            Color? value;
            return Enabled && getValueFromSelectedParts(getTextColor, getTextColor, false, out value);
        }

        bool executeSetCurrentTextColor(ICommand command, object parameter) {
            // Reads the swatch from the shared current-brush slot, which the specific and picker
            // handlers also update. With no current brush, the command reports that it was not
            // handled.
            SolidColorBrush brush = DiagramCommands.SetCurrentTextColor.CurrentBrush;
            if (Enabled && brush != null) {
                using (ModelTransaction t = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                    if (setValueForSelectedParts<Color?>(
                        getTextColor,
                        (item, value) => {
                            // Items without ContentColor support are skipped. value.Value cannot
                            // throw here because the value passed in is always brush.Color, which
                            // is non-null.
                            if ((item.TextSupport & TextSupportModes.ContentColor) == TextSupportModes.ContentColor)
                                item.ContentColor = value.Value;
                        },
                        getTextColor,
                        (line, value) => {
                            // Lines are written with no capability check, unlike items.
                            line.TextColor = value.Value;
                        },
                        false,
                        brush.Color))
                        t.Commit();
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Runs the same enable test as canSetCurrentTextColor and also pushes the selection's
        /// colour into the gallery parameter so the gallery can show it. When the read-back yields
        /// no colour, UpdatedValue is set to null rather than to a brush.
        /// </summary>
        bool canSetSpecificTextColor(ICommand command, object parameter) {
            Color? value;
            if (Enabled && getValueFromSelectedParts(getTextColor, getTextColor, false, out value)) {
                BrushValueCommandParameter p = parameter as BrushValueCommandParameter;
                if (p != null) {
                    if (value.HasValue)
                        p.UpdatedValue = new SolidColorBrush(value.Value);
                    else
                        p.UpdatedValue = null;
                    // Marks the parameter as handled only when it is a BrushValueCommandParameter,
                    // but the method still returns true for other parameter types.
                    p.Handled = true;
                }
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Returns null for items whose TextSupport does not include ContentColor, so those items
        /// produce no colour for the shared helpers.
        /// </summary>
        Color? getTextColor(DiagramItem item) {
            return (item.TextSupport & TextSupportModes.ContentColor) == TextSupportModes.ContentColor ? item.ContentColor : (Color?)null;
        }

        Color? getTextColor(DiagramLine line) {
            return line.TextColor;
        }

        /// <summary>
        /// Handles only the Set action. Any other action, a missing parameter, or a brush that is
        /// not a SolidColorBrush returns false before a transaction is opened.
        /// </summary>
        bool executeSetSpecificTextColor(ICommand command, object parameter) {
            BrushValueCommandParameter p = parameter as BrushValueCommandParameter;
            if (Enabled && p != null && p.Action == ValueCommandParameterAction.Set) {
                SolidColorBrush brush = p.Value as SolidColorBrush;
                if (brush == null)
                    return false;
                using (ModelTransaction t = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                    // The result is kept in b2 so the current-brush update below happens whether
                    // or not anything was written. The commit still waits for b2.
                    bool b2 = setValueForSelectedParts<Color?>(
                        getTextColor,
                        (item, value) => {
                            if ((item.TextSupport & TextSupportModes.ContentColor) == TextSupportModes.ContentColor)
                                item.ContentColor = value.Value;
                        },
                        getTextColor,
                        (line, value) => {
                            line.TextColor = value.Value;
                        },
                        false,
                        brush.Color);
                    p.Handled = true;
                    // This compares brush references, so the assignment is skipped only when the
                    // chosen swatch is the same brush object that is already current. Unlike the
                    // picker path, this path does not add a recent brush.
                    if (DiagramCommands.SetCurrentTextColor.CurrentBrush != brush)
                        DiagramCommands.SetCurrentTextColor.CurrentBrush = brush;
                    if (b2)
                        t.Commit();
                }
                return true;
            }
            else {
                return false;
            }
        }

        bool canChooseTextColor(ICommand command, object parameter) {
            Color? value;
            return Enabled && getValueFromSelectedParts(getTextColor, getTextColor, false, out value);
        }

        /// <summary>
        /// Opens a colour picker that starts from the selection's text colour, then applies the
        /// picked colour and makes it the current swatch. Cancelling the dialog still returns true.
        /// </summary>
        bool executeChooseTextColor(ICommand command, object parameter) {
            if (Enabled) {
                ColorPickerDialog dialog = new ColorPickerDialog();
                Color? value;
                // The return value is ignored here. Only the colour it reads is used to seed the
                // dialog.
                getValueFromSelectedParts(getTextColor, getTextColor, false, out value);
                // When no colour could be read, the dialog starts at opaque black (alpha 255, RGB
                // 0,0,0).
                dialog.Color = value ?? Color.FromArgb(255, 0, 0, 0);
                // InitialColor is set to the same colour so the dialog's original colour matches
                // its starting selection.
                dialog.InitialColor = dialog.Color;
                dialog.ShowTransparency = true;
                // ShowDialog returns a nullable bool, and a null result is treated like cancel, so
                // nothing is written.
                if (mContext.ShowDialog(dialog) ?? false) {
                    using (ModelTransaction t = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                        bool b2 = setValueForSelectedParts<Color?>(
                            getTextColor,
                            (item, v) => {
                                if ((item.TextSupport & TextSupportModes.ContentColor) == TextSupportModes.ContentColor)
                                    item.ContentColor = v.Value;
                            },
                            getTextColor,
                            (line, v) => {
                                line.TextColor = v.Value;
                            },
                            false,
                            dialog.Color);
                        // A new brush is built from the picked colour to become the shared current
                        // swatch for the current-text-colour command.
                        SolidColorBrush brush = new SolidColorBrush(dialog.Color);
                        if (DiagramCommands.SetCurrentTextColor.CurrentBrush != brush) {
                            DiagramCommands.SetCurrentTextColor.CurrentBrush = brush;
                            // Only the picker path adds to the recent brushes. The swatch paths
                            // only replace the current brush.
                            DiagramCommands.SetCurrentTextColor.AddRecentBrush(brush);
                        }
                        if (b2)
                            t.Commit();
                    }
                }
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Fill uses the items-only helper, so lines never affect whether fill commands are
        /// enabled.
        /// </summary>
        bool canSetCurrentFillColor(ICommand command, object parameter) {
            Color? value;
            return Enabled && getValueFromSelectedItems(getFillColor, false, out value);
        }

        bool executeSetCurrentFillColor(ICommand command, object parameter) {
            SolidColorBrush brush = DiagramCommands.SetCurrentFillColor.CurrentBrush;
            if (Enabled && brush != null) {
                // Only items that implement IBackgroundColorItem are changed. Lines are not passed
                // to the items-only helper.
                using (ModelTransaction t = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                    if (setValueForSelectedItems<Color?>(
                        getFillColor,
                        (item, value) => {
                            IBackgroundColorItem i = item as IBackgroundColorItem;
                            if (i != null)
                                i.BackgroundColor = value.Value;
                        },
                        false,
                        brush.Color))
                        t.Commit();
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Same pattern as the text-colour gallery check. The reported colour comes only from
        /// items, through getFillColor.
        /// </summary>
        bool canSetSpecificFillColor(ICommand command, object parameter) {
            Color? value;
            if (Enabled && getValueFromSelectedItems(getFillColor, false, out value)) {
                BrushValueCommandParameter p = parameter as BrushValueCommandParameter;
                if (p != null) {
                    if (value.HasValue)
                        p.UpdatedValue = new SolidColorBrush(value.Value);
                    else
                        p.UpdatedValue = null;
                    p.Handled = true;
                }
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Items that do not implement IBackgroundColorItem give null, so they contribute no fill
        /// colour.
        /// </summary>
        Color? getFillColor(DiagramItem item) {
            IBackgroundColorItem i = item as IBackgroundColorItem;
            return i != null ? i.BackgroundColor : (Color?)null;
        }

        /// <summary>
        /// Mirrors executeSetSpecificTextColor but writes BackgroundColor on items only. Actions
        /// other than Set and brushes that are not solid return false.
        /// </summary>
        bool executeSetSpecificFillColor(ICommand command, object parameter) {
            BrushValueCommandParameter p = parameter as BrushValueCommandParameter;
            if (Enabled && p != null && p.Action == ValueCommandParameterAction.Set) {
                SolidColorBrush brush = p.Value as SolidColorBrush;
                if (brush == null)
                    return false;
                using (ModelTransaction t = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                    bool b2 = setValueForSelectedItems<Color?>(
                        getFillColor,
                        (item, value) => {
                            IBackgroundColorItem i = item as IBackgroundColorItem;
                            if (i != null)
                                i.BackgroundColor = value.Value;
                        },
                        false,
                        brush.Color);
                    p.Handled = true;
                    // Updates the shared fill swatch even when b2 is false, because this happens
                    // before the commit check.
                    if (DiagramCommands.SetCurrentFillColor.CurrentBrush != brush)
                        DiagramCommands.SetCurrentFillColor.CurrentBrush = brush;
                    if (b2)
                        t.Commit();
                }
                return true;
            }
            else {
                return false;
            }
        }

        bool canChooseFillColor(ICommand command, object parameter) {
            Color? value;
            return Enabled && getValueFromSelectedItems(getFillColor, false, out value);
        }

        /// <summary>
        /// Same flow as executeChooseTextColor, seeded from the items' fill colour and defaulting
        /// to opaque black when none is read.
        /// </summary>
        bool executeChooseFillColor(ICommand command, object parameter) {
            if (Enabled) {
                ColorPickerDialog dialog = new ColorPickerDialog();
                Color? value;
                getValueFromSelectedItems(getFillColor, false, out value);
                dialog.Color = value ?? Color.FromArgb(255, 0, 0, 0);
                dialog.InitialColor = dialog.Color;
                dialog.ShowTransparency = true;
                if (mContext.ShowDialog(dialog) ?? false) {
                    using (ModelTransaction t = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                        bool b2 = setValueForSelectedItems<Color?>(
                            getFillColor,
                            (item, v) => {
                                IBackgroundColorItem i = item as IBackgroundColorItem;
                                if (i != null)
                                    i.BackgroundColor = v.Value;
                            },
                            false,
                            dialog.Color);
                        // A fresh brush from the dialog colour replaces the current fill swatch
                        // and is recorded as a recent brush.
                        SolidColorBrush brush = new SolidColorBrush(dialog.Color);
                        if (DiagramCommands.SetCurrentFillColor.CurrentBrush != brush) {
                            DiagramCommands.SetCurrentFillColor.CurrentBrush = brush;
                            DiagramCommands.SetCurrentFillColor.AddRecentBrush(brush);
                        }
                        if (b2)
                            t.Commit();
                    }
                }
                return true;
            }
            else {
                return false;
            }
        }


        /// <summary>
        /// Outline covers both items and lines. Enablement depends on the read-back over both kinds
        /// of part.
        /// </summary>
        bool canSetCurrentOutlineColor(ICommand command, object parameter) {
            Color? value;
            return Enabled && getValueFromSelectedParts(getOutlineColor, getOutlineColor, false, out value);
        }

        bool executeSetCurrentOutlineColor(ICommand command, object parameter) {
            SolidColorBrush brush = DiagramCommands.SetCurrentOutlineColor.CurrentBrush;
            if (Enabled && brush != null) {
                using (ModelTransaction t = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
                    if (setValueForSelectedParts<Color?>(
                        getOutlineColor,
                        (item, value) => {
                            // Items take the colour only when they implement IBorderColorItem.
                            // Others are skipped without error.
                            IBorderColorItem i = item as IBorderColorItem;
                            if (i != null)
                                i.BorderColor = value.Value;
                        },
                        getOutlineColor,
                        (line, value) => {
                            // On lines, the outline colour is the line's own Color property, not a
                            // separate border property.
                            line.Color = value.Value;
                        },
                        false,
                        brush.Color))
                        t.Commit();
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Reports the selection's outline colour to the gallery parameter and gives it null when
        /// the read-back yields no colour.
        /// </summary>
        bool canSetSpecificOutlineColor(ICommand command, object parameter) {
            Color? value;
            if (Enabled && getValueFromSelectedParts(getOutlineColor, getOutlineColor, false, out value)) {
                BrushValueCommandParameter p = parameter as BrushValueCommandParameter;
                if (p != null) {
                    if (value.HasValue)
                        p.UpdatedValue = new SolidColorBrush(value.Value);
                    else
                        p.UpdatedValue = null;
                    p.Handled = true;
                }
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Returns null for items without IBorderColorItem, matching how getFillColor treats
        /// IBackgroundColorItem.
        /// </summary>
        Color? getOutlineColor(DiagramItem item) {
            IBorderColorItem i = item as IBorderColorItem;
            return i != null ? i.BorderColor : (Color?)null;
        }

        /// <summary>
        /// Lines always report their Color as the outline, with no capability check.
        /// </summary>
        Color? getOutlineColor(DiagramLine line) {
            return line.Color;
        }

        /// <summary>
        /// Handles only the Set action with a solid brush, writes border colours on items and Color
        /// on lines, and commits only when the setter returns true.
        /// </summary>
        bool executeSetSpecificOutlineColor(ICommand command, object parameter) {
            BrushValueCommandParameter p = parameter as BrushValueCommandParameter;
            if (Enabled && p != null && p.Action == ValueCommandParameterAction.Set) {
                SolidColorBrush brush = p.Value as SolidColorBrush;
                if (brush == null)
                    return false;
                using (ModelTransaction t = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command))) {
                    bool b2 = setValueForSelectedParts<Color?>(
                        getOutlineColor,
                        (item, value) => {
                            IBorderColorItem i = item as IBorderColorItem;
                            if (i != null)
                                i.BorderColor = value.Value;
                        },
                        getOutlineColor,
                        (line, value) => {
                            line.Color = value.Value;
                        },
                        false,
                        brush.Color);
                    p.Handled = true;
                    // Reference comparison again: the current outline swatch is replaced unless
                    // the chosen brush is the same object.
                    if (DiagramCommands.SetCurrentOutlineColor.CurrentBrush != brush)
                        DiagramCommands.SetCurrentOutlineColor.CurrentBrush = brush;
                    if (b2)
                        t.Commit();
                }
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// The picker command for outline is enabled under the same condition as the other outline
        /// commands: Enabled is set and the read-back over items and lines returns true.
        /// </summary>
        bool canChooseOutlineColor(ICommand command, object parameter) {
            Color? value;
            return Enabled && getValueFromSelectedParts(getOutlineColor, getOutlineColor, false, out value);
        }
    }
}
