// Stands in for Northwoods GoXam (Northwoods.GoXam diagram): a plain WPF control that shows the
// parts of its model in the layers of a DiagramPanel, keeps the selection, and hosts the tools.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Northwoods.GoXam.Layout;
using Northwoods.GoXam.Model;
using Northwoods.GoXam.Tool;

namespace Northwoods.GoXam
{
	/// <summary>Shows a model's nodes and links as parts and lets tools edit them.</summary>
	public class Diagram : Control
	{
		/// <summary>The background grid (GridPattern).</summary>
		public static readonly DependencyProperty GridPatternProperty =
			DependencyProperty.Register("GridPattern", typeof(GridPattern), typeof(Diagram), new FrameworkPropertyMetadata(null, (d, e) => { if (e.NewValue != null) ((GridPattern)e.NewValue).mDiagram = (Diagram)d; }));

		/// <summary>Whether dragged parts snap to the grid (bool).</summary>
		public static readonly DependencyProperty GridSnapEnabledProperty =
			DependencyProperty.Register("GridSnapEnabled", typeof(bool), typeof(Diagram), new FrameworkPropertyMetadata(false));

		/// <summary>Grid cell used for snapping (Size).</summary>
		public static readonly DependencyProperty GridSnapCellSizeProperty =
			DependencyProperty.Register("GridSnapCellSize", typeof(Size), typeof(Diagram), new FrameworkPropertyMetadata(new Size(10, 10)));

		/// <summary>Whether the panel draws the GridPattern's cells behind the parts (bool).</summary>
		public static readonly DependencyProperty GridVisibleProperty =
			DependencyProperty.Register("GridVisible", typeof(bool), typeof(Diagram), new FrameworkPropertyMetadata(false, (d, e) => ((Diagram)d).invalidateGrid()));

		/// <summary>Raised when SelectedParts changes.</summary>
		public static readonly RoutedEvent SelectionChangedEvent =
			EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(Diagram));

		private readonly ObservableCollection<Part> mSelectedParts = new ObservableCollection<Part>();
		private readonly List<IDiagramTool> mMouseDownTools = new List<IDiagramTool>();
		private readonly List<IDiagramTool> mMouseMoveTools = new List<IDiagramTool>();
		private IDiagramModel mModel;
		private PartManager mPartManager;
		private DiagramPanel mPanel;
		private DiagramPanel mOwnPanel;
		private bool mLayoutPending;
		private LinkingTool mLinkingTool;
		private RelinkingTool mRelinkingTool;
		private TextEditingTool mTextEditingTool;
		private RotatingTool mRotatingTool;
		private ResizingTool mResizingTool;
		private DraggingTool mDraggingTool;
		private DragSelectingTool mDragSelectingTool;
		private ClickCreatingTool mClickCreatingTool;
		private LinkReshapingTool mLinkReshapingTool;
		private ClickSelectingTool mClickSelectingTool;
		private IDiagramTool mCurrentTool;
		private bool mDragInside;
		private int mDragEvents;
		/// <summary>Click count of the last left press (2 on a double click).</summary>
		internal int mClickCount;

		/// <summary>Licence key of the real library; the stand-in only stores it.</summary>
		public static string LicenseKey { get; set; }

		/// <summary>Creates a diagram with a part manager, a command handler and the standard tools.</summary>
		public Diagram()
		{
			CommandHandler = new CommandHandler(this);
			DefaultTool = new DefaultTool { Diagram = this };
			mCurrentTool = DefaultTool;
			PartManager = new PartManager();
			mSelectedParts.CollectionChanged += selectedParts_CollectionChanged;
			RelinkingTool = new RelinkingTool();
			LinkReshapingTool = new LinkReshapingTool();
			ResizingTool = new ResizingTool();
			RotatingTool = new RotatingTool();
			LinkingTool = new LinkingTool();
			ClickCreatingTool = new ClickCreatingTool();
			DraggingTool = new DraggingTool();
			DragSelectingTool = new DragSelectingTool();
			TextEditingTool = new TextEditingTool();
			ClickSelectingTool = new ClickSelectingTool();
			AddHandler(MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(mouseLeftButtonDown), true);
			AddHandler(MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(mouseLeftButtonUp), true);
			AddHandler(MouseMoveEvent, new System.Windows.Input.MouseEventHandler(mouseMove), true);
		}

		public event SelectionChangedEventHandler SelectionChanged
		{
			add { AddHandler(SelectionChangedEvent, value); }
			remove { RemoveHandler(SelectionChangedEvent, value); }
		}

		/// <summary>Raised (once the dispatcher gets to it) after parts were added or removed.</summary>
		public event EventHandler<DiagramEventArgs> LayoutCompleted;

		/// <summary>Raised after the diagram's own paste; the stand-in has no paste command, so it is never raised.</summary>
#pragma warning disable 67
		public event EventHandler<DiagramEventArgs> ClipboardPasted;
#pragma warning restore 67

		/// <summary>The model; setting it rebuilds all parts.</summary>
		public IDiagramModel Model
		{
			get { return mModel; }
			set
			{
				if (mModel == value) return;
				if (mModel != null) mModel.Changed -= model_Changed;
				mModel = value;
				if (mModel != null) mModel.Changed += model_Changed;
				mSelectedParts.Clear();
				if (mPartManager != null) mPartManager.rebuild();
			}
		}

		/// <summary>The DiagramPanel of the template, or the diagram's own panel when the template has none.</summary>
		public DiagramPanel Panel
		{
			get
			{
				if (mPanel == null)
				{
					mOwnPanel = new DiagramPanel();
					adoptPanel(mOwnPanel);
					AddVisualChild(mOwnPanel);
				}
				return mPanel;
			}
		}

		/// <summary>Makes and removes parts for the model's data; setting it rebuilds all parts.</summary>
		public PartManager PartManager
		{
			get { return mPartManager; }
			set
			{
				if (mPartManager == value) return;
				if (mPartManager != null) mPartManager.clear();
				mPartManager = value;
				if (mPartManager != null)
				{
					mPartManager.mDiagram = this;
					mPartManager.rebuild();
				}
			}
		}

		public ObservableCollection<Part> SelectedParts { get { return mSelectedParts; } }

		/// <summary>The first selected part; setting selects only that part.</summary>
		public Part SelectedPart
		{
			get { return mSelectedParts.Count > 0 ? mSelectedParts[0] : null; }
			set
			{
				if (mSelectedParts.Count == 1 && mSelectedParts[0] == value) return;
				mSelectedParts.Clear();
				if (value != null) mSelectedParts.Add(value);
			}
		}

		public Node SelectedNode { get { return SelectedPart as Node; } }

		public IEnumerable<Node> Nodes { get { return mPartManager != null ? mPartManager.Nodes : Enumerable.Empty<Node>(); } }
		public IEnumerable<Link> Links { get { return mPartManager != null ? mPartManager.Links : Enumerable.Empty<Link>(); } }

		/// <summary>Model point of the last mouse press.</summary>
		public Point FirstMousePointInModel { get; internal set; }

		/// <summary>Model point of the latest mouse event.</summary>
		public Point LastMousePointInModel { get; internal set; }

		public GridPattern GridPattern
		{
			get { return (GridPattern)GetValue(GridPatternProperty); }
			set { SetValue(GridPatternProperty, value); }
		}

		public Size GridSnapCellSize { get { return (Size)GetValue(GridSnapCellSizeProperty); } }

		/// <summary>Automatic layout; null means none (the stand-in never lays out).</summary>
		public DiagramLayout Layout { get; set; }

		public DataTemplateDictionary NodeTemplateDictionary { get; set; }
		public DataTemplateDictionary GroupTemplateDictionary { get; set; }
		public DataTemplate LinkTemplate { get; set; }

		public IList<IDiagramTool> MouseDownTools { get { return mMouseDownTools; } }
		public IList<IDiagramTool> MouseMoveTools { get { return mMouseMoveTools; } }

		public LinkingTool LinkingTool { get { return mLinkingTool; } set { replaceTool(ref mLinkingTool, value, mMouseMoveTools); } }
		public RelinkingTool RelinkingTool { get { return mRelinkingTool; } set { replaceTool(ref mRelinkingTool, value, mMouseDownTools); } }
		public TextEditingTool TextEditingTool { get { return mTextEditingTool; } set { replaceTool(ref mTextEditingTool, value, null); } }
		public RotatingTool RotatingTool { get { return mRotatingTool; } set { replaceTool(ref mRotatingTool, value, mMouseDownTools); } }
		public ResizingTool ResizingTool { get { return mResizingTool; } set { replaceTool(ref mResizingTool, value, mMouseDownTools); } }
		public DraggingTool DraggingTool { get { return mDraggingTool; } set { replaceTool(ref mDraggingTool, value, mMouseMoveTools); } }
		public DragSelectingTool DragSelectingTool { get { return mDragSelectingTool; } set { replaceTool(ref mDragSelectingTool, value, mMouseMoveTools); } }
		public ClickCreatingTool ClickCreatingTool { get { return mClickCreatingTool; } set { replaceTool(ref mClickCreatingTool, value, null); } }
		public LinkReshapingTool LinkReshapingTool { get { return mLinkReshapingTool; } set { replaceTool(ref mLinkReshapingTool, value, mMouseDownTools); } }
		public ClickSelectingTool ClickSelectingTool { get { return mClickSelectingTool; } set { replaceTool(ref mClickSelectingTool, value, null); } }

		/// <summary>Whether the user may draw links.</summary>
		public bool AllowLink { get { return !IsReadOnly; } }

		/// <summary>True when the model cannot be modified.</summary>
		public bool IsReadOnly
		{
			get { DiagramModel m = mModel as DiagramModel; return m != null && !m.Modifiable; }
		}

		/// <summary>The running tool; setting null goes back to DefaultTool.</summary>
		public IDiagramTool CurrentTool
		{
			get { return mCurrentTool; }
			set
			{
				IDiagramTool newTool = value ?? DefaultTool;
				if (mCurrentTool == newTool) return;
				DiagramTool old = mCurrentTool as DiagramTool;
				mCurrentTool = newTool;
				if (old != null) old.DoStop();
				DiagramTool tool = newTool as DiagramTool;
				if (tool != null) tool.DoStart();
			}
		}

		/// <summary>The tool running when no other tool is.</summary>
		public IDiagramTool DefaultTool { get; private set; }

		public CommandHandler CommandHandler { get; private set; }

		/// <summary>A resource of this diagram (or its ancestors) by key, else the stand-in's own
		/// default of that key (DefaultRotateAdornmentTemplate), or null.</summary>
		public T FindDefault<T>(string key) where T : class
		{
			return (TryFindResource(key) ?? (key == "DefaultRotateAdornmentTemplate" ? RotatingTool.makeHandleTemplate() : null)) as T;
		}

		internal void scheduleLayoutCompleted()
		{
			if (mLayoutPending) return;
			mLayoutPending = true;
			Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
			{
				mLayoutPending = false;
				// routes with points keep them; a link still without any gets its first route here
				foreach (Link link in Links.ToList()) if (link.Route.PointsCount < 2) link.Route.InvalidateRoute();
				EventHandler<DiagramEventArgs> handler = LayoutCompleted;
				if (handler != null) handler(this, new DiagramEventArgs());
			}));
		}

		// ---- running the tools from mouse, key and drag input ----

		private Point toModel(System.Windows.Input.MouseEventArgs e)
		{
			DiagramPanel panel = Panel;
			Point p = e.GetPosition(panel);
			return new Point(panel.Position.X + p.X / panel.Scale, panel.Position.Y + p.Y / panel.Scale);
		}

		private bool startFirst(IEnumerable<IDiagramTool> tools)
		{
			foreach (DiagramTool tool in tools.OfType<DiagramTool>().ToList())
			{
				if (tool.CanStart())
				{
					CurrentTool = tool;
					tool.DoActivate();
					return true;
				}
			}
			return false;
		}

		// Presses, moves and releases that an element inside a part handled (the row buttons of
		// lists, trees, grids and tabs) reach the tools too; the diagram then leaves the mouse to
		// that element until a drag starts, so a plain click still goes to it; such a click
		// starts no text editing (a double click does).
		private void mouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.Handled && !isInPart(e)) return;
			FirstMousePointInModel = LastMousePointInModel = toModel(e);
			mClickCount = e.ClickCount;
			Focus();
			if (!e.Handled) CaptureMouse();
			if (mCurrentTool == DefaultTool && startFirst(mMouseDownTools)) CaptureMouse();
		}

		private static bool isInPart(System.Windows.RoutedEventArgs e)
		{
			Part part = Part.FindAncestor<Part>(e.OriginalSource as DependencyObject);
			return part != null && part.Layer != null && !part.Layer.IsTemporary;
		}

		private void mouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (e.Handled && !isInPart(e)) return;
			LastMousePointInModel = toModel(e);
			if (mCurrentTool == DefaultTool && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && startFirst(mMouseMoveTools)) CaptureMouse();
			DiagramTool tool = mCurrentTool as DiagramTool;
			if (tool != null && tool != DefaultTool) tool.DoMouseMove();
		}

		private void mouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.Handled && !isInPart(e)) return;
			LastMousePointInModel = toModel(e);
			ReleaseMouseCapture();
			IDiagramTool textTool = e.Handled && mClickCount < 2 ? null : mTextEditingTool;
			if (mCurrentTool == DefaultTool && !startFirst(new IDiagramTool[] { textTool, mClickSelectingTool, mClickCreatingTool }.Where(t => t != null))) return;
			DiagramTool tool = mCurrentTool as DiagramTool;
			if (tool != null) tool.DoMouseUp();
		}

		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			base.OnKeyDown(e);
			DiagramTool tool = mCurrentTool as DiagramTool;
			if (tool != null) tool.DoKeyDown(e);
		}

		protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
		{
			base.OnKeyUp(e);
			DiagramTool tool = mCurrentTool as DiagramTool;
			if (tool != null) tool.DoKeyUp(e);
		}

		// WPF raises DragLeave and DragEnter whenever the element under the pointer changes, the
		// dragged copies included; the drag enters the diagram once and has left it only when no
		// DragEnter or DragOver follows its DragLeave.
		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);
			mDragEvents++;
			if (mDragInside) return;
			mDragInside = true;
			if (mDraggingTool != null) mDraggingTool.DoDragEnter(e);
		}

		protected override void OnDragLeave(DragEventArgs e)
		{
			base.OnDragLeave(e);
			int seen = mDragEvents;
			Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			{
				if (!mDragInside || mDragEvents != seen) return;
				mDragInside = false;
				if (mDraggingTool != null) mDraggingTool.DoDragLeave(e);
			}));
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			mDragEvents++;
			if (mDraggingTool != null) mDraggingTool.dragOver(e);
		}

		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			mDragInside = false;
			if (mDraggingTool != null) mDraggingTool.DoDrop(e);
		}

		private void replaceTool<T>(ref T field, T value, List<IDiagramTool> list) where T : DiagramTool
		{
			T old = field;
			field = value;
			if (value != null) value.Diagram = this;
			foreach (List<IDiagramTool> l in new[] { mMouseDownTools, mMouseMoveTools })
			{
				int i = old != null ? l.IndexOf(old) : -1;
				if (i >= 0)
				{
					if (value != null) l[i] = value; else l.RemoveAt(i);
				}
			}
			if (old == null && value != null && list != null) list.Add(value);
		}

		private void model_Changed(object sender, ModelChangedEventArgs e)
		{
			if (mPartManager != null) mPartManager.modelChanged(e);
		}

		private void selectedParts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			List<object> removed = new List<object>();
			List<object> added = new List<object>();
			if (e.OldItems != null) removed.AddRange(e.OldItems.Cast<object>());
			if (e.NewItems != null) added.AddRange(e.NewItems.Cast<object>());
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				foreach (Node n in Nodes) if (n.IsSelected) { removed.Add(n); }
				foreach (Link l in Links) if (l.IsSelected) { removed.Add(l); }
			}
			foreach (Part p in removed) if (!mSelectedParts.Contains(p)) p.IsSelected = false;
			foreach (Part p in added) p.IsSelected = true;
			foreach (Part p in removed.Concat(added).Cast<Part>().ToList()) updateAdornments(p);
			RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removed, added));
		}

		/// <summary>Has each tool give the part its handles, place them, or take them away.</summary>
		internal void updateAdornments(Part p)
		{
			if (mResizingTool != null) mResizingTool.UpdateAdornments(p);
			if (mRotatingTool != null) mRotatingTool.UpdateAdornments(p);
			if (mLinkReshapingTool != null) mLinkReshapingTool.UpdateAdornments(p);
			if (mRelinkingTool != null) mRelinkingTool.UpdateAdornments(p);
		}

		internal void invalidateGrid()
		{
			if (mPanel != null) mPanel.InvalidateVisual();
		}

		private void adoptPanel(DiagramPanel panel)
		{
			if (mPanel == panel) return;
			mPanel = panel;
			panel.mDiagram = this;
			if (mPartManager != null) mPartManager.rebuild();
		}

		/// <summary>Takes the DiagramPanel found in the applied template.</summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			DependencyObject root = base.VisualChildrenCount > 0 ? base.GetVisualChild(0) : null;
			DiagramPanel found = root as DiagramPanel ?? (root != null ? findPanel(root) : null);
			if (found != null && found != mPanel)
			{
				if (mOwnPanel != null)
				{
					RemoveVisualChild(mOwnPanel);
					mOwnPanel = null;
				}
				adoptPanel(found);
			}
		}

		// The panel may sit in the content of a ScrollViewer whose own template is not applied
		// yet, so logical children are searched as well as visual ones.
		private static DiagramPanel findPanel(DependencyObject root)
		{
			List<DependencyObject> children = new List<DependencyObject>();
			int n = VisualTreeHelper.GetChildrenCount(root);
			for (int i = 0; i < n; i++) children.Add(VisualTreeHelper.GetChild(root, i));
			foreach (object o in LogicalTreeHelper.GetChildren(root))
			{
				DependencyObject d = o as DependencyObject;
				if (d != null && !children.Contains(d)) children.Add(d);
			}
			foreach (DependencyObject child in children)
			{
				if (child is Part) continue;
				DiagramPanel p = child as DiagramPanel ?? findPanel(child);
				if (p != null) return p;
			}
			return null;
		}

		protected override int VisualChildrenCount
		{
			get { return mOwnPanel != null ? 1 : base.VisualChildrenCount; }
		}

		protected override Visual GetVisualChild(int index)
		{
			return mOwnPanel != null ? mOwnPanel : base.GetVisualChild(index);
		}

		protected override Size MeasureOverride(Size constraint)
		{
			if (mOwnPanel == null) return base.MeasureOverride(constraint);
			mOwnPanel.Measure(constraint);
			return mOwnPanel.DesiredSize;
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			if (mOwnPanel == null) return base.ArrangeOverride(arrangeBounds);
			mOwnPanel.Arrange(new Rect(arrangeBounds));
			return arrangeBounds;
		}
	}

	/// <summary>A small diagram showing another diagram and a box for its viewport.</summary>
	public class Overview : Diagram
	{
		/// <summary>The diagram shown (Diagram).</summary>
		public static readonly DependencyProperty ObservedProperty =
			DependencyProperty.Register("Observed", typeof(Diagram), typeof(Overview), new FrameworkPropertyMetadata(null, onObservedChanged));

		private Node mBox;

		public Diagram Observed
		{
			get { return (Diagram)GetValue(ObservedProperty); }
			set { SetValue(ObservedProperty, value); }
		}

		/// <summary>Template of the viewport box.</summary>
		public DataTemplate BoxTemplate { get; set; }

		/// <summary>The viewport box node, placed at the observed viewport.</summary>
		public Node Box
		{
			get
			{
				if (mBox == null && Observed != null)
				{
					mBox = new Node { ContentTemplate = BoxTemplate, Content = Observed };
					mBox.SetValue(Part.LayerNameProperty, "Tool");
					NodeLayer layer = Panel.FindLayer<NodeLayer>("Tool") ?? Panel.FindLayer<NodeLayer>(string.Empty);
					if (layer != null) layer.Add(mBox);
				}
				if (mBox != null && Observed != null && Observed.Panel != null)
				{
					Rect vp = Observed.Panel.ViewportBounds;
					FrameworkElement box = mBox.VisualElement;
					mBox.Location = vp.TopLeft;
					box.Width = vp.Width;
					box.Height = vp.Height;
				}
				return mBox;
			}
		}

		/// <summary>Zooms so the observed diagram fits, then places the viewport box.</summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			Diagram observed = Observed;
			if (observed != null && observed.Panel != null)
			{
				Rect b = observed.Panel.DiagramBounds;
				if (b.Width > 0 && b.Height > 0 && arrangeBounds.Width > 0 && arrangeBounds.Height > 0)
				{
					Panel.Scale = Math.Min(arrangeBounds.Width / b.Width, arrangeBounds.Height / b.Height);
					Panel.Position = b.TopLeft;
				}
				_ = Box;
			}
			return base.ArrangeOverride(arrangeBounds);
		}

		private static void onObservedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Overview o = (Overview)d;
			Diagram observed = e.NewValue as Diagram;
			if (observed != null)
			{
				// the overview draws the observed parts with the observed diagram's templates
				o.NodeTemplateDictionary = o.NodeTemplateDictionary ?? observed.NodeTemplateDictionary;
				o.GroupTemplateDictionary = o.GroupTemplateDictionary ?? observed.GroupTemplateDictionary;
				o.LinkTemplate = o.LinkTemplate ?? observed.LinkTemplate;
			}
			o.Model = observed != null ? observed.Model : null;
		}
	}

	/// <summary>Runs the diagram commands on the selection.</summary>
	public class CommandHandler
	{
		private readonly Diagram mDiagram;

		internal CommandHandler(Diagram diagram) { mDiagram = diagram; }

		/// <summary>Data copied for new groups (kept only).</summary>
		public object PrototypeGroup { get; set; }

		/// <summary>True when something is selected and the model can be modified.</summary>
		public bool CanCut() { return CanCopy() && !mDiagram.IsReadOnly; }

		/// <summary>True when a selected part is a real (non-temporary) part.</summary>
		public bool CanCopy()
		{
			foreach (Part p in mDiagram.SelectedParts) if (p.Data != null && (p.Layer == null || !p.Layer.IsTemporary)) return true;
			return false;
		}

		/// <summary>Selects every selectable node and link.</summary>
		public void SelectAll()
		{
			List<Part> parts = mDiagram.Nodes.Cast<Part>().Concat(mDiagram.Links).Where(p => p.CanSelect()).ToList();
			foreach (Part p in parts) if (!mDiagram.SelectedParts.Contains(p)) mDiagram.SelectedParts.Add(p);
		}

		/// <summary>Deletes the selected parts in one transaction named as the Delete command is.</summary>
		public void Delete()
		{
			if (mDiagram.IsReadOnly || mDiagram.PartManager == null || mDiagram.SelectedParts.Count == 0) return;
			List<Part> parts = mDiagram.SelectedParts.ToList();
			UndoManager um = mDiagram.Model != null ? mDiagram.Model.UndoManager : null;
			string name = System.Windows.Input.ApplicationCommands.Delete.Text;
			if (um != null) um.StartTransaction(name);
			try
			{
				mDiagram.PartManager.DeleteParts(parts);
			}
			finally
			{
				if (um != null) um.CommitTransaction(name);
			}
		}
	}

	/// <summary>Event data of diagram events.</summary>
	public class DiagramEventArgs : RoutedEventArgs
	{
	}

	/// <summary>Data templates by category, with a Default for unknown categories.</summary>
	public class DataTemplateDictionary : Dictionary<string, DataTemplate>
	{
		public DataTemplate Default { get; set; }

		internal DataTemplate find(string category)
		{
			DataTemplate t;
			return (category != null && TryGetValue(category, out t)) ? t : Default;
		}
	}

	/// <summary>Which layers FindPartAt searches.</summary>
	[Flags]
	public enum SearchLayers { Nodes = 1, Links = 2, Temporary = 4 }

	/// <summary>Holds the layers, scrolls (Position) and zooms (Scale) them, renders bitmaps.</summary>
	public class DiagramPanel : System.Windows.Controls.Panel
	{
		private double mScale = 1;
		private Point mPosition;
		private bool mLayersInitialized;
		internal Diagram mDiagram;

		internal Diagram Diagram { get { return mDiagram ?? Part.FindAncestor<Diagram>(this); } }

		/// <summary>Zoom factor (model to screen).</summary>
		public double Scale
		{
			get { return mScale; }
			set
			{
				if (value <= 0 || double.IsNaN(value) || value == mScale) return;
				double old = mScale;
				mScale = value;
				InvalidateArrange();
				InvalidateVisual();
				OnScaleChanged(old, value);
			}
		}

		/// <summary>Model point at the top-left corner of the viewport.</summary>
		public Point Position
		{
			get { return mPosition; }
			set { mPosition = value; InvalidateArrange(); InvalidateVisual(); }
		}

		/// <summary>The visible area in model coordinates.</summary>
		public Rect ViewportBounds
		{
			get { return new Rect(mPosition, new Size(Math.Max(0, ActualWidth / mScale), Math.Max(0, ActualHeight / mScale))); }
		}

		/// <summary>The area covered by the parts (see ComputeDiagramBounds).</summary>
		public Rect DiagramBounds { get { return ComputeDiagramBounds(); } }

		/// <summary>Horizontal scroll offset in screen units from the left of DiagramBounds.</summary>
		public double HorizontalOffset { get { return (mPosition.X - DiagramBounds.X) * mScale; } }

		/// <summary>Vertical scroll offset in screen units from the top of DiagramBounds.</summary>
		public double VerticalOffset { get { return (mPosition.Y - DiagramBounds.Y) * mScale; } }

		/// <summary>The layer of type T with the given id, or null.</summary>
		public T FindLayer<T>(string id) where T : Layer
		{
			ensureLayers();
			foreach (object child in Children)
			{
				T layer = child as T;
				if (layer != null && (layer.Id ?? string.Empty) == (id ?? string.Empty)) return layer;
			}
			return null;
		}

		/// <summary>The topmost part of type T at model point p in the searched layers that pred accepts;
		/// a layer's parts are looked at in the order it draws them (its visual children), topmost first.</summary>
		public T FindPartAt<T>(Point p, Predicate<T> pred, SearchLayers layers) where T : Part
		{
			ensureLayers();
			for (int i = Children.Count - 1; i >= 0; i--)
			{
				Layer layer = Children[i] as Layer;
				if (layer == null) continue;
				bool searched = layer.IsTemporary ? (layers & SearchLayers.Temporary) != 0
					: (layer is NodeLayer ? (layers & SearchLayers.Nodes) != 0 : (layers & SearchLayers.Links) != 0);
				if (!searched) continue;
				for (int j = VisualTreeHelper.GetChildrenCount(layer) - 1; j >= 0; j--)
				{
					T part = VisualTreeHelper.GetChild(layer, j) as T;
					if (part != null && part.Visibility == Visibility.Visible && hits(part, p) && (pred == null || pred(part))) return part;
				}
			}
			return null;
		}

		private static bool hits(Part part, Point p)
		{
			Link link = part as Link;
			if (link == null) return part.Bounds.Contains(p);
			// within 3 of the path as drawn (curves and rounded corners included)
			return link.Route.geometry().StrokeContains(new Pen(Brushes.Black, 6), p);
		}

		/// <summary>Renders the non-temporary layers of the model area at viewportPosition, zoomed by scale.</summary>
		public BitmapSource MakeBitmap(Size pixelSize, double dpi, Point viewportPosition, double scale)
		{
			int w = Math.Max(1, (int)Math.Ceiling(pixelSize.Width));
			int h = Math.Max(1, (int)Math.Ceiling(pixelSize.Height));
			if (dpi <= 0) dpi = 96;
			ensureLayers();
			if (VisualTreeHelper.GetParent(this) == null)
			{
				Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				Arrange(new Rect(new Size(w, h)));
			}
			double units = 96.0 / dpi;
			Rect area = new Rect(viewportPosition, new Size(w * units / scale, h * units / scale));
			DrawingVisual dv = new DrawingVisual();
			List<Layer> layers = Children.OfType<Layer>().Where(l => !l.IsTemporary && l.Children.Count > 0).ToList();
			List<Transform> transforms = layers.Select(l => l.RenderTransform).ToList();
			// the brushes look at the layers in their own (model) coordinates
			foreach (Layer layer in layers) layer.RenderTransform = Transform.Identity;
			using (DrawingContext dc = dv.RenderOpen())
			{
				foreach (Layer layer in layers)
				{
					VisualBrush brush = new VisualBrush(layer)
					{
						Stretch = Stretch.Fill,
						ViewboxUnits = BrushMappingMode.Absolute,
						Viewbox = area,
						ViewportUnits = BrushMappingMode.Absolute,
						Viewport = new Rect(0, 0, w * units, h * units)
					};
					dc.DrawRectangle(brush, null, new Rect(0, 0, w * units, h * units));
				}
			}
			RenderTargetBitmap bmp = new RenderTargetBitmap(w, h, dpi, dpi, PixelFormats.Pbgra32);
			bmp.Render(dv);
			for (int i = 0; i < layers.Count; i++) layers[i].RenderTransform = transforms[i];
			bmp.Freeze();
			return bmp;
		}

		/// <summary>Union of the bounds of the parts in the non-temporary layers.</summary>
		protected virtual Rect ComputeDiagramBounds()
		{
			ensureLayers();
			Rect r = Rect.Empty;
			foreach (object child in Children)
			{
				Layer layer = child as Layer;
				if (layer == null || layer.IsTemporary) continue;
				foreach (object o in layer.Children)
				{
					Part part = o as Part;
					if (part != null && part.Visibility != Visibility.Collapsed) r.Union(part.Bounds);
				}
			}
			return r.IsEmpty ? new Rect(0, 0, 0, 0) : r;
		}

		/// <summary>Adds the default layers: node and link layers "" plus temporary "Tool" and "Adornment".</summary>
		protected virtual void InitializeLayers()
		{
			foreach (object item in Children) if (item is Layer) return;
			Children.Add(new NodeLayer { Id = string.Empty });
			Children.Add(new LinkLayer { Id = string.Empty });
			Children.Add(new NodeLayer { Id = "Tool", IsTemporary = true });
			Children.Add(new LinkLayer { Id = "Tool", IsTemporary = true });
			Children.Add(new NodeLayer { Id = "Adornment", IsTemporary = true });
		}

		/// <summary>Draws the grid lines of the diagram's GridPattern over the viewport while GridVisible is set.</summary>
		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			Diagram diagram = Diagram;
			if (diagram == null || !(bool)diagram.GetValue(Diagram.GridVisibleProperty) || diagram.GridPattern == null) return;
			Size cell = (Size)diagram.GridPattern.GetValue(GridPattern.CellSizeProperty);
			if (cell.Width <= 0 || cell.Height <= 0) return;
			Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(64, 128, 128, 128)), 1);
			pen.Freeze();
			for (double x = Math.Ceiling(mPosition.X / cell.Width) * cell.Width; (x - mPosition.X) * mScale <= ActualWidth; x += cell.Width)
				dc.DrawLine(pen, new Point((x - mPosition.X) * mScale, 0), new Point((x - mPosition.X) * mScale, ActualHeight));
			for (double y = Math.Ceiling(mPosition.Y / cell.Height) * cell.Height; (y - mPosition.Y) * mScale <= ActualHeight; y += cell.Height)
				dc.DrawLine(pen, new Point(0, (y - mPosition.Y) * mScale), new Point(ActualWidth, (y - mPosition.Y) * mScale));
		}

		/// <summary>Called after Scale changed.</summary>
		protected virtual void OnScaleChanged(double oldscale, double newscale)
		{
		}

		private void ensureLayers()
		{
			if (mLayersInitialized) return;
			mLayersInitialized = true;
			InitializeLayers();
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			ensureLayers();
			foreach (UIElement child in InternalChildren) child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			Rect b = DiagramBounds;
			double w = double.IsInfinity(availableSize.Width) ? Math.Max(0, b.Right - mPosition.X) * mScale : availableSize.Width;
			double h = double.IsInfinity(availableSize.Height) ? Math.Max(0, b.Bottom - mPosition.Y) * mScale : availableSize.Height;
			return new Size(w, h);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			Transform t = new MatrixTransform(mScale, 0, 0, mScale, -mPosition.X * mScale, -mPosition.Y * mScale);
			foreach (UIElement child in InternalChildren)
			{
				child.RenderTransform = t;
				child.Arrange(new Rect(finalSize));
			}
			return finalSize;
		}
	}

	/// <summary>A panel of parts; its local coordinates are model coordinates.</summary>
	public class Layer : System.Windows.Controls.Panel
	{
		public string Id { get; set; } = string.Empty;
		public bool IsTemporary { get; set; }

		public Diagram Diagram
		{
			get
			{
				DiagramPanel panel = VisualTreeHelper.GetParent(this) as DiagramPanel;
				return panel != null ? panel.Diagram : Part.FindAncestor<Diagram>(this);
			}
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			foreach (UIElement child in InternalChildren) child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			return new Size();
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			foreach (UIElement child in InternalChildren)
			{
				Part part = child as Part;
				Group group = part as Group;
				if (group != null) group.fitMembers();
				Point pos = part != null && !(part is Link) ? part.Position : new Point();
				child.Arrange(new Rect(pos, child.DesiredSize));
			}
			return finalSize;
		}

		internal void addPart(Part part)
		{
			Layer old = part.Layer;
			if (old == this) return;
			if (old != null) old.Children.Remove(part);
			Children.Add(part);
		}
	}

	/// <summary>A layer of nodes.</summary>
	public class NodeLayer : Layer
	{
		public IEnumerable<Node> Nodes { get { return Children.OfType<Node>().ToList(); } }
		public void Add(Node node) { if (node != null) addPart(node); }
		public void Remove(Node node) { if (node != null && node.Layer == this) Children.Remove(node); }
	}

	/// <summary>A layer of links.</summary>
	public class LinkLayer : Layer
	{
		public IEnumerable<Link> Links { get { return Children.OfType<Link>().ToList(); } }
		public void Add(Link link) { if (link != null) addPart(link); }
		public void Remove(Link link) { if (link != null && link.Layer == this) Children.Remove(link); }
	}

	/// <summary>The background grid of a diagram.</summary>
	public class GridPattern : System.Windows.Controls.Panel
	{
		/// <summary>Size of a grid cell (Size).</summary>
		public static readonly DependencyProperty CellSizeProperty =
			DependencyProperty.Register("CellSize", typeof(Size), typeof(GridPattern), new FrameworkPropertyMetadata(new Size(10, 10), FrameworkPropertyMetadataOptions.AffectsRender,
				(d, e) => { Diagram diagram = ((GridPattern)d).mDiagram; if (diagram != null) diagram.invalidateGrid(); }));

		internal Diagram mDiagram;
	}
}

namespace Northwoods.GoXam.Layout
{
	/// <summary>Stands in for GoXam's automatic layout; the stand-in never lays out.</summary>
	public class DiagramLayout
	{
	}
}

namespace Northwoods.GoXam.Shapes
{
	/// <summary>Keeps the Northwoods.GoXam.Shapes namespace (imported by the program) present.</summary>
	public static class ShapesNamespace
	{
	}
}

namespace Northwoods.GoXam.Elements
{
	/// <summary>Keeps the Northwoods.GoXam.Elements namespace (imported by the program) present.</summary>
	public static class ElementsNamespace
	{
	}
}
