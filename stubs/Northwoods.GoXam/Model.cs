// Stands in for Northwoods GoXam (Northwoods.GoXam.Model): a plain graph-links model that follows
// its NodesSource/LinksSource collections, calls the overridable data hooks, raises Changed and
// records the changes with its UndoManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Northwoods.GoXam.Model
{
	/// <summary>Whether links may lack a node at either end.</summary>
	public enum ValidUnconnectedLinks { Allowed }

	/// <summary>Which cycles of links are allowed.</summary>
	public enum ValidCycle { All }

	/// <summary>Kind of a model change.</summary>
	public enum ModelChange { None, Property, AddedNode, RemovedNode, AddedLink, RemovedLink }

	/// <summary>Data that applies undone or redone property values itself.</summary>
	public interface IChangeDataValue
	{
		void ChangeDataValue(ModelChangedEventArgs e, bool undo);
	}

	/// <summary>Node and link data of a copy.</summary>
	public interface IDataCollection
	{
		IEnumerable<object> Nodes { get; }
		IEnumerable<object> Links { get; }
	}

	/// <summary>Result of a copy: the originals, the copies and the mapping between them.</summary>
	public interface ICopyDictionary
	{
		IDataCollection SourceCollection { get; }
		IDataCollection Copies { get; }
		object FindCopiedLink(object linkdata);
	}

	/// <summary>A diagram model as the diagram and its part manager see it.</summary>
	public interface IDiagramModel
	{
		UndoManager UndoManager { get; set; }
		bool IsModified { get; set; }
		string DataFormat { get; }
		void AddNode(object nodedata);
		event EventHandler<ModelChangedEventArgs> Changed;
	}

	/// <summary>A model whose nodes can be grouped.</summary>
	public interface ISubGraphModel : IDiagramModel
	{
		void RemoveNode(object nodedata);
		void SetGroupNode(object nodedata, object groupdata);
	}

	/// <summary>Describes one model change; it is also the undoable edit for that change.</summary>
	public class ModelChangedEventArgs : PropertyChangedEventArgs, IUndoableEdit
	{
		/// <summary>A property change of data from oldval to newval.</summary>
		public ModelChangedEventArgs(string propname, object data, object oldval, object newval)
			: base(propname)
		{
			Data = data;
			OldValue = oldval;
			NewValue = newval;
			Change = ModelChange.Property;
		}

		public ModelChange Change { get; set; }
		public object Data { get; private set; }
		public IDiagramModel Model { get; set; }
		public object OldValue { get; private set; }
		public object NewValue { get; private set; }
		public object OldParam { get; set; }
		public object NewParam { get; set; }

		/// <summary>The old value when undoing, the new value otherwise.</summary>
		public object GetValue(bool undo) { return undo ? OldValue : NewValue; }

		/// <summary>The old parameter when undoing, the new parameter otherwise; a change that
		/// carries only an old parameter (e.g. a collection edit) gives it both ways.</summary>
		public object GetParam(bool undo) { return undo ? OldParam : (NewParam ?? OldParam); }

		public bool CanUndo() { return canApply(); }
		public bool CanRedo() { return canApply(); }
		public void Undo() { if (canApply()) ((DiagramModel)Model).ApplyChange(this, true); }
		public void Redo() { if (canApply()) ((DiagramModel)Model).ApplyChange(this, false); }

		private bool canApply()
		{
			if (!(Model is DiagramModel)) return false;
			if (Change == ModelChange.Property || Change == ModelChange.None) return Data != null && !string.IsNullOrEmpty(PropertyName);
			return Data != null;
		}
	}

	/// <summary>Common model base: modified flag, undo manager, change notification.</summary>
	public abstract class DiagramModel : IDiagramModel
	{
		private UndoManager mUndoManager;

		public bool IsModified { get; set; }
		public string DataFormat { get { return GetType().FullName; } }
		public bool Modifiable { get; set; }
		public event EventHandler<ModelChangedEventArgs> Changed;

		public UndoManager UndoManager
		{
			get { return mUndoManager; }
			set { mUndoManager = value; }
		}

		/// <summary>Setting true creates an UndoManager when there is none; false removes it.</summary>
		public bool HasUndoManager
		{
			get { return mUndoManager != null; }
			set
			{
				if (value && mUndoManager == null) mUndoManager = new UndoManager();
				else if (!value) mUndoManager = null;
			}
		}

		void IDiagramModel.AddNode(object nodedata) { AddNodeData(nodedata); }

		/// <summary>Reports a property change of data (the model itself or its node/link data).</summary>
		protected void RaisePropertyChanged(string propname, object data, object oldval, object newval)
		{
			RaiseChanged(new ModelChangedEventArgs(propname, data, oldval, newval));
		}

		/// <summary>Reports a property change with old and new parameters.</summary>
		protected void RaisePropertyChanged(string propname, object data, object oldval, object oldparam, object newval, object newparam)
		{
			RaiseChanged(new ModelChangedEventArgs(propname, data, oldval, newval) { OldParam = oldparam, NewParam = newparam });
		}

		/// <summary>Marks the model modified, records the change for undo and raises Changed.</summary>
		protected virtual void OnChanged(ModelChangedEventArgs e)
		{
			IsModified = true;
			if (mUndoManager != null && !mSuppressUndo)
			{
				mUndoManager.HandleModelChanged(e);
			}
			EventHandler<ModelChangedEventArgs> handler = Changed;
			if (handler != null) handler(this, e);
		}

		/// <summary>Applies the old (undo) or new side of a change: node/link additions and
		/// removals are reversed or repeated; property values go to IChangeDataValue data.</summary>
		protected virtual void ChangeDataValue(ModelChangedEventArgs e, bool undo)
		{
			switch (e.Change)
			{
				case ModelChange.AddedNode:
					if (undo) RemoveNodeData(e.Data); else InsertNodeData(e.Data, e.NewParam);
					break;
				case ModelChange.RemovedNode:
					if (undo) InsertNodeData(e.Data, e.OldParam); else RemoveNodeData(e.Data);
					break;
				case ModelChange.AddedLink:
					if (undo) RemoveLinkData(e.Data); else InsertLinkData(e.Data, e.NewParam);
					break;
				case ModelChange.RemovedLink:
					if (undo) InsertLinkData(e.Data, e.OldParam); else RemoveLinkData(e.Data);
					break;
				default:
					IChangeDataValue target = e.Data as IChangeDataValue;
					if (target != null)
					{
						target.ChangeDataValue(e, undo);
					}
					break;
			}
		}

		internal bool mSuppressUndo;

		internal void ApplyChange(ModelChangedEventArgs e, bool undo) { ChangeDataValue(e, undo); }

		internal void RaiseChanged(ModelChangedEventArgs e)
		{
			if (e.Model == null) e.Model = this;
			OnChanged(e);
		}

		internal abstract IEnumerable NodeDatas { get; }
		internal abstract IEnumerable LinkDatas { get; }
		internal abstract void AddNodeData(object nodedata);
		internal abstract void InsertNodeData(object nodedata, object index);
		internal abstract void RemoveNodeData(object nodedata);
		internal abstract void InsertLinkData(object linkdata, object index);
		internal abstract void RemoveLinkData(object linkdata);
		internal abstract bool IsNodeData(object data);
		internal abstract bool IsLinkData(object data);
		internal abstract bool IsGroupData(object nodedata);
		internal abstract string CategoryOfNode(object nodedata);
		internal abstract string CategoryOfLink(object linkdata);
		internal abstract object FromNodeOfLink(object linkdata);
		internal abstract object ToNodeOfLink(object linkdata);
		internal abstract object PortOfLink(object linkdata, bool from);
		internal abstract object GroupOfNode(object nodedata);
		internal abstract object InsertLinkBetween(object fromdata, string fromport, object todata, string toport);
		internal abstract void relinkData(object linkdata, bool from, object nodedata, string port);
		internal abstract ICopyDictionary CopyData(IEnumerable<object> nodes, IEnumerable<object> links, IDiagramModel destmodel);
	}

	/// <summary>Nodes, links and groups held in the NodesSource/LinksSource collections.</summary>
	public class GraphLinksModel<NodeType, NodeKey, PortKey, LinkType> : DiagramModel, ISubGraphModel
	{
		private IEnumerable mNodesSource;
		private IEnumerable mLinksSource;
		private readonly List<object> mNodes = new List<object>();
		private readonly List<object> mLinks = new List<object>();
		private readonly HashSet<object> mNodeSet = new HashSet<object>(ReferenceComparer.Instance);
		private readonly HashSet<object> mLinkSet = new HashSet<object>(ReferenceComparer.Instance);

		public ValidUnconnectedLinks ValidUnconnectedLinks { get; set; }
		public ValidCycle ValidCycle { get; set; }
		public string GroupNodePath { get; set; }
		public string LinkFromPath { get; set; }
		public string LinkToPath { get; set; }
		public string LinkFromParameterPath { get; set; }
		public string LinkToParameterPath { get; set; }
		public string MemberNodesPath { get; set; }
		public string NodeIsGroupPath { get; set; }
		public string NodeKeyPath { get; set; }
		public bool NodeKeyIsNodeData { get; set; }

		/// <summary>The node data collection; the model follows its changes.</summary>
		public IEnumerable NodesSource
		{
			get { return mNodesSource; }
			set
			{
				if (mNodesSource == value) return;
				INotifyCollectionChanged old = mNodesSource as INotifyCollectionChanged;
				if (old != null) old.CollectionChanged -= nodesSource_CollectionChanged;
				mNodesSource = value;
				INotifyCollectionChanged ncc = mNodesSource as INotifyCollectionChanged;
				if (ncc != null) ncc.CollectionChanged += nodesSource_CollectionChanged;
				resyncNodes();
			}
		}

		/// <summary>The link data collection; the model follows its changes.</summary>
		public IEnumerable LinksSource
		{
			get { return mLinksSource; }
			set
			{
				if (mLinksSource == value) return;
				INotifyCollectionChanged old = mLinksSource as INotifyCollectionChanged;
				if (old != null) old.CollectionChanged -= linksSource_CollectionChanged;
				mLinksSource = value;
				INotifyCollectionChanged ncc = mLinksSource as INotifyCollectionChanged;
				if (ncc != null) ncc.CollectionChanged += linksSource_CollectionChanged;
				resyncLinks();
			}
		}

		/// <summary>Deletes node data (through the DeleteNode hook).</summary>
		public void RemoveNode(NodeType nodedata)
		{
			if (nodedata != null && mNodeSet.Contains(nodedata)) DeleteNode(nodedata);
		}

		/// <summary>Adds link data to LinksSource.</summary>
		public void InsertLink(LinkType linkdata) { InsertLinkData(linkdata, null); }

		/// <summary>Adds link data to LinksSource.</summary>
		public void AddLink(LinkType linkdata) { InsertLinkData(linkdata, null); }

		void ISubGraphModel.RemoveNode(object nodedata)
		{
			if (nodedata is NodeType) RemoveNode((NodeType)nodedata);
		}

		/// <summary>Makes groupdata (null: none) the containing group of nodedata.</summary>
		void ISubGraphModel.SetGroupNode(object nodedata, object groupdata)
		{
			if (!(nodedata is NodeType)) return;
			NodeType node = (NodeType)nodedata;
			NodeKey newkey = (groupdata is NodeType) ? FindKeyForNode((NodeType)groupdata) : default(NodeKey);
			NodeKey oldkey = FindGroupKeyForNode(node);
			if (EqualityComparer<NodeKey>.Default.Equals(oldkey, newkey)) return;
			object oldgroup = findNodeByKey(oldkey);
			ModifyGroupNodeKey(node, newkey);
			// A hook that leaves the key unchanged refused the move; else the member lists of both
			// groups follow unless the hook already updated them.
			if (EqualityComparer<NodeKey>.Default.Equals(FindGroupKeyForNode(node), oldkey)) return;
			setMember(oldgroup, node, false);
			setMember(groupdata, node, true);
		}

		/// <summary>Replays a change of a node's group key (its GroupNodePath property) through
		/// ModifyGroupNodeKey, so that the member lists follow. A node that undo or redo takes out
		/// of the model leaves its group's member list, and one put back rejoins it (a group put
		/// back keeps only the members that name it): DeleteNode may edit those lists unrecorded.</summary>
		protected override void ChangeDataValue(ModelChangedEventArgs e, bool undo)
		{
			object value = e.GetValue(undo);
			if (e.Change == ModelChange.Property && e.Data is NodeType && e.PropertyName == GroupNodePath && value is NodeKey)
			{
				ModifyGroupNodeKey((NodeType)e.Data, (NodeKey)value);
				return;
			}
			bool leaves = e.Change == (undo ? ModelChange.AddedNode : ModelChange.RemovedNode);
			bool rejoins = e.Change == (undo ? ModelChange.RemovedNode : ModelChange.AddedNode);
			if (leaves && e.Data is NodeType) setMember(GroupOfNode(e.Data), (NodeType)e.Data, false);
			base.ChangeDataValue(e, undo);
			if (!rejoins || !(e.Data is NodeType)) return;
			NodeType node = (NodeType)e.Data;
			setMember(GroupOfNode(node), node, true);
			List<NodeKey> members = toKeyList(FindMemberNodeKeysForNode(node));
			List<NodeKey> kept = members.FindAll(k => findNodeByKey(k) is NodeType && EqualityComparer<NodeKey>.Default.Equals(FindGroupKeyForNode((NodeType)findNodeByKey(k)), FindKeyForNode(node)));
			if (kept.Count != members.Count) ModifyMemberNodeKeys(node, kept);
		}

		// adds node to (or removes it from) the member list of group through ModifyMemberNodeKeys
		// when the list does not say so yet
		private void setMember(object group, NodeType node, bool member)
		{
			NodeKey key = FindKeyForNode(node);
			if (!(group is NodeType) || containsKey(FindMemberNodeKeysForNode((NodeType)group), key) == member) return;
			List<NodeKey> keys = toKeyList(FindMemberNodeKeysForNode((NodeType)group));
			if (member) keys.Add(key); else keys.Remove(key);
			ModifyMemberNodeKeys((NodeType)group, keys);
		}

		/// <summary>Records a node data property change reported by the data.</summary>
		protected virtual void HandleNodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			handleDataPropertyChanged(sender, e);
		}

		/// <summary>Records a link data property change reported by the data.</summary>
		protected virtual void HandleLinkPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			handleDataPropertyChanged(sender, e);
		}

		protected virtual string FindCategoryForNode(NodeType nodedata) { return string.Empty; }
		protected virtual string FindCategoryForLink(LinkType linkdata) { return string.Empty; }
		protected virtual NodeKey FindKeyForNode(NodeType nodedata) { return default(NodeKey); }
		protected virtual bool FindIsGroupForNode(NodeType nodedata) { return false; }
		protected virtual NodeKey FindGroupKeyForNode(NodeType nodedata) { return default(NodeKey); }
		protected virtual IEnumerable FindMemberNodeKeysForNode(NodeType nodedata) { return new NodeKey[0]; }
		protected virtual NodeKey FindFromNodeKeyForLink(LinkType linkdata) { return default(NodeKey); }
		protected virtual NodeKey FindToNodeKeyForLink(LinkType linkdata) { return default(NodeKey); }
		protected virtual PortKey FindFromParameterForLink(LinkType linkdata) { return default(PortKey); }
		protected virtual PortKey FindToParameterForLink(LinkType linkdata) { return default(PortKey); }

		/// <summary>True when no other node in the model has the same key.</summary>
		protected virtual bool MakeNodeKeyUnique(NodeType nodedata)
		{
			NodeKey key = FindKeyForNode(nodedata);
			foreach (object n in mNodes)
			{
				if (!ReferenceEquals(n, nodedata) && EqualityComparer<NodeKey>.Default.Equals(FindKeyForNode((NodeType)n), key)) return false;
			}
			return true;
		}

		protected virtual void ModifyLinkFromPort(LinkType linkdata, NodeKey nodekey, PortKey portparam) { }
		protected virtual void ModifyLinkToPort(LinkType linkdata, NodeKey nodekey, PortKey portparam) { }
		protected virtual void ModifyMemberNodeKeys(NodeType nodedata, IEnumerable membernodekeys) { }
		protected virtual void ModifyGroupNodeKey(NodeType nodedata, NodeKey groupkey) { }

		protected virtual bool IsEqualPortParameters(PortKey a, PortKey b)
		{
			return EqualityComparer<PortKey>.Default.Equals(a, b);
		}

		/// <summary>Creates link data between two nodes (when LinkType can be created) and adds it.</summary>
		protected virtual LinkType InsertLink(NodeType fromdata, PortKey fromparam, NodeType todata, PortKey toparam)
		{
			if (typeof(LinkType).IsAbstract || typeof(LinkType).GetConstructor(Type.EmptyTypes) == null) return default(LinkType);
			LinkType link = (LinkType)Activator.CreateInstance(typeof(LinkType));
			ModifyLinkFromPort(link, FindKeyForNode(fromdata), fromparam);
			ModifyLinkToPort(link, FindKeyForNode(todata), toparam);
			InsertLink(link);
			return link;
		}

		/// <summary>Removes node data from NodesSource.</summary>
		protected virtual void DeleteNode(NodeType nodedata)
		{
			RemoveNodeData(nodedata);
		}

		// ---- following the collections ----

		private void nodesSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// a move only reorders the data; the parts stay
			if (e.Action == NotifyCollectionChangedAction.Move) return;
			if (e.Action == NotifyCollectionChangedAction.Reset) { resyncNodes(); return; }
			if (e.OldItems != null) foreach (object o in e.OldItems) nodeRemoved(o, e.OldStartingIndex);
			if (e.NewItems != null) { int i = e.NewStartingIndex; foreach (object o in e.NewItems) nodeAdded(o, i < 0 ? i : i++); }
		}

		private void linksSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// a move only reorders the data; the parts stay
			if (e.Action == NotifyCollectionChangedAction.Move) return;
			if (e.Action == NotifyCollectionChangedAction.Reset) { resyncLinks(); return; }
			if (e.OldItems != null) foreach (object o in e.OldItems) linkRemoved(o, e.OldStartingIndex);
			if (e.NewItems != null) { int i = e.NewStartingIndex; foreach (object o in e.NewItems) linkAdded(o, i < 0 ? i : i++); }
		}

		// Replacing a whole source is not an undoable edit; parts still follow through Changed.
		private void resyncNodes()
		{
			bool old = mSuppressUndo;
			mSuppressUndo = true;
			try
			{
				foreach (object o in mNodes.ToArray()) nodeRemoved(o, -1);
				if (mNodesSource != null) foreach (object o in mNodesSource) nodeAdded(o, -1);
			}
			finally { mSuppressUndo = old; }
		}

		private void resyncLinks()
		{
			bool old = mSuppressUndo;
			mSuppressUndo = true;
			try
			{
				foreach (object o in mLinks.ToArray()) linkRemoved(o, -1);
				if (mLinksSource != null) foreach (object o in mLinksSource) linkAdded(o, -1);
			}
			finally { mSuppressUndo = old; }
		}

		private void nodeAdded(object o, int index)
		{
			if (!(o is NodeType) || mNodeSet.Contains(o)) return;
			NodeType data = (NodeType)o;
			MakeNodeKeyUnique(data);
			mNodes.Add(o);
			mNodeSet.Add(o);
			INotifyPropertyChanged npc = o as INotifyPropertyChanged;
			if (npc != null) npc.PropertyChanged += node_PropertyChanged;
			RaiseChanged(new ModelChangedEventArgs(string.Empty, o, null, o) { Change = ModelChange.AddedNode, NewParam = index });
		}

		private void nodeRemoved(object o, int index)
		{
			if (!mNodeSet.Remove(o)) return;
			mNodes.RemoveAll(x => ReferenceEquals(x, o));
			INotifyPropertyChanged npc = o as INotifyPropertyChanged;
			if (npc != null) npc.PropertyChanged -= node_PropertyChanged;
			RaiseChanged(new ModelChangedEventArgs(string.Empty, o, o, null) { Change = ModelChange.RemovedNode, OldParam = index });
		}

		private void linkAdded(object o, int index)
		{
			if (!(o is LinkType) || mLinkSet.Contains(o)) return;
			mLinks.Add(o);
			mLinkSet.Add(o);
			INotifyPropertyChanged npc = o as INotifyPropertyChanged;
			if (npc != null) npc.PropertyChanged += link_PropertyChanged;
			RaiseChanged(new ModelChangedEventArgs(string.Empty, o, null, o) { Change = ModelChange.AddedLink, NewParam = index });
		}

		private void linkRemoved(object o, int index)
		{
			if (!mLinkSet.Remove(o)) return;
			mLinks.RemoveAll(x => ReferenceEquals(x, o));
			INotifyPropertyChanged npc = o as INotifyPropertyChanged;
			if (npc != null) npc.PropertyChanged -= link_PropertyChanged;
			RaiseChanged(new ModelChangedEventArgs(string.Empty, o, o, null) { Change = ModelChange.RemovedLink, OldParam = index });
		}

		private void node_PropertyChanged(object sender, PropertyChangedEventArgs e) { HandleNodePropertyChanged(sender, e); }
		private void link_PropertyChanged(object sender, PropertyChangedEventArgs e) { HandleLinkPropertyChanged(sender, e); }

		// Data reporting ModelChangedEventArgs gives undoable property edits; plain
		// PropertyChangedEventArgs carry no old value, so they only mark the model modified.
		private void handleDataPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ModelChangedEventArgs mce = e as ModelChangedEventArgs;
			if (mce != null)
			{
				RaiseChanged(mce);
			}
			else
			{
				IsModified = true;
			}
		}

		// ---- internal access for the part manager and undo ----

		internal override IEnumerable NodeDatas { get { return mNodes.ToArray(); } }
		internal override IEnumerable LinkDatas { get { return mLinks.ToArray(); } }

		internal override void AddNodeData(object nodedata) { InsertNodeData(nodedata, null); }

		internal override void InsertNodeData(object nodedata, object index)
		{
			if (!(nodedata is NodeType) || mNodeSet.Contains(nodedata)) return;
			IList list = mNodesSource as IList;
			if (list != null && !list.IsReadOnly && !list.IsFixedSize)
			{
				if (!list.Contains(nodedata)) insert(list, nodedata, index);
				// a source that does not notify is followed here
				if (!(list is INotifyCollectionChanged)) nodeAdded(nodedata, list.IndexOf(nodedata));
			}
			else
			{
				nodeAdded(nodedata, -1);
			}
		}

		internal override void RemoveNodeData(object nodedata)
		{
			IList list = mNodesSource as IList;
			int index = list != null ? list.IndexOf(nodedata) : -1;
			if (list != null && index >= 0 && !list.IsReadOnly && !list.IsFixedSize)
			{
				list.RemoveAt(index);
				if (!(list is INotifyCollectionChanged)) nodeRemoved(nodedata, index);
			}
			else
			{
				nodeRemoved(nodedata, index);
			}
		}

		internal override void InsertLinkData(object linkdata, object index)
		{
			if (!(linkdata is LinkType) || mLinkSet.Contains(linkdata)) return;
			IList list = mLinksSource as IList;
			if (list != null && !list.IsReadOnly && !list.IsFixedSize)
			{
				if (!list.Contains(linkdata)) insert(list, linkdata, index);
				if (!(list is INotifyCollectionChanged)) linkAdded(linkdata, list.IndexOf(linkdata));
			}
			else
			{
				linkAdded(linkdata, -1);
			}
		}

		internal override void RemoveLinkData(object linkdata)
		{
			IList list = mLinksSource as IList;
			int index = list != null ? list.IndexOf(linkdata) : -1;
			if (list != null && index >= 0 && !list.IsReadOnly && !list.IsFixedSize)
			{
				list.RemoveAt(index);
				if (!(list is INotifyCollectionChanged)) linkRemoved(linkdata, index);
			}
			else
			{
				linkRemoved(linkdata, index);
			}
		}

		private static void insert(IList list, object data, object index)
		{
			int i = (index is int) ? (int)index : -1;
			if (i >= 0 && i <= list.Count) list.Insert(i, data);
			else list.Add(data);
		}

		internal override bool IsNodeData(object data) { return data != null && mNodeSet.Contains(data); }
		internal override bool IsLinkData(object data) { return data != null && mLinkSet.Contains(data); }
		internal override bool IsGroupData(object nodedata) { return nodedata is NodeType && FindIsGroupForNode((NodeType)nodedata); }
		internal override string CategoryOfNode(object nodedata) { return nodedata is NodeType ? FindCategoryForNode((NodeType)nodedata) : string.Empty; }
		internal override string CategoryOfLink(object linkdata) { return linkdata is LinkType ? FindCategoryForLink((LinkType)linkdata) : string.Empty; }

		internal override object FromNodeOfLink(object linkdata)
		{
			return linkdata is LinkType ? findNodeByKey(FindFromNodeKeyForLink((LinkType)linkdata)) : null;
		}

		internal override object ToNodeOfLink(object linkdata)
		{
			return linkdata is LinkType ? findNodeByKey(FindToNodeKeyForLink((LinkType)linkdata)) : null;
		}

		internal override object PortOfLink(object linkdata, bool from)
		{
			if (!(linkdata is LinkType)) return null;
			return from ? (object)FindFromParameterForLink((LinkType)linkdata) : FindToParameterForLink((LinkType)linkdata);
		}

		internal override object GroupOfNode(object nodedata)
		{
			return nodedata is NodeType ? findNodeByKey(FindGroupKeyForNode((NodeType)nodedata)) : null;
		}

		internal override object InsertLinkBetween(object fromdata, string fromport, object todata, string toport)
		{
			if (!(fromdata is NodeType) || !(todata is NodeType)) return null;
			return InsertLink((NodeType)fromdata, toPortKey(fromport), (NodeType)todata, toPortKey(toport));
		}

		/// <summary>Connects the from (or to) end of linkdata to port of nodedata (null: to no node)
		/// through the Modify hooks.</summary>
		internal override void relinkData(object linkdata, bool from, object nodedata, string port)
		{
			if (!(linkdata is LinkType) || (nodedata != null && !(nodedata is NodeType))) return;
			NodeKey key = nodedata != null ? FindKeyForNode((NodeType)nodedata) : default(NodeKey);
			if (from) ModifyLinkFromPort((LinkType)linkdata, key, toPortKey(port));
			else ModifyLinkToPort((LinkType)linkdata, key, toPortKey(port));
		}

		private static PortKey toPortKey(string port)
		{
			object o = port;
			return o is PortKey ? (PortKey)o : default(PortKey);
		}

		/// <summary>Clones the data (ICloneable), reconnects copied links to copied nodes and adds
		/// the copies to destmodel when one is given; there each node copy joins the copy of its
		/// group, or no group when its group was not copied.</summary>
		internal override ICopyDictionary CopyData(IEnumerable<object> nodes, IEnumerable<object> links, IDiagramModel destmodel)
		{
			CopyDictionary dict = new CopyDictionary();
			GraphLinksModel<NodeType, NodeKey, PortKey, LinkType> dest = destmodel as GraphLinksModel<NodeType, NodeKey, PortKey, LinkType>;
			foreach (object n in nodes)
			{
				ICloneable c = n as ICloneable;
				if (c == null || dict.Map.ContainsKey(n)) continue;
				object copy = c.Clone();
				dict.Map[n] = copy;
				dict.Source.NodeList.Add(n);
				dict.Result.NodeList.Add(copy);
			}
			if (dest != null)
			{
				// the keys of the copies are final once they are in the model
				foreach (object n in dict.Result.NodeList) dest.AddNodeData(n);
				foreach (object n in dict.Source.NodeList)
				{
					object group = GroupOfNode(n), groupcopy;
					NodeKey key = group != null && dict.Map.TryGetValue(group, out groupcopy) ? FindKeyForNode((NodeType)groupcopy) : default(NodeKey);
					if (n is NodeType && !EqualityComparer<NodeKey>.Default.Equals(dest.FindGroupKeyForNode((NodeType)dict.Map[n]), key)) dest.ModifyGroupNodeKey((NodeType)dict.Map[n], key);
				}
			}
			foreach (object l in links)
			{
				ICloneable c = l as ICloneable;
				if (!(l is LinkType) || c == null || dict.Map.ContainsKey(l)) continue;
				LinkType copy = (LinkType)c.Clone();
				LinkType orig = (LinkType)l;
				object from = findNodeByKey(FindFromNodeKeyForLink(orig));
				object to = findNodeByKey(FindToNodeKeyForLink(orig));
				object fromcopy, tocopy;
				if (from != null && dict.Map.TryGetValue(from, out fromcopy)) ModifyLinkFromPort(copy, FindKeyForNode((NodeType)fromcopy), FindFromParameterForLink(orig));
				if (to != null && dict.Map.TryGetValue(to, out tocopy)) ModifyLinkToPort(copy, FindKeyForNode((NodeType)tocopy), FindToParameterForLink(orig));
				dict.Map[l] = copy;
				dict.Source.LinkList.Add(l);
				dict.Result.LinkList.Add(copy);
			}
			if (dest != null) foreach (object l in dict.Result.LinkList) dest.InsertLinkData(l, null);
			return dict;
		}

		private object findNodeByKey(NodeKey key)
		{
			if (EqualityComparer<NodeKey>.Default.Equals(key, default(NodeKey))) return null;
			foreach (object n in mNodes)
			{
				if (EqualityComparer<NodeKey>.Default.Equals(FindKeyForNode((NodeType)n), key)) return n;
			}
			return null;
		}

		private static bool containsKey(IEnumerable keys, NodeKey key)
		{
			if (keys == null) return false;
			foreach (object k in keys) if (k is NodeKey && EqualityComparer<NodeKey>.Default.Equals((NodeKey)k, key)) return true;
			return false;
		}

		private static List<NodeKey> toKeyList(IEnumerable keys)
		{
			List<NodeKey> list = new List<NodeKey>();
			if (keys != null) foreach (object k in keys) if (k is NodeKey) list.Add((NodeKey)k);
			return list;
		}
	}

	internal class DataCollection : IDataCollection
	{
		internal readonly List<object> NodeList = new List<object>();
		internal readonly List<object> LinkList = new List<object>();
		public IEnumerable<object> Nodes { get { return NodeList; } }
		public IEnumerable<object> Links { get { return LinkList; } }
	}

	internal class CopyDictionary : ICopyDictionary
	{
		internal readonly Dictionary<object, object> Map = new Dictionary<object, object>(ReferenceComparer.Instance);
		internal readonly DataCollection Source = new DataCollection();
		internal readonly DataCollection Result = new DataCollection();
		public IDataCollection SourceCollection { get { return Source; } }
		public IDataCollection Copies { get { return Result; } }

		public object FindCopiedLink(object linkdata)
		{
			object copy;
			return (linkdata != null && Source.LinkList.Contains(linkdata) && Map.TryGetValue(linkdata, out copy)) ? copy : null;
		}
	}

	internal class ReferenceComparer : IEqualityComparer<object>
	{
		internal static readonly ReferenceComparer Instance = new ReferenceComparer();
		public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
		public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
	}
}
