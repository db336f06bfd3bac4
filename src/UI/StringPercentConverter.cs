/*
 * Formats fractions from 0 to 1 as percent text in the current culture and parses such text back
 * for Actipro editors. Parsing and formatting both use CultureInfo.CurrentCulture, so text
 * round-trips within one culture.
 */
using ActiproSoftware.Windows.Controls.Editors.Primitives;
using System;
using System.Globalization;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Converts between strings and nullable doubles (which are in the range 0 to 1) using localized percents.
	/// </summary>
	internal class StringPercentConverter : IStringValueConverter<double?>
	{
		public int DecimalPlaces { get; set; }
		public bool CanConvertFromString(string text)
		{
			double value;
			return tryParse(text, out value);
		}
		public bool CanConvertToString(double? value)
		{
			return true;
		}
		/// <summary>
		/// Unparsable text leaves result at 0, so this returns 0, never null.
		/// </summary>
		public double? ConvertFromString(string text)
		{
			double result;
			tryParse(text, out result);
			return result;
		}
		public string ConvertToString(double? value)
		{
			// A null value is shown as zero percent.
			if (value == null)
				value = 0;
			var culture = CultureInfo.CurrentCulture;
			// The doubled braces escape, so DecimalPlaces 2 gives "{0:P2}"; the P format
			// multiplies by 100, turning 0.125 into 12.50 with the culture's percent sign.
			string formatString = string.Format(CultureInfo.InvariantCulture, "{{0:P{0}}}", DecimalPlaces);
			return string.Format(culture, formatString, value);
		}
		/// <summary>
		/// Strips the culture's percent symbol, parses with NumberStyles.Any and divides by 100, so
		/// "12.5 %" becomes "12.5 ", then 12.5, then 0.125.
		/// </summary>
		private static bool tryParse(string text, out double value)
		{
			text = text.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, "");
			double result;
			bool parsed = double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out result);
			if (!parsed)
			{
				value = 0;
				return false;
			}
			else
			{
				value = result / 100;
				return true;
			}
		}
	}
}
