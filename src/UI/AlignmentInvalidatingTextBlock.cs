/*
 * Makes a change to a text block's alignment re-measure every ancestor, by registering a change
 * callback on both alignment properties for this type only.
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
	/// TextBlock that invalidates measure on all parents when its alignment changes.
	/// </summary>
	internal class AlignmentInvalidatingTextBlock : TextBlock {
		static AlignmentInvalidatingTextBlock() {
			HorizontalAlignmentProperty.OverrideMetadata(typeof(AlignmentInvalidatingTextBlock),
				new FrameworkPropertyMetadata(OnAlignmentChanged));
			VerticalAlignmentProperty.OverrideMetadata(typeof(AlignmentInvalidatingTextBlock),
				new FrameworkPropertyMetadata(OnAlignmentChanged));
		}

		private static void OnAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			// The walk starts at the text block itself and climbs VisualTreeHelper parents,
			// skipping Visuals that are not FrameworkElements but going on past them, and ends at
			// the root or at a parent that is not a Visual.
			for (Visual v = d as Visual; v != null; v = VisualTreeHelper.GetParent(v) as Visual) {
				FrameworkElement fe = v as FrameworkElement;
				if (fe != null) {
					fe.InvalidateMeasure();
				}
			}
		}
	}
}
