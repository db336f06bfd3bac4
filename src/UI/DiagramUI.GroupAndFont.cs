/*
 * Handlers for ribbon commands that act on the diagram's current selection: snapline toggling,
 * grouping and ungrouping, content alignment, and font family, size, bold, italic and underline.
 * Each can* handler decides whether a command is available and writes the selection's shared state
 * into the ribbon's command parameter (checked state or current value). Its execute* twin applies
 * the change inside one model transaction named after the command text. Every handler returns
 * false when Enabled is false. The font handlers pair an item getter and a line getter with the
 * helpers getValueFromSelectedParts and setValueForSelectedParts, so shapes and connectors are
 * read and written through one path.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using Northwoods.GoXam;
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
   internal partial class DiagramUI : ObjectModel.NotifyPropertyChanged, IInterfaceScope, IWeakEventListener
   {
      #region event handlers

      /// <summary>
      /// Flips between Snaplines and NoSnapping. Any mode other than Snaplines, including
      /// NoSnapping, switches to Snaplines, and the new state is written back to the checkable
      /// ribbon button.
      /// </summary>
      private bool executeToggleSnaplines(ICommand command, object parameter)
      {
         if (Enabled)
         {
            using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
            {
               bool isChecked;

               if (Diagram.SnapMode == ObjectModel.DiagramSnapMode.Snaplines)
               {
                  Diagram.SnapMode = ObjectModel.DiagramSnapMode.NoSnapping;
                  isChecked = false;
               }
               else
               {
                  Diagram.SnapMode = ObjectModel.DiagramSnapMode.Snaplines;
                  isChecked = true;
               }

               // The parameter is optional. When it is not checkable the mode still changes, but
               // no button state is reported back.
               var commandParameter = parameter as ICheckableCommandParameter;
               if (commandParameter != null)
               {
                  commandParameter.IsChecked = isChecked;
                  commandParameter.Handled = true;
               }

               // Stores the chosen mode in user settings as the default snap mode, so the next
               // diagram starts with it.
               Properties.Settings.Default.DefaultSnapMode = Diagram.SnapMode;

               transaction.Commit();
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Grouping needs at least two selected DiagramItem parts. The loop returns as soon as it
      /// sees the second one instead of counting the whole selection; any number below two yields
      /// false.
      /// </summary>
      private bool canGroup(ICommand command, object parameter)
      {
         if (Enabled)
         {
            int count = 0;
            foreach (Part part in mDiagramControl.SelectedParts)
            {
               if (part.Data is Ralbevio.LannoRex.Sketch.ObjectModel.DiagramItem)
               {
                  count++;
                  if (count > 1)
                     return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Works in three phases. First it collects the selected items and their shared ancestor
      /// chain. Then, inside a transaction, it creates a new group, places it under the nearest
      /// common ancestor and moves the items into it. Last it removes ancestor groups that were
      /// left with one child or none, and selects the new group.
      /// </summary>
      private bool executeGroup(ICommand command, object parameter)
      {
         if (Enabled)
         {
            // determine the common parent
            System.Collections.Generic.HashSet<Ralbevio.LannoRex.Sketch.ObjectModel.DiagramItem> seenGroups = new System.Collections.Generic.HashSet<Ralbevio.LannoRex.Sketch.ObjectModel.DiagramItem>();
            // Ancestor ids shared by every item processed so far, ordered from the nearest parent
            // outward, as taken from the first item's chain.
            System.Collections.Generic.List<long> commonParents = new System.Collections.Generic.List<long>();
            System.Collections.Generic.List<ObjectModel.DiagramItem> items = new System.Collections.Generic.List<ObjectModel.DiagramItem>(mDiagramControl.SelectedParts.Count);
            foreach (Part part in mDiagramControl.SelectedParts)
            {
               ObjectModel.DiagramItem item = part.Data as ObjectModel.DiagramItem;
               if (item != null)
               {
                  ObjectModel.DiagramItem parent = item;
                  // This item's ancestor ids, nearest first, built by walking ParentGroupId until
                  // it reaches 0, which marks a top-level item.
                  System.Collections.Generic.List<long> allParents = new System.Collections.Generic.List<long>();
                  long parentId;
                  while ((parentId = parent.ParentGroupId) != 0)
                  {
                     allParents.Add(parentId);
                     parent = Diagram.Items.GetById(parentId);

                     // Only DiagramGroup ancestors are remembered, because these are the groups
                     // the cleanup phase may later empty out.
                     if (parent is ObjectModel.DiagramGroup)
                        seenGroups.Add(parent);
                  }

                  // An item at top level means the new group must also sit at top level. Once
                  // cleared, commonParents stays empty, because later items only ever trim it.
                  if (allParents.Count == 0)
                  {
                     // if we encounter an item without a parent, there is no common parent
                     commonParents.Clear();
                  }
                  else
                  {
                     // items.Count is 0 only while the first item is processed, because items is
                     // appended after this check.
                     if (items.Count == 0)
                     {
                        // we're processing the first item: all its parents are common parents (so far)
                        commonParents.AddRange(allParents);
                     }
                     else
                     {
                        // delete uncommon parents
                        while (commonParents.Count > 0 && !allParents.Contains(commonParents[0]))
                           commonParents.RemoveAt(0);
                     }
                  }

                  items.Add(item);
               }
            }

            // Reached even with a single item when the command is run without canGroup being
            // consulted. That item is then wrapped in a new group of its own.
            if (items.Count > 0)
            {
               using (var transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
               {
                  // create the parent group and move the selected items to it
                  ObjectModel.DiagramGroup newParent = new ObjectModel.DiagramGroup(Diagram);
                  ISubGraphModel model = (ISubGraphModel) mDiagramControl.Model;
                  // The new group node is added to the model first, so that it exists before any
                  // item is assigned to it.
                  model.AddNode(newParent);
                  // With no common ancestor, the new group keeps no parent and stays at top level.
                  if (commonParents.Count > 0)
                     setGroup(model, newParent, Diagram.Items.GetById(commonParents[0]));

                  // Reparenting the selected items can leave their former groups with one child or
                  // none. The cleanup below deals with those groups.
                  foreach (ObjectModel.DiagramItem item in items)
                     setGroup(model, item, newParent);

                  // delete any empty and single-item groups (bottom-up)
                  var depths = new System.Collections.Generic.List<KeyValuePair<ObjectModel.DiagramItem, int>>();
                  // Pairs each remembered group with its nesting depth, the number of
                  // ParentGroupId hops to the top level.
                  foreach (ObjectModel.DiagramItem group in seenGroups)
                  {
                     getItemDepth(group);
                     depths.Add(new KeyValuePair<ObjectModel.DiagramItem, int>(group, getItemDepth(group)));
                  }

                  depths.Sort(delegate(KeyValuePair<ObjectModel.DiagramItem, int> x, KeyValuePair<ObjectModel.DiagramItem, int> y)
                  {
                     // Negating the comparison sorts deepest first. An inner group is therefore
                     // removed before its outer group is examined, so the outer group's SubitemIds
                     // count already reflects that removal.
                     return -x.Value.CompareTo(y.Value);
                  });

                  foreach (KeyValuePair<ObjectModel.DiagramItem, int> kvp in depths)
                  {
                     ObjectModel.DiagramItem item = kvp.Key;
                     // A group with one child or none no longer groups anything and is removed.
                     // Groups with two or more children are left as they are.
                     if (item is ObjectModel.DiagramGroup && item.SubitemIds.Count <= 1)
                     {
                        if (item.SubitemIds.Count == 1)
                        {
                           // The lone child is lifted to the group's own parent, or to top level
                           // (null) when the group has no parent, so it is not lost when the group
                           // node goes away.
                           ObjectModel.DiagramItem parent = (item.ParentGroupId != 0) ? Diagram.Items.GetById(item.ParentGroupId) : null;
                           setGroup(model, Diagram.Items.GetById(item.SubitemIds[0]), parent);
                        }

                        model.RemoveNode(item);
                     }
                  }

                  // display and select the new group in the diagram

                  Part newPart = mDiagramControl.PartManager.AddNodeForData(newParent, mDiagramControl.Model);
                  // When no part is created for the new group, the selection is left unchanged.
                  // The model change is still committed.
                  if (newPart != null)
                  {
                     mDiagramControl.SelectedParts.Clear();
                     mDiagramControl.SelectedPart = newPart;
                  }

                  transaction.Commit();
                  return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Counts parent hops up to the top level. Example: an item in group 7, where group 7 sits in
      /// top-level group 2, gives a depth of 2. The walk relies on every ParentGroupId resolving
      /// through Diagram.Items.
      /// </summary>
      private int getItemDepth(ObjectModel.DiagramItem item)
      {
         int result = 0;
         while (item.ParentGroupId != 0)
         {
            item = Diagram.Items.GetById(item.ParentGroupId);
            result++;
         }

         return result;
      }

      /// <summary>
      /// The single place where items are reparented. A null group moves the item to top level.
      /// </summary>
      private void setGroup(ISubGraphModel model, ObjectModel.DiagramItem item, ObjectModel.DiagramItem group)
      {
         model.SetGroupNode(item, group);
      }

      /// <summary>
      /// Ungrouping is offered when at least one selected part is a DiagramGroup. Other selected
      /// parts do not block it.
      /// </summary>
      private bool canUngroup(ICommand command, object parameter)
      {
         if (Enabled)
         {
            foreach (Part part in mDiagramControl.SelectedParts)
            {
               if (part.Data is ObjectModel.DiagramGroup)
                  return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Dissolves each selected group. Its children move to the group's own parent, or to top
      /// level, and the group node is removed. The children then become the new selection.
      /// </summary>
      private bool executeUngroup(ICommand command, object parameter)
      {
         if (Enabled)
         {
            System.Collections.Generic.List<ObjectModel.DiagramGroup> items = new System.Collections.Generic.List<ObjectModel.DiagramGroup>(mDiagramControl.SelectedParts.Count);
            foreach (Part part in mDiagramControl.SelectedParts)
            {
               ObjectModel.DiagramGroup group = part.Data as ObjectModel.DiagramGroup;
               if (group != null)
                  items.Add(group);
            }

            if (items.Count > 0)
            {
               System.Collections.Generic.List<ObjectModel.DiagramItem> allSubitems = new System.Collections.Generic.List<ObjectModel.DiagramItem>();

               using (var transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
               {
                  ISubGraphModel model = (ISubGraphModel) mDiagramControl.Model;
                  foreach (ObjectModel.DiagramGroup item in items)
                  {
                     ObjectModel.DiagramItem parent = (item.ParentGroupId != 0) ? Diagram.Items.GetById(item.ParentGroupId) : null;
                     // Walks SubitemIds from the last index to the first, reading each id before
                     // reparenting that child.
                     for (int i = item.SubitemIds.Count - 1; i >= 0; i--)
                     {
                        ObjectModel.DiagramItem subitem = Diagram.Items.GetById(item.SubitemIds[i]);
                        setGroup(model, subitem, parent);
                        allSubitems.Add(subitem);
                     }

                     // The group node is removed only after all of its children have been moved
                     // out of it.
                     model.RemoveNode(item);
                  }

                  transaction.Commit();
               }

               // The selection is rebuilt after the transaction has been committed. Children that
               // have no part in the diagram are skipped.
               mDiagramControl.SelectedParts.Clear();
               foreach (ObjectModel.DiagramItem item in allSubitems)
               {
                  Part part = mDiagramControl.PartManager.FindNodeForData(item, mDiagramControl.Model);
                  if (part != null)
                     mDiagramControl.SelectedParts.Add(part);
               }

               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Every non-group item counts toward the selection. uniformValue keeps the alignment only
      /// while all such items agree, so a mixed selection leaves every alignment button unchecked.
      /// </summary>
      private bool canAlignContent(ICommand command, object parameter)
      {
         if (Enabled)
         {
            // determine the uniform value of the command for all selected parts
            System.Nullable<System.Drawing.ContentAlignment> uniformValue = null;
            System.Drawing.ContentAlignment supportedModes = 0;
            bool hasSelection = false;
            foreach (Part part in mDiagramControl.SelectedParts)
            {
               ObjectModel.DiagramItem item = part.Data as ObjectModel.DiagramItem;
               if (item != null && !(item is ObjectModel.DiagramGroup))
               {
                  if (!hasSelection)
                  {
                     hasSelection = true;
                     // The supported modes are taken from the first eligible item only. Later
                     // items contribute only their current alignment.
                     supportedModes |= item.SupportedContentAlignments;
                     uniformValue = item.ContentAlignment;
                  }
                  else if (item.ContentAlignment != uniformValue.Value)
                  {
                     uniformValue = null;
                     break;
                  }
               }
            }

            // A selection made up only of groups, or no selection at all, disables the alignment
            // commands.
            if (hasSelection)
            {
               var commandParameter = parameter as ICheckableCommandParameter;
               if (commandParameter != null && commandParameter.Tag is System.Drawing.ContentAlignment)
               {
                  System.Drawing.ContentAlignment tag = (System.Drawing.ContentAlignment) commandParameter.Tag;
                  commandParameter.IsChecked = uniformValue.HasValue && uniformValue.Value == tag;
                  commandParameter.Handled = true;
                  // A specific alignment button is enabled when its flag overlaps the first item's
                  // supported alignments.
                  return ((tag & supportedModes) != 0);
               }
               else
               {
                  // when Parts are selected, this command is available at run-time (see executeAlignContent)
                  return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Applies the tagged alignment to each selected non-group item that supports it and differs
      /// from it. Items that cannot take the alignment keep their own.
      /// </summary>
      private bool executeAlignContent(ICommand command, object parameter)
      {
         if (Enabled)
         {
            ICheckableCommandParameter commandParameter = parameter as ICheckableCommandParameter;
            if (commandParameter != null && commandParameter.Tag is System.Drawing.ContentAlignment)
            {
               System.Drawing.ContentAlignment alignment = (System.Drawing.ContentAlignment) commandParameter.Tag;
               using (ModelTransaction tranaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
               {
                  bool isDirty = false;
                  foreach (Part part in mDiagramControl.SelectedParts)
                  {
                     ObjectModel.DiagramItem item = part.Data as ObjectModel.DiagramItem;
                     if (item != null && !(item is ObjectModel.DiagramGroup) && item.ContentAlignment != alignment
                         && (item.SupportedContentAlignments & alignment) != 0)
                     {
                        item.ContentAlignment = alignment;
                        isDirty = true;
                     }
                  }

                  // When nothing changed, the transaction is disposed without a commit, so no
                  // empty undo step is recorded.
                  if (isDirty)
                     tranaction.Commit();

                  // The clicked button is marked checked even when no item changed.
                  commandParameter.IsChecked = true;
                  commandParameter.Handled = true;
               }
            }

            // Returns true while enabled, even when the parameter carries no alignment tag and
            // nothing is done.
            return true;
         }

         return false;
      }

      private bool canSetFontFamily(ICommand command, object parameter)
      {
         string fontFamily;
         // The item getter is passed for shapes and the line getter for connectors. When the
         // helper succeeds, the family it reports is looked up in the font list and shown in the
         // ribbon gallery.
         if (Enabled && getValueFromSelectedParts(getFontFamily, getFontFamily, false, out fontFamily))
         {
            var commandParameter = parameter as TypefaceValueCommandParameter;
            if (commandParameter != null)
            {
               commandParameter.UpdatedValue = FontItemsCollection.Instance.Find(fontFamily);
               commandParameter.Handled = true;
            }

            return true;
         }

         return false;
      }

      /// <summary>
      /// Returns null for items without FontFamily support. For such items, null means they have no
      /// font family to report.
      /// </summary>
      private string getFontFamily(ObjectModel.DiagramItem item)
      {
         return ((item.TextSupport & ObjectModel.TextSupportModes.FontFamily) == ObjectModel.TextSupportModes.FontFamily)
            ? item.FontFamily : null;
      }

      /// <summary>
      /// Connectors have no TextSupport flags, so their font family is always reported.
      /// </summary>
      private string getFontFamily(ObjectModel.DiagramLine line)
      {
         return line.FontFamily;
      }

      private bool executeSetFontFamily(ICommand command, object parameter)
      {
         TypefaceValueCommandParameter commandParameter = parameter as TypefaceValueCommandParameter;
         // Runs only for an actual SetValue action that carries a typeface. Other actions fall
         // through and return false.
         if (Enabled && commandParameter != null && commandParameter.Action == ValueCommandParameterAction.SetValue && commandParameter.Value != null)
         {
            using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
            {
               bool hasChanges = setValueForSelectedParts(getFontFamily,
                  delegate(ObjectModel.DiagramItem item, string value)
                  {
                     // Items without FontFamily support are skipped, so a mixed selection changes
                     // only the shapes that accept a font family.
                     if ((item.TextSupport & ObjectModel.TextSupportModes.FontFamily) == ObjectModel.TextSupportModes.FontFamily)
                        item.FontFamily = value;
                  },
                  getFontFamily,
                  delegate(ObjectModel.DiagramLine line, string value) { line.FontFamily = value; },
                  false, commandParameter.Value.DisplayName);

               commandParameter.Handled = true;
               if (hasChanges)
               {
                  // The font is added to the recent-fonts list only when at least one part really
                  // changed.
                  FontItemsCollection.Instance.AddRecentFont(commandParameter.Value);

                  transaction.Commit();
               }
            }

            return true;
         }

         return false;
      }

      private bool canSetFontSize(ICommand command, object parameter)
      {
         System.Nullable<double> fontSize;
         // When no single size applies, the ribbon receives NaN, so the size box is shown empty.
         if (Enabled && getValueFromSelectedParts(getFontSize, getFontSize, false, out fontSize))
         {
            DoubleValueCommandParameter commandParameter = parameter as DoubleValueCommandParameter;
            if (commandParameter != null)
            {
               // A null size is mapped to NaN here. executeSetFontSize rejects NaN, so an empty
               // box never writes a size.
               if (fontSize.HasValue)
                  commandParameter.UpdatedValue = fontSize.Value;
               else
                  commandParameter.UpdatedValue = double.NaN;

               commandParameter.Handled = true;
            }

            return true;
         }

         return false;
      }

      /// <summary>
      /// Items without FontSize support report null. Connectors always report their size.
      /// </summary>
      private System.Nullable<double> getFontSize(ObjectModel.DiagramItem item)
      {
         return ((item.TextSupport & ObjectModel.TextSupportModes.FontSize) == ObjectModel.TextSupportModes.FontSize)
            ? new System.Nullable<double>(item.FontSize) : null;
      }

      private System.Nullable<double> getFontSize(ObjectModel.DiagramLine line)
      {
         return new System.Nullable<double>(line.FontSize);
      }

      private bool executeSetFontSize(ICommand command, object parameter)
      {
         DoubleValueCommandParameter commandParameter = parameter as DoubleValueCommandParameter;
         if (Enabled && commandParameter != null && commandParameter.Action == ValueCommandParameterAction.SetValue && !double.IsNaN(commandParameter.Value))
         {
            using (ModelTransaction transaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
            {
               bool hasChanges = setValueForSelectedParts(getFontSize,
                  delegate(ObjectModel.DiagramItem item, System.Nullable<double> value)
                  {
                     // The helper's value is always non-null here, because it is built from a
                     // non-NaN double. Items without FontSize support are left unchanged.
                     if ((item.TextSupport & ObjectModel.TextSupportModes.FontSize) == ObjectModel.TextSupportModes.FontSize)
                        item.FontSize = value.Value;
                  },
                  getFontSize,
                  delegate(ObjectModel.DiagramLine line, System.Nullable<double> value) { line.FontSize = value.Value; },
                  false, new System.Nullable<double>(commandParameter.Value));

               commandParameter.Handled = true;
               if (hasChanges)
                  transaction.Commit();
            }

            return true;
         }

         return false;
      }

      private bool canToggleBold(ICommand command, object parameter)
      {
         System.Nullable<bool> isBold;
         // A null isBold, which stands for mixed or unsupported states, leaves the button in its
         // indeterminate state.
         if (Enabled && getValueFromSelectedParts(getIsBold, getIsBold, false, out isBold))
         {
            var commandParameter = parameter as ICheckableCommandParameter;
            if (commandParameter != null)
            {
               commandParameter.IsChecked = isBold;
               commandParameter.Handled = true;
            }

            return true;
         }

         return false;
      }

      /// <summary>
      /// Null means the item has no FontStyle support. Otherwise the result tells whether the Bold
      /// flag is set.
      /// </summary>
      private System.Nullable<bool> getIsBold(ObjectModel.DiagramItem item)
      {
         return ((item.TextSupport & ObjectModel.TextSupportModes.FontStyle) == ObjectModel.TextSupportModes.FontStyle)
            ? new System.Nullable<bool>((item.FontStyles & ObjectModel.FontStyles.Bold) == ObjectModel.FontStyles.Bold)
            : (System.Nullable<bool>) null;
      }

      private System.Nullable<bool> getIsBold(ObjectModel.DiagramLine line)
      {
         return new System.Nullable<bool>((line.FontStyles & ObjectModel.FontStyles.Bold) == ObjectModel.FontStyles.Bold);
      }

      private bool executeToggleBold(ICommand command, object parameter)
      {
         if (Enabled)
         {
            var commandParameter = parameter as ICheckableCommandParameter;
            if (commandParameter != null)
            {
               // The new state is the inverse of the button's current state, and an indeterminate
               // state counts as unchecked. Example: with a mixed selection, IsChecked is null, so
               // bold is turned on for all parts.
               bool isBold = !(commandParameter.IsChecked ?? false);
               using (ModelTransaction tranaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
               {
                  if (setValueForSelectedParts(getIsBold,
                     delegate(ObjectModel.DiagramItem item, System.Nullable<bool> value)
                     {
                        if ((item.TextSupport & ObjectModel.TextSupportModes.FontStyle) == ObjectModel.TextSupportModes.FontStyle)
                        {
                           // Only the Bold bit is set or cleared; any other FontStyles bits are
                           // kept. The same pattern applies to connectors below.
                           if (value ?? false)
                              item.FontStyles |= ObjectModel.FontStyles.Bold;
                           else
                              item.FontStyles &= ~ObjectModel.FontStyles.Bold;
                        }
                     },
                     getIsBold,
                     delegate(ObjectModel.DiagramLine line, System.Nullable<bool> value)
                     {
                        if (value ?? false)
                           line.FontStyles |= ObjectModel.FontStyles.Bold;
                        else
                           line.FontStyles &= ~ObjectModel.FontStyles.Bold;
                     },
                     false, new System.Nullable<bool>(isBold)))
                  {
                     tranaction.Commit();
                  }

                  // The button shows the requested state even when no part changed and the
                  // transaction was not committed.
                  commandParameter.IsChecked = isBold;
                  commandParameter.Handled = true;
               }
            }

            return true;
         }

         return false;
      }

      private bool canToggleItalic(ICommand command, object parameter)
      {
         System.Nullable<bool> isItalic;
         // Works like canToggleBold, but reads the Italic flag.
         if (Enabled && getValueFromSelectedParts(getIsItalic, getIsItalic, false, out isItalic))
         {
            var commandParameter = parameter as ICheckableCommandParameter;
            if (commandParameter != null)
            {
               commandParameter.IsChecked = isItalic;
               commandParameter.Handled = true;
            }

            return true;
         }

         return false;
      }

      /// <summary>
      /// Null for items without FontStyle support. Otherwise the result tells whether the Italic
      /// flag is set.
      /// </summary>
      private System.Nullable<bool> getIsItalic(ObjectModel.DiagramItem item)
      {
         return ((item.TextSupport & ObjectModel.TextSupportModes.FontStyle) == ObjectModel.TextSupportModes.FontStyle)
            ? new System.Nullable<bool>((item.FontStyles & ObjectModel.FontStyles.Italic) == ObjectModel.FontStyles.Italic)
            : (System.Nullable<bool>) null;
      }

      private System.Nullable<bool> getIsItalic(ObjectModel.DiagramLine line)
      {
         return new System.Nullable<bool>((line.FontStyles & ObjectModel.FontStyles.Italic) == ObjectModel.FontStyles.Italic);
      }

      private bool executeToggleItalic(ICommand command, object parameter)
      {
         if (Enabled)
         {
            var commandParameter = parameter as ICheckableCommandParameter;
            if (commandParameter != null)
            {
               // An indeterminate state counts as unchecked, so a mixed selection becomes italic
               // everywhere.
               bool isItalic = !(commandParameter.IsChecked ?? false);
               using (ModelTransaction tranaction = mDiagramControl.CreateTransaction(CommandUtility.GetCommandText(command)))
               {
                  if (setValueForSelectedParts(getIsItalic,
                     delegate(ObjectModel.DiagramItem item, System.Nullable<bool> value)
                     {
                        if ((item.TextSupport & ObjectModel.TextSupportModes.FontStyle) == ObjectModel.TextSupportModes.FontStyle)
                        {
                           // Only the Italic bit is changed; any other FontStyles bits are kept.
                           if (value ?? false)
                              item.FontStyles |= ObjectModel.FontStyles.Italic;
                           else
                              item.FontStyles &= ~ObjectModel.FontStyles.Italic;
                        }
                     },
                     getIsItalic,
                     delegate(ObjectModel.DiagramLine line, System.Nullable<bool> value)
                     {
                        if (value ?? false)
                           line.FontStyles |= ObjectModel.FontStyles.Italic;
                        else
                           line.FontStyles &= ~ObjectModel.FontStyles.Italic;
                     },
                     false, new System.Nullable<bool>(isItalic)))
                  {
                     tranaction.Commit();
                  }

                  // The button shows the requested state, whether or not anything was committed.
                  commandParameter.IsChecked = isItalic;
                  commandParameter.Handled = true;
               }
            }

            return true;
         }

         return false;
      }

      private bool canToggleUnderline(ICommand command, object parameter)
      {
         System.Nullable<bool> isUnderline;
         // Works like canToggleBold, but reads the Underline flag. No execute handler for
         // underline appears in this part of the class.
         if (Enabled && getValueFromSelectedParts(getIsUnderline, getIsUnderline, false, out isUnderline))
         {
            var commandParameter = parameter as ICheckableCommandParameter;
            if (commandParameter != null)
            {
               commandParameter.IsChecked = isUnderline;
               commandParameter.Handled = true;
            }

            return true;
         }

         return false;
      }

      /// <summary>
      /// Null for items without FontStyle support. Otherwise the result tells whether the Underline
      /// flag is set.
      /// </summary>
      private System.Nullable<bool> getIsUnderline(ObjectModel.DiagramItem item)
      {
         return ((item.TextSupport & ObjectModel.TextSupportModes.FontStyle) == ObjectModel.TextSupportModes.FontStyle)
            ? new System.Nullable<bool>((item.FontStyles & ObjectModel.FontStyles.Underline) == ObjectModel.FontStyles.Underline)
            : (System.Nullable<bool>) null;
      }

      /// <summary>
      /// Connectors have no TextSupport flags, so their underline state is always reported.
      /// </summary>
      private System.Nullable<bool> getIsUnderline(ObjectModel.DiagramLine line)
      {
         return new System.Nullable<bool>((line.FontStyles & ObjectModel.FontStyles.Underline) == ObjectModel.FontStyles.Underline);
      }

      #endregion
   }
}
