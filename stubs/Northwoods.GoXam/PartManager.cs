// Stands in for Northwoods GoXam (Northwoods.GoXam.PartManager): makes a Node or Link for each
// node/link data of the diagram's model, puts it into its layer, and removes it again.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Northwoods.GoXam.Model;

namespace Northwoods.GoXam
{
	/// <summary>Keeps the diagram's parts in step with its model's data.</summary>
	public class PartManager
	{
		private readonly Dictionary<object, Node> mNodes = new Dictionary<object, Node>(ReferenceComparer.Instance);
		private readonly Dictionary<object, Link> mLinks = new Dictionary<object, Link>(ReferenceComparer.Instance);
		private readonly HashSet<Node> mResized = new HashSet<Node>();
		internal Diagram mDiagram;

		public Diagram Diagram { get { return mDiagram; } }

		/// <summary>Whether route changes are written back to the link data (UpdateRouteDataPoints).</summary>
		public bool UpdatesRouteDataPoints { get; set; }

		public IEnumerable<Node> Nodes { get { return mNodes.Values.ToList(); } }
		public IEnumerable<Link> Links { get { return mLinks.Values.ToList(); } }

		public Node FindNodeForData(object nodedata, IDiagramModel model)
		{
			Node node;
			return (nodedata != null && mNodes.TryGetValue(nodedata, out node)) ? node : null;
		}

		public Link FindLinkForData(object linkdata, IDiagramModel model)
		{
			Link link;
			return (linkdata != null && mLinks.TryGetValue(linkdata, out link)) ? link : null;
		}

		/// <summary>The node of nodedata, made (MakeNodeForData) and put into its layer when missing.</summary>
		public Node AddNodeForData(object nodedata, IDiagramModel model)
		{
			if (nodedata == null || mDiagram == null) return null;
			Node node = FindNodeForData(nodedata, model);
			if (node != null) return node;
			DiagramModel dm = model as DiagramModel;
			bool isgroup = dm != null && dm.IsGroupData(nodedata);
			string category = dm != null ? dm.CategoryOfNode(nodedata) : string.Empty;
			DataTemplateDictionary dict = isgroup ? mDiagram.GroupTemplateDictionary : mDiagram.NodeTemplateDictionary;
			DataTemplate templ = dict != null ? dict.find(category) : null;
			node = MakeNodeForData(nodedata, model, isgroup, false, category, templ);
			if (node == null) return null;
			node.mData = nodedata;
			node.mDiagram = mDiagram;
			mNodes[nodedata] = node;
			NodeLayer layer = mDiagram.Panel.FindLayer<NodeLayer>(node.LayerName) ?? mDiagram.Panel.FindLayer<NodeLayer>(string.Empty);
			if (layer != null) layer.Add(node);
			node.followSize();
			OnNodeAdded(node);
			mDiagram.scheduleLayoutCompleted();
			return node;
		}

		/// <summary>The link of linkdata, made (MakeLinkForData) and put into its layer when missing.</summary>
		public Link AddLinkForData(object linkdata, IDiagramModel model)
		{
			if (linkdata == null || mDiagram == null) return null;
			Link link = FindLinkForData(linkdata, model);
			if (link != null) return link;
			DiagramModel dm = model as DiagramModel;
			string category = dm != null ? dm.CategoryOfLink(linkdata) : string.Empty;
			link = MakeLinkForData(linkdata, model, mDiagram.LinkTemplate, category);
			if (link == null) return null;
			link.mData = linkdata;
			link.mDiagram = mDiagram;
			mLinks[linkdata] = link;
			LinkLayer layer = mDiagram.Panel.FindLayer<LinkLayer>(link.LayerName) ?? mDiagram.Panel.FindLayer<LinkLayer>(string.Empty);
			if (layer != null) layer.Add(link);
			OnLinkAdded(link);
			// a link without points, or one connected to no node, is routed in the adding transaction
			if (link.Route.PointsCount < 2 || (link.endNode(true) == null && link.endNode(false) == null)) link.Route.invalidateLater();
			mDiagram.scheduleLayoutCompleted();
			return link;
		}

		/// <summary>Removes the data of the parts from the model (their parts go with it).</summary>
		public virtual void DeleteParts(IEnumerable<Part> coll)
		{
			if (mDiagram == null) return;
			DiagramModel model = mDiagram.Model as DiagramModel;
			if (model == null || coll == null) return;
			List<Part> parts = coll.ToList();
			foreach (Link link in parts.OfType<Link>())
			{
				if (link.Data != null) model.RemoveLinkData(link.Data);
			}
			foreach (Node node in parts.OfType<Node>())
			{
				ISubGraphModel sub = model as ISubGraphModel;
				if (node.Data == null || !model.IsNodeData(node.Data)) continue;
				if (sub != null) sub.RemoveNode(node.Data); else model.RemoveNodeData(node.Data);
			}
		}

		/// <summary>Copies the data of the parts (and of links between them); the copies go into
		/// destmodel when one is given.</summary>
		public virtual ICopyDictionary CopyParts(IEnumerable<Part> coll, IDiagramModel destmodel)
		{
			List<Part> parts = coll != null ? coll.Where(p => p != null && p.Data != null).ToList() : new List<Part>();
			DiagramModel model = (mDiagram != null ? mDiagram.Model : null) as DiagramModel ?? destmodel as DiagramModel;
			if (model == null) return new CopyDictionary();
			return model.CopyData(parts.OfType<Node>().Select(n => n.Data), parts.OfType<Link>().Select(l => l.Data), destmodel);
		}

		/// <summary>Called after a link was made and put into its layer.</summary>
		protected virtual void OnLinkAdded(Link link)
		{
		}

		/// <summary>Called after a node was made and put into its layer.</summary>
		protected virtual void OnNodeAdded(Node node)
		{
		}

		/// <summary>Takes a removed node out of its layer and the selection.</summary>
		protected virtual void OnNodeRemoved(Node node, NodeLayer layer)
		{
			if (mDiagram != null) mDiagram.SelectedParts.Remove(node);
			if (layer != null) layer.Remove(node);
		}

		/// <summary>Takes a removed link out of its layer and the selection.</summary>
		protected virtual void OnLinkRemoved(Link link, LinkLayer layer)
		{
			if (mDiagram != null) mDiagram.SelectedParts.Remove(link);
			if (layer != null) layer.Remove(link);
		}

		/// <summary>Called (while UpdatesRouteDataPoints is true) after a link's route changed; the
		/// plain part manager keeps no route data.</summary>
		protected virtual void UpdateRouteDataPoints(Link link)
		{
		}

		/// <summary>Makes a Node (a Group for groups) showing nodedata with templ.</summary>
		protected virtual Node MakeNodeForData(object nodedata, IDiagramModel model, bool isgroup, bool islinklabel, string category, DataTemplate templ)
		{
			Node node = isgroup ? new Group() : new Node();
			PartBinding binding = new PartBinding(node, nodedata);
			node.Content = binding;
			node.DataContext = binding;
			node.ContentTemplate = templ;
			node.IsLinkLabel = islinklabel;
			if (!string.IsNullOrEmpty(category)) node.Category = category;
			return node;
		}

		/// <summary>Makes a Link showing linkdata with templ.</summary>
		protected virtual Link MakeLinkForData(object linkdata, IDiagramModel model, DataTemplate templ, string category)
		{
			Link link = new Link();
			PartBinding binding = new PartBinding(link, linkdata);
			link.Content = binding;
			link.DataContext = binding;
			link.ContentTemplate = templ;
			if (!string.IsNullOrEmpty(category)) link.Category = category;
			return link;
		}

		internal void modelChanged(ModelChangedEventArgs e)
		{
			if (mDiagram == null) return;
			switch (e.Change)
			{
				case ModelChange.AddedNode: AddNodeForData(e.Data, mDiagram.Model); break;
				case ModelChange.AddedLink: AddLinkForData(e.Data, mDiagram.Model); break;
				case ModelChange.RemovedNode: removeNode(e.Data); break;
				case ModelChange.RemovedLink: removeLink(e.Data); break;
			}
		}

		private void removeNode(object data)
		{
			Node node = FindNodeForData(data, null);
			if (node == null) return;
			mNodes.Remove(data);
			OnNodeRemoved(node, node.Layer as NodeLayer);
			mDiagram.scheduleLayoutCompleted();
		}

		private void removeLink(object data)
		{
			Link link = FindLinkForData(data, null);
			if (link == null) return;
			mLinks.Remove(data);
			OnLinkRemoved(link, link.Layer as LinkLayer);
			mDiagram.scheduleLayoutCompleted();
		}

		/// <summary>Removes all parts (diagram losing this manager, model or panel).</summary>
		internal void clear()
		{
			foreach (object data in mLinks.Keys.ToList()) removeLink(data);
			foreach (object data in mNodes.Keys.ToList()) removeNode(data);
		}

		/// <summary>Makes the parts for all data of the diagram's model afresh.</summary>
		internal void rebuild()
		{
			if (mDiagram == null) return;
			clear();
			DiagramModel model = mDiagram.Model as DiagramModel;
			if (model == null) return;
			foreach (object data in model.NodeDatas) AddNodeForData(data, model);
			foreach (object data in model.LinkDatas) AddLinkForData(data, model);
		}

		// The node's links are re-routed now (a drag or resize draws them as it goes) and again just
		// before the open transaction commits, so a later change in it (a nudge shifting the line
		// with its end items) leaves the ends on their ports. During undo and redo the replayed
		// points carry the route, so the links are only redrawn.
		internal void nodeMoved(Node node)
		{
			if (node == null || node.Data == null || mDiagram == null) return;
			DiagramModel model = mDiagram.Model as DiagramModel;
			if (model == null) return;
			bool replaying = model.UndoManager != null && model.UndoManager.IsUndoingRedoing;
			foreach (Link link in mLinks.Values.ToList())
			{
				if (link.Layer != null && (model.FromNodeOfLink(link.Data) == node.Data || model.ToNodeOfLink(link.Data) == node.Data))
				{
					if (!replaying) link.Route.InvalidateRoute();
					link.Route.invalidateLater();
				}
			}
		}

		// A node's links are routed afresh when its element's size changed (a keyboard resize, a
		// size typed in) or layout gave it another one (an auto-sized element whose content grew or
		// shrank): just before the open transaction commits, after a layout gives the ports their
		// new size, once an undo or redo is over (a layout during it, as a replayed turn makes,
		// sizes an element whose step holds no route), or now.
		internal void nodeResized(Node node)
		{
			UndoManager um = mDiagram != null && mDiagram.Model != null ? mDiagram.Model.UndoManager : null;
			mResized.Add(node);
			if (um != null) um.beforeCommit(routeResized); else routeResized();
		}

		// The layout comes first, so the nodes whose SizeChanged it raises are routed once, with these.
		private void routeResized()
		{
			if (mResized.Count == 0 || mDiagram == null) return;
			mDiagram.UpdateLayout();
			List<Node> nodes = mResized.ToList();
			mResized.Clear();
			foreach (Node node in nodes) nodeMoved(node);
		}

		internal void routeChanged(Link link)
		{
			if (UpdatesRouteDataPoints && link.Data != null && FindLinkForData(link.Data, null) == link) UpdateRouteDataPoints(link);
		}

		/// <summary>Content and DataContext of a part: the part and its data.</summary>
		public class PartBinding
		{
			public PartBinding(Part part, object data)
			{
				Part = part;
				Data = data;
			}

			public Part Part { get; private set; }
			public object Data { get; private set; }
		}
	}
}
