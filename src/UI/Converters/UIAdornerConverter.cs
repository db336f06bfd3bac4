/*
 * Decides whether the overlay buttons of a diagram part show: when the part is selected or the
 * mouse is over it, and not while its diagram is being exported or printed.
 * Values: [0] the part's IsSelected, [1] its IsMouseOver, [2] the diagram.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Converts a part's selection and hover state and its diagram to whether adorners show.
	/// </summary>
	public class UIAdornerConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			bool show = false;
			if (values != null && values.Length >= 2)
				show = isTrue(values[0]) || isTrue(values[1]);
			if (show && values.Length >= 3)
			{
				DiagramControl diagram = values[2] as DiagramControl;
				if (diagram != null && diagram.IsExporting)
					show = false;
			}
			return show;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private static bool isTrue(object value)
		{
			return value is bool && (bool)value;
		}
	}
}
