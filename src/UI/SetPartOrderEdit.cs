/*
 * Records a single move of a node or line within the diagram's DiagramInfo list, so GoXam's undo
 * manager can reverse and replay it. Redo moves old to new and Undo moves new to old, both through
 * move. That method reorders the data list and then tells the part's ordered layer to recompute
 * drawing order. For example, with oldIndex 3 and newIndex 0, Redo brings the entry at 3 to the
 * front and Undo returns it to 3. Clear drops the diagram, and CanUndo and CanRedo then report
 * false.
 */
using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using System.Collections;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Implements an undoable change in the order of the nodes or links in a diagram.
	/// </summary>
	internal class SetPartOrderEdit : IUndoableEdit
	{
		#region constructors
		/// <summary>
		/// Initializes a new <see cref="SetPartOrderEdit"/> instance.
		/// </summary>
		/// <param name="diagram">The <see cref="DiagramControl"/> that owns this object.</param>
		/// <param name="oldIndex">The old index value.</param>
		/// <param name="newIndex">The new index value.</param>
		/// <param name="isLine">true if this is for one of the diagram's lines, false if it is for one of the diagram's nodes.</param>
		public SetPartOrderEdit(DiagramControl diagram, int oldIndex, int newIndex, bool isLine)
		{
			if (diagram == null)
				throw new System.ArgumentNullException("diagram");
			mDiagram = diagram;
			mOldIndex = oldIndex;
			mNewIndex = newIndex;
			mIsLine = isLine;
		}
		#endregion
		#region properties
		/// <summary>
		/// Gets the old index value.
		/// </summary>
		public int OldIndex
		{
			get
			{
				return mOldIndex;
			}
		}
		/// <summary>
		/// Gets the new index value.
		/// </summary>
		public int NewIndex
		{
			get
			{
				return mNewIndex;
			}
		}
		/// <summary>
		/// Gets whether this change affected the diagram's lines or nodes.
		/// </summary>
		/// <value>true if this is for one of the diagram's lines, false if it is for one of the diagram's nodes.</value>
		public bool IsLine
		{
			get
			{
				return mIsLine;
			}
		}
		#endregion
		#region methods
		public bool CanRedo()
		{
			return mDiagram != null && mDiagram.DiagramInfo != null;
		}
		public bool CanUndo()
		{
			return mDiagram != null && mDiagram.DiagramInfo != null;
		}
		public void Clear()
		{
			mDiagram = null;
			mOldIndex = -1;
			mNewIndex = -1;
		}
		public void Redo()
		{
			this.move(mOldIndex, mNewIndex);
		}
		public void Undo()
		{
			this.move(mNewIndex, mOldIndex);
		}
		/// <summary>
		/// Indices outside the current list, for example after the list has shrunk, make the call
		/// do nothing.
		/// </summary>
		private void move(int from, int to)
		{
			IList items;
			if (mIsLine)
				items = mDiagram.DiagramInfo.Lines;
			else
				items = mDiagram.DiagramInfo.Items;
			if (from >= 0 && from < items.Count && to >= 0 && to < items.Count)
			{
				Part part;
				if (mIsLine)
				{
					mDiagram.DiagramInfo.Lines.Move(from, to);
					// After Move the moved entry sits at index to, so items[to] finds the part
					// that changed.
					part = mDiagram.PartManager.FindLinkForData(items[to], ((Diagram)mDiagram).Model);
				}
				else
				{
					mDiagram.DiagramInfo.Items.Move(from, to);
					part = mDiagram.PartManager.FindNodeForData(items[to], ((Diagram)mDiagram).Model);
				}
				if (part != null)
				{
					// A node layer is tried first, then a link layer; a part in any other kind of
					// layer triggers no reordering.
					var node = part.Layer as OrderedNodeLayer;
					if (node != null)
					{
						node.InvalidateOrder();
					}
					else
					{
						var link = part.Layer as OrderedLinkLayer;
						if (link != null)
						{
							link.InvalidateOrder();
						}
					}
				}
			}
		}
		#endregion
		#region member variables
		DiagramControl mDiagram;
		int mOldIndex;
		int mNewIndex;
		bool mIsLine;
		#endregion
	}
}
