/*
 * Draws a LineStyle (Solid, Dash, Dot): as the dash array of a line's stroke, and, with a colour, as
 * the brush of an item's border, which shows dashes or dots where it crosses a checker of squares.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Converts a <see cref="LineStyle"/> to a stroke dash array (null for solid), and a border
	/// colour with a <see cref="LineStyle"/> to a border brush.
	/// </summary>
	public class LineStyleConverter : IValueConverter, IMultiValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double length = dashLength(value);
			return length > 0 ? new DoubleCollection(new[] { length, length }) : null;
		}

		/// <summary>
		/// values: the border colour, or a solid brush of it (the grey one of a desaturated item),
		/// and the border style (a missing style draws solid).
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values == null || values.Length < 2 || !(values[0] is Color || values[0] is SolidColorBrush))
				return null;
			Brush brush = values[0] as SolidColorBrush ?? new SolidColorBrush((Color)values[0]);
			double length = dashLength(values[1]);
			if (length > 0)
			{
				GeometryGroup squares = new GeometryGroup();
				squares.Children.Add(new RectangleGeometry(new Rect(0, 0, length, length)));
				squares.Children.Add(new RectangleGeometry(new Rect(length, length, length, length)));
				Rect tile = new Rect(0, 0, 2 * length, 2 * length);
				brush = new DrawingBrush(new GeometryDrawing(brush, null, squares))
				{
					TileMode = TileMode.Tile,
					Viewport = tile,
					ViewportUnits = BrushMappingMode.Absolute,
					Viewbox = tile,
					ViewboxUnits = BrushMappingMode.Absolute
				};
			}
			brush.Freeze();
			return brush;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return null;
		}

		/// <summary>
		/// Length of a dash and of a gap, in stroke widths: 3 for Dash, 1 for Dot, 0 for solid.
		/// </summary>
		private static double dashLength(object style)
		{
			if (!(style is LineStyle))
				return 0;
			LineStyle lineStyle = (LineStyle)style;
			return lineStyle == LineStyle.Dash ? 3 : (lineStyle == LineStyle.Dot ? 1 : 0);
		}
	}
}
