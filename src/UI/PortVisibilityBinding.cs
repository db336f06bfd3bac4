/*
 * Provides a multi-binding whose default converter hides connection points: whatever the bound
 * values are, conversion always yields Visibility.Hidden, and converting back returns
 * Binding.DoNothing for every target, so no source is written.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Ralbevio.LannoRex.Sketch.UI {
	internal class PortVisibilityBinding : MultiBinding {

		public PortVisibilityBinding() {
			// zero-argument constructor
			Converter = PortVisibilityBinding.ConverterInstance; // default to the shared converter
		}

		class VisibilityConverter : IMultiValueConverter
		{
			public object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
			{
				return Visibility.Hidden;
			}

			public object[] ConvertBack(object value, Type[] targetTypes, Object parameter, CultureInfo culture)
			{
				if (targetTypes != null) {
					// Returns one DoNothing per target type; a null targetTypes array gives null.
					object[] results = new Object[targetTypes.Length];
					for (int i = 0; i < results.Length; i++) {
						results[i] = Binding.DoNothing;
					}
					return results;
				}
				return null;
			}
		}

		private static readonly VisibilityConverter ConverterInstance
					 = new VisibilityConverter();

	}
}
