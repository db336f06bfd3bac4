/*
 * Maps a Windows Forms ContentAlignment value to the WPF horizontal and vertical alignment pair,
 * so one stored setting can position WPF content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using Ralbevio.LannoRex.Sketch.ObjectModel;

using Northwoods.GoXam;
using Northwoods.GoXam.Model;
using Northwoods.GoXam.Tool;
using Northwoods.GoXam.Layout;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;

namespace Ralbevio.LannoRex.Sketch.UI {
	/// <summary>
	/// Provides methods to split a <see cref="System.Drawing.ContentAlignment"/>
	/// into a <see cref="HorizontalAlignment"/> and <see cref="VerticalAlignment"/>.
	/// </summary>
	internal static class AlignmentHelper {
		internal static void SplitContentAlignment(System.Drawing.ContentAlignment alignment, out HorizontalAlignment h, out VerticalAlignment v) {
			// Left and Top are what any value outside the nine named cases returns, including a
			// combination of members; ContentAlignment values are single bits, so a combined value
			// matches no case.
			h = HorizontalAlignment.Left;
			v = VerticalAlignment.Top;
			switch (alignment) {
				// Each case takes the row from the member's prefix (Top, Middle, Bottom) and the
				// column from its suffix; Middle maps to Center, and no case ever produces
				// Stretch.
				case System.Drawing.ContentAlignment.TopLeft:
					h = HorizontalAlignment.Left;
					v = VerticalAlignment.Top;
					break;
				case System.Drawing.ContentAlignment.TopCenter:
					h = HorizontalAlignment.Center;
					v = VerticalAlignment.Top;
					break;
				case System.Drawing.ContentAlignment.TopRight:
					h = HorizontalAlignment.Right;
					v = VerticalAlignment.Top;
					break;
				case System.Drawing.ContentAlignment.MiddleLeft:
					h = HorizontalAlignment.Left;
					v = VerticalAlignment.Center;
					break;
				case System.Drawing.ContentAlignment.MiddleCenter:
					h = HorizontalAlignment.Center;
					v = VerticalAlignment.Center;
					break;
				case System.Drawing.ContentAlignment.MiddleRight:
					h = HorizontalAlignment.Right;
					v = VerticalAlignment.Center;
					break;
				case System.Drawing.ContentAlignment.BottomLeft:
					h = HorizontalAlignment.Left;
					v = VerticalAlignment.Bottom;
					break;
				case System.Drawing.ContentAlignment.BottomCenter:
					h = HorizontalAlignment.Center;
					v = VerticalAlignment.Bottom;
					break;
				case System.Drawing.ContentAlignment.BottomRight:
					h = HorizontalAlignment.Right;
					v = VerticalAlignment.Bottom;
					break;
			}
		}
	}
}
