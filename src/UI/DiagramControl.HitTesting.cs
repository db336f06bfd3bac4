/*
 * Hit-testing pieces of the diagram control: a group is hit only on its border band ("an open
 * door": clicks inside it reach the parts beneath), and the line label dragging tool finds the
 * label of a line under the mouse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Northwoods.GoXam;
using Northwoods.GoXam.Tool;
using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	public partial class DiagramControl
	{
		/// <summary>
		/// Width of a group's border band, in screen pixels, inside which the group is hit.
		/// </summary>
		private const double GroupBorderHitWidth = 4;

		/// <summary>
		/// Returns <paramref name="part"/> when <paramref name="p"/> (model coordinates) lies on
		/// the band along the group's edges, and null when it is inside, away from the edges, or
		/// outside the group. The band is a few screen pixels wide at any zoom.
		/// </summary>
		private static Part filterFoundPartToIgnoreGroup(Diagram diagram, Part part, Point p)
		{
			if (diagram == null || part == null)
				return null;
			Rect bounds = part.Bounds;
			if (bounds.IsEmpty || !bounds.Contains(p))
				return null;
			double scale = (diagram.Panel != null && diagram.Panel.Scale > 0) ? diagram.Panel.Scale : 1.0;
			double band = GroupBorderHitWidth / scale;
			if (bounds.Width <= 2 * band || bounds.Height <= 2 * band)
				return part;
			Rect inner = new Rect(bounds.X + band, bounds.Y + band, bounds.Width - 2 * band, bounds.Height - 2 * band);
			return inner.Contains(p) ? null : part;
		}

		partial class LineLabelDraggingTool
		{
			/// <summary>
			/// Finds the label element of a line at the mouse-down point: a visible child of a
			/// line's link panel, other than the line's shape, whose bounds contain the point. Labels
			/// may sit away from the route, so every line's labels are tested, topmost layer and line
			/// first. Null when there is none.
			/// </summary>
			private FrameworkElement findLabel()
			{
				Diagram diagram = Diagram;
				if (diagram == null || diagram.Panel == null)
					return null;
				Point p = diagram.FirstMousePointInModel;
				UIElementCollection layers = diagram.Panel.Children;
				for (int i = layers.Count - 1; i >= 0; i--)
				{
					LinkLayer layer = layers[i] as LinkLayer;
					if (layer == null || layer.IsTemporary || layer.Visibility != Visibility.Visible)
						continue;
					for (int j = VisualTreeHelper.GetChildrenCount(layer) - 1; j >= 0; j--)
					{
						Link link = VisualTreeHelper.GetChild(layer, j) as Link;
						if (link == null || !(link.Data is DiagramLine) || link.Visibility != Visibility.Visible)
							continue;
						FrameworkElement label = findLabelIn(link, p);
						if (label != null)
							return label;
					}
				}
				return null;
			}

			/// <summary>
			/// The topmost label of <paramref name="link"/> containing <paramref name="p"/>, or null.
			/// </summary>
			private static FrameworkElement findLabelIn(Link link, Point p)
			{
				Panel panel = link.VisualElement as Panel;
				if (panel == null)
					return null;
				for (int i = panel.Children.Count - 1; i >= 0; i--)
				{
					FrameworkElement element = panel.Children[i] as FrameworkElement;
					if (element == null || element is System.Windows.Shapes.Shape || !Part.IsVisibleElement(element))
						continue;
					if (link.GetElementBounds(element).Contains(p))
						return element;
				}
				return null;
			}
		}
	}
}
