/*
 * Tracks the bounding box of the nodes being dragged or resized and publishes its edges and center
 * as change-notifying properties. The nodes are wrapped in an AdjustedItemGroup whose Location,
 * Width and Height are watched through weak listeners. The six values are recomputed whenever one
 * of those changes, so UpdateOffsets takes effect through that notification path. Each node's box
 * can be narrowed to a named inner element of its template. For a multi-node source it also places
 * four edge guide visuals on the diagram's "Snapline" layer, which Dispose removes along with the
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using Northwoods.GoXam;

using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	class SnapSourceEntity : NotifyPropertyChanged, IWeakEventListener, IDisposable
	{
		protected AdjustedItemGroup mSourceGroup;
		protected double mLeft;
		protected double mTop;
		protected double mRight;
		protected double mBottom;
		protected double mCenterX;
		protected double mCenterY;
		protected DiagramControl mDiagram;

		protected List<Snapline> mSnaplines;

		public SnapSourceEntity(DiagramControl diagram, IList<Node> nodes)
		{
			// items and elementOffsets are parallel arrays indexed like nodes; each node's Data is
			// cast to DiagramItem, so data of any other non-null type throws.
			DiagramItem[] items = new DiagramItem[nodes.Count];
			Thickness[] elementOffsets = new Thickness[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				Node node = nodes[i];
				items[i] = (DiagramItem)node.Data;
				elementOffsets[i] = GetSnaplineElementOffset(node);
			}

			this.mSourceGroup = new AdjustedItemGroup(items, elementOffsets);
			this.mDiagram = diagram;

			// Edge guides around the selection are drawn only for two or more nodes.
			if (items.Length > 1)
			{
				createSnaplineVisuals();
			}
			PropertyChangedEventManager.AddListener(mSourceGroup, this, "Location");
			PropertyChangedEventManager.AddListener(mSourceGroup, this, "Width");
			PropertyChangedEventManager.AddListener(mSourceGroup, this, "Height");

			// Computes the initial values, since no change notification has arrived yet.
			this.Recalculate();
		}

		/// <summary>
		/// Single-node form for derived types; it sets no diagram and creates no visuals, so
		/// Dispose finds no snaplines to remove.
		/// </summary>
		protected SnapSourceEntity(Node node)
		{
			this.mSourceGroup = new AdjustedItemGroup((DiagramItem)node.Data, GetSnaplineElementOffset(node));

			PropertyChangedEventManager.AddListener(mSourceGroup, this, "Location");
			PropertyChangedEventManager.AddListener(mSourceGroup, this, "Width");
			PropertyChangedEventManager.AddListener(mSourceGroup, this, "Height");

			this.Recalculate();
		}

		public double Left
		{
			get { return mLeft; }
		}

		public double Top
		{
			get { return mTop; }
		}

		public double Right
		{
			get { return mRight; }
		}

		public double Bottom
		{
			get { return mBottom; }
		}

		public double CenterX
		{
			get { return mCenterX; }
		}

		public double CenterY
		{
			get { return mCenterY; }
		}

		protected System.Windows.Thickness GetSnaplineElementOffset(Northwoods.GoXam.Node node)
		{
			// Account for additional FrameworkElements that might be used within the template
			// to host visuals
			string snaplineElementName = DiagramControl.GetSnaplineElementName(node.VisualElement);
			if (!String.IsNullOrEmpty(snaplineElementName))
			{
				FrameworkElement element = node.FindDescendant(fe => { return (fe.Name == snaplineElementName); });
				if (element != null)
				{
					Rect elementBounds = node.GetElementBounds(element);
					Rect nodeBounds = node.Bounds;
					// Each side is the element's edge minus the node's edge: node left 100 and
					// element left 110 give 10, and node right 200 and element right 190 give -10.
					return new Thickness(
						elementBounds.Left - nodeBounds.Left,
						elementBounds.Top - nodeBounds.Top,
						elementBounds.Right - nodeBounds.Right,
						elementBounds.Bottom - nodeBounds.Bottom);
				}
			}
			// With no element name or no matching descendant, a zero thickness keeps the node's
			// own bounds.
			return new Thickness();
		}

		public void UpdateOffsets(Point locationOffset, Point sizeOffset)
		{
			mSourceGroup.UpdateOffsets(locationOffset, sizeOffset);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				PropertyChangedEventManager.RemoveListener(mSourceGroup, this, "Location");
				PropertyChangedEventManager.RemoveListener(mSourceGroup, this, "Width");
				PropertyChangedEventManager.RemoveListener(mSourceGroup, this, "Height");

				if (mSnaplines != null)
				{
					// mDiagram is always set when mSnaplines exists, because only the public
					// constructor creates visuals.
					var snaplineLayer = mDiagram.Panel.FindLayer<NodeLayer>("Snapline");
					foreach (var snapline in mSnaplines)
					{
						snaplineLayer.Remove(snapline);
					}
				}
			}
		}

		private void createSnaplineVisuals()
		{
			this.mSnaplines = new List<Snapline>();

			var snaplineLayer = mDiagram.Panel.FindLayer<NodeLayer>("Snapline");
			mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.SourceLeft));
			mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.SourceTop));
			mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.SourceRight));
			mSnaplines.Add(new Snapline(mDiagram, this, SnaplineType.SourceBottom));
			foreach (var snapline in mSnaplines)
			{
				snaplineLayer.Add(snapline);
			}
		}

		protected virtual void Recalculate()
		{
			this.mLeft = mSourceGroup.Location.X;
			this.mTop = mSourceGroup.Location.Y;
			// Example: Location (10,20), Width 100 and Height 50 give Right 110, Bottom 70 and
			// center (60,45).
			this.mRight = mLeft + mSourceGroup.Width;
			this.mBottom = mTop + mSourceGroup.Height;
			OnPropertyChanged("Left");
			OnPropertyChanged("Top");
			OnPropertyChanged("Right");
			OnPropertyChanged("Bottom");

			this.mCenterX = mLeft + (mSourceGroup.Width / 2);
			this.mCenterY = mTop + (mSourceGroup.Height / 2);
			OnPropertyChanged("CenterX");
			OnPropertyChanged("CenterY");
		}

		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			// Only notifications from PropertyChangedEventManager are handled; returning false
			// reports the event as unhandled to the weak event system.
			if (managerType == typeof(PropertyChangedEventManager))
			{
				Recalculate();
				return true;
			}
			return false;
		}
	}
}
