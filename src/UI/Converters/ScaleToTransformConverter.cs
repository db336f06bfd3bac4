/*
 * Turns the diagram's zoom scale into the inverse scale transform, so handles and ports drawn
 * inside the zoomed diagram keep their size on screen.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Converts a scale (double) to a <see cref="ScaleTransform"/> of 1/scale.
	/// </summary>
	public class ScaleToTransformConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double scale = (value is double) ? (double)value : 1.0;
			if (scale <= 0 || double.IsNaN(scale) || double.IsInfinity(scale))
				return Transform.Identity;
			return new ScaleTransform(1.0 / scale, 1.0 / scale);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
