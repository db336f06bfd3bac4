/*
 * The GoXam parts the diagram control makes for its data: CustomNode for items, CustomGroup for
 * groups, MouseOverDetectionGroup for DiagramGroup data (it remembers the diagram's mouse-move
 * count at which its border was last under the mouse) and CustomLink for lines.
 */
using System.Windows;
using Northwoods.GoXam;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// The node of a diagram item.
	/// </summary>
	internal class CustomNode : Node
	{
		/// <summary>
		/// True while a resize starts, so the item's rotation is held during it.
		/// </summary>
		public bool BlockAngle { get; set; }
	}

	/// <summary>
	/// The node of a group.
	/// </summary>
	internal class CustomGroup : Group
	{
	}

	/// <summary>
	/// A group node that records when the mouse was last over its border. The diagram stamps
	/// <see cref="MouseOverIndex"/> with its own mouse-move count; the group counts as hovered
	/// while the two are equal.
	/// </summary>
	internal class MouseOverDetectionGroup : CustomGroup
	{
		/// <summary>
		/// Identifies the <see cref="MouseOverIndex"/> property.
		/// </summary>
		public static readonly DependencyProperty MouseOverIndexProperty = DependencyProperty.Register(
			"MouseOverIndex", typeof(int), typeof(MouseOverDetectionGroup), new FrameworkPropertyMetadata(-1));

		/// <summary>
		/// The diagram's mouse-move count when the group's border was last hit.
		/// </summary>
		public int MouseOverIndex
		{
			get { return (int)GetValue(MouseOverIndexProperty); }
			set { SetValue(MouseOverIndexProperty, value); }
		}
	}

	/// <summary>
	/// The link of a diagram line.
	/// </summary>
	internal class CustomLink : Link
	{
	}
}
