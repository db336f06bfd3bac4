/*
 * Formats the number of actions up to the hovered entry of an undo/redo list with CountFormat (e.g.
 * "Undo {0} Actions"): the list binds its 0-based MouseOverIndex, so index 0 is one action.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Formats the count of undo or redo actions up to a list index.
	/// </summary>
	public class UndoCountConverter : IValueConverter
	{
		/// <summary>
		/// The format; {0} is the count.
		/// </summary>
		public string CountFormat { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int count = System.Convert.ToInt32(value, culture) + 1;
			if (string.IsNullOrEmpty(CountFormat))
				return count.ToString(culture);
			return string.Format(culture, CountFormat, count);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
