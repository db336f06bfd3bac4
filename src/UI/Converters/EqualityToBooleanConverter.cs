/*
 * True when the bound value equals the converter parameter (e.g. SnapMode == SnapToGrid).
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Converts a value to whether it equals the converter parameter.
	/// </summary>
	public class EqualityToBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return object.Equals(value, parameter);
		}

		/// <summary>
		/// True gives back the parameter; false leaves the source unchanged.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (value is bool && (bool)value) ? parameter : Binding.DoNothing;
		}
	}
}
