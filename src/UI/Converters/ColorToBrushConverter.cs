/*
 * Turns a colour into a frozen solid brush (and a solid brush back into its colour).
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Converts a <see cref="Color"/> to a <see cref="SolidColorBrush"/>.
	/// </summary>
	public class ColorToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is Color))
				return null;
			SolidColorBrush brush = new SolidColorBrush((Color)value);
			brush.Freeze();
			return brush;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			SolidColorBrush brush = value as SolidColorBrush;
			return brush != null ? (object)brush.Color : Binding.DoNothing;
		}
	}
}
