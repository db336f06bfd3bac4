/*
 * Hosts the mockup editing surface as a GoXam Diagram subclass. The constructor builds a
 * CustomModel with an undo manager, installs a custom part manager and custom tools, and binds
 * background and grid settings to paths under DiagramInfo. Setting DiagramInfo reloads the model's
 * node and link sources inside one transaction and then clears undo history. The nested
 * CustomModel maps DiagramItem and DiagramLine data to GoXam through key paths, records the last
 * value set for each styled property, replays those values onto new parts, and raises ItemMoved so
 * the control can keep a lazily updated extent rectangle. The nested tools give GoXam's
 * transaction names localized undo names (TranslateToolTransaction), drive shared snaplines or
 * grid snapping, highlight linking ports and keep saved line routes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Northwoods.GoXam;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Model;
using Northwoods.GoXam.Tool;
using Ralbevio.LannoRex.Sketch;
using Ralbevio.LannoRex.Sketch.UI.Converters;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// This is the main diagram control that shows the diagram.
    /// </summary>
    public partial class DiagramControl : Northwoods.GoXam.Diagram, IWeakEventListener
    {
        #region Snapline Constants

        internal const double SnaplineMinDistance = 5;
        internal const double SnaplineVisibleMinDistance = 7.5;
        internal const double MaximumSize = 1000000;
        /// <summary>
        /// Defaults for OuterSnaplineMargin and InnerSnaplineMargin when a template does not set
        /// them. Thickness takes left, top, right and bottom in that order, so the outer default is
        /// 6 on each side horizontally and 4 on each side vertically, and the inner default is 8
        /// all round.
        /// </summary>
        public static readonly Thickness StandardOuterMargin = new Thickness(6, 4, 6, 4);
        public static readonly Thickness StandardInnerMargin = new Thickness(8);

        #endregion

        #region Attached Properties

        /// <summary>
        /// Attached property holding the name of a text element inside an item template. It is a
        /// plain string with no change callback, so setting it has no side effect; it only matters
        /// when something queries it through GetEditingTextBlockName.
        /// </summary>
        public static DependencyProperty EditingTextBlockNameProperty = DependencyProperty.RegisterAttached(
            "EditingTextBlockName",
            typeof(string),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public static DependencyProperty EditingTextBoxMarginProperty = DependencyProperty.RegisterAttached(
            "EditingTextBoxMargin",
            typeof(Thickness),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata(new Thickness(0)));

        /// <summary>
        /// When true on the edited text element, CustomTextEditingTool.DoActivate centres the
        /// editor adornment on the whole node and leaves its size alone, instead of centring and
        /// sizing it to the text block's parent. Defaults to false, so untagged text gets the
        /// text-block behaviour.
        /// </summary>
        public static DependencyProperty TreatAsControlTextProperty = DependencyProperty.RegisterAttached(
            "TreatAsControlText",
            typeof(bool),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Name of a descendant element that CustomTextEditingTool looks up in the node and hides
        /// while its text is being edited, then restores on deactivation. Null or empty means
        /// nothing extra is hidden.
        /// </summary>
        public static DependencyProperty HiddenControlNameProperty = DependencyProperty.RegisterAttached(
            "HiddenControlName",
            typeof(string),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Attached image source stored per element; it has no change callback, so it is only read,
        /// never reacted to.
        /// </summary>
        public static DependencyProperty PreviewImageProperty = DependencyProperty.RegisterAttached(
            "PreviewImage",
            typeof(ImageSource),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Read by getSnaplineElement: when set, the named descendant of the node's visual element
        /// is used for snapline geometry; when unset or not found, the whole visual element is
        /// used.
        /// </summary>
        public static DependencyProperty SnaplineElementNameProperty = DependencyProperty.RegisterAttached(
            "SnaplineElementName",
            typeof(string),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Opt-in flag read by the resizing and dragging tools: only nodes whose visual element has
        /// this set to true and whose data is a DiagramItem take part in snapping. The default
        /// false leaves a node out.
        /// </summary>
        public static DependencyProperty SupportsSnaplinesProperty = DependencyProperty.RegisterAttached(
            "SupportsSnaplines",
            typeof(bool),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Per-template switches for margin snaplines; both default to false, and the margin
        /// amounts come from the two Thickness properties that follow.
        /// </summary>
        public static DependencyProperty ShowOuterMarginSnaplinesProperty = DependencyProperty.RegisterAttached(
            "ShowOuterMarginSnaplines",
            typeof(bool),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata(false));

        public static DependencyProperty ShowInnerMarginSnaplinesProperty = DependencyProperty.RegisterAttached(
            "ShowInnerMarginSnaplines",
            typeof(bool),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata(false));

        public static DependencyProperty OuterSnaplineMarginProperty = DependencyProperty.RegisterAttached(
            "OuterSnaplineMargin",
            typeof(Thickness),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata(StandardOuterMargin));

        /// <summary>
        /// Default inner margin comes from StandardInnerMargin, 8 on every side.
        /// </summary>
        public static DependencyProperty InnerSnaplineMarginProperty = DependencyProperty.RegisterAttached(
            "InnerSnaplineMargin",
            typeof(Thickness),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata(StandardInnerMargin));

        /// <summary>
        /// Private field whose registered name, ExtraSnaplinesInternal, differs from the
        /// property-field name. It is reachable only through GetExtraSnaplines and
        /// SetExtraSnaplines, and the getter creates the list lazily.
        /// </summary>
        private static DependencyProperty ExtraSnaplinesProperty = DependencyProperty.RegisterAttached(
            "ExtraSnaplinesInternal",
            typeof(ExtraSnaplineList),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Changing DiagramInfo runs OnDiagramInfoChanged, which reloads the model. The constructor
        /// also binds Background, GridSnapEnabled and GridSnapCellSize to sub-paths of this
        /// property, so those follow whichever DiagramInfo is current.
        /// </summary>
        public static readonly DependencyProperty DiagramInfoProperty = DependencyProperty.Register(
            "DiagramInfo",
            typeof(DiagramInfo),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata(((DiagramInfo)(null)), OnDiagramInfoChanged));

        /// <summary>
        /// Any change re-coerces the inherited Cursor property through CoerceCursor, so a non-null
        /// override masks whatever Cursor value the control would otherwise have, and setting it
        /// back to null lets the normal value show again.
        /// </summary>
        public static readonly DependencyProperty OverrideCursorProperty = DependencyProperty.Register(
            "OverrideCursor",
            typeof(Cursor),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata((Cursor)null, OnOverrideCursorChanged));

        /// <summary>
        /// Plain flag with no callback; it only carries state for whoever binds to it during
        /// printing.
        /// </summary>
        public static readonly DependencyProperty IsExportingProperty = DependencyProperty.Register(
            "IsExporting",
            typeof(bool),
            typeof(DiagramControl),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to true; stored here with no change callback, so it only takes effect where it
        /// is read.
        /// </summary>
        public static readonly DependencyProperty EnableScrollingProperty =
            DependencyProperty.Register("EnableScrolling", typeof(bool), typeof(DiagramControl),
            new FrameworkPropertyMetadata(true));

        #endregion

        #region Read-Only Dependency Property Keys

        /// <summary>
        /// The Selection* values start as NaN, which is also what this_SelectionChanged writes when
        /// no DiagramItem is selected, so NaN means "nothing to show". Writers need the private
        /// key, so only this class can set them.
        /// </summary>
        private static DependencyPropertyKey SelectionXPropertyKey
            = DependencyProperty.RegisterReadOnly("SelectionX", typeof(double), typeof(DiagramControl),
                new FrameworkPropertyMetadata(Double.NaN));

        private static DependencyPropertyKey SelectionYPropertyKey
            = DependencyProperty.RegisterReadOnly("SelectionY", typeof(double), typeof(DiagramControl),
                new FrameworkPropertyMetadata(Double.NaN));

        private static DependencyPropertyKey SelectionWidthPropertyKey
            = DependencyProperty.RegisterReadOnly("SelectionWidth", typeof(double), typeof(DiagramControl),
                new FrameworkPropertyMetadata(Double.NaN));

        private static DependencyPropertyKey SelectionHeightPropertyKey
            = DependencyProperty.RegisterReadOnly("SelectionHeight", typeof(double), typeof(DiagramControl),
                new FrameworkPropertyMetadata(Double.NaN));

        /// <summary>
        /// Defaults to 1, matching an unscaled panel. this_Loaded and mHookedPanel_ScaleChanged
        /// copy the panel's scale into it.
        /// </summary>
        private static DependencyPropertyKey ScalePropertyKey
            = DependencyProperty.RegisterReadOnly("Scale", typeof(double), typeof(DiagramControl),
                new FrameworkPropertyMetadata(1D));

        /// <summary>
        /// Holds the ScrollContentPresenter found in the control template; OnApplyTemplate sets it
        /// and it stays null if the template has none.
        /// </summary>
        private static DependencyPropertyKey ContentPresenterPropertyKey
            = DependencyProperty.RegisterReadOnly("ContentPresenter", typeof(ScrollContentPresenter), typeof(DiagramControl),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Driven by mLinkingCount through startLinking and stopLinking; it is true while at least
        /// one linking operation is running.
        /// </summary>
        private static DependencyPropertyKey IsLinkingPropertyKey
            = DependencyProperty.RegisterReadOnly("IsLinking", typeof(bool), typeof(DiagramControl),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Incremented on every preview mouse move and on mouse leave. OnPreviewMouseMove copies
        /// the new value onto groups whose border is under the pointer, so a group holding the
        /// current value was hit on the latest move.
        /// </summary>
        private static DependencyPropertyKey MouseOverIndexPropertyKey
            = DependencyProperty.RegisterReadOnly("MouseOverIndex", typeof(int), typeof(DiagramControl),
                new FrameworkPropertyMetadata(0));

        /// <summary>
        /// True while Alt is held during a mouse move or a drag-over; OnMouseMove and OnDragOver
        /// refresh it on every event.
        /// </summary>
        private static DependencyPropertyKey IsSuppressingSnaplinesPropertyKey
            = DependencyProperty.RegisterReadOnly("IsSuppressingSnaplines", typeof(bool), typeof(DiagramControl),
                new FrameworkPropertyMetadata(false));

        #endregion

        #region Secondary Dependency Property References

        /// <summary>
        /// Public identifiers taken from the read-only keys, so bindings and GetValue can read
        /// these properties while only code holding the private keys can write them.
        /// </summary>
        public static readonly DependencyProperty SelectionXProperty = SelectionXPropertyKey.DependencyProperty;
        public static readonly DependencyProperty SelectionYProperty = SelectionYPropertyKey.DependencyProperty;
        public static readonly DependencyProperty SelectionWidthProperty = SelectionWidthPropertyKey.DependencyProperty;
        public static readonly DependencyProperty SelectionHeightProperty = SelectionHeightPropertyKey.DependencyProperty;
        public static readonly DependencyProperty MouseOverIndexProperty = MouseOverIndexPropertyKey.DependencyProperty;
        public static readonly DependencyProperty IsSuppressingSnaplinesProperty = IsSuppressingSnaplinesPropertyKey.DependencyProperty;
        public static readonly DependencyProperty ContentPresenterProperty = ContentPresenterPropertyKey.DependencyProperty;
        public static readonly DependencyProperty ScaleProperty = ScalePropertyKey.DependencyProperty;
        public static readonly DependencyProperty IsLinkingProperty = IsLinkingPropertyKey.DependencyProperty;

        #endregion

        #region Static Constructor

        /// <summary>
        /// Implements the static constructor
        /// </summary>
        static DiagramControl()
        {
            // Takes joint ownership of the framework Cursor property and adds CoerceCursor, so the
            // effective cursor always passes through the OverrideCursor check. The null change
            // callback means no extra work runs when the cursor changes.
            FrameworkElement.CursorProperty.AddOwner(typeof(DiagramControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null,
                new CoerceValueCallback(CoerceCursor)));
        }

        /// <summary>
        /// The order matters: loadDiagram first points the model's sources at the new items and
        /// lines, then resetDiagramRect reads DiagramInfo.Items and Lines to recompute the cached
        /// extent.
        /// </summary>
        private static void OnDiagramInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DiagramControl obj = (DiagramControl)d;
            obj.loadDiagram((DiagramInfo)e.NewValue);
            obj.resetDiagramRect();
        }

        private static void OnOverrideCursorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Coercion runs only when asked for, so without this call a new override would not
            // take effect until something else changed Cursor.
            d.CoerceValue(FrameworkElement.CursorProperty);
        }

        /// <summary>
        /// Picks the override when it is non-null, otherwise the incoming value. Example:
        /// OverrideCursor is Hand and value is Arrow, so Hand is returned; OverrideCursor is null,
        /// so Arrow is returned.
        /// </summary>
        private static object CoerceCursor(DependencyObject d, object value)
        {
            var overrideCursor = d.GetValue(OverrideCursorProperty);
            var realCursor = (overrideCursor != null) ? overrideCursor : value;

            return realCursor;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Nesting count of linking operations. IsLinking changes only on the 0-to-1 and 1-to-0
        /// transitions, so an external line drag and a linking tool that overlap do not clear each
        /// other's state.
        /// </summary>
        private int mLinkingCount;
        /// <summary>
        /// The panel whose ScaleChanged event is currently subscribed. It is kept so this_Loaded
        /// can unsubscribe the old panel before hooking a new one when the control is loaded again.
        /// </summary>
        private CustomPanel mHookedPanel;
        /// <summary>
        /// Guards handleLayoutCompleted so this_LayoutCompleted is subscribed at most once, even if
        /// several loads happen before a layout completes.
        /// </summary>
        private bool mIsHandlingLayoutCompleted;
        /// <summary>
        /// Line used as the temporary link's Tag when CustomLinkingTool starts a new link and no
        /// clone of an existing line was attached.
        /// </summary>
        private DiagramLine mPrototypeLinkingLine;
        /// <summary>
        /// Type given to newly drawn lines. It is seeded with Routed and updated whenever a line is
        /// added, so the next line repeats the last type used.
        /// </summary>
        private LineType mLastSelectedLineType;
        /// <summary>
        /// Wrapper around the selected item whose Location, Width and Height changes are followed
        /// through weak listeners and copied into the Selection* properties.
        /// </summary>
        private AdjustedItemGroup mSelectionGroup;
        private DiagramItem mSelectionItem;
        /// <summary>
        /// Cached extent of all items and lines including margins. Null means no diagram or an
        /// empty one, and then DiagramWidth and DiagramHeight report 40.
        /// </summary>
        private Rect? mDiagramRect;
        /// <summary>
        /// The items or lines that currently set each edge of mDiagramRect. If one of them is
        /// deleted or moves inward, the rect is rebuilt from scratch, because the next outermost
        /// item is not known.
        /// </summary>
        private ModelObject mExtentLeftItem;
        private ModelObject mExtentTopItem;
        private ModelObject mExtentRightItem;
        private ModelObject mExtentBottomItem;
        /// <summary>
        /// At most one ItemMoved event is buffered here until the extent is next read; a second
        /// event before that read sets mNeedsDiagramRectReset instead.
        /// </summary>
        private ItemMovedEventArgs mPendingItemMovedEventArgs;
        private bool mNeedsDiagramRectReset;
        /// <summary>
        /// Re-entrancy guard for HandlePartSelected; setting IsSelected on parts inside that method
        /// must not start the same work again.
        /// </summary>
        private bool mIsUpdatingSelection;

        #endregion // Private Fields

        #region Internal Static Methods

        /// <summary>
        /// Recognises an editing template by marker alone: true when any resource key is the string
        /// "IsEditingTemplate", whatever its value. A null template, or one whose keys are all
        /// non-strings, gives false.
        /// </summary>
        internal static bool IsTextEditingTemplate(DataTemplate template)
        {
            if (template != null)
            {
                foreach (object resource in template.Resources.Keys)
                {
                    if (resource as string == "IsEditingTemplate")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Returns atan2(height, width) in degrees, in the range (-180, 180]; width is the x
        /// component and height the y component. Example: computeAngle(1, 1) is 45,
        /// computeAngle(-1, 1) is 135 and computeAngle(1, -1) is -45.
        /// </summary>
        private static double computeAngle(double width, double height)
        {
            return Math.Atan2(height, width) * 180 / Math.PI;
        }

        /// <summary>
        /// Returns the foot of the perpendicular from point onto the line through lineStart at
        /// lineAngle degrees. It uses the slope form y = m·x + b with x = (m·py + px − m·b)/(m² +
        /// 1). Example: start (0,0), angle 45 gives m = 1 and b = 0; point (2,0) gives x = 1, so
        /// the result is (1,1). A vertical line, at 90 degrees plus a multiple of 180 (such as −90,
        /// 90 or 270), has no slope and takes the else branch, which returns (lineStart.X, point.Y).
        /// </summary>
        private static Point projectPointToLine(Point lineStart, double lineAngle, Point point)
        {
            Point retVal;

            if (Math.Abs(lineAngle % 180) != 90)
            {
                double mSlope = Math.Tan(lineAngle / 180 * Math.PI);
                double mB = lineStart.Y - (mSlope * lineStart.X);
                double x = (mSlope * point.Y + point.X - mSlope * mB) / (mSlope * mSlope + 1);
                retVal = new Point(x, (mSlope * x + mB));
            }
            else
            {
                retVal = new Point(lineStart.X, point.Y);
            }

            return retVal;
        }

        /// <summary>
        /// Hit-tests the node, link and temporary layers at p. Groups are accepted only when
        /// filterFoundPartToIgnoreGroup returns non-null for them; otherwise the search continues
        /// to parts beneath. Other parts are accepted when selectable is false or the part can be
        /// selected. Returns null when there is no diagram or panel, or nothing matches.
        /// </summary>
        private static Part findPartAtPreferringNonGroups(Diagram diagram, Point p, bool selectable)
        {
            if (diagram != null && diagram.Panel != null)
            {
                return diagram.Panel.FindPartAt<Part>(p, part =>
                {
                    if (part != null)
                    {
                        if (part.Data is DiagramGroup)
                        {
                            // It's a group.  See if it's an open door.  If so, return it.
                            // Otherwise, return false so that we keep hunting for other parts.
                            if (filterFoundPartToIgnoreGroup(diagram, part, p) != null)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // It's not a group.  Return true if we're not filtering by selectable
                            // or if the part can be selected.
                            return (!selectable || part.CanSelect());
                        }
                    }

                    // Null parts, and groups that were not accepted, fall through to here;
                    // returning false makes FindPartAt keep looking below them.
                    return false;
                }, SearchLayers.Nodes | SearchLayers.Links | SearchLayers.Temporary);
            }

            return null;
        }

        /// <summary>
        /// Maps GoXam's built-in tool transaction names to localized resource strings, so undo and
        /// redo show user-facing names. Several raw names share one result; for example
        /// "SelectionCopied" and "CopySelection" both give Diagram_Edit_CopySelection. Unknown
        /// names, including null, come back unchanged. Each custom tool calls this on the name
        /// passed to StartTransaction and again on TransactionResult before StopTransaction.
        /// </summary>
        private static string TranslateToolTransaction(string transactionName)
        {
            if (transactionName == "Create Node" ||
               transactionName == "ExternalCopy")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_AddItem;
            }
            else if (transactionName == "Drop")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_Drop;
            }
            else if (transactionName == "DragOut")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_DragSelection;
            }
            else if (transactionName == "SelectionMoved" ||
                    transactionName == "MoveSelection")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_MoveSelection;
            }
            else if (transactionName == "SelectionCopied" ||
                    transactionName == "CopySelection")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_CopySelection;
            }
            else if (transactionName == "ExternalMove")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_DropSelection;
            }
            else if (transactionName == "NewLink")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_AddLine;
            }
            else if (transactionName == "ReshapeLink" ||
                    transactionName == "Relink")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_ReshapeLine;
            }
            else if (transactionName == "Resize")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_ResizeItem;
            }
            else if (transactionName == "Rotate")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_RotateItem;
            }
            else if (transactionName == "TextEdit")
            {
                return Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_EditText;
            }
            else
            {
                return transactionName;
            }
        }

        /// <summary>
        /// Climbs VisualTreeHelper.GetParent starting from item's parent, so item itself is never
        /// returned. It stops at the first ancestor that is an instance of T, or when the parent is
        /// null or not a Visual, in which case the result is null.
        /// </summary>
        private static T findAncestor<T>(Visual item)
            where T : DependencyObject
        {
            if (item != null)
            {
                do
                {
                    item = VisualTreeHelper.GetParent(item) as Visual;
                }
                while (item != null && !typeof(T).IsInstanceOfType(item));
            }
            return item as T;
        }

        /// <summary>
        /// Chooses the element whose bounds are used for snaplines. A null node or visual element
        /// gives null; otherwise it is the descendant named by SnaplineElementName, falling back to
        /// the node's visual element when the name is empty or not found.
        /// </summary>
        private static FrameworkElement getSnaplineElement(Node node)
        {
            if (node == null || node.VisualElement == null)
            {
                return null;
            }

            string snaplineElementName = GetSnaplineElementName(node.VisualElement);
            FrameworkElement snaplineElement = null;

            if (!String.IsNullOrEmpty(snaplineElementName))
            {
                snaplineElement = node.FindNamedDescendant(snaplineElementName);
            }

            if (snaplineElement == null)
            {
                snaplineElement = node.VisualElement;
            }

            return snaplineElement;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Implements the default constructor
        /// </summary>
        public DiagramControl()
        {
            // The model is made modifiable, given an undo manager and wired to model_ItemMoved,
            // which feeds the lazy extent tracking. It must exist before loadDiagram(null) at the
            // end of the constructor, which works through Model.
            var docModel = new CustomModel();
            docModel.Modifiable = true;
            docModel.HasUndoManager = true;
            docModel.ItemMoved += model_ItemMoved;
            Model = docModel;

            InitializeComponent();

            // Layout is set to null so GoXam runs no automatic layout; items keep the locations
            // stored in their data.
            this.Padding = new Thickness(20);
            this.Loaded += this_Loaded;
            this.Layout = null;
            // Each binding uses the control itself as source with a path under DiagramInfo, so
            // replacing DiagramInfo re-evaluates all three. The Background and GridSnapCellSize
            // bindings set NotifyOnTargetUpdated, so TargetUpdated, and with it this_TargetUpdated,
            // fires when either binding pushes a new value.
            this.SetBinding(BackgroundProperty, new Binding(DiagramInfoProperty.Name + ".BackgroundColor") { Source = this, Converter=this.FindResource("ColorToBrushConverter") as System.Windows.Data.IValueConverter, NotifyOnTargetUpdated = true });
            // Grid snapping is on only while DiagramInfo.SnapMode equals SnapToGrid: the equality
            // converter compares the bound value with the converter parameter.
            this.SetBinding(GridSnapEnabledProperty, new Binding(DiagramInfoProperty.Name + ".SnapMode") { Source = this, Converter=new EqualityToBooleanConverter(), ConverterParameter=DiagramSnapMode.SnapToGrid });
            this.SetBinding(GridSnapCellSizeProperty, new Binding(DiagramInfoProperty.Name + ".GridSize") { Source = this, Converter=(System.Windows.Data.IValueConverter)this.FindResource("GridSizeConverter"), NotifyOnTargetUpdated = true });
            // The grid lines show while DiagramInfo.ShowGrid is set, in cells of DiagramInfo.GridSize.
            this.SetBinding(GridVisibleProperty, new Binding(DiagramInfoProperty.Name + ".ShowGrid") { Source = this });
            BindingOperations.SetBinding(GridPattern, GridPattern.CellSizeProperty, new Binding(DiagramInfoProperty.Name + ".GridSize") { Source = this, Converter=(System.Windows.Data.IValueConverter)this.FindResource("GridSizeConverter") });
            this.TargetUpdated += this_TargetUpdated;

            // Node and group templates are keyed by category strings that must match those
            // returned by CustomModel.FindCategoryForNode. The dictionaries are also put in
            // Resources under fixed names so XAML can reach them.
            var nodeTemplates = new DataTemplateDictionary();
            CustomModel.InitializeNodeTemplates(this, nodeTemplates);

            var groupTemplates = new DataTemplateDictionary();
            CustomModel.InitializeGroupTemplates(this, groupTemplates);

            Resources.Add("NodeTemplates", nodeTemplates);
            Resources.Add("GroupTemplates", groupTemplates);

            NodeTemplateDictionary = nodeTemplates;
            GroupTemplateDictionary = groupTemplates;
            // Every line uses the single LineTemplate, because CustomModel.FindCategoryForLink
            // always returns an empty category.
            LinkTemplate = (DataTemplate)FindResource("LineTemplate");

            // Keeps SelectionX, SelectionY, SelectionWidth and SelectionHeight following the
            // primary selected item.
            SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this_SelectionChanged);

            // Initialize the last selected line type
            mLastSelectedLineType = LineType.Routed;

            // Initialize the part manager
            var customPartManager = new CustomPartManager();
            // The part manager subscribes to the model's GroupingUpdated so it can re-order nodes
            // that leave a group.
            PartManager = customPartManager;
            customPartManager.LinkModel(docModel);

            // Initialize Snaplines
            var snaplineManager = new SnaplineManager();

            // Initialize the linking tool
            LinkingTool = new CustomLinkingTool(this)
            {
                TemporaryNodeTemplate = (DataTemplate)FindResource("TemporaryLinkingNodeTemplate"),
                TemporaryLinkTemplate = (DataTemplate)FindResource("TemporaryLineTemplate")
            };

            // Relinking uses the same temporary templates as linking, so reconnecting an existing
            // line looks the same as drawing a new one.
            RelinkingTool = new CustomRelinkingTool(this)
            {
                TemporaryNodeTemplate = (DataTemplate)FindResource("TemporaryLinkingNodeTemplate"),
                TemporaryLinkTemplate = (DataTemplate)FindResource("TemporaryLineTemplate")
            };

            TextEditingTool = new CustomTextEditingTool();

            RotatingTool = new CustomRotatingTool();

            // The resizing and dragging tools share one SnaplineManager instance; each starts it
            // on activation and stops it on deactivation, so only one of them drives snaplines at
            // a time.
            ResizingTool = new CustomResizingTool(snaplineManager);

            // DropOntoEnabled lets a dropped selection land on a part under the pointer, which
            // goes through CustomDraggingTool.DropOnto; DraggableLinks lets lines be dragged along
            // with nodes.
            DraggingTool = new CustomDraggingTool(snaplineManager)
            {
                DropOntoEnabled=true,
                DraggableLinks=true
            };

            DragSelectingTool = new CustomDragSelectingTool()
            {
                BoxTemplate = (DataTemplate)FindResource("BoxSelectionTemplate")
            };

            ClickCreatingTool = new CustomClickCreatingTool();

            LinkReshapingTool = new CustomLinkReshapingTool();

            ClickSelectingTool = new CustomClickSelectingTool();

            // Put first in both the mouse-down and mouse-move tool lists, so a drag that starts on
            // a line label is offered to this tool before the standard selection and dragging
            // tools.
            var lineLabelDraggingTool = new LineLabelDraggingTool()
            {
                Diagram = this
            };
            MouseMoveTools.Insert(0, lineLabelDraggingTool);
            MouseDownTools.Insert(0, lineLabelDraggingTool);

            // The linking tool is taken out of the mouse-move list and put first in the mouse-down
            // list, so linking starts only from a press, and its CanStart then requires a linkable
            // port under the pointer.
            MouseMoveTools.Remove(LinkingTool);
            MouseDownTools.Insert(0, LinkingTool);

            // Starts with empty item and line collections and IsEnabled false, until a DiagramInfo
            // is assigned.
            loadDiagram(null);

            // After a paste, this_ClipboardPasted removes duplicate member ids in pasted groups
            // and refreshes the z-order of the ordered layers.
            this.ClipboardPasted += this_ClipboardPasted;

            (Model as DiagramModel).UndoManager = new CustomUndoManager();
        }

        /// <summary>
        /// Gets the width of the user-specified diagram area, not just the width of the graph panel.
        /// </summary>
        public double DiagramWidth
        {
            // Flushes any buffered ItemMoved work through ensureCurrentDiagramRect first, so the
            // width reflects every change made since the last read.
            get
            {
                ensureCurrentDiagramRect();

                return (mDiagramRect.HasValue) ? mDiagramRect.Value.Width : 40;
            }
        }

        /// <summary>
        /// Gets the height of the user-specified diagram area, not just the height of the graph panel.
        /// </summary>
        public double DiagramHeight
        {
            // Same flush as DiagramWidth; 40 is returned when there is no diagram or it holds no
            // items or lines.
            get
            {
                ensureCurrentDiagramRect();

                return (mDiagramRect.HasValue) ? mDiagramRect.Value.Height : 40;
            }
        }

        /// <summary>
        /// Gets or sets the prototype linking line to use when linking from this control to any other control.
        /// </summary>
        internal DiagramLine PrototypeLinkingLine
        {
            // Set from outside; CustomLinkingTool.DoActivate changes this line's LineType and auto
            // style and attaches it to the temporary link.
            get { return mPrototypeLinkingLine; }
            set { mPrototypeLinkingLine = value; }
        }

        /// <summary>
        /// Gets the last selected line type of this control.
        /// </summary>
        internal LineType LastSelectedLineType
        {
            get { return mLastSelectedLineType; }
            set { mLastSelectedLineType = value; }
        }

        /// <summary>
        /// Gets whether the drag selecting tool is currently building a selection.
        /// </summary>
        internal bool IsBuildingSelection
        {
            // True only while CustomDragSelectingTool is inside SelectInRect; false when a
            // different drag-select tool is installed.
            get
            {
                var dragSelectingTool = DragSelectingTool as CustomDragSelectingTool;
                return dragSelectingTool != null && dragSelectingTool.IsBuildingSelection;
            }
        }

        /// <summary>
        /// Hides the base Model property with a typed view. The cast assumes the model set in the
        /// constructor is still in place; any other model type would throw here.
        /// </summary>
        private new CustomModel Model
        {
            get { return (CustomModel)base.Model; }
            set { base.Model = value; }
        }

        #endregion // Constructors

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="DiagramInfo" /> to use for this control.
        /// </summary>
        public DiagramInfo DiagramInfo
        {
            // Setting this runs OnDiagramInfoChanged, which reloads the model and resets the undo
            // history.
            get { return (DiagramInfo)GetValue(DiagramInfoProperty); }
            set { SetValue(DiagramInfoProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to treat the diagram as in "Export" mode because it is being used with the XPS printing routines.
        /// </summary>
        public bool IsExporting
        {
            get { return (bool)GetValue(IsExportingProperty); }
            set { SetValue(IsExportingProperty, value); }
        }

        /// <summary>
        /// Gets whether the diagram is linking.
        /// </summary>
        public bool IsLinking
        {
            // Set only by startLinking and stopLinking, through the private key.
            get { return (bool)GetValue(IsLinkingProperty); }
            private set { SetValue(IsLinkingPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets the override cursor to use when scrolling using the mouse.
        /// </summary>
        public Cursor OverrideCursor
        {
            get { return (Cursor)GetValue(OverrideCursorProperty); }
            set { SetValue(OverrideCursorProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to allow the diagram to scroll itself when dragging items to within a certain distance of the
        /// scrollable area's boundary.  An example of this is dragging items slightly further than the visible diagram
        /// boundary to expand the diagram in the direction of the dragged items.
        /// </summary>
        public bool EnableScrolling
        {
            get { return (bool)GetValue(EnableScrollingProperty); }
            set { SetValue(EnableScrollingProperty, value); }
        }

        /// <summary>
        /// Gets the current mouse-over index.
        /// </summary>
        public int MouseOverIndex
        {
            get { return (int)GetValue(MouseOverIndexProperty); }
            private set { SetValue(MouseOverIndexPropertyKey, value); }
        }

        /// <summary>
        /// Gets the X coordinate of the selection rectangle.
        /// </summary>
        public double SelectionX
        {
            get { return (double)GetValue(SelectionXProperty); }
            private set { SetValue(SelectionXPropertyKey, value); }
        }

        /// <summary>
        /// Gets the Y coordinate of the selection rectangle.
        /// </summary>
        public double SelectionY
        {
            get { return (double)GetValue(SelectionYProperty); }
            private set { SetValue(SelectionYPropertyKey, value); }
        }

        /// <summary>
        /// Gets the width of the selection rectangle.
        /// </summary>
        public double SelectionWidth
        {
            get { return (double)GetValue(SelectionWidthProperty); }
            private set { SetValue(SelectionWidthPropertyKey, value); }
        }

        /// <summary>
        /// Gets the height of the selection rectangle.
        /// </summary>
        public double SelectionHeight
        {
            get { return (double)GetValue(SelectionHeightProperty); }
            private set { SetValue(SelectionHeightPropertyKey, value); }
        }

        /// <summary>
        /// Gets the scale of the diagram.
        /// </summary>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            private set { SetValue(ScalePropertyKey, value); }
        }

        /// <summary>
        /// Internal, and filled by OnApplyTemplate from the control template.
        /// </summary>
        internal ScrollContentPresenter ContentPresenter
        {
            get { return (ScrollContentPresenter)GetValue(ContentPresenterProperty); }
            private set { SetValue(ContentPresenterPropertyKey, value); }
        }

        /// <summary>
        /// Gets whether the snaplines are being suppressed.
        /// </summary>
        public bool IsSuppressingSnaplines
        {
            get { return (bool)GetValue(IsSuppressingSnaplinesProperty); }
            private set { SetValue(IsSuppressingSnaplinesPropertyKey, value); }
        }

        #endregion // Public Properties

        #region Attached Property Helpers

        /// <summary>
        /// Each of these attached-property helpers throws ArgumentNullException for a null target
        /// and otherwise reads or writes the property directly with no other checks.
        /// </summary>
        public static string GetEditingTextBlockName(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (string)target.GetValue(EditingTextBlockNameProperty);
        }

        public static void SetEditingTextBlockName(DependencyObject target, string name)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(EditingTextBlockNameProperty, name);
        }

        public static Thickness GetEditingTextBoxMargin(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (Thickness)target.GetValue(EditingTextBoxMarginProperty);
        }

        public static void SetEditingTextBoxMargin(DependencyObject target, Thickness margin)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(EditingTextBoxMarginProperty, margin);
        }

        public static bool GetTreatAsControlText(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (bool)target.GetValue(TreatAsControlTextProperty);
        }

        public static void SetTreatAsControlText(DependencyObject target, bool value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(TreatAsControlTextProperty, value);
        }

        public static string GetHiddenControlName(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (string)target.GetValue(HiddenControlNameProperty);
        }

        public static void SetHiddenControlName(DependencyObject target, string value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(HiddenControlNameProperty, value);
        }

        public static ImageSource GetPreviewImage(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (ImageSource)target.GetValue(PreviewImageProperty);
        }

        public static void SetPreviewImage(DependencyObject target, ImageSource value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(PreviewImageProperty, value);
        }

        public static string GetSnaplineElementName(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (string)target.GetValue(SnaplineElementNameProperty);
        }

        public static void SetSnaplineElementName(DependencyObject target, string value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(SnaplineElementNameProperty, value);
        }

        public static bool GetSupportsSnaplines(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (bool)target.GetValue(SupportsSnaplinesProperty);
        }

        public static void SetSupportsSnaplines(DependencyObject target, bool value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(SupportsSnaplinesProperty, value);
        }

        public static bool GetShowOuterMarginSnaplines(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (bool)target.GetValue(ShowOuterMarginSnaplinesProperty);
        }

        public static void SetShowOuterMarginSnaplines(DependencyObject target, bool value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(ShowOuterMarginSnaplinesProperty, value);
        }

        public static bool GetShowInnerMarginSnaplines(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (bool)target.GetValue(ShowInnerMarginSnaplinesProperty);
        }

        public static void SetShowInnerMarginSnaplines(DependencyObject target, bool value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(ShowInnerMarginSnaplinesProperty, value);
        }

        public static Thickness GetOuterSnaplineMargin(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (Thickness)target.GetValue(OuterSnaplineMarginProperty);
        }

        public static void SetOuterSnaplineMargin(DependencyObject target, Thickness value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(OuterSnaplineMarginProperty, value);
        }

        public static Thickness GetInnerSnaplineMargin(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            return (Thickness)target.GetValue(InnerSnaplineMarginProperty);
        }

        public static void SetInnerSnaplineMargin(DependencyObject target, Thickness value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(InnerSnaplineMarginProperty, value);
        }

        /// <summary>
        /// Never returns null: the first read on a target creates an empty list and stores it on
        /// that target, so callers can add to the returned list and later reads see the same
        /// instance.
        /// </summary>
        internal static ExtraSnaplineList GetExtraSnaplines(DependencyObject target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            var extraSnaplines = (ExtraSnaplineList)target.GetValue(ExtraSnaplinesProperty);

            if (extraSnaplines == null)
            {
                extraSnaplines = new ExtraSnaplineList();
                target.SetValue(ExtraSnaplinesProperty, extraSnaplines);
            }

            return extraSnaplines;
        }

        internal static void SetExtraSnaplines(DependencyObject target, ExtraSnaplineList value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.SetValue(ExtraSnaplinesProperty, value);
        }

        #endregion // Attached Property Helpers

        #region Internal Methods

        /// <summary>
        /// Makes selectedPart the primary selection while keeping the other parts selected. The old
        /// selection is copied before SelectedPart is assigned, because assigning it replaces the
        /// selection; afterwards every old part except selectedPart is set selected again. Passing
        /// the part that is already primary does nothing.
        /// </summary>
        internal void HandlePartSelected(Part selectedPart)
        {
            if (mIsUpdatingSelection)
            {
                return;
            }

            try
            {
                // Set before any selection changes and cleared in finally, so a callback caused by
                // these changes that calls back in returns at once, and the flag is reset even if
                // a step throws.
                mIsUpdatingSelection = true;

                if (selectedPart != SelectedPart)
                {
                    var oldSelectedParts = new List<Part>(SelectedParts);
                    SelectedPart = selectedPart;

                    foreach (var oldSelectedPart in oldSelectedParts)
                    {
                        if (oldSelectedPart != selectedPart)
                        {
                            oldSelectedPart.IsSelected = true;
                        }
                    }
                }
            }
            finally
            {
                mIsUpdatingSelection = false;
            }
        }

        /// <summary>
        /// These wrappers forward to the nested model, which owns the recorded auto-style values
        /// and the suspend count.
        /// </summary>
        internal void ApplyAutoStyle(DiagramItem item)
        {
            Model.ApplyAutoStyle(item);
        }

        internal void ApplyAutoStyle(DiagramLine line)
        {
            Model.ApplyAutoStyle(line);
        }

        internal void CopyAutoStyleValues(DiagramItem item)
        {
            copyAutoStyleValues(item);
        }

        internal void CopyAutoStyleValues(DiagramLine line)
        {
            copyAutoStyleValues(line);
        }

        /// <summary>
        /// Suspend and Resume nest: each Suspend needs a matching Resume before auto styling
        /// applies again, and extra Resume calls are ignored at zero.
        /// </summary>
        internal void SuspendAutoStyling()
        {
            Model.SuspendAutoStyling();
        }

        internal void ResumeAutoStyling()
        {
            Model.ResumeAutoStyling();
        }
        
        /// <summary>
        /// Returns a transaction on this control's model, meant for a using block with Commit
        /// called before disposal, as loadDiagram does.
        /// </summary>
        internal ModelTransaction CreateTransaction(string name)
        {
            return new ModelTransaction(Model, name);
        }

        #endregion // Internal Methods

        #region Private Methods

        /// <summary>
        /// Fills in any missing auto-style entries from the target's current values; values already
        /// recorded are never overwritten.
        /// </summary>
        private void copyAutoStyleValues(object target)
        {
            Model.CopyAutoStyleValues(target);
        }

        /// <summary>
        /// Swaps the model over to a new diagram, or to empty collections when value is null, as
        /// one transaction, and then clears undo history so the load itself cannot be undone.
        /// </summary>
        private void loadDiagram(DiagramInfo value)
        {
            try
            {
                // Suspend auto styling for all of the loaded items.  We do this because we don't want
                // our auto style settings to be applied everytime we load a diagram - the down side
                // of this is that an item that is saved with a diagram could have an out-of-date looking
                // style when used on a new auto styling setting, but this can be changed by forcing the
                // user to manually changing the style of the item (to application the new auto style).
                Model.SuspendAutoStyling();

                // While new parts are built, the routes GoXam computes must not be written into
                // DiagramLine.Points, or the saved paths would be overwritten.
                // handleLayoutCompleted arranges a one-shot handler that restores the saved points
                // and turns write-back on again.
                PartManager.UpdatesRouteDataPoints = false;
                handleLayoutCompleted();

                using (var txn = CreateTransaction(Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Load))
                {
                    var partManager = (CustomPartManager)PartManager;
                    // Removes selection and tool adornments from the current nodes and links
                    // before the sources are replaced.
                    partManager.Unbind();

                    if (value != null)
                    {
                        // Info is assigned before the sources when loading, and after them when
                        // clearing, so the new items are never added under an Info that does not
                        // match them.
                        Model.Info = value;
                        Model.NodesSource = value.Items;
                        Model.LinksSource = value.Lines;
                        // With no diagram the control is disabled, so tools cannot create items in
                        // the placeholder collections.
                        IsEnabled = true;
                    }
                    else
                    {
                        Model.NodesSource = new ObservableCollection<DiagramItem>();
                        Model.LinksSource = new ObservableCollection<DiagramLine>();
                        Model.Info = value;
                        IsEnabled = false;
                    }

                    txn.Commit();
                }

                // Clearing after the transaction leaves no undo entry for the load, and IsModified
                // false marks the freshly loaded diagram as unchanged.
                Model.UndoManager.Clear();
                Model.IsModified = false;
            }
            finally
            {
                // Runs even if loading throws, so the suspend count taken at the start is always
                // given back.
                Model.ResumeAutoStyling();
            }
        }

        private void handleLayoutCompleted()
        {
            if (!mIsHandlingLayoutCompleted)
            {
                // A one-shot subscription: this_LayoutCompleted unsubscribes itself and clears the
                // flag.
                LayoutCompleted += this_LayoutCompleted;
                mIsHandlingLayoutCompleted = true;
            }
        }

        /// <summary>
        /// Runs after the first layout following a load. It puts each line's saved points back on
        /// its route, because the layout may have replaced them, and only then re-enables
        /// route-to-data write-back, so the restored points are not overwritten.
        /// </summary>
        private void this_LayoutCompleted(object sender, DiagramEventArgs e)
        {
            LayoutCompleted -= this_LayoutCompleted;
            mIsHandlingLayoutCompleted = false;

            foreach (var link in Links)
            {
                var diagramLine = link.Data as DiagramLine;

                if (diagramLine != null && diagramLine.Points != null)
                {
                    link.Route.Points = diagramLine.Points;
                }
            }

            PartManager.UpdatesRouteDataPoints = true;
        }

        /// <summary>
        /// Pasted groups can carry repeated member ids. The list is rebuilt only when duplicates
        /// exist; for example, ids 3, 5, 3 give a set of two, so SubitemIds is replaced with 3 and
        /// 5. Then every ordered node and link layer is told to recompute its z-order, which
        /// includes the new parts.
        /// </summary>
        private void this_ClipboardPasted(object sender, DiagramEventArgs e)
        {
            if (Panel != null)
            {
                foreach (var part in SelectedParts)
                {
                    var data = part.Data as DiagramItem;
                    if (data != null && data.IsGroup)
                    {
                        var subitemIds = new HashSet<long>(data.SubitemIds);
                        if (subitemIds.Count < data.SubitemIds.Count)
                        {
                            data.SubitemIds = new List<long>(subitemIds);
                        }
                    }
                }

                foreach (object child in Panel.Children)
                {
                    OrderedNodeLayer nodeLayer = child as OrderedNodeLayer;

                    if (nodeLayer != null)
                    {
                        nodeLayer.InvalidateOrder();
                    }
                    else
                    {
                        OrderedLinkLayer linkLayer = child as OrderedLinkLayer;

                        if (linkLayer != null)
                        {
                            linkLayer.InvalidateOrder();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A full reset takes priority over a buffered event, because model_ItemMoved drops the
        /// buffered event when it asks for a reset. Both flags are cleared once handled, so
        /// repeated reads do no further work.
        /// </summary>
        private void ensureCurrentDiagramRect()
        {
            if (mNeedsDiagramRectReset)
            {
                resetDiagramRect();
                mNeedsDiagramRectReset = false;
            }
            else if (mPendingItemMovedEventArgs != null)
            {
                processItemMovedEventArgs(mPendingItemMovedEventArgs);
                mPendingItemMovedEventArgs = null;
            }
        }

        /// <summary>
        /// Updates the cached extent for one change without a full scan where that is possible.
        /// Example: rect (0,0,100,100) and a non-edge item moving to extent (−20,10,30,30) gives
        /// left −20, so that item becomes mExtentLeftItem and the rect becomes (−20,0,120,100). If
        /// the current left-edge item later moves right of X = 0, the rect is rebuilt.
        /// </summary>
        private void processItemMovedEventArgs(ItemMovedEventArgs e)
        {
            if (e.IsDeleted)
            {
                // If one of the extern items were deleted, reset the entire rect
                // since we don't know where the new extern items will be
                if (e.ItemOrLine == mExtentLeftItem ||
                    e.ItemOrLine == mExtentTopItem ||
                    e.ItemOrLine == mExtentRightItem ||
                    e.ItemOrLine == mExtentBottomItem)
                {
                    resetDiagramRect();
                }
            }
            else
            {
                // With no cached rect there is nothing to extend, so the full computation is used.
                bool resetRect = !mDiagramRect.HasValue;
                Rect extent = Rect.Empty;

                // If the item has only been moved to within the set diagram
                // rect, then don't reset the diagram rect
                if (!resetRect)
                {
                    var item = e.ItemOrLine as DiagramItem;

                    if (item != null)
                    {
                        extent = DiagramUI.GetDiagramItemExtent(item);
                    }
                    else
                    {
                        var diagramLine = e.ItemOrLine as DiagramLine;

                        if (diagramLine != null)
                        {
                            extent = DiagramUI.GetDiagramLineExtent(diagramLine);
                        }
                        else
                        {
                            // Something that is neither an item nor a line has no known extent, so
                            // the full computation is used.
                            resetRect = true;
                        }
                    }

                    // If an extern item moved back inside the previous diagram rect,
                    // reset the entire rect since we don't know where the new extern
                    // items will be
                    if (!resetRect && e.ItemOrLine == mExtentLeftItem)
                    {
                        if (extent.X > mDiagramRect.Value.X)
                        {
                            resetRect = true;
                        }
                    }

                    if (!resetRect && e.ItemOrLine == mExtentRightItem)
                    {
                        if (extent.Right < mDiagramRect.Value.Right)
                        {
                            resetRect = true;
                        }
                    }

                    if (!resetRect && e.ItemOrLine == mExtentTopItem)
                    {
                        if (extent.Y > mDiagramRect.Value.Y)
                        {
                            resetRect = true;
                        }
                    }

                    if (!resetRect && e.ItemOrLine == mExtentBottomItem)
                    {
                        if (extent.Bottom < mDiagramRect.Value.Bottom)
                        {
                            resetRect = true;
                        }
                    }
                }

                // Only edges the changed extent pushes outward move. An item moving inward that
                // defines no edge cannot shrink the rect, so leaving it alone keeps the rect
                // correct.
                if (!resetRect)
                {
                    double rectLeft = mDiagramRect.Value.X;
                    double rectTop = mDiagramRect.Value.Y;
                    double rectRight = mDiagramRect.Value.Right;
                    double rectBottom = mDiagramRect.Value.Bottom;

                    if (extent.Y < rectTop)
                    {
                        rectTop = extent.Top;
                        mExtentTopItem = e.ItemOrLine;
                    }

                    if (extent.Bottom > rectBottom)
                    {
                        rectBottom = extent.Bottom;
                        mExtentBottomItem = e.ItemOrLine;
                    }

                    if (extent.Left < rectLeft)
                    {
                        rectLeft = extent.Left;
                        mExtentLeftItem = e.ItemOrLine;
                    }

                    if (extent.Right > rectRight)
                    {
                        rectRight = extent.Right;
                        mExtentRightItem = e.ItemOrLine;
                    }

                    Rect newRect = new Rect(rectLeft, rectTop, rectRight - rectLeft, rectBottom - rectTop);

                    if (newRect != mDiagramRect)
                    {
                        mDiagramRect = newRect;
                    }
                }
                else
                {
                    resetDiagramRect();
                }
            }
        }

        /// <summary>
        /// Recomputes the extent from every item and line. GetDiagramExtentWithMargins also reports
        /// which object sets each edge, through the out parameters, for later incremental updates.
        /// No diagram, or no items and no lines, leaves the rect null.
        /// </summary>
        private void resetDiagramRect()
        {
            Rect? newDiagramRect;

            if (DiagramInfo == null || (DiagramInfo.Items.Count == 0 && DiagramInfo.Lines.Count == 0))
            {
                newDiagramRect = null;
            }
            else
            {
                newDiagramRect = DiagramUI.GetDiagramExtentWithMargins(DiagramInfo,
                    out mExtentLeftItem,
                    out mExtentTopItem,
                    out mExtentRightItem,
                    out mExtentBottomItem);
            }

            // Don't propagate the new bounds unless they have changed
            if (newDiagramRect != mDiagramRect)
            {
                mDiagramRect = newDiagramRect;
            }
        }

        /// <summary>
        /// Events are collapsed until the extent is next read: the first is buffered, the second
        /// discards it and asks for a full reset, and any further ones are ignored. Example: moving
        /// three items buffers the first, turns the second into a reset and ignores the third; the
        /// next DiagramWidth read then recomputes once.
        /// </summary>
        private void model_ItemMoved(object sender, ItemMovedEventArgs e)
        {
            if (!mNeedsDiagramRectReset)
            {
                if (mPendingItemMovedEventArgs == null)
                {
                    mPendingItemMovedEventArgs = e;
                }
                else
                {
                    mPendingItemMovedEventArgs = null;
                    mNeedsDiagramRectReset = true;
                }
            }
        }

        private void panel_ScaleChanged(object sender, EventArgs e)
        {
            // Copies the panel's current scale into the read-only Scale property.
            Scale = Panel.Scale;
        }

        /// <summary>
        /// Moves the ScaleChanged subscription to the current panel and copies its scale. A panel
        /// that is not a CustomPanel is not hooked, and Scale is set to 1.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            if (mHookedPanel != null)
            {
                mHookedPanel.ScaleChanged -= mHookedPanel_ScaleChanged;
            }

            mHookedPanel = Panel as CustomPanel;

            if (mHookedPanel != null)
            {
                mHookedPanel.ScaleChanged += mHookedPanel_ScaleChanged;
                Scale = mHookedPanel.Scale;
            }
            else
            {
                Scale = 1;
            }
        }

        private void mHookedPanel_ScaleChanged(object sender, EventArgs e)
        {
            // The rotate handle's offset is divided by the panel scale in
            // CustomRotatingTool.UpdateAdornments, so it is placed again before the new scale is
            // published.
            RotatingTool.UpdateAdornments(SelectedNode);
            Scale = mHookedPanel.Scale;
        }

        /// <summary>
        /// Only a DiagramItem as the primary selection is followed; a selected line or an empty
        /// selection yields null. The listeners are weak, and the old group is stopped and dropped
        /// before the new one is created, so a replaced group stops feeding values.
        /// </summary>
        private void this_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Hold on to a reference of the current selection, so that SelectionX, etc. will
            // continue to have (different) values if the user unselects everything

            DiagramItem selection;

            if (SelectedPart != null)
            {
                selection = SelectedPart.Data as DiagramItem;
            }
            else
            {
                selection = null;
            }

            if (selection != mSelectionItem)
            {
                if (mSelectionGroup != null)
                {
                    PropertyChangedEventManager.RemoveListener(mSelectionGroup, this, "Location");
                    PropertyChangedEventManager.RemoveListener(mSelectionGroup, this, "Width");
                    PropertyChangedEventManager.RemoveListener(mSelectionGroup, this, "Height");

                    mSelectionGroup.Stop();
                    mSelectionGroup = null;
                }

                mSelectionItem = selection;

                if (mSelectionItem != null)
                {
                    mSelectionGroup = new AdjustedItemGroup(mSelectionItem);
                
                    PropertyChangedEventManager.AddListener(mSelectionGroup, this, "Location");
                    PropertyChangedEventManager.AddListener(mSelectionGroup, this, "Width");
                    PropertyChangedEventManager.AddListener(mSelectionGroup, this, "Height");

                    // Values are copied immediately as well, because the listeners only report
                    // later changes.
                    SelectionX = mSelectionGroup.Location.X;
                    SelectionY = mSelectionGroup.Location.Y;
                    SelectionWidth = mSelectionGroup.Width;
                    SelectionHeight = mSelectionGroup.Height;
                }
                else
                {
                    SelectionX = Double.NaN;
                    SelectionY = Double.NaN;
                    SelectionWidth = Double.NaN;
                    SelectionHeight = Double.NaN;
                }
            }
        }

        /// <summary>
        /// Returns true for every PropertyChangedEventManager delivery, which marks the event as
        /// handled for that manager. Events from anything other than the current selection group
        /// are ignored. An empty property name means all properties changed, so all four values are
        /// refreshed.
        /// </summary>
        bool IWeakEventListener.ReceiveWeakEvent(System.Type managerType,
        object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedEventManager))
            {
                if (sender == mSelectionGroup)
                {
                    PropertyChangedEventArgs pe = (PropertyChangedEventArgs)e;

                    if (string.IsNullOrEmpty(pe.PropertyName))
                    {
                        SelectionX = mSelectionGroup.Location.X;
                        SelectionY = mSelectionGroup.Location.Y;
                        SelectionWidth = mSelectionGroup.Width;
                        SelectionHeight = mSelectionGroup.Height;
                    }
                    else if (pe.PropertyName == "Location")
                    {
                        SelectionX = mSelectionGroup.Location.X;
                        SelectionY = mSelectionGroup.Location.Y;
                    }
                    else if (pe.PropertyName == "Width")
                    {
                        SelectionWidth = mSelectionGroup.Width;
                    }
                    else if (pe.PropertyName == "Height")
                    {
                        SelectionHeight = mSelectionGroup.Height;
                    }

                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Fires for bindings that notify on target updates, which in this control are the
        /// Background and GridSnapCellSize bindings.
        /// </summary>
        private void this_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (GridPattern != null)
            {
                // Need to invalidate the GridPattern dependency property or else the GridPattern
                // will not be refreshed when the GridSnapCellSize changes
                InvalidateProperty(Northwoods.GoXam.Diagram.GridPatternProperty);
            }
        }

        /// <summary>
        /// Only the first start of a nested series raises IsLinking.
        /// </summary>
        private void startLinking()
        {
            ++mLinkingCount;
            if (mLinkingCount == 1)
            {
                this.IsLinking = true;
            }
        }

        /// <summary>
        /// Stops beyond the number of starts are ignored, so the count never goes negative;
        /// IsLinking clears only when the last operation ends.
        /// </summary>
        private void stopLinking()
        {
            if (mLinkingCount > 0)
            {
                --mLinkingCount;
                if (mLinkingCount == 0)
                {
                    this.IsLinking = false;
                }
            }
        }

        #endregion // Private Methods

        #region Protected

        /// <summary>
        /// Reads the modifiers at each move, so pressing or releasing Alt takes effect on the next
        /// mouse event rather than on the key event.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            IsSuppressingSnaplines = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            IsSuppressingSnaplines = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
        }

        /// <summary>
        /// Found after the base template is applied, because the presenter only exists inside the
        /// applied control template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.ContentPresenter = TreeUtility.FindDescendant<ScrollContentPresenter>(this);
        }

        /// <summary>
        /// Each move takes a new MouseOverIndex and hit-tests everything under the pointer from the
        /// top down. Every Border tagged "GroupBorder" that is hit stamps its
        /// MouseOverDetectionGroup ancestor with the new index. The walk stops at the DiagramPanel,
        /// so nothing beneath the panel is visited.
        /// </summary>
        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            this.MouseOverIndex++;

            VisualTreeHelper.HitTest(this, null,
                result =>
                {
                    var visualHit = result.VisualHit as Border;
                    if (visualHit != null && (visualHit.Tag as string == "GroupBorder"))
                    {
                        var groupContainer = TreeUtility.FindAncestor<MouseOverDetectionGroup>(visualHit);
                        if (groupContainer != null)
                        {
                            groupContainer.MouseOverIndex = this.MouseOverIndex;
                        }
                    }

                    if (result.VisualHit is Northwoods.GoXam.DiagramPanel)
                        return HitTestResultBehavior.Stop;

                    return HitTestResultBehavior.Continue;
                },
                new PointHitTestParameters(e.GetPosition(this)));

            base.OnPreviewMouseMove(e);
        }


        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            // Taking a new index without stamping any group leaves every group with an older value
            // once the pointer has left.
            this.MouseOverIndex++;

            base.OnMouseLeave(e);
        }

        #endregion

        #region "Nested Classes"

        /// <summary>
        /// Typed model with long node keys (DiagramItem.Id), string port parameters and DiagramLine
        /// link data. It records styling edits as reusable auto styles, keeps group membership
        /// lists consistent on regrouping and deletion, and reports every add, remove and data
        /// change through ItemMoved.
        /// </summary>
        class CustomModel : GraphLinksModel<DiagramItem, long, string, DiagramLine>
        {
            /// <summary>
            /// Diagram whose property changes are forwarded as model changes; null when nothing is
            /// loaded, and then InsertLink refuses to create lines.
            /// </summary>
            private DiagramInfo mInfo;
            private bool mIsHandlingDrop;
            /// <summary>
            /// Above zero while an undo or redo is applying a value, so handlePartPropertyChanged
            /// does not record those values as auto styles.
            /// </summary>
            private int mUndoRedoCount;
            /// <summary>
            /// Last recorded change for each pair of property name and owning type, kept separately
            /// for items and lines. applyAutoStyle replays these onto new parts.
            /// </summary>
            private Dictionary<StylePropertyKey, Northwoods.GoXam.Model.ModelChangedEventArgs> mItemAutoStyles;
            private Dictionary<StylePropertyKey, Northwoods.GoXam.Model.ModelChangedEventArgs> mLineAutoStyles;
            private int mAutoStyleSuspendCount;
            /// <summary>
            /// Line type for the next InsertLink only; InsertLink clears it after use, and
            /// CustomLinkingTool sets it just for the duration of its mouse-up.
            /// </summary>
            private LineType? mOverrideNewLineType;

            #region Events

            public event EventHandler<GroupingUpdatedEventArgs> GroupingUpdated;
            public event EventHandler<ItemMovedEventArgs> ItemMoved;

            #endregion // Events

            #region Fields

            /// <summary>
            /// Shared empty array returned for a null item or null SubitemIds, so GoXam never
            /// enumerates a null member list.
            /// </summary>
            private static readonly long[] EmptySubitemIds = new long[0];

            #endregion // Fields

            #region Constructors

            /// <summary>
            /// The default template, ShapeTemplate, serves the empty category returned for shapes
            /// and for any item type without a named category. FindResource throws if a key is
            /// missing, so every listed resource must exist in the control's resources.
            /// </summary>
            static internal void InitializeNodeTemplates(DiagramControl resourceSource, Northwoods.GoXam.DataTemplateDictionary dictionary)
            {
                dictionary.Default = (DataTemplate)resourceSource.FindResource("ShapeTemplate");
                dictionary.Add("Image", (DataTemplate)resourceSource.FindResource("ImageTemplate"));
                dictionary.Add("Button", (DataTemplate)resourceSource.FindResource("ButtonTemplate"));
                dictionary.Add("TextBox", (DataTemplate)resourceSource.FindResource("TextBoxTemplate"));
                dictionary.Add("TextArea", (DataTemplate)resourceSource.FindResource("TextAreaTemplate"));
                dictionary.Add("Label", (DataTemplate)resourceSource.FindResource("LabelTemplate"));
                dictionary.Add("Breadcrumb", (DataTemplate)resourceSource.FindResource("BreadcrumbTemplate"));
                dictionary.Add("HorizontalScrollBar", (DataTemplate)resourceSource.FindResource("HorizontalScrollBarControlTemplate"));
                dictionary.Add("VerticalScrollBar", (DataTemplate)resourceSource.FindResource("VerticalScrollBarControlTemplate"));
                dictionary.Add("RadioButton", (DataTemplate)resourceSource.FindResource("RadioButtonTemplate"));
                dictionary.Add("CheckBox", (DataTemplate)resourceSource.FindResource("CheckBoxTemplate"));
                dictionary.Add("ListBox", (DataTemplate)resourceSource.FindResource("ListBoxTemplate"));
                dictionary.Add("ComboBox", (DataTemplate)resourceSource.FindResource("ComboBoxTemplate"));
                dictionary.Add("Menu", (DataTemplate)resourceSource.FindResource("MenuTemplate"));
                dictionary.Add("MenuBar", (DataTemplate)resourceSource.FindResource("MenuBarTemplate"));
                dictionary.Add("HorizontalSplitter", (DataTemplate)resourceSource.FindResource("HorizontalSplitterControlTemplate"));
                dictionary.Add("VerticalSplitter", (DataTemplate)resourceSource.FindResource("VerticalSplitterControlTemplate"));
                dictionary.Add("HorizontalSeparator", (DataTemplate)resourceSource.FindResource("HorizontalSeparatorTemplate"));
                dictionary.Add("VerticalSeparator", (DataTemplate)resourceSource.FindResource("VerticalSeparatorTemplate"));
                dictionary.Add("TreeView", (DataTemplate)resourceSource.FindResource("TreeViewTemplate"));
                dictionary.Add("ProgressBar", (DataTemplate)resourceSource.FindResource("ProgressBarTemplate"));
                dictionary.Add("Slider", (DataTemplate)resourceSource.FindResource("SliderTemplate"));
                dictionary.Add("TagCloud", (DataTemplate)resourceSource.FindResource("TagCloudTemplate"));
                dictionary.Add("DataGrid", (DataTemplate)resourceSource.FindResource("DataGridTemplate"));
                dictionary.Add("Calendar", (DataTemplate)resourceSource.FindResource("CalendarTemplate"));
                dictionary.Add("FormatBar", (DataTemplate)resourceSource.FindResource("FormatBarTemplate"));
                dictionary.Add("SmallRibbonButton", (DataTemplate)resourceSource.FindResource("SmallRibbonButtonTemplate"));
                dictionary.Add("LargeRibbonButton", (DataTemplate)resourceSource.FindResource("LargeRibbonButtonTemplate"));
                dictionary.Add("StickyNote", (DataTemplate)resourceSource.FindResource("StickyNoteTemplate"));
                dictionary.Add("LoremIpsum", (DataTemplate)resourceSource.FindResource("LoremIpsumTemplate"));
            }

            /// <summary>
            /// DiagramGroup data gets an empty category and therefore this default GroupTemplate;
            /// the named entries cover the container controls.
            /// </summary>
            static internal void InitializeGroupTemplates(DiagramControl resourceSource, Northwoods.GoXam.DataTemplateDictionary dictionary)
            {
                dictionary.Default = (DataTemplate)resourceSource.FindResource("GroupTemplate");
                dictionary.Add("GroupBox", (DataTemplate)resourceSource.FindResource("GroupBoxTemplate"));
                dictionary.Add("Window", (DataTemplate)resourceSource.FindResource("WindowTemplate"));
                dictionary.Add("Browser", (DataTemplate)resourceSource.FindResource("BrowserTemplate"));
                dictionary.Add("TabControl", (DataTemplate)resourceSource.FindResource("TabControlTemplate"));
                dictionary.Add("Panel", (DataTemplate)resourceSource.FindResource("PanelTemplate"));
                dictionary.Add("Accordion", (DataTemplate)resourceSource.FindResource("AccordionTemplate"));
                dictionary.Add("Ribbon", (DataTemplate)resourceSource.FindResource("RibbonTemplate"));
                dictionary.Add("RibbonGroup", (DataTemplate)resourceSource.FindResource("RibbonGroupTemplate"));
                dictionary.Add("AppleIPadFrame", (DataTemplate)resourceSource.FindResource("AppleIPadFrameTemplate"));
            }

            /// <summary>
            /// The path strings name the data properties GoXam reads for keys, grouping and line
            /// ends. Unconnected links are allowed so lines can have loose ends; all cycles are
            /// allowed; and NodeKeyIsNodeData is false, so Id rather than the object is the key.
            /// </summary>
            public CustomModel()
            {
                ValidUnconnectedLinks = ValidUnconnectedLinks.Allowed;
                GroupNodePath = "ParentGroupId";
                LinkFromPath = "FromItemId";
                LinkToPath = "ToItemId";
                LinkFromParameterPath = "FromItemPort";
                LinkToParameterPath = "ToItemPort";
                MemberNodesPath = "SubitemIds";
                NodeIsGroupPath = "IsGroup";
                NodeKeyPath = "Id";
                ValidCycle = ValidCycle.All;
                NodeKeyIsNodeData = false;
                mItemAutoStyles = new Dictionary<StylePropertyKey, Northwoods.GoXam.Model.ModelChangedEventArgs>();
                mLineAutoStyles = new Dictionary<StylePropertyKey, Northwoods.GoXam.Model.ModelChangedEventArgs>();
            }

            #endregion // Constructors

            /// <summary>
            /// Moves the PropertyChanged subscription from the old diagram to the new one before
            /// raising the change, so the old diagram's later changes no longer reach the model;
            /// the raised change carries both old and new values.
            /// </summary>
            public DiagramInfo Info
            {
                get { return mInfo; }
                set
                {
                    if (mInfo != null)
                    {
                        mInfo.PropertyChanged -= mInfo_PropertyChanged;
                    }

                    DiagramInfo oldValue = mInfo;
                    mInfo = value;

                    if (mInfo != null)
                    {
                        mInfo.PropertyChanged += mInfo_PropertyChanged;
                    }

                    RaisePropertyChanged("Info", this, oldValue, value);
                }
            }

            /// <summary>
            /// Set by CustomDraggingTool only around DropOnto; modifyGroupNodeKey applies its
            /// ancestor check and group collapsing only while it is true.
            /// </summary>
            public bool IsHandlingDrop
            {
                get { return mIsHandlingDrop; }
                set { mIsHandlingDrop = value; }
            }
            
            public LineType? OverrideNewLineType
            {
                get { return mOverrideNewLineType; }
                set { mOverrideNewLineType = value; }
            }

            #region Methods

            /// <summary>
            /// Counted, so nested suspensions must all be resumed; ResumeAutoStyling never lets the
            /// count drop below zero.
            /// </summary>
            public void SuspendAutoStyling()
            {
                mAutoStyleSuspendCount++;
            }

            public void ResumeAutoStyling()
            {
                if (mAutoStyleSuspendCount > 0)
                {
                    mAutoStyleSuspendCount--;
                }
            }

            public void ApplyAutoStyle(DiagramItem item)
            {
                applyAutoStyle(item, mItemAutoStyles);
            }

            public void ApplyAutoStyle(DiagramLine line)
            {
                applyAutoStyle(line, mLineAutoStyles);
            }

            internal void CopyAutoStyleValues(object target)
            {
                copyAutoStyleValues(target);
            }
            
            /// <summary>
            /// Does nothing while suspended, during a Paste transaction, when the diagram disables
            /// auto styling, or while Ctrl is held. Otherwise it picks, for each property, the
            /// recorded entry whose key type is the most derived one the target is assignable to,
            /// and replays it onto the target.
            /// </summary>
            private void applyAutoStyle(object target,
                Dictionary<StylePropertyKey,Northwoods.GoXam.Model.ModelChangedEventArgs> styles)
            {
                if (mAutoStyleSuspendCount > 0 ||
                    UndoManager.CurrentTransactionName == Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_Paste ||
                    (Info != null && !Info.EnableAutoStyling) ||
                    ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                {
                    return;
                }

                // Recorded keys are compared with this style type of the target, not with the
                // object's runtime type.
                Type baseType = StyleHelper.GetTypeForObject(target);

                // Merge by property allowing inhertance:
                // - Only one auto style is applied for each property but derived styles
				//   take preference
                Dictionary<string, KeyValuePair<Type, Northwoods.GoXam.Model.ModelChangedEventArgs>> arguments = new Dictionary<string, KeyValuePair<Type, Northwoods.GoXam.Model.ModelChangedEventArgs>>();
                
                // Merge rule: for each property, an entry keyed on a more derived type replaces
                // one keyed on its base type, whatever the dictionary's order. Example: with
                // (Fill, A) red and (Fill, B) blue, where B derives from A, and a target of type
                // B: if A is seen first, walking B's base chain reaches A and blue replaces red;
                // if B is seen first, A's chain never reaches B, so blue stays.
                foreach (KeyValuePair<StylePropertyKey, Northwoods.GoXam.Model.ModelChangedEventArgs> pair in styles)
                {
                    if (pair.Key.Type.IsAssignableFrom(baseType))
                    {
                        KeyValuePair<Type,Northwoods.GoXam.Model.ModelChangedEventArgs> oldPair;
                        
                        if (!arguments.TryGetValue(pair.Key.Name, out oldPair))
                        {
                            arguments.Add(pair.Key.Name, new KeyValuePair<Type, Northwoods.GoXam.Model.ModelChangedEventArgs>(pair.Key.Type, pair.Value));
                        }
                        else
                        {
                            Type derivedType = pair.Key.Type;
                            bool isDerived = false;
                            
                            while (derivedType != typeof(Object))
                            {                                
                                if (derivedType == oldPair.Key)
                                {
                                    isDerived = true;
                                    break;
                                }
                                
                                derivedType = derivedType.BaseType;
                            }
                            
                            if (isDerived)
                            {
                                arguments[pair.Key.Name] = new KeyValuePair<Type, Northwoods.GoXam.Model.ModelChangedEventArgs>(pair.Key.Type, pair.Value);
                            }
                        }
                    }
                }

                foreach (KeyValuePair<Type, Northwoods.GoXam.Model.ModelChangedEventArgs> pair in arguments.Values)
                {
                    // Each recorded change is cloned onto the target, keeping the recorded old and
                    // new values and parameters, and attached to this model; Redo then writes
                    // NewValue into the target's property.
                    Northwoods.GoXam.Model.ModelChangedEventArgs args = new Northwoods.GoXam.Model.ModelChangedEventArgs(pair.Value.PropertyName, target, pair.Value.OldValue, pair.Value.NewValue);
                    args.OldParam = pair.Value.OldParam;
                    args.NewParam = pair.Value.NewParam;
                    
                    args.Model = this;

                    // Changes that cannot be redone, such as ones without a usable property, are
                    // skipped rather than applied.
                    if (args.CanRedo())
                    {
                        args.Redo();                        
                    }
                }
            }

            /// <summary>
            /// Seeds the style tables from the target's present property values, for every
            /// auto-style property whose owning type appears in the target's type chain and that
            /// has no entry yet. Old and new values are both the current value. A target that is
            /// neither item nor line has no table, so nothing is added.
            /// </summary>
            private void copyAutoStyleValues(object target)
            {
                Dictionary<StylePropertyKey,Northwoods.GoXam.Model.ModelChangedEventArgs> styles;
                
                if (target is DiagramItem)
                {
                    styles = mItemAutoStyles;
                }
                else if (target is DiagramLine)
                {
                    styles = mLineAutoStyles;
                }
                else
                {
                    styles = null;
                }
                
                Type childType = target.GetType();

                // The property array is fetched once when the loop starts, so reassigning
                // childType inside the loop does not change what is enumerated.
                foreach (PropertyInfo childProperty in childType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    HashSet<Type> parentTypes;
                    
                    if (StyleHelper.AutoStylePropertyTable.TryGetValue(childProperty.Name, out parentTypes))
                    {
                        childType = StyleHelper.GetTypeForObject(target);
                        
                        // Walks the base-type chain up to Object, adding a key for each type that
                        // AutoStylePropertyTable lists as an owner of this property.
                        while (childType != typeof(Object))
                        {                                
                            if (parentTypes.Contains(childType))
                            {
                                StylePropertyKey key = new StylePropertyKey(childProperty.Name, childType);
                                
                                if (styles != null && !styles.ContainsKey(key))
                                {
                                    object value = childProperty.GetValue(target, null);
                                    
                                    var args = new Northwoods.GoXam.Model.ModelChangedEventArgs(childProperty.Name, target, value, value);                                        
                                    args.Model = this;
                                    
                                    styles.Add(key, args);
                                }
                            }
                            
                            childType = childType.BaseType;
                        }
                    }
                }
            }

            #endregion

            protected override void HandleNodePropertyChanged(object sender, 
                                                              PropertyChangedEventArgs e)
            {
                // The base runs first so GoXam has processed the change before it is recorded and
                // ItemMoved is raised.
                base.HandleNodePropertyChanged(sender, e);
                handlePartPropertyChanged(e);
            }

            protected override void HandleLinkPropertyChanged(object sender, 
                                                              PropertyChangedEventArgs e)
            {
                base.HandleLinkPropertyChanged(sender, e);
                handlePartPropertyChanged(e);
            }

            /// <summary>
            /// Records user edits of auto-style properties, so the last value set becomes the style
            /// for new parts. Example: setting a fill on an item stores the change under the fill
            /// property for each owning type in the item's type chain, replacing earlier entries.
            /// Any property change on a ModelObject, not only moves, also raises ItemMoved for
            /// extent tracking.
            /// </summary>
            private void handlePartPropertyChanged(PropertyChangedEventArgs e)
            {
                // Skipped while ChangeDataValue is applying an undo or redo, so stepping through
                // history neither changes the recorded styles nor raises ItemMoved.
                if (mUndoRedoCount == 0)
                {
                    var args = e as Northwoods.GoXam.Model.ModelChangedEventArgs;

                    if (args != null && args.Data != null)
                    {
                        Dictionary<StylePropertyKey,Northwoods.GoXam.Model.ModelChangedEventArgs> styles;
                        
                        if (args.Data is DiagramItem)
                        {
                            styles = mItemAutoStyles;
                        }
                        else if (args.Data is DiagramLine)
                        {
                            styles = mLineAutoStyles;
                        }
                        else
                        {
                            styles = null;
                        }
                        
                        HashSet<Type> parentTypes;
                    
                        if (StyleHelper.AutoStylePropertyTable.TryGetValue(args.PropertyName, out parentTypes))
                        {
                            Type childType = StyleHelper.GetTypeForObject(args.Data);
                            
                            while (childType != typeof(Object))
                            {                                
                                if (parentTypes.Contains(childType))
                                {
                                    StylePropertyKey key = new StylePropertyKey(args.PropertyName, childType);
                                    
                                    if (styles != null)
                                    {
                                        // Indexer assignment overwrites the previous entry, unlike
                                        // copyAutoStyleValues, which only fills missing keys.
                                        styles[key] = args;
                                    }
                                }
                                
                                childType = childType.BaseType;
                            }
                        }
                        
                        var data = args.Data as ModelObject;
                        if (data != null)
                        {
                            OnItemMoved(new ItemMovedEventArgs(data, false));
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the template category for an item. Checks use `is`, which also matches
            /// subclasses, so a type derived from one tested earlier gets the earlier category; new
            /// types must be placed with this order in mind. Shapes, groups and unmatched types get
            /// the empty category and so the default templates.
            /// </summary>
            protected override string FindCategoryForNode(DiagramItem nodedata)
            {
                if (nodedata is DiagramShape)
                {
                    return string.Empty;
                }
                else if (nodedata is DiagramImage)
                {
                    return "Image";
                }
                else if (nodedata is DiagramGroup)
                {
                    return string.Empty;
                }
                else if (nodedata is DiagramHorizontalSeparator)
                {
                    return "HorizontalSeparator";
                }
                else if (nodedata is DiagramVerticalSeparator)
                {
                    return "VerticalSeparator";
                }
                else if (nodedata is DiagramUIElement)
                {
                    if (nodedata is DiagramButton)
                    {
                        return "Button";
                    }
                    else if (nodedata is DiagramGroupBox)
                    {
                        return "GroupBox";
                    }
                    else if (nodedata is DiagramUIWindow)
                    {
                        return "Window";
                    }
                    else if (nodedata is DiagramBrowser)
                    {
                        return "Browser";
                    }
                    else if (nodedata is DiagramTabControl)
                    {
                        return "TabControl";
                    }
                    else if (nodedata is Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements.DiagramPanel)
                    {
                        return "Panel";
                    }
                    else if (nodedata is DiagramTextBox)
                    {
                        return "TextBox";
                    }
                    else if (nodedata is DiagramTextArea)
                    {
                        return "TextArea";
                    }
                    else if (nodedata is DiagramLabel)
                    {
                        return "Label";
                    }
                    else if (nodedata is DiagramHorizontalScrollBar)
                    {
                        return "HorizontalScrollBar";
                    }
                    else if (nodedata is DiagramVerticalScrollBar)
                    {
                        return "VerticalScrollBar";
                    }
                    else if (nodedata is DiagramRadioButton)
                    {
                        return "RadioButton";
                    }
                    else if (nodedata is DiagramCheckBox)
                    {
                        return "CheckBox";
                    }
                    else if (nodedata is DiagramListBox)
                    {
                        return "ListBox";
                    }
                    else if (nodedata is DiagramComboBox)
                    {
                        return "ComboBox";
                    }
                    else if (nodedata is DiagramBreadcrumb)
                    {
                        return "Breadcrumb";
                    }
                    else if (nodedata is DiagramMenuBar)
                    {
                        return "MenuBar";
                    }
                    else if (nodedata is DiagramMenu)
                    {
                        return "Menu";
                    }
                    else if (nodedata is DiagramHorizontalSplitter)
                    {
                        return "HorizontalSplitter";
                    }
                    else if (nodedata is DiagramVerticalSplitter)
                    {
                        return "VerticalSplitter";
                    }
                    else if (nodedata is DiagramTreeView)
                    {
                        return "TreeView";
                    }
                    else if (nodedata is DiagramProgressBar)
                    {
                        return "ProgressBar";
                    }
                    else if (nodedata is DiagramSlider)
                    {
                        return "Slider";
                    }
                    else if (nodedata is DiagramTagCloud)
                    {
                        return "TagCloud";
                    }
                    else if (nodedata is DiagramDataGrid)
                    {
                        return "DataGrid";
                    }
                    else if (nodedata is DiagramCalendar)
                    {
                        return "Calendar";
                    }
                    else if (nodedata is DiagramFormatBar)
                    {
                        return "FormatBar";
                    }
                    else if (nodedata is DiagramAccordion)
                    {
                        return "Accordion";
                    }
                    else if (nodedata is DiagramRibbon)
                    {
                        return "Ribbon";
                    }
                    else if (nodedata is DiagramRibbonGroup)
                    {
                        return "RibbonGroup";
                    }
                    else if (nodedata is DiagramSmallRibbonButton)
                    {
                        return "SmallRibbonButton";
                    }
                    else if (nodedata is DiagramLargeRibbonButton)
                    {
                        return "LargeRibbonButton";
                    }
                    else if (nodedata is AppleIPadFrame)
                    {
                        return "AppleIPadFrame";
                    }
                    else if (nodedata is StickyNote)
                    {
                        return "StickyNote";
                    }
                    else if (nodedata is LoremIpsum)
                    {
                        return "LoremIpsum";
                    }
                }
                
                return string.Empty;
            }

            /// <summary>
            /// Creates the data for a line drawn by the linking tool. It returns null when no
            /// diagram is loaded. The type is the one-time override or Routed, and the override is
            /// cleared immediately so only this line uses it. A null end item gives key 0, and auto
            /// style is applied before the line enters the model.
            /// </summary>
            protected override DiagramLine InsertLink(DiagramItem fromdata, string fromparam, DiagramItem todata, string toparam)
            {
                if (Info == null)
                {
                    return null;
                }
                else
                {
                    DiagramLine line = new DiagramLine(Info) { LineType = this.OverrideNewLineType ?? LineType.Routed };
                    mOverrideNewLineType = null;
                    
                    line.FromItemId = FindKeyForNode(fromdata);
                    line.FromItemPort = fromparam;
                    line.ToItemId = FindKeyForNode(todata);
                    line.ToItemPort = toparam;

                    ApplyAutoStyle(line);

                    InsertLink(line);
                    return line;
                }
            }

            /// <summary>
            /// Only changes reported as ModelChangedEventArgs are forwarded, with both old and new
            /// values and parameters, so diagram-level edits go through the model's change handling
            /// like part edits; plain PropertyChangedEventArgs are dropped.
            /// </summary>
            private void mInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                var args = e as Northwoods.GoXam.Model.ModelChangedEventArgs;

                if (args != null)
                {
                    RaisePropertyChanged(args.PropertyName, mInfo, args.OldValue, args.OldParam, args.NewValue, args.NewParam);
                }
            }

            /// <summary>
            /// Additions and removals are reported to ItemMoved before the base processes the
            /// change; a removal sets IsDeleted, which can make the extent be rebuilt.
            /// </summary>
            protected override void OnChanged(Northwoods.GoXam.Model.ModelChangedEventArgs e)
            {
                ModelObject data = e.Data as ModelObject;
                if (data != null)
                {
                    if (e.Change == ModelChange.AddedNode ||
                        e.Change == ModelChange.AddedLink)
                    {
                        OnItemMoved(new ItemMovedEventArgs(data, false));
                    }
                    else if (e.Change == ModelChange.RemovedNode ||
                             e.Change == ModelChange.RemovedLink)
                    {
                        OnItemMoved(new ItemMovedEventArgs(data, true));
                    }
                }

                base.OnChanged(e);
            }
                                    
            /// <summary>
            /// All lines share one template, since the category is always empty.
            /// </summary>
            protected override string FindCategoryForLink(DiagramLine linkdata)
            {
                return string.Empty;
            }

            /// <summary>
            /// The key and link-end lookups below map a null argument to key 0, an empty port
            /// string or the empty member list, rather than throwing.
            /// </summary>
            protected override long FindKeyForNode(DiagramItem nodedata)
            {
                return (nodedata != null) ? nodedata.Id : 0;
            }

            protected override bool FindIsGroupForNode(DiagramItem nodedata)
            {
                return (nodedata != null && nodedata.IsGroup);
            }

            protected override long FindGroupKeyForNode(DiagramItem nodedata)
            {
                return (nodedata != null) ? nodedata.ParentGroupId : 0;
            }

            protected override System.Collections.IEnumerable FindMemberNodeKeysForNode(DiagramItem nodedata)
            {
                return (nodedata != null) ? (nodedata.SubitemIds ?? EmptySubitemIds) : EmptySubitemIds;
            }

            protected override long FindFromNodeKeyForLink(DiagramLine linkdata)
            {
                return (linkdata != null) ? linkdata.FromItemId : 0;
            }

            protected override long FindToNodeKeyForLink(DiagramLine linkdata)
            {
                return (linkdata != null) ? linkdata.ToItemId : 0;
            }

            protected override string FindFromParameterForLink(DiagramLine linkdata)
            {
                return (linkdata != null) ? linkdata.FromItemPort : string.Empty;
            }

            protected override string FindToParameterForLink(DiagramLine linkdata)
            {
                return (linkdata != null) ? linkdata.ToItemPort : string.Empty;
            }

            /// <summary>
            /// With a diagram loaded it reports success without changing the key, leaving Id
            /// uniqueness to the item data; the base logic runs only when Info is null.
            /// </summary>
            protected override bool MakeNodeKeyUnique(DiagramItem nodedata)
            {
                return (Info != null) || base.MakeNodeKeyUnique(nodedata);
            }

            protected override void ModifyLinkFromPort(DiagramLine linkdata, long nodekey, string portparam)
            {
                if (linkdata != null)
                {
                    linkdata.FromItemId = nodekey;
                    linkdata.FromItemPort = portparam;
                }
            }

            protected override void ModifyLinkToPort(DiagramLine linkdata, long nodekey, string portparam)
            {
                if (linkdata != null)
                {
                    linkdata.ToItemId = nodekey;
                    linkdata.ToItemPort = portparam;
                }
            }

            /// <summary>
            /// Only groups take member lists. An IList&lt;long&gt; or null is stored; any other
            /// enumerable type leaves SubitemIds unchanged.
            /// </summary>
            protected override void ModifyMemberNodeKeys(DiagramItem nodedata, System.Collections.IEnumerable membernodekeys)
            {
                if (nodedata != null)
                {
                    var keys = membernodekeys as IList<long>;

                    if (nodedata.IsGroup)
                    {
                        if (keys != null || membernodekeys == null)
                        {
                            nodedata.SubitemIds = keys;
                        }
                    }
                }
            }

            protected override void ModifyGroupNodeKey(DiagramItem nodedata, long groupkey)
            {
                modifyGroupNodeKey(nodedata, groupkey, false);
            }

            /// <summary>
            /// Plain ordinal string equality; two null parameters count as equal.
            /// </summary>
            protected override bool IsEqualPortParameters(string a, string b)
            {
                return a == b;
            }

            /// <summary>
            /// Moves an item between groups, keeping ParentGroupId and both parents' SubitemIds in
            /// step. During a drop, leaving a DiagramGroup for a non-group can do nothing, if the
            /// target is a higher ancestor, or dissolve emptied groups. Example: group G at the
            /// root holds A and B; A is dropped onto panel P, so A joins P, G is left with B, B
            /// moves to the root and G is removed.
            /// </summary>
            private void modifyGroupNodeKey(DiagramItem nodedata, long groupkey, bool ignoreDropState)
            {
                if (Info != null && nodedata != null)
                {
                    DiagramItem oldParent;

                    if (nodedata.ParentGroupId != 0)
                    {
                        oldParent = Info.Items.GetById(nodedata.ParentGroupId);
                    }
                    else
                    {
                        oldParent = null;
                    }

                    DiagramItem newParent;

                    if (groupkey != 0)
                    {
                        newParent = Info.Items.GetById(groupkey);
                    }
                    else
                    {
                        newParent = null;
                    }

                    List<DiagramItem> ancestorList = null;

                    if (oldParent != null)
                    {
                        // ignoreDropState is true only on the recursive call for a dissolved
                        // group's last member, so that move never starts another collapse.
                        if (!ignoreDropState && mIsHandlingDrop &&
                            oldParent is DiagramGroup &&
                            !(newParent is DiagramGroup))
                        {
                            ancestorList = new List<DiagramItem>();

                            DiagramItem item = oldParent;
                            bool isItemAncestor = false;

                            // Collects the chain of enclosing DiagramGroups. If the new parent is
                            // found above the first one, the whole move is abandoned, leaving the
                            // item where it was.
                            while (item is DiagramGroup)
                            {
                                ancestorList.Add(item);

                                if (item.ParentGroupId != 0)
                                {
                                    item = Info.Items.GetById(item.ParentGroupId);
                                    if (item == newParent)
                                    {
                                        isItemAncestor = true;
                                    }
                                }
                                else
                                {
                                    item = null;
                                }
                            }

                            if (isItemAncestor)
                            {
                                return;
                            }
                        }

                        oldParent.SubitemIds.Remove(nodedata.Id);
                    }

                    nodedata.ParentGroupId = groupkey;

                    if (newParent != null)
                    {
                        newParent.SubitemIds.Add(nodedata.Id);
                    }

                    if (ancestorList != null)
                    {
                        // Each collected group left with at most one member is dissolved: a single
                        // remaining member goes to that group's parent, or to the root (0), and
                        // then the group node is removed.
                        foreach (DiagramItem item in ancestorList)
                        {
                            if (item is DiagramGroup && item.SubitemIds.Count <= 1)
                            {
                                if (item.SubitemIds.Count == 1)
                                {
                                    long parentId;

                                    if (item.ParentGroupId != 0)
                                    {
                                        parentId = Info.Items.GetById(item.ParentGroupId).Id;
                                    }
                                    else
                                    {
                                        parentId = 0;
                                    }

                                    modifyGroupNodeKey(Info.Items.GetById(item.SubitemIds[0]), parentId, true);
                                }

                                RemoveNode(item);
                            }
                        }
                    }

                    // Undo and redo replay grouping changes without raising GroupingUpdated, and a
                    // move that keeps the same parent raises nothing.
                    if (!UndoManager.IsUndoingRedoing && oldParent != newParent)
                    {
                        OnGroupingUpdated(new GroupingUpdatedEventArgs(nodedata, oldParent, newParent));
                    }
                }
            }

            /// <summary>
            /// Before the base deletes the item, its id is taken out of the parent's member list.
            /// If the item is a group, its members that still point to it are promoted to its
            /// parent, or to the root when there is none. Example: P contains G, which contains X;
            /// deleting G sets X.ParentGroupId to P.Id and adds X to P.SubitemIds.
            /// </summary>
            protected override void DeleteNode(DiagramItem nodedata)
            {
                if (Info != null)
                {
                    long parentId = nodedata.ParentGroupId;
                    DiagramItem parent;

                    if (Info.Items.TryGetById(parentId, out parent) && parent != null)
                    {
                        if (parent.SubitemIds.Contains(nodedata.Id))
                        {
                            parent.SubitemIds.Remove(nodedata.Id);
                        }
                    }
                    else
                    {
                        parentId = 0;
                    }

                    if (nodedata.IsGroup)
                    {
                        foreach (var memberId in nodedata.SubitemIds)
                        {
                            DiagramItem member;

                            if (Info.Items.TryGetById(memberId, out member))
                            {
                                if (member.ParentGroupId == nodedata.Id)
                                {
                                    member.ParentGroupId = parentId;

                                    if (parent != null)
                                    {
                                        parent.SubitemIds.Add(member.Id);
                                    }
                                }
                            }
                        }
                    }
                }

                base.DeleteNode(nodedata);
            }

            /// <summary>
            /// Undo and redo apply values through here. The counter is raised around the base call
            /// and lowered in finally, so handlePartPropertyChanged ignores these values and the
            /// count stays balanced even if the base throws.
            /// </summary>
            protected override void ChangeDataValue(Northwoods.GoXam.Model.ModelChangedEventArgs e, bool undo)
            {
                try
                {
                    mUndoRedoCount++;
                    base.ChangeDataValue(e, undo);
                }
                finally
                {
                    mUndoRedoCount--;
                }
            }

            /// <summary>
            /// Raised only from modifyGroupNodeKey, when the parent really changed and no undo or
            /// redo is in progress.
            /// </summary>
            protected virtual void OnGroupingUpdated(GroupingUpdatedEventArgs e)
            {
                if (GroupingUpdated != null)
                {
                    GroupingUpdated(this, e);
                }
            }

            protected virtual void OnItemMoved(ItemMovedEventArgs e)
            {
                if (ItemMoved != null)
                {
                    ItemMoved(this, e);
                }
            }
        }

        /// <summary>
        /// Creates this control's node and link classes, writes line routes back into
        /// DiagramLine.Points, attaches new parts to the current diagram with auto style, and
        /// dissolves groups left with at most one member after deletion. When the part manager
        /// belongs to an Overview, the data-changing steps are skipped.
        /// </summary>
        class CustomPartManager : PartManager
        {
            #region Constructors

            public CustomPartManager()
            {
                UpdatesRouteDataPoints = true;
            }

            /// <summary>
            /// When the same part manager type serves an Overview, every method that changes data
            /// returns early.
            /// </summary>
            private bool IsOverviewManager
            {
                get { return (Diagram is Overview); }
            }

            #endregion // Constructors

            #region Methods

            /// <summary>
            /// Removes every adornment from all current nodes and links; called by loadDiagram
            /// before the sources are swapped.
            /// </summary>
            public void Unbind()
            {
                var partsToUnbind = new List<Part>();

                foreach (var node in Nodes)
                {
                    clearPartAdornments(node);
                    partsToUnbind.Add(node);
                }

                foreach (var link in Links)
                {
                    clearPartAdornments(link);
                    partsToUnbind.Add(link);
                }
            }

            /// <summary>
            /// Writes linkForRoute's route points into linkForData's DiagramLine. The relinking
            /// tool uses this to store the temporary link's path on the original line.
            /// </summary>
            public void UpdateLinkPoints(Link linkForRoute, Link linkForData)
            {
                updateRouteDataPoints(linkForRoute, linkForData);
            }

            public void LinkModel(CustomModel model)
            {
                model.GroupingUpdated += model_GroupingUpdated;
            }

            /// <summary>
            /// When an item ends up outside any DiagramGroup, its node is brought to the front and
            /// its ordered layer is told to recompute the order, so the new z-order is applied at
            /// once.
            /// </summary>
            private void model_GroupingUpdated(object sender, GroupingUpdatedEventArgs e)
            {
                var node = FindNodeForData(e.Item, Diagram.Model);
                if (node != null && !(e.NewParent is DiagramGroup))
                {
                    var diagramControl = (DiagramControl)Diagram;
                    OrderHelper.BringToFront(diagramControl, new Node[] { node });

                    OrderedNodeLayer orderedNodeLayer = node.Layer as OrderedNodeLayer;
                    if (orderedNodeLayer != null)
                    {
                        orderedNodeLayer.InvalidateOrder();
                    }
                }
            }

            /// <summary>
            /// Before the base deletes anything, deleted items are detached from their
            /// DiagramGroups and those groups are remembered. Afterwards, each remembered group
            /// that still exists with at most one member is dissolved. Example: deleting A from
            /// group G with A and B leaves B, so B moves to G's parent and G is deleted. Deleting
            /// both leaves G empty, and it is deleted directly.
            /// </summary>
            public override void DeleteParts(IEnumerable<Part> coll)
            {
                if (IsOverviewManager)
                {
                    return;
                }

                var model = (ISubGraphModel)Diagram.Model;
                var groupsToBeCollapsed = new HashSet<DiagramGroup>();
                var diagramInfo = ((DiagramControl)Diagram).DiagramInfo;

                foreach (Part part in coll)
                {
                    var data = part.Data as DiagramItem;

                    if (data != null && data.ParentGroupId != 0)
                    {
                        var group = diagramInfo.Items.GetById(data.ParentGroupId) as DiagramGroup;
                        if (group != null)
                        {
                            model.SetGroupNode(data, null);

                            groupsToBeCollapsed.Add(group);
                        }
                    }
                }

                base.DeleteParts(coll);

                foreach (DiagramGroup group in groupsToBeCollapsed)
                {
                    // Skips groups that were themselves part of the deleted collection.
                    if (diagramInfo.Items.ContainsId(group.Id))
                    {
                        if (group.SubitemIds.Count <= 1)
                        {
                            if (group.SubitemIds.Count == 1)
                            {
                                DiagramItem parent;

                                if (group.ParentGroupId != 0)
                                {
                                    parent = diagramInfo.Items.GetById(group.ParentGroupId);
                                }
                                else
                                {
                                    parent = null;
                                }

                                var member = diagramInfo.Items.GetById(group.SubitemIds[0]);

                                model.SetGroupNode(member, parent);
                            }

                            var nodeToRemove = FindNodeForData(group, Diagram.Model);
                            if (nodeToRemove != null)
                            {
                                base.DeleteParts(new Part[] { nodeToRemove });
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// After the base copy, each copied line whose original has a route of more than one
            /// point gets the original's Points, both in its data and on its route, so the copy
            /// keeps the original's path.
            /// </summary>
            public override Northwoods.GoXam.Model.ICopyDictionary CopyParts(IEnumerable<Part> coll, Northwoods.GoXam.Model.IDiagramModel destmodel)
            {
                var dictionary = base.CopyParts(coll, destmodel);

                foreach (var originalLink in dictionary.SourceCollection.Links)
                {
                    var originalDataLine = originalLink as DiagramLine;
                    var originalPart = FindLinkForData(originalDataLine, Diagram.Model);

                    if (originalPart != null && originalPart.Route.PointsCount > 1)
                    {
                        var copiedDataLine = dictionary.FindCopiedLink(originalDataLine) as DiagramLine;

                        if (copiedDataLine != null)
                        {
                            copiedDataLine.Points = originalDataLine.Points;
                            var copiedPart = FindLinkForData(copiedDataLine, Diagram.Model);
                            if (copiedPart != null)
                            {
                                copiedPart.Route.Points = copiedDataLine.Points;
                            }
                        }
                    }
                }

                return dictionary;
            }

            /// <summary>
            /// Lines on temporary layers, the tool previews, always get auto style. Lines on real
            /// layers get it only when AssignDiagram returns true. Either way their type becomes
            /// the last selected type for the next line. Saved Points are then applied to the
            /// route.
            /// </summary>
            protected override void OnLinkAdded(Link link)
            {
                base.OnLinkAdded(link);

                if (IsOverviewManager)
                {
                    return;
                }

                var line = link.Data as DiagramLine;

                if (line != null)
                {
                    var diagram = (DiagramControl)Diagram;
                    var diagramInfo = diagram.DiagramInfo;

                    if (link.Layer != null && diagramInfo != null)
                    {
                        CustomModel model = diagram.Model;

                        if (!link.Layer.IsTemporary)
                        {
                            if (line.AssignDiagram(diagramInfo))
                            {
                                model.ApplyAutoStyle(line);
                                diagram.mLastSelectedLineType = line.LineType;
                            }
                        }
                        else
                        {
                            model.ApplyAutoStyle(line);
                            diagram.mLastSelectedLineType = line.LineType;
                        }
                    }

                    if (line.Points != null)
                    {
                        link.Route.Points = line.Points;
                    }
                }
            }

            /// <summary>
            /// Copies the route into the data as a new PointList, but only while
            /// UpdatesRouteDataPoints is true; loadDiagram turns it off until the first layout
            /// after a load completes.
            /// </summary>
            private void updateRouteDataPoints(Link linkForRoute, Link linkForData)
            {
                if (IsOverviewManager)
                {
                    return;
                }

                if (UpdatesRouteDataPoints)
                {
                    var data = linkForData.Data as DiagramLine;

                    if (data != null)
                    {
                        data.Points = new PointList(linkForRoute.Route.Points);
                    }
                }
            }

            protected override void UpdateRouteDataPoints(Link link)
            {
                updateRouteDataPoints(link, link);
            }

            /// <summary>
            /// Same rule as for lines: nodes on temporary layers always get auto style, and real
            /// nodes get it only when AssignDiagram returns true.
            /// </summary>
            protected override void OnNodeAdded(Northwoods.GoXam.Node node)
            {
                base.OnNodeAdded(node);

                if (IsOverviewManager)
                {
                    return;
                }

                var diagram = Diagram as DiagramControl;

                if (diagram != null)
                {
                    var item = node.Data as DiagramItem;
                    var diagramInfo = diagram.DiagramInfo;
                    
                    if (item != null && node.Layer != null && diagramInfo != null)
                    {
                        if (!node.Layer.IsTemporary)
                        {
                            if (item.AssignDiagram(diagramInfo))
                            {
                                ((CustomModel)Diagram.Model).ApplyAutoStyle(item);
                            }
                        }
                        else
                        {
                            ((CustomModel)Diagram.Model).ApplyAutoStyle(item);
                        }
                    }
                }
            }

            protected override void OnNodeRemoved(Northwoods.GoXam.Node node, Northwoods.GoXam.NodeLayer layer)
            {
                // Adornments are cleared before the base removes the part.
                handlePartRemoved(node);

                base.OnNodeRemoved(node, layer);
            }

            protected override void OnLinkRemoved(Link link, Northwoods.GoXam.LinkLayer layer)
            {
                handlePartRemoved(link);

                base.OnLinkRemoved(link, layer);
            }

            private void handlePartRemoved(Part part)
            {
                clearPartAdornments(part);

            }
            
            /// <summary>
            /// Categories are gathered first and removed in a second loop, so the Adornments
            /// collection is not changed while it is being enumerated.
            /// </summary>
            private void clearPartAdornments(Part part)
            {
                var adornmentNames = new List<string>();

                foreach (Part adornmentPart in part.Adornments)
                {
                    adornmentNames.Add(adornmentPart.Category);
                }

                foreach (string name in adornmentNames)
                {
                    part.SetAdornment(name, null);
                }
            }

            /// <summary>
            /// Group data that is a DiagramGroup gets a MouseOverDetectionGroup, which
            /// OnPreviewMouseMove stamps; other groups get CustomGroup and plain items get
            /// CustomNode. The PartBinding is both Content and DataContext, so templates bind
            /// through it, and an empty category keeps the part's default.
            /// </summary>
            protected override Northwoods.GoXam.Node MakeNodeForData(object nodedata, Northwoods.GoXam.Model.IDiagramModel model, bool isgroup, bool islinklabel, string category, DataTemplate templ)
            {
                Northwoods.GoXam.Node node;

                if (isgroup)
                {
                    if (nodedata is DiagramGroup)
                    {
                        node = new MouseOverDetectionGroup();
                    }
                    else
                    {
                        node = new CustomGroup();
                    }
                }
                else
                {
                    node = new CustomNode();
                }

                var binding = new PartBinding(node, nodedata);

                node.Content = binding;
                node.DataContext = binding;
                node.ContentTemplate = templ;
                node.IsLinkLabel = islinklabel;

                if (!string.IsNullOrEmpty(category))
                {
                    node.Category = category;
                }

                return node;
            }

            /// <summary>
            /// Builds every line as a CustomLink bound through a PartBinding, the same way as
            /// nodes.
            /// </summary>
            protected override Link MakeLinkForData(object linkdata, Northwoods.GoXam.Model.IDiagramModel model, DataTemplate templ, string category)
            {
                var link = new CustomLink();
                var binding = new PartBinding(link, linkdata);

                link.Content = binding;
                link.DataContext = binding;
                link.ContentTemplate = templ;

                if (!string.IsNullOrEmpty(category))
                {
                    link.Category = category;
                }

                return link;
            }

            #endregion // Methods
        }

        /// <summary>
        /// Changes only the transaction names: the start name and the final TransactionResult both
        /// go through TranslateToolTransaction, so the undo list shows the localized text.
        /// </summary>
        class CustomClickCreatingTool : ClickCreatingTool
        {
            #region Methods

            protected override bool StartTransaction(string tname)
            {
                return base.StartTransaction(TranslateToolTransaction(tname));
            }

            protected override bool StopTransaction()
            {
                TransactionResult = TranslateToolTransaction(TransactionResult);
                return base.StopTransaction();
            }

            #endregion // Methods
        }

        /// <summary>
        /// Same transaction renaming as the click-creating tool, applied to line reshaping.
        /// </summary>
        class CustomLinkReshapingTool : LinkReshapingTool
        {
            #region Methods

            protected override bool StartTransaction(string tname)
            {
                return base.StartTransaction(TranslateToolTransaction(tname));
            }

            protected override bool StopTransaction()
            {
                TransactionResult = TranslateToolTransaction(TransactionResult);
                return base.StopTransaction();
            }

            #endregion // Methods
        }

        /// <summary>
        /// Linking tool that counts itself into IsLinking, lights up the ports involved and gives
        /// new lines the last used line type.
        /// </summary>
        class CustomLinkingTool : Northwoods.GoXam.Tool.LinkingTool
        {
            #region Fields

            private DiagramControl mDiagram;
            /// <summary>
            /// Ports whose IsLinking is currently true, so they can all be cleared before the next
            /// set is marked.
            /// </summary>
            private List<LinkingPort> mLinkingPorts;

            #endregion // Fields

            #region Constructors

            public CustomLinkingTool(DiagramControl diagram)
            {
                mDiagram = diagram;
                mLinkingPorts = new List<LinkingPort>();
                // Ports within 16 units of the pointer can be found as link targets.
                PortGravity = 16;
            }

            #endregion // Constructors

            #region Methods

            /// <summary>
            /// Clears every marked port, then marks the original ends and the current target, if
            /// they are LinkingPort elements. Being called on every mouse move lets the highlight
            /// follow TargetPort.
            /// </summary>
            private void updateIsLinking(bool addActivePorts)
            {
                foreach (LinkingPort port in mLinkingPorts)
                {
                    port.IsLinking = false;
                }

                mLinkingPorts.Clear();

                if (addActivePorts)
                {
                    addLinkingPort(OriginalFromPort);
                    addLinkingPort(OriginalToPort);
                    addLinkingPort(TargetPort);
                }
            }

            private void addLinkingPort(FrameworkElement port)
            {
                var linkingPort = port as LinkingPort;

                if (linkingPort != null)
                {
                    mLinkingPorts.Add(linkingPort);
                    linkingPort.IsLinking = true;
                }
            }

            /// <summary>
            /// startLinking runs before the base and stopLinking after the base in DoStop, so
            /// IsLinking spans the whole operation.
            /// </summary>
            public override void DoStart()
            {
                mDiagram.startLinking();
                base.DoStart();
                updateIsLinking(true);
            }

            public override void DoStop()
            {
                base.DoStop();
                mDiagram.stopLinking();
                updateIsLinking(false);
            }

            public override void DoMouseMove()
            {
                base.DoMouseMove();
                updateIsLinking(true);
            }

            /// <summary>
            /// Replaces the base check entirely: the control must be editable and allow links, the
            /// model modifiable, the left button down, and a linkable port under the pointer.
            /// </summary>
            public override bool CanStart()
            {
                var diagram = Diagram as DiagramControl;
                return diagram != null &&
                        !diagram.IsReadOnly &&
                        MouseEnabled &&
                        diagram.AllowLink &&
                        diagram.Model != null &&
                        diagram.Model.Modifiable &&
                        IsLeftButtonDown() &&
                        FindLinkablePort() != null;
            }

            /// <summary>
            /// A press and release within the drag size creates nothing; the tool just stops.
            /// Otherwise the model's override is set to the last selected line type, so InsertLink
            /// uses it, and the finally block clears it even if the base throws.
            /// </summary>
            public override void DoMouseUp()
            {
                if (IsBeyondDragSize() && Diagram != null)
                {
                    DiagramControl.CustomModel model = (DiagramControl.CustomModel)Diagram.Model;

                    try
                    {
                        model.OverrideNewLineType = ((DiagramControl)Diagram).mLastSelectedLineType;
                        base.DoMouseUp();
                    }
                    finally
                    {
                        model.OverrideNewLineType = null;
                    }
                }
                else
                {
                    // No drag happened; just stop the tool
                    StopTool();
                }
            }

            /// <summary>
            /// The temporary link's data is cast to Link, whose own data may be a DiagramLine; that
            /// line gets the last line type and auto style. Its Tag carries either a clone of the
            /// line being relinked or the prototype line, and either way it gets the last type and
            /// auto style. DoMouseMove runs at the end so the preview appears at the pointer at
            /// once.
            /// </summary>
            public override void DoActivate()
            {
                base.DoActivate();

                if (TemporaryLink != null)
                {
                    var diagram = Diagram as DiagramControl;
                    var link = TemporaryLink.Data as Link;

                    if (link != null)
                    {
                        DiagramLine diagramLine = link.Data as DiagramLine;

                        if (diagramLine != null)
                        {
                            if (diagram != null)
                            {
                                diagramLine.LineType = diagram.mLastSelectedLineType;
                                ((CustomModel)Diagram.Model).ApplyAutoStyle(diagramLine);
                            }

                            if (OriginalLink != null)
                            {
                                var clone = OriginalLink.Data as ICloneable;

                                if (link != null && clone != null)
                                {
                                    link.Tag = clone.Clone();
                                }
                            }
                        }

                        if (link.Tag == null)
                        {
                            if (diagram != null)
                            {
                                diagram.mPrototypeLinkingLine.LineType = diagram.mLastSelectedLineType;
                                ((CustomModel)Diagram.Model).ApplyAutoStyle(diagram.mPrototypeLinkingLine);
                                link.Tag = diagram.mPrototypeLinkingLine;
                            }
                        }
                        else
                        {
                            // Make sure the line carried in the tag also gets the last selected line type
                            var linkData = link.Tag as DiagramLine;

                            if (linkData != null)
                            {
                                linkData.LineType = diagram.mLastSelectedLineType;
                                ((CustomModel)Diagram.Model).ApplyAutoStyle(linkData);
                            }
                        }
                    }
                }

                updateIsLinking(true);
                DoMouseMove();
            }

            protected override bool StartTransaction(string tname)
            {
                return base.StartTransaction(TranslateToolTransaction(tname));
            }

            protected override bool StopTransaction()
            {
                TransactionResult = TranslateToolTransaction(TransactionResult);
                return base.StopTransaction();
            }

            #endregion // Methods
        }

        /// <summary>
        /// Relinking counterpart of CustomLinkingTool: it counts itself into IsLinking and marks
        /// active ports the same way, and copies the reconnected path into the original line when
        /// it commits.
        /// </summary>
        class CustomRelinkingTool : RelinkingTool
        {
            #region Fields

            private DiagramControl mDiagram;
            private List<LinkingPort> mLinkingPorts;

            #endregion // Fields

            #region Constructors

            public CustomRelinkingTool(DiagramControl diagram)
            {
                mDiagram = diagram;
                mLinkingPorts = new List<LinkingPort>();
                PortGravity = 16;
            }

            #endregion // Constructors

            #region Methods

            private void updateIsLinking(bool addActivePorts)
            {
                foreach (LinkingPort port in mLinkingPorts)
                {
                    port.IsLinking = false;
                }

                mLinkingPorts.Clear();

                if (addActivePorts)
                {
                    addLinkingPort(OriginalFromPort);
                    addLinkingPort(OriginalToPort);
                    addLinkingPort(TargetPort);
                }
            }

            private void addLinkingPort(FrameworkElement port)
            {
                LinkingPort linkingPort = port as LinkingPort;

                if (linkingPort != null)
                {
                    mLinkingPorts.Add(linkingPort);
                    linkingPort.IsLinking = true;
                }
            }

            public override void DoStart()
            {
                mDiagram.startLinking();
                base.DoStart();
                updateIsLinking(true);
            }

            public override void DoStop()
            {
                base.DoStop();
                mDiagram.stopLinking();
                updateIsLinking(false);
            }

            public override void DoMouseMove()
            {
                base.DoMouseMove();
                updateIsLinking(true);
            }

            /// <summary>
            /// The temporary link's Tag gets a clone of the original DiagramLine, so the preview
            /// can show the line being reconnected.
            /// </summary>
            public override void DoActivate()
            {
                base.DoActivate();

                if (OriginalLink != null && TemporaryLink != null)
                {
                    var link = TemporaryLink.Data as Link;
                    var diagramLine = OriginalLink.Data as DiagramLine;

                    if (link != null && diagramLine != null)
                    {
                        link.Tag = diagramLine.Clone();
                    }
                }

                updateIsLinking(true);
            }

            protected override bool StartTransaction(string tname)
            {
                return base.StartTransaction(TranslateToolTransaction(tname));
            }

            protected override bool StopTransaction()
            {
                TransactionResult = TranslateToolTransaction(TransactionResult);

                // A non-null TransactionResult is taken to mean an edit was made; only then, after
                // the base call, is the temporary link's route written into the original line's
                // data.
                bool editedLinkPoints = (TransactionResult != null);
                bool rv = base.StopTransaction();

                if (editedLinkPoints && OriginalLink != null && TemporaryLink != null)
                {
                    var partManager = (CustomPartManager)Diagram.PartManager;
                    partManager.UpdateLinkPoints(TemporaryLink, OriginalLink);
                }

                return rv;
            }

            #endregion // Methods
        }

        /// <summary>
        /// While text is edited, hides the displayed text, and optionally one named control, and
        /// places the editor over it; everything hidden is restored on deactivation.
        /// </summary>
        class CustomTextEditingTool : TextEditingTool
        {
            #region Fields

            /// <summary>
            /// Non-null means the text block's visibility was saved and must be restored; it also
            /// stops a second activation from saving the already hidden state.
            /// </summary>
            private Visibility? mOldVisibility;

            private UIElement mHiddenControl;
            private Visibility? mOldHiddenControlVisibility;

            #endregion // Fields

            #region Methods

            /// <summary>
            /// Skipped when already active. For ordinary text, the editor is centred on the text
            /// block's parent, or on the block itself, and sized to its actual size. For text
            /// marked TreatAsControlText, the editor is centred on the whole node and keeps its own
            /// size.
            /// </summary>
            public override void DoActivate()
            {
                if (!Active)
                {
                    base.DoActivate();

                    var adornment = this.EditorAdornment;
                    var node = this.AdornedPart as Node;

                    if (adornment != null && node != null)
                    {
                        FrameworkElement textElement;

                        if (!Ralbevio.LannoRex.Sketch.UI.DiagramControl.GetTreatAsControlText(TextBlock))
                        {
                            textElement = TextBlock.Parent as FrameworkElement ?? TextBlock as FrameworkElement;

                            if (textElement != null)
                            {
                                adornment.Location = node.GetElementPoint(textElement, Spot.Center);
                                adornment.Width = textElement.ActualWidth;
                                adornment.Height = textElement.ActualHeight;
                            }
                        }
                        else
                        {
                            textElement = node as FrameworkElement;

                            if (textElement != null)
                            {
                                adornment.Location = node.GetElementPoint(textElement, Spot.Center);
                            }
                        }
                    }

                    // Hidden rather than Collapsed keeps the element's layout space, so the node
                    // does not change size while its text is being edited.
                    if (TextBlock != null && mOldVisibility == null)
                    {
                        mOldVisibility = TextBlock.Visibility;
                        TextBlock.Visibility = Visibility.Hidden;

                        if (mHiddenControl == null && node != null)
                        {
                            string elementName = Ralbevio.LannoRex.Sketch.UI.DiagramControl.GetHiddenControlName(TextBlock);
                            
                            if (!string.IsNullOrEmpty(elementName))
                            {
                                UIElement hiddenControl = node.FindDescendant(fe => fe.Name == elementName);
                                
                                if (hiddenControl != null)
                                {
                                    mHiddenControl = hiddenControl;
                                    mOldHiddenControlVisibility = mHiddenControl.Visibility;
                                    mHiddenControl.Visibility = Visibility.Hidden;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Restores whatever was hidden and forgets it before the base deactivates, so the next
            /// activation saves fresh values.
            /// </summary>
            public override void DoDeactivate()
            {
                if (mOldVisibility != null && TextBlock != null)
                {
                    TextBlock.Visibility = mOldVisibility.Value;
                }

                if (mHiddenControl != null && mOldHiddenControlVisibility != null)
                {
                    mHiddenControl.Visibility = mOldHiddenControlVisibility.Value;
                }

                mOldVisibility = null;
                mHiddenControl = null;
                mOldHiddenControlVisibility = null;
                base.DoDeactivate();
            }

            protected override bool StartTransaction(string tname)
            {
                return base.StartTransaction(TranslateToolTransaction(tname));
            }

            protected override bool StopTransaction()
            {
                TransactionResult = TranslateToolTransaction(TransactionResult);

                return base.StopTransaction();
            }

            #endregion // Methods
        }

        /// <summary>
        /// Replaces GoXam's angle snapping, which the constructor turns off, with its own: angles
        /// within 5 degrees of a multiple of 45 snap to it. The handle sits outside the item's
        /// corner, and mAngleOffset converts between the handle's direction and the item angle.
        /// </summary>
        class CustomRotatingTool : RotatingTool
        {
            #region Fields

            /// <summary>
            /// ToolCategory names the adornment; OffsetSize is the gap between the item's corner
            /// and the handle; SnapMultiple, 45, is both the snap step and the base angle in the
            /// handle placement formulas.
            /// </summary>
            private const string ToolCategory = "Rotate";
            private const double OffsetSize = 6;
            private const double SnapMultiple = 45;
            private const double SnapEpsilon = 5;
            private static readonly Converters.ScaleToTransformConverter mScaleConverter = new Ralbevio.LannoRex.Sketch.UI.Converters.ScaleToTransformConverter();

            #endregion // Fields

            #region Private Members

            private double mAngleOffset;

            #endregion // Private Members

            #region Constructors

            public CustomRotatingTool()
            {
                SnapAngleMultiple = 0;
                SnapAngleEpsilon = 0;
            }

            #endregion // Constructors

            #region Methods

            /// <summary>
            /// Only the primary selected node that can rotate and has a visible selection element
            /// gets a handle; any other part gets none. The adornment is created once, anchored on
            /// its "RotateHandle" element, and its RenderTransform is bound to the panel scale so
            /// the handle keeps its on-screen size.
            /// </summary>
            public override void UpdateAdornments(Part part)
            {
                if (part == null || part is Link)
                {
                    return;
                }

                Adornment adornment = null;

                if (part.IsSelected && Diagram.SelectedNode == part)
                {
                    var adorned = part.SelectionElement;
                    if (adorned != null && part.CanRotate() && Part.IsVisibleElement(adorned))
                    {
                        adornment = part.GetAdornment(ToolCategory);

                        if (adornment == null)
                        {
                            var template = part.RotateAdornmentTemplate;
                            if (template == null)
                            {
                                template = Diagram.FindDefault<DataTemplate>("DefaultRotateAdornmentTemplate");
                            }
                            adornment = part.MakeAdornment(adorned, template);

                            if (adornment != null)
                            {
                                adornment.Category = ToolCategory;
                                adornment.LocationSpot = Spot.BottomRight;
                                adornment.LocationElementName = "RotateHandle";

                                var scaleBinding = new Binding();
                                scaleBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DiagramControl), 1);
                                scaleBinding.Path = new PropertyPath("Panel.Scale");
                                scaleBinding.Converter = mScaleConverter;
                                adornment.SetBinding(UIElement.RenderTransformProperty, scaleBinding);
                            }
                        }

                        // Place the rotate handle outside the item's corner, compensating for angle and scale
                        if (adornment != null)
                        {
                            // The handle's declared Width and Height are used when set; NaN,
                            // meaning auto size, counts as 0.
                            double width = 0;
                            double height = 0;
                            double scale = 1;
                            if (Diagram != null && Diagram.Panel != null && !Double.IsNaN(Diagram.Panel.Scale))
                            {
                                scale = Diagram.Panel.Scale;
                            }

                            if (adornment.ContentTemplate != null)
                            {
                                var element = adornment.ContentTemplate.FindName(adornment.LocationElementName, adornment) as FrameworkElement;

                                if (!Double.IsNaN(element.Width))
                                {
                                    width = element.Width;
                                }

                                if (!Double.IsNaN(element.Height))
                                {
                                    height = element.Height;
                                }
                            }

                            var diagramItem = part.Data as DiagramItem;
                            if (diagramItem != null)
                            {
                                // The remainder keeps the sign of the angle, so negative angles
                                // fall into the first branch.
                                var angle = diagramItem.Angle % 360;
                                //main calculation

                                double computeSpotMultiplierX, computeSpotMultiplierY;
                                // Chooses which point of the handle is anchored, sliding along one
                                // handle edge per quarter turn so it joins up at each boundary.
                                // Example: angle 0 gives X = (tan 45 + 1)/2 = 1 and Y = 1, the
                                // bottom-right; angle 45 gives X = 0.5 and Y = 1; angle 90 gives X
                                // = 0 and Y = 1.
                                if (angle < 90)
                                {
                                    computeSpotMultiplierX = (Math.Tan((((SnapMultiple) - angle) / 180 * Math.PI)) + 1) / 2;
                                    computeSpotMultiplierY = 1;
                                }
                                else if (angle < 180)
                                {
                                    computeSpotMultiplierX = 0;
                                    computeSpotMultiplierY = (Math.Tan((((3 * SnapMultiple) - angle) / 180 * Math.PI)) + 1) / 2;
                                }
                                else if (angle < 270)
                                {
                                    computeSpotMultiplierX = 1 - (Math.Tan((((5 * SnapMultiple) - angle) / 180 * Math.PI)) + 1) / 2;
                                    computeSpotMultiplierY = 0;
                                }
                                else
                                {
                                    computeSpotMultiplierX = 1;
                                    computeSpotMultiplierY = 1 - (Math.Tan((((7 * SnapMultiple) - angle) / 180 * Math.PI)) + 1) / 2;
                                }
                                // Distance from the corner to the handle's centre along the
                                // diagonal, turned to the corner direction angle + 45 and divided
                                // by the scale. Example: a 10 by 10 handle at angle 0 and scale 1
                                // gives √(11² + 11²) ≈ 15.6 and a point of (11, 11).
                                double distanceToCorner = Math.Sqrt((Math.Pow(OffsetSize + (width / 2), 2)) + (Math.Pow(OffsetSize + (height / 2), 2)));
                                Point cornerPoint = new Point(Math.Cos(((angle + (SnapMultiple)) / 180 * Math.PI) ) * (distanceToCorner / scale), Math.Sin(((angle + (SnapMultiple)) / 180 * Math.PI) ) * (distanceToCorner / scale));
                                //the offset created from the resize of the diagram
                                double xOffset;
                                double yOffset;
                                // Both scale branches use the same formula, which gives 0 at scale
                                // 1. Example: scale 2, width 10 and X multiplier 1 give xOffset =
                                // 0.5 × 10 × 1 = 5.
                                if (scale > 1)
                                {
                                    xOffset = (1 - (1/scale)) * width * computeSpotMultiplierX;
                                    yOffset = (1 - (1/scale)) * height * computeSpotMultiplierY;
                                }
                                else if (scale < 1)
                                {
                                    xOffset = (1 - (1/scale)) * width * computeSpotMultiplierX;
                                    yOffset = (1 - (1/scale)) * height * computeSpotMultiplierY;
                                }
                                else
                                {
                                    xOffset = 0;
                                    yOffset = 0;

                                }
                                // The spot combines the fractional anchor with an absolute offset:
                                // the rotated corner point minus the anchor's displacement from
                                // the handle centre, scaled, minus the scale compensation.
                                adornment.LocationSpot = new Spot(computeSpotMultiplierX, computeSpotMultiplierY, cornerPoint.X - ((computeSpotMultiplierX - (0.5)) * width / scale) - xOffset, cornerPoint.Y - ((computeSpotMultiplierY - (0.5)) * height / scale) - yOffset);
                            }
                            adornment.Location = part.GetElementPoint(adorned, new Spot(0, 0));
                        }
                    }
                }

                // Called even when adornment is null, so a part that no longer qualifies loses its
                // stale handle.
                part.SetAdornment(ToolCategory, adornment);
            }

            /// <summary>
            /// The offset is 90 plus the corner's angle from the centre, computed with half the
            /// height plus OffsetSize as the x value. Example: a 100 by 100 node gives
            /// computeAngle(56, 56) = 45, so 135, the same as the fallback; a node 200 wide and 100
            /// high gives computeAngle(56, 106) ≈ 62.2, so about 152.2.
            /// </summary>
            public override void DoActivate()
            {
                base.DoActivate();
                mAngleOffset = 135;
                var node = TreeUtility.FindAncestor<Node>(AdornedElement);

                if (node != null)
                {
                    var angleOfCorner = computeAngle(((node.ActualHeight / 2) + OffsetSize), (node.ActualWidth / 2) + OffsetSize);
                    mAngleOffset = (90 + angleOfCorner);
                }
            }

            /// <summary>
            /// Snapping happens in item-angle terms: the base angle plus the offset is snapped,
            /// then the offset is removed again, and DoRotate adds it back. Example: base −88 plus
            /// offset 135 gives 47; 47 mod 45 = 2 &lt; 5 snaps it to 45, which returns −90, so
            /// DoRotate applies 45. A negative sum is taken as its angle from 0 to 360 before the
            /// snap, since the remainder keeps its sign, and a snap up to 360 gives 0.
            /// </summary>
            protected override double ComputeRotate(Point newPoint)
            {
                double retVal = base.ComputeRotate(newPoint);
                double angle = retVal + mAngleOffset;
                if (angle < 0)
                {
                    angle += 360;
                }
                
                if (angle % SnapMultiple < SnapEpsilon)
                {
                    angle = (int)(angle / SnapMultiple) * SnapMultiple;
                }
                else if (angle % SnapMultiple > (SnapMultiple - SnapEpsilon))
                {
                    angle = ((int)(angle / SnapMultiple) + 1) * SnapMultiple;
                }
                if (angle >= 360)
                {
                    angle -= 360;
                }
                
                return angle - mAngleOffset;
            }

            protected override void DoRotate(double newangle)
            {
                base.DoRotate(newangle + mAngleOffset);
            }

            /// <summary>
            /// OriginalAngle is already an item angle, so it goes to base.DoRotate directly,
            /// without the handle offset, before the tool stops.
            /// </summary>
            public override void DoCancel()
            {
                base.DoRotate(OriginalAngle);
                this.StopTool();
            }

            protected override bool StartTransaction(string tname)
            {
                return base.StartTransaction(TranslateToolTransaction(tname));
            }

            protected override bool StopTransaction()
            {
                TransactionResult = TranslateToolTransaction(TransactionResult);
                return base.StopTransaction();
            }

            #endregion // Methods
        }

        /// <summary>
        /// Resizing tool adding grid rounding, a Shift aspect-ratio lock, a Ctrl diagonal lock on
        /// corners, handling of rotated items, and snaplines through the shared SnaplineManager.
        /// </summary>
        class CustomResizingTool : ResizingTool
        {
            #region Fields

            private SnaplineManager mSnaplineManager;
            /// <summary>
            /// Sides of the item a handle moves, in eight 45-degree steps of surface tangent;
            /// getSupportedSnaplines picks an entry from the handle and the item angle. Index i
            /// stands for i × 45 degrees.
            /// </summary>
            private static SupportedSnaplines[] mSupportedEdgeSnaplines = new SupportedSnaplines[]
            {
                SupportedSnaplines.Top,                                             // Surface tangent =   0
                SupportedSnaplines.Top | SupportedSnaplines.Right,                  // Surface tangent =  45
                SupportedSnaplines.Right,                                           // Surface tangent =  90
                SupportedSnaplines.Right | SupportedSnaplines.Bottom,               // Surface tangent = 135
                SupportedSnaplines.Bottom,                                          // Surface tangent = 180
                SupportedSnaplines.Left | SupportedSnaplines.Bottom,                // Surface tangent = 225
                SupportedSnaplines.Left,                                            // Surface tangent = 270
                SupportedSnaplines.Left | SupportedSnaplines.Top                    // Surface tangent = 315
            };

            /// <summary>
            /// Corner handles move two sides, so each entry covers the sides next to that corner,
            /// with a third side for in-between angles.
            /// </summary>
            private static SupportedSnaplines[] mSupportedCornerSnaplines = new SupportedSnaplines[]
            {
                SupportedSnaplines.Top | SupportedSnaplines.Right,                              // Surface tangent =   0
                SupportedSnaplines.Top | SupportedSnaplines.Right | SupportedSnaplines.Bottom,  // Surface tangent =  45
                SupportedSnaplines.Right | SupportedSnaplines.Bottom,                           // Surface tangent =  90
                SupportedSnaplines.Left | SupportedSnaplines.Right | SupportedSnaplines.Bottom, // Surface tangent = 135
                SupportedSnaplines.Left | SupportedSnaplines.Bottom,                            // Surface tangent = 180
                SupportedSnaplines.Left | SupportedSnaplines.Top | SupportedSnaplines.Bottom,   // Surface tangent = 225
                SupportedSnaplines.Left | SupportedSnaplines.Top,                               // Surface tangent = 270
                SupportedSnaplines.Left | SupportedSnaplines.Top | SupportedSnaplines.Right     // Surface tangent = 315
            };

            #endregion

            #region Constructors

            public CustomResizingTool(SnaplineManager snaplineManager)
            {
                mSnaplineManager = snaplineManager;
            }

            #endregion // Constructors

            #region Methods

            /// <summary>
            /// Finds the node under the resize handle at the first mouse point and sets its
            /// BlockAngle only while the base activates, clearing it in finally even on failure.
            /// Snaplines start after activation, once AdornedNode is set.
            /// </summary>
            public override void DoActivate()
            {
                var adorned = FindAdornedElement(FindToolHandleAt(Diagram.FirstMousePointInModel, "Resize"));
                CustomNode customNode = (adorned != null) ? TreeUtility.FindAncestor<CustomNode>(adorned) : null;

                try
                {
                    if (customNode != null)
                    {
                        customNode.BlockAngle = true;
                    }

                    base.DoActivate();
                }
                finally
                {
                    if (customNode != null)
                    {
                        customNode.BlockAngle = false;
                    }
                }

                initializeSnaplines();
            }

            public override void DoDeactivate()
            {
                base.DoDeactivate();
                destroySnaplines();
            }

            private void initializeSnaplines()
            {
                DiagramControl diagram = (DiagramControl)Diagram;

                // Snaplines start only when the manager allows snapping here and the resized node
                // opts in and holds a DiagramItem. Every other node is a snap target; the filter
                // leaves out only the node being resized.
                if (mSnaplineManager.CanSnap(diagram))
                {
                    bool hasValidSelection = false;

                    if (AdornedNode != null &&
                        AdornedNode.VisualElement != null &&
                        Ralbevio.LannoRex.Sketch.UI.DiagramControl.GetSupportsSnaplines(AdornedNode.VisualElement) &&
                        AdornedNode.Data is DiagramItem)
                    {
                        hasValidSelection = true;
                    }
                    else
                    {
                        hasValidSelection = false;
                    }

                    if (hasValidSelection)
                    {
                        mSnaplineManager.StartSnaplines(diagram, new Node[] { AdornedNode },
                            node => node != AdornedNode);
                    }
                }
            }

            private void destroySnaplines()
            {
                mSnaplineManager.StopSnaplines();
            }

            /// <summary>
            /// Adjusts the raw resize point, then builds the rectangle with getAdjustedResizeRect.
            /// Non-DiagramItem nodes, or a control of another type, get the base behaviour.
            /// </summary>
            protected override Rect ComputeResize(Point newPoint, Spot spot, Size min, Size max, bool reshape)
            {
                var diagramItem = AdornedNode.Data as DiagramItem;
                var diagram = Diagram as DiagramControl;

                if (diagramItem != null && diagram != null)
                {
                    bool shift = this.IsShiftKeyDown();
                    bool control = this.IsControlKeyDown();
                    bool modifierIsDown = shift || control;

                    // Without modifiers and in grid mode, each coordinate is rounded to the
                    // nearest grid line, half rounding up. Example: grid 10 and X 23 give
                    // remainder 3, so 20; X 25 gives remainder 5, so 30.
                    if (!modifierIsDown && diagram.DiagramInfo != null && diagram.DiagramInfo.SnapMode == DiagramSnapMode.SnapToGrid)
                    {
                        int gridSize = diagram.DiagramInfo.GridSize;
                        Point remainder = new Point(newPoint.X % gridSize, newPoint.Y % gridSize);

                        if (remainder.X != 0)
                        {
                            if (remainder.X >= gridSize / 2.0)
                            {
                                newPoint = new Point(newPoint.X - remainder.X + gridSize, newPoint.Y);
                            }
                            else
                            {
                                newPoint = new Point(newPoint.X - remainder.X, newPoint.Y);
                            }
                        }

                        if (remainder.Y != 0)
                        {
                            if (remainder.Y >= gridSize / 2.0)
                            {
                                newPoint = new Point(newPoint.X, newPoint.Y - remainder.Y + gridSize);
                            }
                            else
                            {
                                newPoint = new Point(newPoint.X, newPoint.Y - remainder.Y);
                            }
                        }
                    }

                    // Maps the handle's spot, 0, 0.5 or 1, to −1, 0 or 1 per axis; 0 means that
                    // axis is not moved by this handle.
                    double multiplierX = (spot.X - .5) * 2;
                    double multiplierY = (spot.Y - .5) * 2;

                    // Shift on any handle, or Ctrl on a corner, moves the point onto a line
                    // through the anchor corner: Ctrl uses the 45-degree diagonal, and Shift uses
                    // the original diagonal, which keeps the aspect ratio. Example: the
                    // bottom-right handle (spot 1,1) anchors at (Right − Width, Bottom − Height),
                    // the top-left corner.
                    if (shift || (control && Math.Abs(multiplierX) == 1 && Math.Abs(multiplierY) == 1))
                    {
                        //find the point for the corner of the diagram item that is being resized
                        var originPointForDistToBoundary = new Point(OriginalBounds.Right - (OriginalBounds.Width * spot.X), OriginalBounds.Bottom - (OriginalBounds.Height * spot.Y));
                        double mSurfaceTangent;
                        //follow the corner's diagonal when control is held, otherwise preserve the aspect ratio
                        if (control)
                        {
                            mSurfaceTangent = computeAngle(multiplierX, multiplierY);
                        }
                        else
                        {
                            mSurfaceTangent = computeAngle((OriginalBounds.Width * multiplierX), (OriginalBounds.Height * multiplierY));
                        }
                        var currentItemAngle = diagramItem.Angle;

                        //keep the item from growing beyond the original bounds ( when it has an angle )
                        if (currentItemAngle < 0)
                        {
                            // Brings the angle into the usual 0 to 360 range; for example −30
                            // becomes 330 and 390 becomes 30.
                            currentItemAngle = 360 - (-currentItemAngle) % 360;
                        }
                        else
                        {
                            currentItemAngle = currentItemAngle % 360;
                        }
                        // For a rotated item, the anchor corner is rotated about the original
                        // centre by the item angle, and the angle is added to the tangent, so the
                        // lock line runs through the corner where it appears on screen.
                        if (currentItemAngle != 0)
                        {
                            var mCenterOfRotation = new Point(OriginalBounds.Right - OriginalBounds.Width / 2, OriginalBounds.Bottom - OriginalBounds.Height / 2);
                            var pointFromCenter = new Point(originPointForDistToBoundary.X - mCenterOfRotation.X, originPointForDistToBoundary.Y - mCenterOfRotation.Y);
                            double distanceFromCenter = Math.Sqrt((pointFromCenter.X) * (pointFromCenter.X) + (pointFromCenter.Y) * (pointFromCenter.Y));
                            double mSurfaceTangentFromCenter;
                            if (control)
                            {
                                mSurfaceTangentFromCenter = -computeAngle((OriginalBounds.Width * multiplierX), (OriginalBounds.Height * multiplierY)) + 180;
                            }
                            else
                            {
                                mSurfaceTangentFromCenter = -mSurfaceTangent + 180;
                            }
                            double centerSurfaceOffsetRad = (mSurfaceTangentFromCenter - currentItemAngle) / 180 * Math.PI;
                            originPointForDistToBoundary = new Point(mCenterOfRotation.X + (distanceFromCenter * Math.Cos(centerSurfaceOffsetRad)), mCenterOfRotation.Y - (distanceFromCenter * Math.Sin(centerSurfaceOffsetRad)));
                            mSurfaceTangent = mSurfaceTangent + currentItemAngle;
                        }

                        //where the mouse currently is, projected to the tangent of the corner
                        newPoint = projectPointToLine(originPointForDistToBoundary, mSurfaceTangent, newPoint);
                    }

                    Rect retVal;
                    Point offsetLocation;
                    Point offsetSize;

                    // While snaplines are active, the first pass uses a zero minimum size, so the
                    // manager sees the unclamped proposal; the real minimum applies on the re-run
                    // after snapping.
                    if (!modifierIsDown && mSnaplineManager.IsSnapping)
                    {
                        retVal = getAdjustedResizeRect(diagramItem, newPoint, multiplierX, multiplierY, new Size(), max,
                            out offsetLocation, out offsetSize);
                    }
                    else
                    {
                        retVal = getAdjustedResizeRect(diagramItem, newPoint, multiplierX, multiplierY, min, max,
                            out offsetLocation, out offsetSize);
                    }

                    // The offsets are made relative to the item's current bounds, not its original
                    // ones, so the manager gets only the change since the previous mouse move.
                    offsetLocation.X -= (diagramItem.Location.X - OriginalBounds.X);
                    offsetLocation.Y -= (diagramItem.Location.Y - OriginalBounds.Y);
                    offsetSize.X -= (diagramItem.Width - OriginalBounds.Width);
                    offsetSize.Y -= (diagramItem.Height - OriginalBounds.Height);

                    if (!modifierIsDown && mSnaplineManager.IsSnapping)
                    {
                        var supportedSnaplines = getSupportedSnaplines(multiplierX, multiplierY, diagramItem.Angle);
                        var snapOffset = mSnaplineManager.UpdateAndGetSnapOffset(offsetLocation,
                            offsetSize, supportedSnaplines, false, null);
                        // The manager's offset is reset after each query, so every mouse move
                        // starts from zero.
                        mSnaplineManager.ResetOffset();

                        // A non-zero snap shifts the mouse point by the snap distance and
                        // recomputes with the real limits, so the final rectangle is still
                        // clamped.
                        if (snapOffset.X != 0 || snapOffset.Y != 0)
                        {
                            retVal = getAdjustedResizeRect(diagramItem,
                                new Point(newPoint.X + snapOffset.X, newPoint.Y + snapOffset.Y), multiplierX, multiplierY,
                                min, max, out offsetLocation, out offsetSize);
                        }
                    }

                    return retVal;
                }
                else
                {
                    return base.ComputeResize(newPoint, spot, min, max, reshape);
                }
            }

            /// <summary>
            /// Turns a handle point into new bounds. The point is first rotated into the item's
            /// unrotated frame. Each moved side is clamped between the min and max sizes; for a
            /// rotated item the location is then shifted so the anchor corner stays fixed on
            /// screen. Example: bounds (10,10,100,50), left handle, X 30, min width 20 and max
            /// width 1000 give a location offset of 20, so the result is (30,10,80,50).
            /// </summary>
            private Rect getAdjustedResizeRect(DiagramItem item, Point newPoint, double spotMultiplierX,
                double spotMultiplierY, Size min, Size max, out Point offsetLocation, out Point offsetSize)
            {
                double angle = item.Angle;
                if (angle < 0)
                {
                    angle = 360 - (-angle) % 360;
                }
                else
                {
                    angle = angle % 360;
                }

                if (angle != 0)
                {
                    // Adjust the new point's location so that zero angle rules can be applied
                    var mCenterOfRotation = new Point((newPoint.X - OriginalBounds.Left) - (OriginalBounds.Width / 2),
                        (newPoint.Y - OriginalBounds.Top) - (OriginalBounds.Height / 2));

                    double mInitSurfaceTangent = computeAngle(mCenterOfRotation.X, mCenterOfRotation.Y);
                    mInitSurfaceTangent = mInitSurfaceTangent - item.Angle;

                    double mDistanceFromCenter = Math.Sqrt(mCenterOfRotation.X * mCenterOfRotation.X + mCenterOfRotation.Y * mCenterOfRotation.Y);

                    mCenterOfRotation = new Point(mDistanceFromCenter * Math.Cos(mInitSurfaceTangent / 180 * Math.PI), mDistanceFromCenter * Math.Sin(mInitSurfaceTangent / 180 * Math.PI));

                    newPoint = new Point(mCenterOfRotation.X + OriginalBounds.Left + (OriginalBounds.Width / 2),
                        mCenterOfRotation.Y + OriginalBounds.Top + (OriginalBounds.Height / 2));                    
                }

                offsetLocation = new Point();
                offsetSize = new Point();

                //Handle the horizontal movements
                if (spotMultiplierX < 0)
                {
                    // Dragging the left side moves the location and shrinks the width equally; the
                    // offset is kept between the max width and the min width measured from the
                    // fixed right side.
                    offsetLocation.X = Math.Min(
                            Math.Max(newPoint.X - OriginalBounds.X, (OriginalBounds.Right - max.Width) - OriginalBounds.X),
                            (OriginalBounds.Right - min.Width) - OriginalBounds.X);

                    offsetSize.X = -offsetLocation.X;
                }
                else if (spotMultiplierX > 0)
                {
                    // Dragging the right side changes only the width. Example: bounds
                    // (10,10,100,50) and X 150 give min(max(40, −80), 900) = 40, a width of 140.
                    offsetSize.X = Math.Min(
                            Math.Max(newPoint.X - OriginalBounds.X - OriginalBounds.Width, ((min.Width) + OriginalBounds.X) - (OriginalBounds.Right)),
                            (max.Width) + OriginalBounds.X - (OriginalBounds.Right));
                }

                //Handle the vertical movements
                if (spotMultiplierY < 0)
                {
                    offsetLocation.Y = Math.Min(
                        Math.Max(newPoint.Y - OriginalBounds.Y, (OriginalBounds.Bottom - max.Height) - OriginalBounds.Y),
                        (OriginalBounds.Bottom - min.Height) - OriginalBounds.Y);

                    offsetSize.Y = -offsetLocation.Y;
                }
                else if (spotMultiplierY > 0)
                {
                    offsetSize.Y = Math.Min(
                            Math.Max(newPoint.Y - OriginalBounds.Y - OriginalBounds.Height, ((min.Height) + OriginalBounds.Y) - (OriginalBounds.Bottom)),
                            (max.Height) + OriginalBounds.Y - (OriginalBounds.Bottom));
                }

                //computes where the new location will be for the origin corner of the item
                if (angle != 0)
                {
                    // The centre of the size change is rotated by the item angle, and the
                    // difference moves the location, so growth happens along the rotated axes.
                    var mCenterOfRotation = new Point(offsetLocation.X + (offsetSize.X / 2),
                        offsetLocation.Y + (offsetSize.Y / 2));

                    double mSurfaceTangent = computeAngle(mCenterOfRotation.X, mCenterOfRotation.Y);
                    double mDistanceFromCenter = Math.Sqrt(mCenterOfRotation.X * mCenterOfRotation.X + mCenterOfRotation.Y * mCenterOfRotation.Y);

                    double Rad = (mSurfaceTangent + angle) / 180 * Math.PI;
                    Point NewOffset = new Point(mDistanceFromCenter * Math.Cos(Rad), mDistanceFromCenter * Math.Sin(Rad));

                    offsetLocation.X += NewOffset.X - mCenterOfRotation.X;
                    offsetLocation.Y += NewOffset.Y - mCenterOfRotation.Y;
                }

                // Width and height never go below zero.
                return new Rect(OriginalBounds.X + offsetLocation.X, OriginalBounds.Y + offsetLocation.Y,
                    Math.Max(((double)(0)), OriginalBounds.Width + offsetSize.X),
                    Math.Max(((double)(0)), OriginalBounds.Height + offsetSize.Y));
            }

            /// <summary>
            /// Chooses which sides can snap. The base index comes from the handle: top 0, right 2,
            /// bottom 4, left 6, or for corners top-right 0, bottom-right 2, bottom-left 4,
            /// top-left 6. The item angle adds 0 to 7 in 45-degree steps, with exact right angles
            /// giving even steps and angles in between odd ones, and the sum is taken mod 8.
            /// Example: right edge at 30 degrees gives 2 + 1 = 3, so Right|Bottom.
            /// </summary>
            private static SupportedSnaplines getSupportedSnaplines(double multiplierX, double multiplierY,
                double angle)
            {
                if (angle < 0)
                {
                    angle = 360 - (-angle) % 360;
                }
                else
                {
                    angle = angle % 360;
                }

                SupportedSnaplines[] supportedSnaplines;
                int count;

                // Detect corner or edge; use approriate array if corner or edge
                if (multiplierX != 0 && multiplierY != 0)
                {
                    supportedSnaplines = mSupportedCornerSnaplines;

                    if (multiplierX == 1)
                    {
                        // Since corners don't know which edge they're closest to, this figures out which edge
                        // the corner's on from its surface tangent, and uses an offset from that
                        if (multiplierY == -1)
                        {
                            // Surface tangent = 0
                            count = 0;
                        }
                        else
                        {
                            // Surface tangent = 90
                            count = 2;
                        }
                    }
                    else if (multiplierY == 1)
                    {
                        // Surface tangent = 180
                        count = 4;
                    }
                    else
                    {
                        // Surface tangent = 270
                        count = 6;
                    }
                }
                else
                {
                    supportedSnaplines = mSupportedEdgeSnaplines;

                    if (multiplierX == 0)
                    {
                        // Since edges don't know how the diagram item is oriented, this figures out
                        // its surface tangent from its angle, and uses an offset from that
                        if (multiplierY == -1)
                        {
                            // Surface tangent = 0
                            count = 0;
                        }
                        else
                        {
                            // Surface tangent = 180
                            count = 4;
                        }
                    }
                    else if (multiplierX == 1)
                    {
                        // Surface tangent = 90
                        count = 2;
                    }
                    else
                    {
                        // Surface tangent = 270
                        count = 6;
                    }
                }

                // Compute the snapline offset (by 45 degree intervals) from the surface tangent
                int offset;

                if (angle < 180)
                {
                    if (angle < 90)
                    {
                        if (angle == 0)
                        {
                            offset = 0;
                        }
                        else
                        {
                            offset = 1;
                        }
                    }
                    else if (angle == 90)
                    {
                        offset = 2;
                    }
                    else
                    {
                        offset = 3;
                    }
                }
                else if (angle < 270)
                {
                    if (angle == 180)
                    {
                        offset = 4;
                    }
                    else
                    {
                        offset = 5;
                    }
                }
                else if (angle == 270)
                {
                    offset = 6;
                }
                else
                {
                    offset = 7;
                }

                count += offset;
                count %= 8;

                return supportedSnaplines[count];
            }

            protected override bool StartTransaction(string tname)
            {
                return base.StartTransaction(TranslateToolTransaction(tname));
            }

            protected override bool StopTransaction()
            {
                TransactionResult = TranslateToolTransaction(TransactionResult);
                return base.StopTransaction();
            }

            #endregion // Methods
        }

        /// <summary>
        /// Dragging tool that runs snaplines, or grid snapping measured from the selection's
        /// corner, over dragged or copied items; restarts snapping when Ctrl toggles copying; keeps
        /// a dropped item's location; flags drops for the model; and counts line drags from outside
        /// as linking.
        /// </summary>
        class CustomDraggingTool : DraggingTool
        {
            #region Fields

            /// <summary>
            /// mIsDraggingLine marks an external line drag that raised IsLinking; mIsDragging is
            /// true from DragEnter until DragLeave; mGridSnapSource is the grid reference used when
            /// snaplines cannot run; mRestoredLocation is a single dropped item's location saved
            /// before the base drop.
            /// </summary>
            private bool mIsDraggingLine;
            private bool mIsDragging;
            private SnaplineManager mSnaplineManager;
            private SnapSourceEntity mGridSnapSource;
            private Point? mRestoredLocation;
            
            #endregion // Fields

            #region Constructors

            public CustomDraggingTool(SnaplineManager snaplineManager)
            {
                mSnaplineManager = snaplineManager;
            }

            #endregion // Constructors

            #region Methods
            
            public override bool CanStart()
            {
                var rv = base.CanStart();
                return rv;
            }
            
            public override void DoActivate()
            {
                base.DoActivate();
                startSnap();
            }

            /// <summary>
            /// Ctrl toggles between moving and copying. When the originals are being dragged,
            /// snapping is stopped before the base handles the key and started again afterwards, so
            /// it follows whichever parts are now dragged.
            /// </summary>
            public override void DoKeyDown(KeyEventArgs e)
            {
                bool restartSnapping = false;

                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    if (CopiedParts == null) // only when dragging the original
                    {
                        stopSnap();
                        restartSnapping = true;
                    }
                }
                base.DoKeyDown(e);

                if (restartSnapping)
                {
                    startSnap();
                }
            }

            public override void DoKeyUp(KeyEventArgs e)
            {
                bool restartSnapping = false;
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    // We need to restart snapping regardless of copied state here
                    // because we only get "DoKeyDown" events on modifier keys if
                    // we have focus, and by the time we focus again, we can no
                    // longer hold down CTRL
                    stopSnap();
                    restartSnapping = true;
                }

                base.DoKeyUp(e);

                if (restartSnapping)
                {
                    startSnap();
                }
            }

            /// <summary>
            /// Snaps copies when copying, otherwise the dragged originals, using only nodes that
            /// opt into snaplines and hold DiagramItems. Snaplines win when the manager allows
            /// them; otherwise grid mode creates a grid snap source for the selection. Dragged
            /// nodes are left out as snap targets.
            /// </summary>
            private void startSnap()
            {
                var diagram = (DiagramControl)Diagram;
                bool hasValidSelection = false;

                var selectedNodes = new List<Node>();
                
                Dictionary<Northwoods.GoXam.Part, DraggingTool.Info> dictionary;
                
                if (CopiedParts != null)
                {
                    dictionary = CopiedParts;
                }
                else if (DraggedParts != null)
                {
                    dictionary = DraggedParts;
                }
                else
                {
                    dictionary = null;
                }
                
                if (dictionary != null)
                {
                    foreach (var part in dictionary.Keys)
                    {
                        var node = part as Node;

                        if (node != null && node.VisualElement != null &&
                            Ralbevio.LannoRex.Sketch.UI.DiagramControl.GetSupportsSnaplines(node.VisualElement) &&
                            node.Data is DiagramItem)
                        {
                            selectedNodes.Add(node);
                            hasValidSelection = true;
                        }
                    }
                }
                else
                {
                    hasValidSelection = false;
                }

                if (hasValidSelection)
                {
                    if (mSnaplineManager.CanSnap(diagram))
                    {
                        mSnaplineManager.StartSnaplines(diagram, selectedNodes,
                            node => !selectedNodes.Contains(node));
                    }
                    else if (diagram.DiagramInfo != null && diagram.DiagramInfo.SnapMode == DiagramSnapMode.SnapToGrid)
                    {
                        mGridSnapSource = new SnapSourceEntity(diagram, selectedNodes);
                    }
                }
            }

            public override void DoDeactivate()
            {
                base.DoDeactivate();
                stopSnap();
            }

            /// <summary>
            /// Safe to call repeatedly: the manager is stopped and any grid snap source is disposed
            /// and cleared.
            /// </summary>
            private void stopSnap()
            {
                mSnaplineManager.StopSnaplines();

                if (mGridSnapSource != null)
                {
                    mGridSnapSource.Dispose();
                    mGridSnapSource = null;
                }
            }

            /// <summary>
            /// With a grid snap source, snapping is done from the selection's top-left instead of
            /// from this item's own location, and the item's offset from that corner is added back,
            /// so off-grid items keep their spacing. Example: selection left 100, item at 113 and
            /// pt 127 give 114; if the base snaps that to 110, the result is 123.
            /// While snaplines run, the selection moves by the manager's offset to the nearest
            /// guide, with the guides narrowed to the group under the pointer; copies (Ctrl) snap
            /// too, and Alt (IsSuppressingSnaplines) gives a zero offset.
            /// </summary>
            protected override Point SnapTo(Node moving, Point pt, Node snapper,
                                            Dictionary<Part, DraggingTool.Info> draggedparts)
            {
                var diagramItem = moving.Data as DiagramItem;

                if (mSnaplineManager.IsSnapping && diagramItem != null)
                {
                    Part group = Diagram.Panel.FindPartAt<Part>(Diagram.LastMousePointInModel,
                        part => part is Group && !draggedparts.ContainsKey(part), SearchLayers.Nodes);
                    // The offset is taken from the item's current location, as the resizing tool
                    // takes it from the current bounds.
                    var snapOffset = mSnaplineManager.UpdateAndGetSnapOffset(
                        new Point(pt.X - diagramItem.Location.X, pt.Y - diagramItem.Location.Y), new Point(),
                        SupportedSnaplines.All, true, (group != null) ? group.Data as DiagramItem : null);
                    mSnaplineManager.ResetOffset();

                    return new Point(pt.X + snapOffset.X, pt.Y + snapOffset.Y);
                }

                if (mGridSnapSource != null && diagramItem != null)
                {
                    // Discount off-grid locations
                    double deltaX = diagramItem.Location.X - mGridSnapSource.Left;
                    double deltaY = diagramItem.Location.Y - mGridSnapSource.Top;
                    var offsetPoint = new Point(mGridSnapSource.Left + (pt.X - diagramItem.Location.X),
                        mGridSnapSource.Top + (pt.Y - diagramItem.Location.Y));
                    var snapPoint = base.SnapTo(moving, offsetPoint, snapper, draggedparts);
                    // Compensate back off-grid locations
                    return new Point(snapPoint.X + deltaX, snapPoint.Y + deltaY);
                }

                return base.SnapTo(moving, pt, snapper, draggedparts);
            }

            /// <summary>
            /// Holding Alt makes this tool find no part under the pointer; otherwise groups are
            /// filtered by findPartAtPreferringNonGroups.
            /// </summary>
            protected override Part FindPartAt(Point p, bool selectable)
            {
                if (!Keyboard.IsKeyDown(Key.LeftAlt) && !Keyboard.IsKeyDown(Key.RightAlt))
                {
                    return findPartAtPreferringNonGroups(Diagram, p, selectable);
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// For drags from outside: if the first copied part is a line, IsLinking is raised
            /// until the drop or leave; if it is an item, snapping starts.
            /// </summary>
            public override void DoDragEnter(DragEventArgs e)
            {
                mIsDragging = true;
                base.DoDragEnter(e);

                if (MayCopyExternal(e) && CopiedParts != null && CopiedParts.Count > 0)
                {
                    Part firstPart = CopiedParts.First().Key;

                    if (firstPart != null)
                    {
                        if (firstPart.Data is DiagramLine)
                        {
                            mIsDraggingLine = true;
                            ((DiagramControl)Diagram).startLinking();
                        }
                        else if (firstPart.Data is DiagramItem)
                        {
                            startSnap();
                        }
                    }
                }
            }

            public override void DoDrop(DragEventArgs e)
            {
                if (CopiedParts != null && CopiedParts.Count == 1)
                {
                    // Store the restored location because DropOntoEnabled, if enabled, will automatically
                    // check for a part under the drop area, and if it exists, the dropped element's
                    // location will be placed to the upper left of the target part, which typically isn't
                    // what we want.
                    foreach (var key in CopiedParts.Keys)
                    {
                        var item = key.Data as DiagramItem;

                        if (item != null)
                        {
                            mRestoredLocation = item.Location;
                            break;
                        }
                    }
                }

                // The saved location is used inside the base drop by DropOnto, so it is cleared
                // right after the drop.
                base.DoDrop(e);
                mRestoredLocation = null;

                if (mIsDraggingLine)
                {
                    mIsDraggingLine = false;
                    ((DiagramControl)Diagram).stopLinking();
                }

                // Snapping stops and focus returns to the diagram, so later key presses reach its
                // tools.
                stopSnap();
                Diagram.Focus();
            }

            /// <summary>
            /// Linking mode ends at once, but stopping snapping is queued on the dispatcher and
            /// skipped if a DragEnter has set mIsDragging again before the queued call runs.
            /// </summary>
            public override void DoDragLeave(DragEventArgs e)
            {
                mIsDragging = false;
                base.DoDragLeave(e);

                if (mIsDraggingLine)
                {
                    mIsDraggingLine = false;
                    ((DiagramControl)Diagram).stopLinking();
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!mIsDragging)
                    {
                        stopSnap();
                    }
                }));
            }

            /// <summary>
            /// A single dropped item first gets its saved location back. IsHandlingDrop is true
            /// during the base call, so modifyGroupNodeKey applies the drop rules, and the previous
            /// value comes back in finally. Dropped copies are attached to the diagram only after
            /// they exist in it.
            /// </summary>
            protected override void DropOnto(Point pt)
            {
                if (CopiedParts != null && mRestoredLocation != null)
                {
                    foreach (var key in CopiedParts.Keys)
                    {
                        var item = key.Data as DiagramItem;

                        if (item != null)
                        {
                            item.Location = (Point)mRestoredLocation;
                        }
                    }
                }

                // need to tell the model first, so that it can handle part removal
                var model = (Diagram != null) ? (DiagramControl.CustomModel)Diagram.Model : null;
                bool oldIsHandlingDrop = (model != null) ? model.IsHandlingDrop : false;
                try
                {
                    if (model != null)
                    {
                        model.IsHandlingDrop = true;
                    }

                    base.DropOnto(pt);
                }
                finally
                {
                    if (model != null)
                    {
                        model.IsHandlingDrop = oldIsHandlingDrop;
                    }
                }

                // need to also assign the diagram AFTER the parts have been dropped and added to the diagram
                if (CopiedParts != null)
                {
                    var diagramControl = Diagram as DiagramControl;

                    if (diagramControl != null)
                    {
                        foreach (object key in CopiedParts.Keys)
                        {
                            var part = key as Part;

                            if (part != null)
                            {
                                var diagramItem = part.Data as DiagramItem;

                                if (diagramItem != null)
                                {
                                    diagramItem.AssignDiagram(diagramControl.DiagramInfo);
                                }
                                else
                                {
                                    var diagramLine = part.Data as DiagramLine;

                                    if (diagramLine != null)
                                    {
                                        diagramLine.AssignDiagram(diagramControl.DiagramInfo);
                                    }
                                }
                            }
                        }
                    }
                }

            }

            protected override bool StartTransaction(string tname)
            {
                return base.StartTransaction(TranslateToolTransaction(tname));
            }

            protected override bool StopTransaction()
            {
                TransactionResult = TranslateToolTransaction(TransactionResult);
                return base.StopTransaction();
            }

            #endregion // Methods
        }

        /// <summary>
        /// Drag-select tool that tracks when a selection is being built and lets Alt start a box
        /// selection over parts.
        /// </summary>
        class CustomDragSelectingTool : DragSelectingTool
        {
            #region Fields

            /// <summary>
            /// Non-zero only while CanStart is running, and only when Alt was held at that time.
            /// </summary>
            private bool mIgnoreFoundPart;
            private int mBuildingSelectionCount;

            #endregion // Fields
            
            #region Properties
            
            public bool IsBuildingSelection
            {
                get { return (mBuildingSelectionCount > 0); }
            }
            
            #endregion // Properties
            
            #region Methods
            
            /// <summary>
            /// The counter is lowered in finally even if the base throws. Once it is back to zero,
            /// one SelectionChanged with empty added and removed lists is raised on the diagram,
            /// which also runs this control's own this_SelectionChanged.
            /// </summary>
            public override void SelectInRect(Rect r)
            {
                try
                {
                    mBuildingSelectionCount++;
                    base.SelectInRect(r);
                }
                finally
                {
                    if (mBuildingSelectionCount > 0)
                    {
                        mBuildingSelectionCount--;
                    }
                }
                
                // Notify overview that we're done building our selection.
                if (mBuildingSelectionCount == 0)
                {
                    Diagram.RaiseEvent(new SelectionChangedEventArgs(Northwoods.GoXam.Diagram.SelectionChangedEvent, new object[] {}, new object[] {}));
                }
            }

            /// <summary>
            /// Alt is recorded only for the base CanStart check, so FindPartAt reports no part and
            /// a box selection may begin over a part. The flag is reset in finally, so later
            /// searches are normal.
            /// </summary>
            public override bool CanStart()
            {
                try
                {
                    mIgnoreFoundPart =
                        ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt);

                    return base.CanStart();
                }
                finally
                {
                    mIgnoreFoundPart = false;
                }
            }

            protected override Part FindPartAt(Point p, bool selectable)
            {
                if (mIgnoreFoundPart)
                {
                    return null;
                }
                else
                {
                    return findPartAtPreferringNonGroups(Diagram, p, selectable);
                }
            }

            #endregion // Methods
        }

        /// <summary>
        /// A click with Alt held finds no part; otherwise groups are filtered by
        /// findPartAtPreferringNonGroups.
        /// </summary>
        class CustomClickSelectingTool : ClickSelectingTool
        {
            #region Methods

            protected override Part FindPartAt(Point p, bool selectable)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                {
                    return findPartAtPreferringNonGroups(Diagram, p, selectable);
                }
                else
                {
                    return null;
                }
            }

            #endregion // Methods
        }
        
        partial class LineLabelDraggingTool : DiagramTool
        {
            #region Fields

            /// <summary>
            /// mLabel is the label being dragged, mOriginalOffset is its LinkPanel offset before
            /// the drag, used by DoCancel, and mFoundLabel is the label found by CanStart and
            /// carried over to later calls and to DoActivate.
            /// </summary>
            private FrameworkElement mLabel;
            private Point mOriginalOffset;
            private FrameworkElement mFoundLabel;

            #endregion // Fields

            #region Methods

            /// <summary>
            /// The cached label is taken and cleared at the start, then refilled, from the cache or
            /// findLabel, before the drag-size check, so while the mouse has not yet moved far
            /// enough the label found at mouse-down is kept. Start needs a label inside a Link
            /// whose DiagramLine has text.
            /// </summary>
            public override bool CanStart()
            {
                var foundLabel = mFoundLabel;
                mFoundLabel = null;

                if (!base.CanStart())
                {
                    return false;
                }

                var diagram = Diagram;
                if (diagram == null)
                {
                    return false;
                }

                if (!IsLeftButtonDown())
                {
                    return false;
                }

                mFoundLabel = foundLabel ?? findLabel();

                if (!IsBeyondDragSize())
                {
                    return false;
                }

                if (mFoundLabel == null)
                {
                    return false;
                }

                var link = TreeUtility.FindAncestor<Link>(mFoundLabel);
                if (link == null)
                {
                    return false;
                }

                var line = link.Data as DiagramLine;

                if (line == null || string.IsNullOrEmpty(line.Text))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Opens the move-label transaction before anything changes and saves the label's
            /// current offset for DoCancel.
            /// </summary>
            public override void DoActivate()
            {
                StartTransaction(Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_MoveLineLabel);
                mLabel = mFoundLabel ?? findLabel();
                mFoundLabel = null;

                if (mLabel != null)
                {
                    mOriginalOffset = LinkPanel.GetOffset(mLabel);
                }
                base.DoActivate();
            }

            public override void DoDeactivate()
            {
                base.DoDeactivate();
                // Closed after the base deactivation; DoMouseUp sets TransactionResult to the
                // move-label name just before stopping.
                StopTransaction();
            }

            public override void DoStop()
            {
                mLabel = null;
                base.DoStop();
            }

            public override void DoCancel()
            {
                if (mLabel != null)
                {
                    // Puts the original offset back directly before the base cancel runs.
                    LinkPanel.SetOffset(mLabel, mOriginalOffset);
                }
                base.DoCancel();
            }

            public override void DoMouseMove()
            {
                // Ignored until the tool is active.
                if (!Active)
                {
                    return;
                }

                updateLinkPanelProperties();
            }
            
            public override void DoMouseUp()
            {
                if (!Active)
                {
                    return;
                }

                updateLinkPanelProperties();
                TransactionResult = Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_MoveLineLabel;
                StopTool();
            }

            /// <summary>
            /// Stores the label's offset as the vector from the route midpoint to the mouse,
            /// rotated by −MidAngle, so it is measured in the line's own frame at the midpoint.
            /// Example: MidAngle 90 and the pointer 10 right of the midpoint give (10, 0) rotated
            /// by −90, which is (0, −10).
            /// </summary>
            private void updateLinkPanelProperties()
            {
                if (mLabel == null)
                {
                    return;
                }
                var link = Part.FindAncestor<Link>(mLabel);
                if (link == null)
                {
                    return;
                }

                var pos = Diagram.LastMousePointInModel;
                var mid = link.Route.MidPoint;

                var lineDelta = new Point(pos.X - mid.X, pos.Y - mid.Y);

                LinkPanel.SetOffset(mLabel, rotatePoint(lineDelta, -link.Route.MidAngle));
            }

            /// <summary>
            /// Standard 2D rotation by angle degrees; a zero angle, or the origin point, comes back
            /// unchanged.
            /// </summary>
            private static Point rotatePoint(Point p, double angle)
            {
                if (angle == 0 || (p.X == 0 && p.Y == 0))
                {
                    return p;
                }

                var a = angle * Math.PI / 180;
                var cos = Math.Cos(a);
                var sin = Math.Sin(a);

                return new Point(cos * p.X - sin * p.Y, sin * p.X + cos * p.Y);
            }

            #endregion // Methods
        }
        
        /// <summary>
        /// One extent change: the item or line affected, and whether it was removed. IsDeleted is
        /// true only for RemovedNode and RemovedLink changes.
        /// </summary>
        class ItemMovedEventArgs : EventArgs
        {
            #region Constructors

            public ItemMovedEventArgs(ModelObject itemOrLine, bool isDeleted)
            {
                mItemOrLine = itemOrLine;
                mIsDeleted = isDeleted;
            }

            #endregion // Constructors

            #region Properties

            public ModelObject ItemOrLine
            {
                get { return mItemOrLine; }
            }

            public bool IsDeleted
            {
                get { return mIsDeleted; }
            }

            #endregion // Properties

            #region Fields

            private ModelObject mItemOrLine;
            private bool mIsDeleted;

            #endregion // Fields
        }

        /// <summary>
        /// A regrouping reported by modifyGroupNodeKey; either parent is null when the item is at
        /// the root.
        /// </summary>
        class GroupingUpdatedEventArgs : EventArgs
        {
            #region Constructors

            public GroupingUpdatedEventArgs(DiagramItem item, DiagramItem oldParent, DiagramItem newParent)
            {
                mItem = item;
                mOldParent = oldParent;
                mNewParent = newParent;
            }

            #endregion // Constructors

            #region Properties

            public DiagramItem Item
            {
                get { return mItem; }
            }

            public DiagramItem OldParent
            {
                get { return mOldParent; }
            }

            public DiagramItem NewParent
            {
                get { return mNewParent; }
            }

            #endregion // Properties

            #region Fields

            private DiagramItem mItem;
            private DiagramItem mOldParent;
            private DiagramItem mNewParent;

            #endregion // Fields
        }

        #endregion // "Nested Classes"
    }
}
