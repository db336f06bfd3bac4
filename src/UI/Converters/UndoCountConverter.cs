/*
 * Formats a number of actions with CountFormat (e.g. "Undo {0} Actions") for the undo/redo lists.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Formats a count of undo or redo actions.
	/// </summary>
	public class UndoCountConverter : IValueConverter
	{
		/// <summary>
		/// The format; {0} is the count.
		/// </summary>
		public string CountFormat { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (string.IsNullOrEmpty(CountFormat))
				return System.Convert.ToString(value, culture);
			return string.Format(culture, CountFormat, value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
