/*
 * Draws a black horizontal line through the element's vertical middle, as thick as the double in
 * its DataContext, to preview a line weight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class LineWeightDisplay : CustomDrawElement
	{
		public LineWeightDisplay()
		{
			base.CustomDraw += new EventHandler<CustomDrawElementCustomDrawEventArgs>(LineWeightDisplay_CustomDraw);
		}

		private void LineWeightDisplay_CustomDraw(object sender, CustomDrawElementCustomDrawEventArgs e)
		{
			Size size = e.Element.RenderSize;
			// Throws unless the DataContext holds a boxed double.
			double weight = (double)e.Element.DataContext;

			double left = 0;
			double right = size.Width;
			double middle = size.Height / 2;

			// Guidelines at the edges and on either side of the middle snap the line to device
			// pixels so that it renders crisply.
			e.DrawingContext.PushGuidelineSet(new GuidelineSet(new double[] { left + 0.5, right - 0.5 }, new double[] { middle - 0.5, middle + 0.5 }));
			e.DrawingContext.DrawLine(new Pen(Brushes.Black, weight), new Point(0, middle), new Point(size.Width, middle));

			e.Handled = true;
		}
	}
}
