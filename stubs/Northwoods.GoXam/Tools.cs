// Stands in for Northwoods GoXam (Northwoods.GoXam.Tool): plain mouse tools. The virtuals do the
// plain thing (select, move, resize, rotate, link) and group their edits in undo transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Northwoods.GoXam.Model;

namespace Northwoods.GoXam.Tool
{
	/// <summary>A tool the diagram can run.</summary>
	public interface IDiagramTool
	{
	}

	/// <summary>Base of the tools: start/stop, activation, mouse and key hooks, transactions.</summary>
	public class DiagramTool : FrameworkElement, IDiagramTool
	{
		public Diagram Diagram { get; set; }

		/// <summary>True between DoActivate and DoDeactivate.</summary>
		public bool Active { get; private set; }

		/// <summary>Name the running transaction is committed under; null rolls it back.</summary>
		public string TransactionResult { get; set; }

		/// <summary>Whether the tool reacts to the mouse.</summary>
		public bool MouseEnabled { get { return IsEnabled; } }

		public virtual bool CanStart() { return Diagram != null && MouseEnabled; }
		public virtual void DoStart() { }
		public virtual void DoStop() { }
		public virtual void DoActivate() { Active = true; }
		public virtual void DoDeactivate() { Active = false; }
		public virtual void DoCancel() { TransactionResult = null; StopTool(); }
		public virtual void DoMouseMove() { }
		public virtual void DoMouseUp() { StopTool(); }
		public virtual void DoKeyDown(KeyEventArgs e) { if (e != null && e.Key == Key.Escape) DoCancel(); }
		public virtual void DoKeyUp(KeyEventArgs e) { }
		public virtual void DoDragEnter(DragEventArgs e) { }
		public virtual void DoDragLeave(DragEventArgs e) { }
		public virtual void DoDrop(DragEventArgs e) { }
		public virtual void UpdateAdornments(Part part) { }

		/// <summary>Starts an undo transaction on the diagram's model.</summary>
		protected virtual bool StartTransaction(string tname)
		{
			TransactionResult = null;
			UndoManager um = undoManager();
			return um != null && um.StartTransaction(tname);
		}

		/// <summary>Commits the transaction under TransactionResult, or rolls it back when that is null.</summary>
		protected virtual bool StopTransaction()
		{
			UndoManager um = undoManager();
			if (um == null) return false;
			return TransactionResult != null ? um.CommitTransaction(TransactionResult) : um.RollbackTransaction();
		}

		private UndoManager undoManager()
		{
			return (Diagram != null && Diagram.Model != null) ? Diagram.Model.UndoManager : null;
		}

		/// <summary>Deactivates the tool and makes the default tool current again.</summary>
		public void StopTool()
		{
			if (Active) DoDeactivate();
			if (Diagram != null && Diagram.CurrentTool == this) Diagram.CurrentTool = null;
		}

		protected bool IsBeyondDragSize()
		{
			if (Diagram == null) return false;
			Vector d = Diagram.LastMousePointInModel - Diagram.FirstMousePointInModel;
			double scale = Diagram.Panel.Scale;
			return Math.Abs(d.X * scale) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(d.Y * scale) > SystemParameters.MinimumVerticalDragDistance;
		}

		protected bool IsLeftButtonDown() { return Mouse.LeftButton == MouseButtonState.Pressed; }
		protected bool IsShiftKeyDown() { return (Keyboard.Modifiers & ModifierKeys.Shift) != 0; }
		protected bool IsControlKeyDown() { return (Keyboard.Modifiers & ModifierKeys.Control) != 0; }

		/// <summary>The topmost node or link at p (only selectable ones when asked); a group lies
		/// behind its members, so where one of them is, the member is found.</summary>
		protected virtual Part FindPartAt(Point p, bool selectable)
		{
			if (Diagram == null) return null;
			return Diagram.Panel.FindPartAt<Part>(p, part => (!selectable || part.CanSelect()) && !isBehindMember(part, p), SearchLayers.Nodes | SearchLayers.Links);
		}

		// a group is not hit where one of its members lies
		internal static bool isBehindMember(Part part, Point p)
		{
			Group group = part as Group;
			return group != null && group.hasMemberAt(p);
		}

		/// <summary>The adornment of the given category at p, or null.</summary>
		protected FrameworkElement FindToolHandleAt(Point p, string category)
		{
			if (Diagram == null) return null;
			return Diagram.Panel.FindPartAt<Adornment>(p, ad => ad.Category == category, SearchLayers.Temporary);
		}

		/// <summary>The element adorned by the adornment containing elt.</summary>
		protected FrameworkElement FindAdornedElement(FrameworkElement elt)
		{
			Adornment ad = elt as Adornment ?? (elt != null ? Part.FindAncestor<Adornment>(elt) : null);
			return ad != null ? ad.AdornedElement : null;
		}

		/// <summary>Shows 6x6 squares at points as the link's adornment of category (none when the
		/// link is not selected or there are no points).</summary>
		internal static void showHandles(Part part, string category, IEnumerable<Point> points)
		{
			Link link = part as Link;
			List<Point> pts = link != null && link.IsSelected && link.CanSelect() ? points.ToList() : new List<Point>();
			if (pts.Count == 0)
			{
				part.SetAdornment(category, null);
				return;
			}
			GeometryGroup squares = new GeometryGroup();
			foreach (Point p in pts) squares.Children.Add(new RectangleGeometry(new Rect(p.X - 3, p.Y - 3, 6, 6)));
			Adornment ad = part.GetAdornment(category);
			if (ad == null)
			{
				ad = new Adornment();
				part.SetAdornment(category, ad);
			}
			ad.Content = new System.Windows.Shapes.Path { Data = squares, Fill = Brushes.White, Stroke = Brushes.Black, StrokeThickness = 1 };
		}

		internal Point snapToGrid(Point p)
		{
			if (Diagram == null || !(bool)Diagram.GetValue(Diagram.GridSnapEnabledProperty)) return p;
			Size cell = Diagram.GridSnapCellSize;
			if (cell.Width > 0) p.X = Math.Round(p.X / cell.Width) * cell.Width;
			if (cell.Height > 0) p.Y = Math.Round(p.Y / cell.Height) * cell.Height;
			return p;
		}
	}

	/// <summary>The tool current when no other runs; it starts the mouse tools.</summary>
	internal class DefaultTool : DiagramTool
	{
	}

	/// <summary>Moves the selected parts (group members go along), or drags copies of them while Ctrl
	/// is down, and drops data dragged in from outside as copies; a drop can put the moved nodes
	/// into the group under the mouse.</summary>
	public class DraggingTool : DiagramTool
	{
		private Point mOrigin;
		private Point mStart;

		public bool DropOntoEnabled { get; set; }
		public bool DraggableLinks { get; set; }

		/// <summary>Per-part drag state (original location or route).</summary>
		public class Info
		{
			internal Point Location;
			internal Point[] Points;
		}

		/// <summary>Copies being dragged (of the dragged parts, or of data dragged in from outside), or null.</summary>
		public Dictionary<Part, Info> CopiedParts { get; private set; }

		/// <summary>Originals being dragged, or null.</summary>
		public Dictionary<Part, Info> DraggedParts { get; private set; }

		public override bool CanStart()
		{
			if (!base.CanStart() || Diagram.IsReadOnly || !IsLeftButtonDown() || !IsBeyondDragSize()) return false;
			Part part = FindPartAt(Diagram.FirstMousePointInModel, true);
			return part != null && (part is Node || DraggableLinks);
		}

		public override void DoActivate()
		{
			Part part = FindPartAt(Diagram.FirstMousePointInModel, true);
			if (part != null && !part.IsSelected) Diagram.SelectedPart = part;
			DraggedParts = collect(Diagram.SelectedParts);
			mStart = Diagram.FirstMousePointInModel;
			StartTransaction("MoveSelection");
			base.DoActivate();
			if (IsControlKeyDown()) setCopying(true);
		}

		public override void DoMouseMove()
		{
			if (Active && DraggedParts != null) moveBy(CopiedParts ?? DraggedParts, Diagram.LastMousePointInModel - mStart);
		}

		/// <summary>Drops the dragged parts; copies end selected in place of their originals (the
		/// copies of the dragged links and the copied nodes outside a copied group).</summary>
		public override void DoMouseUp()
		{
			List<Part> copies = null;
			if (Active)
			{
				DoMouseMove();
				if (DropOntoEnabled) DropOnto(Diagram.LastMousePointInModel);
				TransactionResult = CopiedParts != null ? "CopySelection" : "MoveSelection";
				DiagramModel model = Diagram.Model as DiagramModel;
				if (CopiedParts != null && model != null) copies = CopiedParts.Keys.Where(p => !(p is Node) || !CopiedParts.Keys.Any(g => g.Data != null && g.Data == model.GroupOfNode(p.Data))).ToList();
			}
			StopTool();
			if (copies == null) return;
			Diagram.SelectedParts.Clear();
			foreach (Part p in copies) Diagram.SelectedParts.Add(p);
		}

		public override void DoDeactivate()
		{
			StopTransaction();
			DraggedParts = null;
			CopiedParts = null;
			base.DoDeactivate();
		}

		/// <summary>Ctrl switches the drag to copying.</summary>
		public override void DoKeyDown(KeyEventArgs e)
		{
			base.DoKeyDown(e);
			if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) setCopying(true);
		}

		/// <summary>Releasing Ctrl switches the drag back to moving.</summary>
		public override void DoKeyUp(KeyEventArgs e)
		{
			base.DoKeyUp(e);
			if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) setCopying(false);
		}

		// Copying puts the dragged parts back where they started and drags copies of them; moving
		// again takes the copies out of the model.
		private void setCopying(bool copy)
		{
			DiagramModel model = Diagram.Model as DiagramModel;
			if (!Active || DraggedParts == null || model == null || copy == (CopiedParts != null)) return;
			if (copy)
			{
				moveBy(DraggedParts, new Vector());
				ICopyDictionary copies = Diagram.PartManager.CopyParts(DraggedParts.Keys, model);
				CopiedParts = collect(copies.Copies.Nodes.Select(n => (Part)Diagram.PartManager.FindNodeForData(n, model))
					.Concat(copies.Copies.Links.Select(l => Diagram.PartManager.FindLinkForData(l, model))).Where(p => p != null));
			}
			else
			{
				foreach (Part p in CopiedParts.Keys.OfType<Link>()) model.RemoveLinkData(p.Data);
				foreach (Part p in CopiedParts.Keys.OfType<Node>()) model.RemoveNodeData(p.Data);
				CopiedParts = null;
			}
			DoMouseMove();
		}

		/// <summary>Adds copies of the dragged-in data to the model and drags them.</summary>
		public override void DoDragEnter(DragEventArgs e)
		{
			DiagramModel model = Diagram != null ? Diagram.Model as DiagramModel : null;
			IDataCollection data = MayCopyExternal(e) ? e.Data.GetData(Diagram.Model.DataFormat) as IDataCollection : null;
			if (model == null || data == null || Diagram.IsReadOnly || CopiedParts != null) return;
			StartTransaction("Drop");
			ICopyDictionary copies = model.CopyData(data.Nodes ?? new object[0], data.Links ?? new object[0], model);
			List<Part> parts = new List<Part>();
			foreach (object n in copies.Copies.Nodes) parts.Add(Diagram.PartManager.AddNodeForData(n, model));
			foreach (object l in copies.Copies.Links) parts.Add(Diagram.PartManager.AddLinkForData(l, model));
			CopiedParts = collect(parts.Where(p => p != null));
			mOrigin = origin(CopiedParts);
			Diagram.SelectedParts.Clear();
			foreach (Part p in CopiedParts.Keys) Diagram.SelectedParts.Add(p);
			dragOver(e);
		}

		/// <summary>Moves the copies to the mouse point (the diagram's last mouse point).</summary>
		internal void dragOver(DragEventArgs e)
		{
			if (CopiedParts == null) return;
			e.Effects = DragDropEffects.Copy;
			moveBy(CopiedParts, (Diagram.LastMousePointInModel = toModel(e)) - mOrigin);
		}

		/// <summary>Takes the copies out again (the drop transaction is rolled back).</summary>
		public override void DoDragLeave(DragEventArgs e)
		{
			if (CopiedParts == null) return;
			TransactionResult = null;
			StopTransaction();
			CopiedParts = null;
		}

		/// <summary>Leaves the copies where they are and commits them as one "Drop" edit.</summary>
		public override void DoDrop(DragEventArgs e)
		{
			if (CopiedParts == null) return;
			dragOver(e);
			if (DropOntoEnabled) DropOnto(Diagram.LastMousePointInModel);
			TransactionResult = "Drop";
			StopTransaction();
			CopiedParts = null;
		}

		private Point toModel(DragEventArgs e)
		{
			Point p = e.GetPosition(Diagram.Panel);
			return new Point(Diagram.Panel.Position.X + p.X / Diagram.Panel.Scale, Diagram.Panel.Position.Y + p.Y / Diagram.Panel.Scale);
		}

		/// <summary>True when the drag data carries this diagram's model format.</summary>
		protected bool MayCopyExternal(DragEventArgs e)
		{
			return e != null && e.Data != null && Diagram != null && Diagram.Model != null && e.Data.GetDataPresent(Diagram.Model.DataFormat);
		}

		/// <summary>Puts the moved nodes into the group under pt, or out of their group when
		/// there is none (nodes whose group moves along keep it).</summary>
		protected virtual void DropOnto(Point pt)
		{
			Dictionary<Part, Info> moving = CopiedParts ?? DraggedParts;
			DiagramModel model = Diagram != null ? Diagram.Model as DiagramModel : null;
			ISubGraphModel sub = model as ISubGraphModel;
			if (moving == null || sub == null) return;
			HashSet<object> movingData = new HashSet<object>(moving.Keys.Select(p => p.Data).Where(d => d != null));
			Part target = Diagram.Panel.FindPartAt<Part>(pt, p => p is Group && !moving.ContainsKey(p), SearchLayers.Nodes);
			// a group cannot be dropped into one of its own members
			if (target != null && (movingData.Contains(target.Data) || ancestors(model, target.Data).Any(movingData.Contains))) target = null;
			object groupData = target != null ? target.Data : null;
			foreach (Part p in moving.Keys.ToList())
			{
				if (!(p is Node) || p.Data == null) continue;
				object oldGroup = model.GroupOfNode(p.Data);
				if (oldGroup != null && movingData.Contains(oldGroup)) continue;
				sub.SetGroupNode(p.Data, groupData);
			}
		}

		/// <summary>The point a moving node goes to: pt snapped to the grid when grid snapping is on.</summary>
		protected virtual Point SnapTo(Node moving, Point pt, Node snapper, Dictionary<Part, Info> draggedparts)
		{
			return snapToGrid(pt);
		}

		// the parts with the members of dragged groups, each with its start position
		private Dictionary<Part, Info> collect(IEnumerable<Part> parts)
		{
			Dictionary<Part, Info> result = new Dictionary<Part, Info>();
			DiagramModel model = Diagram.Model as DiagramModel;
			List<Part> all = parts.ToList();
			if (model != null)
			{
				HashSet<object> data = new HashSet<object>(all.Select(p => p.Data).Where(d => d != null));
				foreach (Node n in Diagram.Nodes)
				{
					if (n.Data != null && ancestors(model, n.Data).Any(data.Contains)) all.Add(n);
				}
			}
			foreach (Part p in all)
			{
				if (result.ContainsKey(p)) continue;
				Node n = p as Node;
				Link l = p as Link;
				if (n != null) result[n] = new Info { Location = n.Location };
				else if (l != null && DraggableLinks) result[l] = new Info { Points = l.Route.Points.ToArray() };
			}
			return result;
		}

		// the containing groups of nodedata, innermost first (stops at a cycle)
		private static IEnumerable<object> ancestors(DiagramModel model, object nodedata)
		{
			HashSet<object> seen = new HashSet<object>();
			for (object g = model.GroupOfNode(nodedata); g != null && seen.Add(g); g = model.GroupOfNode(g)) yield return g;
		}

		private static Point origin(Dictionary<Part, Info> parts)
		{
			List<Point> pts = parts.Values.Select(i => i.Points == null ? i.Location : (i.Points.Length > 0 ? i.Points[0] : new Point())).ToList();
			return pts.Count == 0 ? new Point() : new Point(pts.Min(p => p.X), pts.Min(p => p.Y));
		}

		// moves the parts by d from their start positions (snapped by the first node); no offset
		// puts them back where they started, as copying does with the originals
		private void moveBy(Dictionary<Part, Info> parts, Vector d)
		{
			Node first = parts.Keys.OfType<Node>().FirstOrDefault();
			if (first != null && d != new Vector())
			{
				Point loc = parts[first].Location + d;
				d += SnapTo(first, loc, null, parts) - loc;
			}
			foreach (KeyValuePair<Part, Info> pair in parts)
			{
				Node n = pair.Key as Node;
				Link l = pair.Key as Link;
				if (n != null) n.Location = pair.Value.Location + d;
				else if (l != null)
				{
					l.Route.Points = pair.Value.Points.Select(pt => pt + d).ToArray();
					Diagram.PartManager.routeChanged(l);
				}
			}
		}
	}

	/// <summary>Creates a node on click (the stand-in creates none).</summary>
	public class ClickCreatingTool : DiagramTool
	{
		public override bool CanStart() { return false; }
	}

	/// <summary>Selects the part clicked on.</summary>
	public class ClickSelectingTool : DiagramTool
	{
		public override bool CanStart() { return base.CanStart() && !IsBeyondDragSize(); }

		public override void DoMouseUp()
		{
			Part part = FindPartAt(Diagram.LastMousePointInModel, true);
			if (part == null) Diagram.SelectedParts.Clear();
			else if (IsControlKeyDown()) part.IsSelected = !part.IsSelected;
			else if (IsShiftKeyDown()) part.IsSelected = true;
			else Diagram.SelectedPart = part;
			StopTool();
		}
	}

	/// <summary>Selects the parts inside a dragged rectangle, shown meanwhile as a BoxTemplate node
	/// in the "Tool" layer.</summary>
	public class DragSelectingTool : DiagramTool
	{
		private Node mBox;

		public DataTemplate BoxTemplate { get; set; }

		public override bool CanStart()
		{
			return base.CanStart() && IsLeftButtonDown() && IsBeyondDragSize() && FindPartAt(Diagram.FirstMousePointInModel, true) == null;
		}

		public override void DoActivate()
		{
			base.DoActivate();
			NodeLayer layer = Diagram.Panel.FindLayer<NodeLayer>("Tool");
			if (BoxTemplate == null || layer == null) return;
			mBox = new Node { ContentTemplate = BoxTemplate };
			layer.Add(mBox);
			DoMouseMove();
		}

		/// <summary>Spans the box from the press to the mouse.</summary>
		public override void DoMouseMove()
		{
			if (mBox == null) return;
			Rect r = new Rect(Diagram.FirstMousePointInModel, Diagram.LastMousePointInModel);
			mBox.Location = r.TopLeft;
			mBox.VisualElement.Width = r.Width;
			mBox.VisualElement.Height = r.Height;
		}

		public override void DoDeactivate()
		{
			NodeLayer layer = mBox != null ? mBox.Layer as NodeLayer : null;
			if (layer != null) layer.Remove(mBox);
			mBox = null;
			base.DoDeactivate();
		}

		public override void DoMouseUp()
		{
			if (Active) SelectInRect(new Rect(Diagram.FirstMousePointInModel, Diagram.LastMousePointInModel));
			StopTool();
		}

		/// <summary>Selects the selectable parts lying inside r (added to the selection with Ctrl/Shift).</summary>
		public virtual void SelectInRect(Rect r)
		{
			List<Part> parts = Diagram.Nodes.Cast<Part>().Concat(Diagram.Links).Where(p => p.CanSelect() && r.Contains(p.Bounds)).ToList();
			if (!IsControlKeyDown() && !IsShiftKeyDown()) Diagram.SelectedParts.Clear();
			foreach (Part p in parts) p.IsSelected = true;
		}
	}

	/// <summary>Drags an inner point of a selected link's route; on release the part manager writes
	/// the route to the data (UpdateRouteDataPoints) in a "ReshapeLink" transaction.</summary>
	public class LinkReshapingTool : DiagramTool
	{
		private Link mLink;
		private int mIndex;
		private Point[] mOriginal;

		public override bool CanStart() { int i; return base.CanStart() && !Diagram.IsReadOnly && IsLeftButtonDown() && findPoint(out i) != null; }

		public override void DoActivate()
		{
			mLink = findPoint(out mIndex);
			mOriginal = mLink.Route.Points.ToArray();
			StartTransaction("ReshapeLink");
			base.DoActivate();
		}

		/// <summary>Gives a selected link a handle on each inner point of its route.</summary>
		public override void UpdateAdornments(Part part)
		{
			Link link = part as Link;
			IList<Point> pts = link != null ? link.Route.Points : new Point[0];
			showHandles(part, "ReshapeLink", pts.Skip(1).Take(pts.Count - 2));
		}

		/// <summary>Moves the point to the mouse; on an orthogonal route its neighbours move along
		/// and a point next to an end keeps its line with that end, so the segments stay square.</summary>
		public override void DoMouseMove()
		{
			if (!Active || mLink == null) return;
			Point[] pts = (Point[])mOriginal.Clone();
			Point p = snapToGrid(Diagram.LastMousePointInModel);
			if (mLink.Route.Routing == LinkRouting.Orthogonal)
			{
				int[] around = { mIndex - 1, mIndex + 1 };
				// a neighbouring end stays: the point keeps its line with it
				foreach (int j in around.Where(j => j == 0 || j == pts.Length - 1))
				{
					p = pts[j].X == pts[mIndex].X ? new Point(pts[j].X, p.Y) : new Point(p.X, pts[j].Y);
				}
				// an inner neighbour moves along, keeping its line with the point
				foreach (int j in around.Where(j => j > 0 && j < pts.Length - 1))
				{
					pts[j] = pts[j].X == pts[mIndex].X ? new Point(p.X, pts[j].Y) : new Point(pts[j].X, p.Y);
				}
			}
			pts[mIndex] = p;
			mLink.Route.Points = pts;
		}

		/// <summary>Keeps the moved point (the ends follow it) and has the data take the route.</summary>
		public override void DoMouseUp()
		{
			if (Active && mLink != null && IsBeyondDragSize())
			{
				DoMouseMove();
				mLink.Route.InvalidateRoute();
				Diagram.PartManager.routeChanged(mLink);
				TransactionResult = "ReshapeLink";
			}
			StopTool();
		}

		/// <summary>Puts the original route back unless the reshape was kept.</summary>
		public override void DoDeactivate()
		{
			if (TransactionResult == null && mLink != null) mLink.Route.Points = mOriginal;
			StopTransaction();
			mLink = null;
			mOriginal = null;
			base.DoDeactivate();
		}

		// a selected link with an inner route point at the press
		private Link findPoint(out int index)
		{
			Point p = Diagram.FirstMousePointInModel;
			double near = LinkingBaseTool.HandleSize / Diagram.Panel.Scale;
			foreach (Link link in Diagram.SelectedParts.OfType<Link>())
			{
				IList<Point> pts = link.Route.Points;
				for (int i = 1; i + 1 < pts.Count; i++)
				{
					if ((pts[i] - p).Length <= near)
					{
						index = i;
						return link;
					}
				}
			}
			index = -1;
			return null;
		}
	}

	/// <summary>Shared state of the linking and relinking tools.</summary>
	public class LinkingBaseTool : DiagramTool
	{
		public DataTemplate TemporaryNodeTemplate { get; set; }
		public DataTemplate TemporaryLinkTemplate { get; set; }
		public double PortGravity { get; set; } = 100;
		public FrameworkElement OriginalFromPort { get; internal set; }
		public FrameworkElement OriginalToPort { get; internal set; }
		public FrameworkElement TargetPort { get; internal set; }
		public Link OriginalLink { get; internal set; }
		public Link TemporaryLink { get; internal set; }

		/// <summary>Distance (screen units) within which a press hits a route point.</summary>
		internal const double HandleSize = 5;

		/// <summary>Shows TemporaryLink (TemporaryLinkTemplate) in the "Tool" link layer.</summary>
		internal void addTemporaryLink()
		{
			TemporaryLink = new Link { ContentTemplate = TemporaryLinkTemplate };
			TemporaryLink.mDiagram = Diagram;
			LinkLayer layer = Diagram.Panel.FindLayer<LinkLayer>("Tool");
			if (layer != null) layer.Add(TemporaryLink);
		}

		internal void removeTemporaryLink()
		{
			LinkLayer layer = TemporaryLink != null ? TemporaryLink.Layer as LinkLayer : null;
			if (layer != null) layer.Remove(TemporaryLink);
			TemporaryLink = null;
		}

		internal static string portId(FrameworkElement port)
		{
			return port != null ? (string)port.GetValue(Node.PortIdProperty) : null;
		}

		/// <summary>The port (of a node other than except) whose centre is nearest p within PortGravity.</summary>
		internal FrameworkElement findPortNear(Point p, Node except)
		{
			FrameworkElement best = null;
			double bestDist = PortGravity;
			foreach (Node node in Diagram.Nodes)
			{
				if (node == except) continue;
				node.FindDescendant(e =>
				{
					if (e.GetValue(Node.PortIdProperty) == null) return false;
					double d = (node.GetElementPoint(e, Spot.Center) - p).Length;
					if (d > bestDist) return false;
					bestDist = d;
					best = e;
					return false;
				});
			}
			return best;
		}

		/// <summary>The port element (an element with a PortId) at the first mouse point, or null; a
		/// group lies behind its members.</summary>
		protected FrameworkElement FindLinkablePort()
		{
			if (Diagram == null) return null;
			Point p = Diagram.FirstMousePointInModel;
			Node node = Diagram.Panel.FindPartAt<Node>(p, n => !isBehindMember(n, p), SearchLayers.Nodes);
			if (node == null) return null;
			return node.FindDescendant(e => e.GetValue(Node.PortIdProperty) != null && node.GetElementBounds(e).Contains(p));
		}
	}

	/// <summary>Draws a new link from a port to a port of another node; the model's InsertLink
	/// makes the link data.</summary>
	public class LinkingTool : LinkingBaseTool
	{
		private Node mFromNode;

		public override bool CanStart() { return base.CanStart() && !Diagram.IsReadOnly && IsLeftButtonDown() && FindLinkablePort() != null; }

		public override void DoActivate()
		{
			OriginalFromPort = FindLinkablePort();
			mFromNode = OriginalFromPort != null ? Part.FindAncestor<Node>(OriginalFromPort) : null;
			StartTransaction("NewLink");
			addTemporaryLink();
			base.DoActivate();
		}

		/// <summary>Follows the mouse with the temporary link and finds the target port.</summary>
		public override void DoMouseMove()
		{
			if (!Active || TemporaryLink == null) return;
			Point p = Diagram.LastMousePointInModel;
			TargetPort = findPortNear(p, mFromNode);
			Point start = mFromNode != null ? mFromNode.GetElementPoint(OriginalFromPort, Spot.Center) : Diagram.FirstMousePointInModel;
			Node toNode = TargetPort != null ? Part.FindAncestor<Node>(TargetPort) : null;
			TemporaryLink.Route.Points = new[] { start, toNode != null ? toNode.GetElementPoint(TargetPort, Spot.Center) : p };
		}

		/// <summary>Links the two ports through the model when a target port was found.</summary>
		public override void DoMouseUp()
		{
			if (Active && mFromNode != null && TargetPort != null)
			{
				Node toNode = Part.FindAncestor<Node>(TargetPort);
				DiagramModel model = Diagram.Model as DiagramModel;
				if (model != null && toNode != null &&
					model.InsertLinkBetween(mFromNode.Data, portId(OriginalFromPort), toNode.Data, portId(TargetPort)) != null)
				{
					TransactionResult = "NewLink";
				}
			}
			StopTool();
		}

		public override void DoDeactivate()
		{
			removeTemporaryLink();
			StopTransaction();
			OriginalFromPort = null;
			TargetPort = null;
			mFromNode = null;
			base.DoDeactivate();
		}
	}

	/// <summary>Drags the first or last route point of a selected link to a port of another node;
	/// the model's ModifyLinkFromPort/ModifyLinkToPort reconnect it in a "Relink" transaction.</summary>
	public class RelinkingTool : LinkingBaseTool
	{
		private bool mFromEnd;
		private Node mFixedNode;

		public override bool CanStart() { bool from; return base.CanStart() && !Diagram.IsReadOnly && IsLeftButtonDown() && findLinkEnd(out from) != null; }

		/// <summary>Shows the temporary link along the original route.</summary>
		public override void DoActivate()
		{
			OriginalLink = findLinkEnd(out mFromEnd);
			Node fromNode = OriginalLink.endNode(true);
			Node toNode = OriginalLink.endNode(false);
			OriginalFromPort = fromNode != null ? fromNode.findPort(OriginalLink.FromPortId) : null;
			OriginalToPort = toNode != null ? toNode.findPort(OriginalLink.ToPortId) : null;
			mFixedNode = mFromEnd ? toNode : fromNode;
			StartTransaction("Relink");
			addTemporaryLink();
			TemporaryLink.Route.Points = OriginalLink.Route.Points;
			base.DoActivate();
		}

		/// <summary>Moves the dragged end to the mouse, or to the centre of the port found near it.</summary>
		public override void DoMouseMove()
		{
			if (!Active || TemporaryLink == null) return;
			Point p = Diagram.LastMousePointInModel;
			TargetPort = findPortNear(p, mFixedNode);
			Node target = TargetPort != null ? Part.FindAncestor<Node>(TargetPort) : null;
			List<Point> pts = OriginalLink.Route.Points.ToList();
			pts[mFromEnd ? 0 : pts.Count - 1] = target != null ? target.GetElementPoint(TargetPort, Spot.Center) : p;
			TemporaryLink.Route.Points = pts;
		}

		/// <summary>Reconnects the end when the port differs; dropped away from any port, the end is
		/// disconnected and stays at the mouse. The route is written to the data in the transaction
		/// and the temporary link takes it.</summary>
		public override void DoMouseUp()
		{
			Node target = Active && TargetPort != null ? Part.FindAncestor<Node>(TargetPort) : null;
			DiagramModel model = Diagram.Model as DiagramModel;
			object linkdata = OriginalLink != null ? OriginalLink.Data : null;
			if (target != null && target.Data != null && model != null && linkdata != null)
			{
				string port = portId(TargetPort);
				object old = mFromEnd ? model.FromNodeOfLink(linkdata) : model.ToNodeOfLink(linkdata);
				object oldPort = model.PortOfLink(linkdata, mFromEnd);
				if (old != target.Data || !Equals(oldPort, port))
				{
					model.relinkData(linkdata, mFromEnd, target.Data, port);
					TransactionResult = "Relink";
				}
			}
			else if (Active && TemporaryLink != null && model != null && linkdata != null && IsBeyondDragSize())
			{
				model.relinkData(linkdata, mFromEnd, null, null);
				OriginalLink.Route.Points = TemporaryLink.Route.Points;
				TransactionResult = "Relink";
			}
			if (TransactionResult != null)
			{
				OriginalLink.Route.InvalidateRoute();
				Diagram.PartManager.routeChanged(OriginalLink);
				TemporaryLink.Route.Points = OriginalLink.Route.Points;
			}
			StopTool();
		}

		public override void DoDeactivate()
		{
			// before the temporary link goes: StopTransaction overrides may read its route
			StopTransaction();
			removeTemporaryLink();
			OriginalLink = null;
			OriginalFromPort = null;
			OriginalToPort = null;
			TargetPort = null;
			mFixedNode = null;
			base.DoDeactivate();
		}

		/// <summary>Gives a selected link a handle on each end of its route.</summary>
		public override void UpdateAdornments(Part part)
		{
			Link link = part as Link;
			IList<Point> pts = link != null && link.Data != null ? link.Route.Points : new Point[0];
			showHandles(part, "Relink", pts.Where((p, i) => i == 0 || i == pts.Count - 1));
		}

		// a selected link whose first or last route point is at the press
		private Link findLinkEnd(out bool from)
		{
			Point p = Diagram.FirstMousePointInModel;
			double near = HandleSize / Diagram.Panel.Scale;
			foreach (Link link in Diagram.SelectedParts.OfType<Link>())
			{
				IList<Point> pts = link.Route.Points;
				if (pts.Count < 2 || link.Data == null) continue;
				from = (pts[0] - p).Length <= near;
				if (from || (pts[pts.Count - 1] - p).Length <= near) return link;
			}
			from = false;
			return null;
		}
	}

	/// <summary>Resizes a selected node by its "Resize" handle, moving the sides at the handle's spot
	/// (the bottom-right corner unless the node's ResizeAdornmentTemplate puts it elsewhere).</summary>
	public class ResizingTool : DiagramTool
	{
		private const string HandleCategory = "Resize";
		private Spot mHandleSpot = Spot.BottomRight;

		public Node AdornedNode { get; internal set; }
		public Rect OriginalBounds { get; internal set; }

		public override bool CanStart() { return base.CanStart() && !Diagram.IsReadOnly && IsLeftButtonDown() && FindToolHandleAt(Diagram.FirstMousePointInModel, HandleCategory) != null; }

		/// <summary>Gives the selected node that can resize a resize handle and takes it from other parts.</summary>
		public override void UpdateAdornments(Part part)
		{
			if (part == null) return;
			Node node = part as Node;
			if (node == null || node is Adornment || !node.IsSelected || !node.CanResize())
			{
				part.SetAdornment(HandleCategory, null);
				return;
			}
			Adornment ad = part.GetAdornment(HandleCategory);
			if (ad == null)
			{
				DataTemplate template = Part.GetResizeAdornmentTemplate(node.VisualElement);
				ad = part.MakeAdornment(part.SelectionElement, template);
				if (template == null) ad.Content = new System.Windows.Shapes.Rectangle { Width = 6, Height = 6, Fill = Brushes.White, Stroke = Brushes.Black, StrokeThickness = 1 };
				ad.LocationSpot = template != null ? SpotPanel.GetSpot(ad.VisualElement) : Spot.BottomRight;
				ad.mSpotOnOwnBox = true;
				part.SetAdornment(HandleCategory, ad);
			}
			ad.InvalidateArrange();
			Layer layer = ad.Layer;
			if (layer != null) layer.InvalidateArrange();
		}

		public override void DoActivate()
		{
			Adornment handle = FindToolHandleAt(Diagram.FirstMousePointInModel, HandleCategory) as Adornment;
			mHandleSpot = handle != null ? handle.LocationSpot : Spot.BottomRight;
			FrameworkElement elt = FindAdornedElement(handle);
			AdornedNode = elt != null ? elt as Node ?? Part.FindAncestor<Node>(elt) : null;
			OriginalBounds = AdornedNode != null ? AdornedNode.Bounds : Rect.Empty;
			StartTransaction("Resize");
			base.DoActivate();
		}

		/// <summary>Sizes the node to ComputeResize for the mouse point and the grabbed handle's spot.</summary>
		public override void DoMouseMove()
		{
			if (!Active || AdornedNode == null) return;
			Rect r = ComputeResize(Diagram.LastMousePointInModel, mHandleSpot, new Size(1, 1), new Size(double.PositiveInfinity, double.PositiveInfinity), true);
			if (r.IsEmpty) return;
			FrameworkElement ve = AdornedNode.VisualElement;
			AdornedNode.Location = r.TopLeft;
			ve.SetCurrentValue(FrameworkElement.WidthProperty, r.Width);
			ve.SetCurrentValue(FrameworkElement.HeightProperty, r.Height);
			ve.UpdateLayout();
			UpdateAdornments(AdornedNode);
			Diagram.PartManager.nodeMoved(AdornedNode);
		}

		public override void DoMouseUp()
		{
			if (Active)
			{
				DoMouseMove();
				TransactionResult = "Resize";
			}
			StopTool();
		}

		public override void DoDeactivate()
		{
			StopTransaction();
			AdornedNode = null;
			base.DoDeactivate();
		}

		/// <summary>OriginalBounds with the side(s) at spot moved to newPoint, kept within min and max
		/// (reshape false keeps the aspect ratio).</summary>
		protected virtual Rect ComputeResize(Point newPoint, Spot spot, Size min, Size max, bool reshape)
		{
			Rect r = OriginalBounds;
			if (r.IsEmpty) return r;
			double left = r.Left, top = r.Top, right = r.Right, bottom = r.Bottom;
			if (spot.X == 0) left = Math.Min(newPoint.X, right);
			else if (spot.X == 1) right = Math.Max(newPoint.X, left);
			if (spot.Y == 0) top = Math.Min(newPoint.Y, bottom);
			else if (spot.Y == 1) bottom = Math.Max(newPoint.Y, top);
			double w = Math.Max(min.Width, Math.Min(max.Width, right - left));
			double h = Math.Max(min.Height, Math.Min(max.Height, bottom - top));
			if (!reshape && r.Width > 0 && r.Height > 0)
			{
				double f = Math.Max(w / r.Width, h / r.Height);
				w = r.Width * f;
				h = r.Height * f;
			}
			double x = spot.X == 0 ? r.Right - w : r.Left;
			double y = spot.Y == 0 ? r.Bottom - h : r.Top;
			return new Rect(x, y, w, h);
		}
	}

	/// <summary>Rotates the adorned element around its centre through its Node.RotationAngle, which
	/// the templates bind to their data's angle.</summary>
	public class RotatingTool : DiagramTool
	{
		public FrameworkElement AdornedElement { get; internal set; }
		public double OriginalAngle { get; internal set; }
		public double SnapAngleMultiple { get; set; } = 45;
		public double SnapAngleEpsilon { get; set; } = 2;

		public override bool CanStart() { return base.CanStart() && !Diagram.IsReadOnly && IsLeftButtonDown() && FindToolHandleAt(Diagram.FirstMousePointInModel, "Rotate") != null; }

		public override void DoActivate()
		{
			AdornedElement = FindAdornedElement(FindToolHandleAt(Diagram.FirstMousePointInModel, "Rotate"));
			OriginalAngle = AdornedElement != null ? (double)AdornedElement.GetValue(Node.RotationAngleProperty) : 0;
			StartTransaction("Rotate");
			base.DoActivate();
		}

		public override void DoMouseMove()
		{
			if (Active && AdornedElement != null) DoRotate(ComputeRotate(Diagram.LastMousePointInModel));
		}

		public override void DoMouseUp()
		{
			if (Active)
			{
				DoMouseMove();
				TransactionResult = "Rotate";
			}
			StopTool();
		}

		public override void DoDeactivate()
		{
			StopTransaction();
			base.DoDeactivate();
		}

		/// <summary>Angle (degrees, -180..180) from newPoint towards the element's centre, snapped to
		/// SnapAngleMultiple when within SnapAngleEpsilon.</summary>
		protected virtual double ComputeRotate(Point newPoint)
		{
			Part part = AdornedElement != null ? Part.FindAncestor<Part>(AdornedElement) ?? AdornedElement as Part : null;
			Point c = part != null ? part.GetElementPoint(AdornedElement, Spot.Center) : new Point();
			double a = Math.Atan2(c.Y - newPoint.Y, c.X - newPoint.X) * 180 / Math.PI;
			if (SnapAngleMultiple > 0 && SnapAngleEpsilon > 0)
			{
				double snapped = Math.Round(a / SnapAngleMultiple) * SnapAngleMultiple;
				if (Math.Abs(a - snapped) < SnapAngleEpsilon) a = snapped;
			}
			return a;
		}

		/// <summary>Turns the adorned element to newangle (SetCurrentValue keeps the template's
		/// binding, so the data follows) and, as a resize does, lays the turn out, moves its handle
		/// along and routes the node's links to its turned ports.</summary>
		protected virtual void DoRotate(double newangle)
		{
			if (AdornedElement == null) return;
			AdornedElement.SetCurrentValue(Node.RotationAngleProperty, newangle);
			AdornedElement.UpdateLayout();
			Node node = AdornedElement as Node ?? Part.FindAncestor<Node>(AdornedElement);
			UpdateAdornments(node);
			Diagram.PartManager.nodeMoved(node);
		}

		/// <summary>The handle template the diagram supplies as DefaultRotateAdornmentTemplate: a
		/// small circle named RotateHandle.</summary>
		internal static DataTemplate makeHandleTemplate()
		{
			FrameworkElementFactory handle = new FrameworkElementFactory(typeof(System.Windows.Shapes.Ellipse), "RotateHandle");
			handle.SetValue(WidthProperty, 8.0);
			handle.SetValue(HeightProperty, 8.0);
			handle.SetValue(System.Windows.Shapes.Shape.FillProperty, Brushes.White);
			handle.SetValue(System.Windows.Shapes.Shape.StrokeProperty, Brushes.Black);
			DataTemplate template = new DataTemplate { VisualTree = handle };
			template.Seal();
			return template;
		}
	}

	/// <summary>Edits a TextBlock marked Part.TextEditable in place: a double click on a part, or a
	/// click on the text of a selected part, shows a TextBox over the text; Enter or focus loss
	/// writes the text to the source of the TextBlock's Text binding in a "TextEdit" transaction,
	/// Escape cancels (Shift+Enter types a new line).</summary>
	public class TextEditingTool : DiagramTool
	{
		private const string EditorCategory = "TextEditing";
		private TextBox mEditor;

		public TextBlock TextBlock { get; internal set; }
		public Adornment EditorAdornment { get; internal set; }
		public Part AdornedPart { get; internal set; }

		public override bool CanStart()
		{
			Part part;
			return base.CanStart() && !Diagram.IsReadOnly && !IsBeyondDragSize() && !IsControlKeyDown() && !IsShiftKeyDown() && findText(out part) != null;
		}

		/// <summary>Shows the editor adornment (LocationSpot Center, Location at the text's centre,
		/// at least the text's size) holding a TextBox with the text.</summary>
		public override void DoActivate()
		{
			Part part;
			TextBlock tb = findText(out part);
			TextBlock = tb;
			AdornedPart = part;
			if (tb == null || part == null)
			{
				StopTool();
				return;
			}
			mEditor = new TextBox
			{
				Text = tb.Text,
				FontFamily = tb.FontFamily,
				FontSize = tb.FontSize,
				FontStyle = tb.FontStyle,
				FontWeight = tb.FontWeight,
				TextAlignment = tb.TextAlignment,
				TextWrapping = tb.TextWrapping,
				AcceptsReturn = true,
				MinWidth = 20
			};
			mEditor.PreviewKeyDown += editor_PreviewKeyDown;
			mEditor.LostKeyboardFocus += editor_LostKeyboardFocus;
			mEditor.Loaded += (s, e) => { TextBox box = (TextBox)s; box.Focus(); box.SelectAll(); };
			Rect r = modelBounds(part, tb);
			EditorAdornment = new Adornment
			{
				Content = mEditor,
				LocationSpot = Spot.Center,
				MinWidth = r.Width,
				MinHeight = r.Height
			};
			part.SetAdornment(EditorCategory, EditorAdornment);
			EditorAdornment.Location = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
			base.DoActivate();
		}

		/// <summary>Removes the editor (focus goes back to the diagram).</summary>
		public override void DoDeactivate()
		{
			TextBox editor = mEditor;
			mEditor = null;
			if (editor != null)
			{
				editor.PreviewKeyDown -= editor_PreviewKeyDown;
				editor.LostKeyboardFocus -= editor_LostKeyboardFocus;
				if (editor.IsKeyboardFocusWithin && Diagram != null) Diagram.Focus();
			}
			if (AdornedPart != null) AdornedPart.SetAdornment(EditorCategory, null);
			EditorAdornment = null;
			TextBlock = null;
			AdornedPart = null;
			base.DoDeactivate();
		}

		/// <summary>Keeps editing: the mouse-up that started the tool, and clicks in the editor.</summary>
		public override void DoMouseUp() { }

		/// <summary>Stopped from outside (another tool made current): the text is kept.</summary>
		public override void DoStop()
		{
			if (Active) accept();
			base.DoStop();
		}

		private void editor_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				e.Handled = true;
				DoCancel();
			}
			else if (e.Key == Key.Enter && !IsShiftKeyDown())
			{
				e.Handled = true;
				accept();
			}
		}

		private void editor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// no new focus: the window was deactivated and gives the editor its focus back later;
			// the editor's context menu gives it back when it closes
			DependencyObject to = e.NewFocus as DependencyObject;
			if (to != null && !(to is ContextMenu) && Part.FindAncestor<ContextMenu>(to) == null) accept();
		}

		/// <summary>Writes a changed text to the binding source in a "TextEdit" transaction, then stops.</summary>
		private void accept()
		{
			TextBlock tb = TextBlock;
			string text = mEditor != null ? mEditor.Text : null;
			if (Active && tb != null && text != null && text != tb.Text)
			{
				BindingExpression be = BindingOperations.GetBindingExpression(tb, TextBlock.TextProperty);
				object source = be != null ? be.ResolvedSource : null;
				PropertyInfo pi = source != null && !string.IsNullOrEmpty(be.ResolvedSourcePropertyName) ? source.GetType().GetProperty(be.ResolvedSourcePropertyName) : null;
				if (pi != null && pi.CanWrite && pi.PropertyType == typeof(string))
				{
					StartTransaction("TextEdit");
					pi.SetValue(source, text, null);
					// an auto-sized element grows or shrinks with its text in this step, its links with it
					Diagram.UpdateLayout();
					TransactionResult = "TextEdit";
					StopTransaction();
				}
				else if (be == null)
				{
					tb.Text = text;
				}
			}
			StopTool();
		}

		/// <summary>The editable text at the last mouse point with its part: text hit on a selected
		/// part (any part on a double click), else on a double click the first editable text of
		/// the part there. Link labels may lie off the link's path, so links are searched too.</summary>
		private TextBlock findText(out Part owner)
		{
			Point p = Diagram.LastMousePointInModel;
			bool twice = Diagram.mClickCount > 1;
			Part at = FindPartAt(p, true);
			IEnumerable<Part> parts = (at != null ? new[] { at } : new Part[0]).Concat(Diagram.Links.Where(l => l != at && l.CanSelect()));
			foreach (Part part in parts)
			{
				if (!twice && !part.IsSelected) continue;
				TextBlock hit = editableTexts(part).FirstOrDefault(t => modelBounds(part, t).Contains(p));
				if (hit != null)
				{
					owner = part;
					return hit;
				}
			}
			owner = at;
			return twice && at != null ? editableTexts(at).FirstOrDefault() : null;
		}

		private static List<TextBlock> editableTexts(Part part)
		{
			List<TextBlock> found = new List<TextBlock>();
			part.FindDescendant(e =>
			{
				TextBlock t = e as TextBlock;
				if (t != null && Part.GetTextEditable(t) && Part.IsVisibleElement(t)) found.Add(t);
				return false;
			});
			return found;
		}

		// bounds of element in model coordinates (the layer's own coordinates)
		private static Rect modelBounds(Part part, FrameworkElement element)
		{
			Layer layer = part.Layer;
			if (layer == null || !layer.IsAncestorOf(element)) return Rect.Empty;
			return element.TransformToAncestor(layer).TransformBounds(new Rect(element.RenderSize));
		}
	}
}
