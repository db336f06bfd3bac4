/*
 * Turns a page's grid size (one number) into the square cell size of the diagram's grid snapping.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Converts a grid size to a square <see cref="Size"/>.
	/// </summary>
	public class GridSizeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double size = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			if (size <= 0)
				size = 1;
			return new Size(size, size);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Size)
				return System.Convert.ChangeType(((Size)value).Width, targetType, CultureInfo.InvariantCulture);
			return Binding.DoNothing;
		}
	}
}
