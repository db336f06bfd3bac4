/*
 * Copies formatting from selected shapes and connectors onto others, dispatches ribbon controls to
 * their commands, and works out where a newly added shape should go. The format painter runs in
 * two steps. First, style property values shared by the selected sources are captured into two
 * tables keyed by property name, one for items and one for lines. Later, those values are replayed
 * onto the next selection inside a single transaction. Custom command controls are registered per
 * command: CanExecute is re-checked for them whenever WPF suggests a requery, and their executions
 * arrive as weak events. SetDiagram must run before any member that touches the diagram control,
 * since that control is null until then.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using ActiproSoftware.Windows.Controls.Ribbon.UI;
using ActiproSoftware.Windows.Extensions;
using ICSharpCode.SharpZipLib.Zip;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.Properties;
using Northwoods.GoXam;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Model;
using Northwoods.GoXam.Tool;
using ResourcesCore = Ralbevio.LannoRex.Sketch.Properties.Resources;

using IOPath = System.IO.Path;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal partial class DiagramUI : NotifyPropertyChanged, IInterfaceScope, IWeakEventListener
    {
        private static HashSet<char> mInvalidFileNameCharacters;
        private DiagramSpecialContexts mSpecialContexts;
        private Window mDialogOwner;
        /// <summary>
        /// Null until SetDiagram is called, so Diagram, format painting and GetNewItemPosition all
        /// depend on that call having happened first.
        /// </summary>
        private DiagramControl mDiagramControl;
        private CommandTable mCommandTable;
        private ApplicationContext mContext;
        /// <summary>
        /// Kept in a field because CommandManager.RequerySuggested holds its handlers only weakly,
        /// so a handler with no other strong reference could be collected and stop firing.
        /// </summary>
        private EventHandler mRequerySuggestedHandler;
        
        /// <summary>
        /// Maps each handled command to the custom controls bound to it. A command's entry is
        /// removed as soon as its list becomes empty.
        /// </summary>
        private Dictionary<ICommand, List<CustomCommandControlInfo>> mCustomControlInfos;
        /// <summary>
        /// True between startFormatPainter and StopFormatPainter. The two painter tables below are
        /// non-null only while it is true.
        /// </summary>
        private bool mIsFormatPainting;
        /// <summary>
        /// Property name to captured change for DiagramItem sources. The captured change's OldValue
        /// and NewValue both hold the shared source value.
        /// </summary>
        private Dictionary<string, ModelChangedEventArgs> mItemFormatPainterTable;
        private Dictionary<string, ModelChangedEventArgs> mLineFormatPainterTable;
        /// <summary>
        /// Bound to the diagram in SetDiagram and used here only for its SnapPoint grid snapping.
        /// </summary>
        private PaletteSnapDraggingTool mPaletteSnapDraggingTool;
        private List<PaperSizeItem> mKnownPaperSizes;
        /// <summary>
        /// When true, the painter stays active after each application instead of stopping. It is
        /// cleared by StopFormatPainter(true).
        /// </summary>
        private bool mToggleLockFormatPainter;

        /// <summary>
        /// The <see cref="DefaultDpi"/> field represents the system-defined default DPI.
        /// </summary>
        /// <remarks>
        /// The <see cref="DefaultDpi"/> field represents the system-defined default DPI.
        /// </remarks>
        internal const double DefaultDpi = 96;
        
        /// <summary>
        /// The <see cref="DiagramImageMargin"/> field represents the margin to use around a diagram in rasterized images.
        /// </summary>
        /// <remarks>
        /// The <see cref="DiagramImageMargin"/> field represents the margin to use around a diagram in rasterized images.
        /// </remarks>
        internal const double DiagramImageMargin = 20;

        private const string DiagramFragmentClipboardDataType = "Ralbevio.LannoRex.Sketch.DiagramFragment";

        /// <summary>
        /// Subscribes to requery notifications right away, but no diagram is attached yet;
        /// SetDiagram supplies it.
        /// </summary>
        public DiagramUI(ApplicationContext context, Window dialogOwner)
        {
            mContext = context;
            mDialogOwner = dialogOwner;
            mCommandTable = new CommandTable();
            mCustomControlInfos = new Dictionary<ICommand, List<CustomCommandControlInfo>>();
            mRequerySuggestedHandler = new EventHandler(CommandManager_RequerySuggested);
            CommandManager.RequerySuggested += mRequerySuggestedHandler;
            // Starts empty here; nothing in this class adds paper sizes to it.
            mKnownPaperSizes = new List<PaperSizeItem>();
        }

        /// <summary>
        /// Attaches the diagram control, listens for its model changes, builds the commands and
        /// creates the snapping tool bound to the same control.
        /// </summary>
        internal void SetDiagram(DiagramControl diagramControl)
        {
            mDiagramControl = diagramControl;
            mDiagramControl.Model.Changed += new EventHandler<ModelChangedEventArgs>(mDiagramControl_Model_Changed);

            initializeCommands();

            mPaletteSnapDraggingTool = new PaletteSnapDraggingTool();
            mPaletteSnapDraggingTool.Diagram = mDiagramControl;
        }

        public bool IsFormatPainting
        {
            get
            {
                return mIsFormatPainting;
            }
        }

        /// <summary>
        /// Reads through mDiagramControl, so this throws if SetDiagram has not been called.
        /// </summary>
        public DiagramInfo Diagram
        {
            get
            {
                return mDiagramControl.DiagramInfo;
            }
        }

        private bool Enabled
        {
            get
            {
                // Commands can act only once the attached control has diagram information.
                return Diagram != null;
            }
        }

        /// <summary>
        /// Gets the list of <see cref="PaperSizeItem"/> objects that are included in the <see cref="SketchConstants.BuiltInPaperSizes"/> and found in any diagrams that were opened in the user interface.
        /// </summary>
        /// <value>A list of <see cref="PaperSizeItem"/> objects.</value>
        /// <remarks>
        /// The <see cref="KnownPaperSizes"/> property gets the list of <see cref="PaperSizeItem"/> objects that are included in the <see cref="SketchConstants.BuiltInPaperSizes"/> and found in any diagrams that were opened in the user interface..
        /// </remarks>
        internal List<PaperSizeItem> KnownPaperSizes
        {
            get
            {
                return mKnownPaperSizes;
            }
        }

        internal void ToggleLockFormatPainter()
        {
            mToggleLockFormatPainter = !mToggleLockFormatPainter;
        }

        /// <summary>
        /// The <c>ApplyFormatPainting()</c> method applies the format painting to the selection in the diagram UI.
        /// </summary>
        /// <remarks>
        /// The <c>ApplyFormatPainting()</c> method applies the format painting to the selection in the diagram UI.
        /// </remarks>
        public void ApplyFormatPainting()
        {
            // All property changes for every target are grouped under one transaction, so they can
            // be undone together.
            using (ModelTransaction tran = mDiagramControl.CreateTransaction(ResourcesCore.Diagram_ApplyFormatPainting))
            {
                bool changesApplied = applyFormatPainting(mDiagramControl.SelectedParts, mDiagramControl, mItemFormatPainterTable, mLineFormatPainterTable);

                // The transaction is committed only when at least one property actually changed;
                // otherwise it is disposed uncommitted.
                if (changesApplied)
                {
                    tran.Commit();
                }
            }

            // Clearing the selection means the next selection made by the user becomes the next
            // target, not the target just painted.
            mDiagramControl.SelectedParts.Clear();

            // The painter stays active while it is locked or while either Ctrl key is held. It
            // stops without clearing the lock, since clearLock is false.
            if (!mToggleLockFormatPainter && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                StopFormatPainter(false);
            }
        }

        /// <summary>
        /// Returns true if any property was set on any target. For each target, the table is picked
        /// by the part's data type, and every public property named in that table gets the captured
        /// value replayed onto it. Example: a source FillColor of Red was captured as
        /// Old=Red/New=Red; a target gets new args Old=Red/New=Red, and Redo sets the target's
        /// FillColor to Red.
        /// </summary>
        private static bool applyFormatPainting(IEnumerable<Part> targetParts, DiagramControl targetControl, Dictionary<string, ModelChangedEventArgs> itemFormatTable, Dictionary<string, ModelChangedEventArgs> lineFormatTable)
        {
            bool changesApplied = false;

            foreach (Part part in targetParts)
            {
                object targetObject = part.Data;
                Dictionary<string, ModelChangedEventArgs> lookupTable;
                if (targetObject is DiagramItem)
                {
                    lookupTable = itemFormatTable;
                }
                else if (targetObject is DiagramLine)
                {
                    lookupTable = lineFormatTable;
                }
                else
                {
                    // Parts whose data is neither an item nor a line are skipped.
                    lookupTable = null;
                }
                
                if (lookupTable != null)
                {
                    Type objectType = targetObject.GetType();
                    foreach (PropertyInfo propInfo in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        ModelChangedEventArgs sourceArgs;
                        if (lookupTable.TryGetValue(propInfo.Name, out sourceArgs))
                        {
                            // The args name the target object but carry the source's old and new
                            // values, so Redo writes the source value onto the target.
                            ModelChangedEventArgs targetArgs = new ModelChangedEventArgs(propInfo.Name, targetObject, sourceArgs.OldValue, sourceArgs.NewValue);
                            targetArgs.OldParam = sourceArgs.OldParam;
                            targetArgs.NewParam = sourceArgs.NewParam;
                            // Binding the args to the target control's model lets Redo act on that
                            // model, inside the transaction opened by the caller.
                            targetArgs.Model = targetControl.Model;
                            // Properties whose change cannot be redone are skipped, and they do
                            // not count toward the result.
                            if (targetArgs.CanRedo())
                            {
                                targetArgs.Redo();
                                changesApplied = true;
                            }
                        }
                    }
                }
            }

            return changesApplied;
        }

        /// <summary>
        /// Keeps only parts whose data is a ModelObject, then delegates to the overload that does
        /// the work.
        /// </summary>
        private static void prepareFormatPaintingTables(IEnumerable<Part> sourceParts, DiagramControl targetControl, out Dictionary<string, ModelChangedEventArgs> itemFormatTable, out Dictionary<string, ModelChangedEventArgs> lineFormatTable)
        {
            List<ModelObject> objects = new List<ModelObject>();
            foreach (Part part in sourceParts)
            {
                ModelObject obj = part.Data as ModelObject;
                if (obj != null)
                {
                    objects.Add(obj);
                }
            }

            prepareFormatPaintingTables(objects, targetControl, out itemFormatTable, out lineFormatTable);
        }

        /// <summary>
        /// A property is captured only when StyleHelper.CopiedStylePropertyTable lists its name
        /// with the object's exact runtime type, and only when every source of the same kind (item
        /// or line) holds an equal value for it. Example: two rectangles with red fill and stroke
        /// widths 2 and 3 keep the fill but drop the stroke width. With no sources, both tables
        /// come back empty and painting changes nothing.
        /// </summary>
        private static void prepareFormatPaintingTables(IEnumerable<ModelObject> sourceParts, DiagramControl targetControl, out Dictionary<string, ModelChangedEventArgs> itemFormatTable, out Dictionary<string, ModelChangedEventArgs> lineFormatTable)
        {
            itemFormatTable = new Dictionary<string, ModelChangedEventArgs>();
            lineFormatTable = new Dictionary<string, ModelChangedEventArgs>();
            HashSet<string> uncopiedItemPropertyNames = new HashSet<string>();
            HashSet<string> uncopiedLinePropertyNames = new HashSet<string>();
            foreach (object obj in sourceParts)
            {
                Type objectType = obj.GetType();
                foreach (PropertyInfo propInfo in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    HashSet<Type> objectTypes;
                    if (StyleHelper.CopiedStylePropertyTable.TryGetValue(propInfo.Name, out objectTypes))
                    {
                        objectType = obj.GetType();
                        // This is an exact type match. A subclass is matched only if it is listed
                        // itself.
                        if (objectTypes.Contains(objectType))
                        {
                            Dictionary<string, ModelChangedEventArgs> lookupTable;
                            HashSet<string> uncopiedPropertyNames;
                            if (obj is DiagramItem)
                            {
                                lookupTable = itemFormatTable;
                                uncopiedPropertyNames = uncopiedItemPropertyNames;
                            }
                            else if (obj is DiagramLine)
                            {
                                lookupTable = lineFormatTable;
                                uncopiedPropertyNames = uncopiedLinePropertyNames;
                            }
                            else
                            {
                                // Sources that are neither items nor lines contribute nothing.
                                lookupTable = null;
                                uncopiedPropertyNames = null;
                            }

                            if (lookupTable != null)
                            {
                                object valueToCompare = propInfo.GetValue(obj, null);
                                ModelChangedEventArgs existingArgs;
                                // A value for this name was already captured from an earlier
                                // source, so the current value is compared against it instead of
                                // being stored.
                                if (lookupTable.TryGetValue(propInfo.Name, out existingArgs))
                                {
                                    // The comparer is EqualityComparer<T>.Default for the
                                    // property's declared type, obtained by reflection. It
                                    // compares the first captured value with the current one.
                                    Type defaultComparerType = typeof(EqualityComparer<>).MakeGenericType(propInfo.PropertyType);
                                    if (defaultComparerType != null)
                                    {
                                        PropertyInfo defaultPropInfo = defaultComparerType.GetProperty("Default", BindingFlags.Public | BindingFlags.Static);
                                        if (defaultPropInfo != null)
                                        {
                                            object defaultComparer = defaultPropInfo.GetValue(null, null);
                                            if (defaultComparer != null)
                                            {
                                                MethodInfo equalsMethodInfo = defaultComparer.GetType().GetMethod("Equals", new Type[] { propInfo.PropertyType, propInfo.PropertyType }, null);
                                                if (equalsMethodInfo != null)
                                                {
                                                    if (!(bool)equalsMethodInfo.Invoke(defaultComparer, new object[] { existingArgs.NewValue, valueToCompare }))
                                                    {
                                                        // The values differ between source objects, so the property is not copied.
                                                        uncopiedPropertyNames.Add(propInfo.Name);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    lookupTable = null;
                                }
                                else
                                {
                                    // The first value seen is stored as both old and new. Later
                                    // sources only compare against it and never replace it.
                                    ModelChangedEventArgs changeArgs = new ModelChangedEventArgs(propInfo.Name, obj, valueToCompare, valueToCompare);
                                    changeArgs.Model = targetControl.Model;
                                    lookupTable.Add(propInfo.Name, changeArgs);
                                }
                            }
                        }
                    }
                }
            }

            // Remove uncopied properties.
            foreach (string propertyName in uncopiedItemPropertyNames)
            {
                // Removal waits until all sources are scanned. That way a third source matching
                // the first value cannot bring back a property that an earlier source already
                // disqualified.
                itemFormatTable.Remove(propertyName);
            }
            foreach (string propertyName in uncopiedLinePropertyNames)
            {
                lineFormatTable.Remove(propertyName);
            }
        }

        /// <summary>
        /// The <c>startFormatPainter()</c> method starts format painting.
        /// </summary>
        /// <remarks>
        /// <para>The <c>startFormatPainter()</c> method starts format painting.</para>
        /// <para>If this method is called when already format painting, it has no effect.</para>
        /// </remarks>
        private void startFormatPainter()
        {
            // Returns early, so the tables captured when painting began are not replaced by the
            // current selection.
            if (mIsFormatPainting) return;

            // The current selection is the set of sources. Clearing it afterwards leaves the user
            // free to select targets.
            prepareFormatPaintingTables(mDiagramControl.SelectedParts, mDiagramControl, out mItemFormatPainterTable, out mLineFormatPainterTable);
            mDiagramControl.SelectedParts.Clear();

            mIsFormatPainting = true;
            // Lets bindings on IsFormatPainting, such as a toggled ribbon button, update.
            OnPropertyChanged("IsFormatPainting");
        }

        /// <summary>
        /// The <c>StopFormatPainter()</c> method disables format painting.
        /// </summary>
        /// <param name="clearLock"><c>True</c> to clear the lock-state of the format painter; <c>false</c> otherwise.</param>
        /// <remarks>
        /// <para>The <c>StopFormatPainter()</c> method disables format painting.</para>
        /// <para>If this method is called when not format painting, it has no effect.</para>
        /// </remarks>
        public void StopFormatPainter(bool clearLock)
        {
            // The lock is cleared before the early return, so it resets even when the painter is
            // not active.
            if (clearLock)
            {
                mToggleLockFormatPainter = false;
            }
            
            if (!mIsFormatPainting) return;

            mIsFormatPainting = false;
            // Dropping the tables means a later start always recaptures from a fresh selection.
            mItemFormatPainterTable = null;
            mLineFormatPainterTable = null;
            OnPropertyChanged("IsFormatPainting");
        }

        private void OnDialogShowing(Window window)
        {
        }

        private void OnDialogClosed(Window window)
        {
        }

        /// <summary>
        /// A control is registered only if it has a command, implements ICustomCommandControl, and
        /// that command is handled by the command table. Any other control is ignored without
        /// error. Adding the same control twice creates two entries.
        /// </summary>
        public void AddCustomCommandControl(FrameworkElement control)
        {
            ICommand command = RibbonControlService.GetCommand(control);
            ICustomCommandControl ccc = control as ICustomCommandControl;
            if (command != null && ccc != null && mCommandTable.HandledCommands.Contains(command))
            {
                List<CustomCommandControlInfo> infos;
                if (!mCustomControlInfos.TryGetValue(command, out infos))
                {
                    infos = new List<CustomCommandControlInfo>();
                    mCustomControlInfos.Add(command, infos);
                }
                infos.Add(new CustomCommandControlInfo(control, command));
                // Execution notifications from the control arrive in ReceiveWeakEvent.
                ExecutedEventManager.AddListener(ccc, this);
            }
        }

        /// <summary>
        /// Removes the listener, then removes only the most recently added entry for this control,
        /// scanning from the end and stopping at the first match.
        /// </summary>
        public void RemoveCustomCommandControl(FrameworkElement control)
        {
            ICommand command = RibbonControlService.GetCommand(control);
            ICustomCommandControl ccc = control as ICustomCommandControl;
            if (command != null && ccc != null && mCommandTable.HandledCommands.Contains(command))
            {
                ExecutedEventManager.RemoveListener(ccc, this);

                List<CustomCommandControlInfo> infos;
                if (mCustomControlInfos.TryGetValue(command, out infos))
                {
                    for (int i = infos.Count - 1; i >= 0; i--)
                    {
                        if (object.ReferenceEquals(infos[i].Control, control))
                        {
                            infos.RemoveAt(i);
                            break;
                        }
                    }

                    // Clean up memory
                    if (infos.Count == 0)
                    {
                        mCustomControlInfos.Remove(command);
                    }
                }
            }
        }

        /// <summary>
        ///  Occurs when the CommandManager detects conditions that might change the ability of a command to execute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CommandManager_RequerySuggested(object sender, EventArgs e)
        {
            foreach (List<CustomCommandControlInfo> infos in mCustomControlInfos.Values)
            {
                foreach (CustomCommandControlInfo info in infos)
                {
                    info.ProcessCanExecute(mCommandTable);
                }
            }
        }

        #region IWeakEventListener Members

        /// <summary>
        /// Handles only ExecutedEventManager events, reporting true for them even when no
        /// registered entry matches. Only entries whose control is the sender are executed.
        /// </summary>
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(ExecutedEventManager))
            {
                CustomCommandEventArgs args = e as CustomCommandEventArgs;
                List<CustomCommandControlInfo> infos;
                if (args != null && mCustomControlInfos.TryGetValue(args.Command, out infos))
                {
                    foreach (CustomCommandControlInfo info in infos)
                    {
                        if (object.ReferenceEquals(info.Control, sender))
                        {
                            info.ProcessExecute(mCommandTable);
                        }
                    }
                }
                return true;
            }
            return false;
        }
        #endregion
        
        /// <summary>
        /// A DiagramItem keeps its own size and may be placed inside a group. Any other object uses
        /// the palette item size and gets no parent group.
        /// </summary>
        internal Rect GetNewItemPosition(object newItem, out DiagramItem parentGroup)
        {
            Rect vBounds = mDiagramControl.Panel.ViewportBounds;
            parentGroup = null;
            double newItemHeight;
            double newItemWidth;

            DiagramItem diagramItem = newItem as DiagramItem;
            if (diagramItem != null)
            {
                parentGroup = getNewPartParentGroup();

                newItemWidth = diagramItem.Width;
                newItemHeight = diagramItem.Height;
            }
            else
            {
                newItemWidth = DiagramWindow.PaletteItemWidth;
                newItemHeight = DiagramWindow.PaletteItemHeight;
            }

            Point newOrigin;
            if (parentGroup != null)
            {
                // The origin is offset by 10% of the group's size from its location, or by 10% of
                // the visible viewport. Example: viewport at (0,0) of size 1000x500 gives (100,50)
                // before snapping.
                newOrigin = new Point(parentGroup.Location.X + (parentGroup.Width * 0.1), parentGroup.Location.Y + (parentGroup.Height * 0.1));
            }
            else
            {
                newOrigin = new Point(vBounds.X + vBounds.Width * 0.1, vBounds.Y + vBounds.Height * 0.1);
            }
            // Origin and end are snapped separately, so the resulting size is the snapped
            // difference and can differ from the item's own size.
            newOrigin = mPaletteSnapDraggingTool.SnapPoint(newOrigin);

            Point newEnd = new Point(newOrigin.X + newItemWidth, newOrigin.Y + newItemHeight);
            newEnd = mPaletteSnapDraggingTool.SnapPoint(newEnd);
            // If snapping puts the end on the origin, the width grows by the smaller of 25 and the
            // grid cell width. Example: origin 100, width 10 and end snapped back to 100 gives
            // width min(25, 50) = 25 with 50-wide cells, or 10 with 10-wide cells.
            if (newEnd.X == newOrigin.X)
            {
                newEnd.X = newEnd.X + Math.Min(25, this.mDiagramControl.GridSnapCellSize.Width); // Avoid width of zero
            }
            if (newEnd.Y == newOrigin.Y)
            {
                newEnd.Y = newEnd.Y + Math.Min(25, this.mDiagramControl.GridSnapCellSize.Height); // Avoid height of zero
            }
            newItemWidth = newEnd.X - newOrigin.X;
            newItemHeight = newEnd.Y - newOrigin.Y;

            Rect newItemRect = new Rect(newOrigin.X, newOrigin.Y, newItemWidth, newItemHeight);

            return newItemRect;
        }

        /// <summary>
        /// Returns null unless the selected part is a node. From the node's data it walks up
        /// through ParentGroupId until it reaches an item that is a group but not a DiagramGroup. A
        /// selected qualifying group returns itself.
        /// </summary>
        private DiagramItem getNewPartParentGroup()
        {
            DiagramItem parentGroup = null;
            
            Node currentSelectedPart = mDiagramControl.SelectedPart as Node;
            if (currentSelectedPart != null)
            {
                parentGroup = currentSelectedPart.Data as DiagramItem;
                while (parentGroup != null && (!parentGroup.IsGroup || parentGroup is DiagramGroup))
                {
                    // A ParentGroupId of 0 marks a top-level item, so the walk ends there with no
                    // group.
                    if (parentGroup.ParentGroupId == 0)
                    {
                        parentGroup = null;
                    }
                    else
                    {
                        // Continues with the parent found by id. If the lookup yields no item, the
                        // loop ends with null.
                        Diagram.Items.TryGetById(parentGroup.ParentGroupId, out parentGroup);
                    }
                }
            }
            return parentGroup;
        }
    }
}
