/*
 * Parses, formats and converts measurement text in twips, points and inches. Parsing tries
 * patterns built from resource formats around one shared number pattern, then a bare number, and
 * passes the captured Value group to decimal.TryParse with the caller's culture. Formatting builds
 * a custom numeric format with the requested decimal places and wraps it in a per-unit resource
 * format. Conversion is done in decimal using 20 twips per point, 72 points per inch and 1440
 * twips per inch; the int, double and float overloads only cast to and from that.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Ralbevio.LannoRex.Sketch.UI
{
    static class MeasureHelper
    {
        #region Fields
        /// <summary>
        /// Every unit pattern is built once from its resource format, with this number part passed
        /// as argument {0}. Each pattern must define a group named Value, because ExplicitCapture
        /// keeps only named groups.
        /// </summary>
        private static readonly string mNumberRegexPart = global::Ralbevio.LannoRex.Sketch.Properties.Resources.MeasureUpDown_NumberRegexPart;
        private static readonly Regex mNumberRegex = new Regex( string.Format( CultureInfo.InvariantCulture, global::Ralbevio.LannoRex.Sketch.Properties.Resources.MeasureUpDown_NumberRegexFormat, mNumberRegexPart ),
			RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline );
		private static readonly Regex mTwipsRegex = new Regex( string.Format( CultureInfo.InvariantCulture, global::Ralbevio.LannoRex.Sketch.Properties.Resources.MeasureUpDown_TwipsRegexFormat, mNumberRegexPart ),
			RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline );
		private static readonly Regex mPointsRegex = new Regex( string.Format( CultureInfo.InvariantCulture, global::Ralbevio.LannoRex.Sketch.Properties.Resources.MeasureUpDown_PointsRegexFormat, mNumberRegexPart ),
			RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline );
		private static readonly Regex mInchesRegex = new Regex( string.Format( CultureInfo.InvariantCulture, global::Ralbevio.LannoRex.Sketch.Properties.Resources.MeasureUpDown_InchesRegexFormat, mNumberRegexPart ),
			RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline );
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Attempts to parse a text value into a unit and a value.
		/// </summary>
		/// <param name="text">The text to parse.</param>
		/// <param name="provider">The <see cref="IFormatProvider"/> to use, like <see cref="CultureInfo.CurrentCulture"/>.</param>
		/// <param name="unit">On success, contains the recognized unit.  On failure, contains <c>null</c>.</param>
		/// <param name="valueInUnit">On success, contains the recognized value.  On failure, contains 0.0.</param>
		/// <returns>Returns <c>true</c> if the parse was successful; otherwise, <c>false</c>.</returns>
		public static bool TryParseMeasurement( string text, IFormatProvider provider, out MeasureUnit? unit, out decimal valueInUnit )
		{
			valueInUnit = 0.0m;
			unit = null;
			
			// Patterns are tried in the order twips, points, inches, so text that matches more
			// than one unit pattern takes the first. A bare number succeeds with unit still null,
			// leaving the unit for the caller to choose, and a complete failure returns false with
			// unit null and value 0.
			Match match = mTwipsRegex.Match( text );
			if ( match.Success ){
				unit = MeasureUnit.Twips;
				text = match.Groups[ "Value" ].Value;
			}
			else{
				match = mPointsRegex.Match( text );
				if ( match.Success ){
					unit = MeasureUnit.Points;
					text = match.Groups[ "Value" ].Value;
				}
				else{
					match = mInchesRegex.Match( text );
					if ( match.Success ){
						unit = MeasureUnit.Inches;
						text = match.Groups[ "Value" ].Value;
					}
					else{
						match = mNumberRegex.Match( text );
						if ( match.Success ){
							text = match.Groups[ "Value" ].Value;
						}
						else{
							return false;
						}
					}
				}
			}
			
			// NumberStyles.Number accepts surrounding whitespace, a leading or trailing sign,
			// group separators and a decimal point, but no exponent or currency symbol.
			return decimal.TryParse( text, System.Globalization.NumberStyles.Number, provider, out valueInUnit );
		}
		
		/// <summary>
		/// Attempts to parse a text value into a value using the given display format.
		/// </summary>
		/// <param name="text">The text to parse.</param>
		/// <param name="displayFormat">The display format to use, like "{0} pt"</param>
		/// <param name="provider">The <see cref="CultureInfo"/> to use, like <see cref="CultureInfo.CurrentCulture"/>.</param>
		/// <param name="value">On success, contains the recognized value.  On failure, contains 0.0.</param>
		/// <returns>Returns <c>true</c> if the parse was successful; otherwise, <c>false</c>.</returns>
		public static bool TryParseValue( string text, string displayFormat, CultureInfo provider, out decimal value )
		{
			value = 0.0m;
			
			// First see if we can just plain-old parse the string
			Match match = mNumberRegex.Match( text );
			if ( match.Success ){
				text = match.Groups[ "Value" ].Value;
			}
			else{ // Try making something out of the display text
				// A display format without {0} gives no place to find the value, so the parse
				// fails.
				int valuePosition = displayFormat.IndexOf( "{0}", StringComparison.Ordinal );
				if ( valuePosition == -1 ) return false; // Can't make anything out of it
				
				StringBuilder sb = new StringBuilder();
				// A pattern is built from the display format. For "{0} pt" it becomes: start,
				// optional space, the number part in group Value, optional space, the suffix "
				// pt", optional space, end. The prefix is trimmed before use, but the suffix is
				// used as it stands.
				sb.Append( "^\\s*" );
				
				if ( valuePosition > 0 ){
					string displayPrefix = displayFormat.Substring( 0, valuePosition ).Trim();
					if ( !string.IsNullOrEmpty( displayPrefix ) ){
						sb.Append( Regex.Escape( displayPrefix ) );
						sb.Append( "\\s*" );
					}
				}
				
				sb.Append( "(?<Value>" );
				sb.Append( global::Ralbevio.LannoRex.Sketch.Properties.Resources.MeasureUpDown_NumberRegexPart );
				sb.Append( ")\\s*" );
				
				// Adding 3 skips the three characters of "{0}". When {0} ends the format there is
				// no suffix to add.
				if ( valuePosition < displayFormat.Length - 3 ){
					string displaySuffix = displayFormat.Substring( valuePosition + 3 );
					if ( !string.IsNullOrEmpty( displaySuffix ) ){
						sb.Append( Regex.Escape( displaySuffix ) );
						sb.Append( "\\s*" );
					}
				}
				
				sb.Append( "$" );
				
				match = Regex.Match( text, sb.ToString(),
				                     System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.ExplicitCapture | System.Text.RegularExpressions.RegexOptions.Singleline );
				if ( match.Success ){
					text = match.Groups[ "Value" ].Value;
				}
				else{ // Couldn't make anything out of it
					return false;
				}
			}
			
			return decimal.TryParse( text, System.Globalization.NumberStyles.Number, provider, out value );
		}
		
		/// <summary>
		/// Formats a value as text in the given unit.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="units">The unit to format the value in.</param>
		/// <param name="decimalPlaces">The maximum number of decimal places.</param>
		/// <returns>Returns the formatted value.</returns>
		public static string ToString( int value, MeasureUnit units, int decimalPlaces )
		{
			return MeasureHelper.ToString( (decimal)value, units, decimalPlaces );
		}
		
		/// <summary>
		/// Formats a value as text in the given unit.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="units">The unit to format the value in.</param>
		/// <param name="decimalPlaces">The maximum number of decimal places.</param>
		/// <returns>Returns the formatted value.</returns>
		public static string ToString( double value, MeasureUnit units, int decimalPlaces )
		{
			return MeasureHelper.ToString( (decimal)value, units, decimalPlaces );
		}
		
		/// <summary>
		/// Formats a value as text in the given unit.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="units">The unit to format the value in.</param>
		/// <param name="decimalPlaces">The maximum number of decimal places.</param>
		/// <returns>Returns the formatted value.</returns>
		public static string ToString( float value, MeasureUnit units, int decimalPlaces )
		{
			return MeasureHelper.ToString( (decimal)value, units, decimalPlaces );
		}
		
		/// <summary>
		/// Formats a value as text in the given unit.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="units">The unit to format the value in.</param>
		/// <param name="decimalPlaces">The maximum number of decimal places.</param>
		/// <returns>Returns the formatted value.</returns>
		public static string ToString( decimal value, MeasureUnit units, int decimalPlaces )
		{
			// With decimalPlaces 2 the value format is "{0:0.##}", so 1.5 becomes "1.5" and 1.256
			// becomes "1.26". With decimalPlaces 0 it is "{0:0.}", which gives a whole number, and
			// a negative decimalPlaces makes the string constructor throw.
			return string.Format(
				CultureInfo.CurrentCulture,
				getValueFormat( units, "{0:0." + new string('#', decimalPlaces) + "}" ),
				value );
		}
		
		/// <summary>
		/// Each unit's resource format receives the value format as its argument {0}, and the
		/// result is itself a format string applied by ToString. Any braces in the unit text must
		/// therefore stay escaped through both passes.
		/// </summary>
		private static string getValueFormat( MeasureUnit units, string valueTextFormat )
		{
			// Default to no unit format
			switch( units ){
				case MeasureUnit.Twips:
					return string.Format( CultureInfo.CurrentCulture, global::Ralbevio.LannoRex.Sketch.Properties.Resources.MeasureUpDown_TwipsFormatFormat, valueTextFormat );
				case MeasureUnit.Points:
					return string.Format( CultureInfo.CurrentCulture, global::Ralbevio.LannoRex.Sketch.Properties.Resources.MeasureUpDown_PointsFormatFormat, valueTextFormat );
				case MeasureUnit.Inches:
					return string.Format( CultureInfo.CurrentCulture, global::Ralbevio.LannoRex.Sketch.Properties.Resources.MeasureUpDown_InchesFormatFormat, valueTextFormat );
				default:
					return string.Format( CultureInfo.CurrentCulture, global::Ralbevio.LannoRex.Sketch.Properties.Resources.MeasureUpDown_NoFormatFormat, valueTextFormat );
			}
		}

		/// <summary>
		/// Converts a value in one unit measure to a similar measure in another unit.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="fromUnit">The unit to convert from.</param>
		/// <param name="toUnit">The unit to convert to.</param>
		/// <returns>Returns the converted value.</returns>
		public static int Convert( int value, MeasureUnit fromUnit, MeasureUnit toUnit )
		{
			// Math.Round on a decimal rounds half to even. For example, 50 twips is 2.5 points and
			// becomes 2, while 70 twips is 3.5 points and becomes 4.
			return (int)Math.Round( Convert( (decimal)value, fromUnit, toUnit ) );
		}

		/// <summary>
		/// Converts a value in one unit measure to a similar measure in another unit.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="fromUnit">The unit to convert from.</param>
		/// <param name="toUnit">The unit to convert to.</param>
		/// <returns>Returns the converted value.</returns>
		public static double Convert( double value, MeasureUnit fromUnit, MeasureUnit toUnit )
		{
			// Casting a double to decimal throws OverflowException for NaN, infinity or values
			// beyond decimal's range. The float overload shares this behaviour.
			return (double)Convert( (decimal)value, fromUnit, toUnit );
		}
		
		/// <summary>
		/// Converts a value in one unit measure to a similar measure in another unit.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="fromUnit">The unit to convert from.</param>
		/// <param name="toUnit">The unit to convert to.</param>
		/// <returns>Returns the converted value.</returns>
		public static float Convert( float value, MeasureUnit fromUnit, MeasureUnit toUnit )
		{
			return (float)Convert( (decimal)value, fromUnit, toUnit );
		}
		
		/// <summary>
		/// Converts a value in one unit measure to a similar measure in another unit.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="fromUnit">The unit to convert from.</param>
		/// <param name="toUnit">The unit to convert to.</param>
		/// <returns>Returns the converted value.</returns>
		public static decimal Convert( decimal value, MeasureUnit fromUnit, MeasureUnit toUnit )
		{
			// For example, 12240 twips is 8.5 inches or 612 points, and 612 points is 8.5 inches.
			// Converting to the same unit, or from or to any other unit value, returns the input
			// unchanged.
			if ( fromUnit == MeasureUnit.Twips ){
				if ( toUnit == MeasureUnit.Points )
					return value / 20;
				else if ( toUnit == MeasureUnit.Inches )
					return value / 1440;
				else
					return value;
			}
			else if ( fromUnit == MeasureUnit.Points ){
				if ( toUnit == MeasureUnit.Twips )
					return value * 20;
				else if ( toUnit == MeasureUnit.Inches )
					return value / 72;
				else
					return value;
			}
			else if ( fromUnit == MeasureUnit.Inches ){
				if ( toUnit == MeasureUnit.Twips )
					return value * 1440;
				else if ( toUnit == MeasureUnit.Points )
					return value * 72;
				else
					return value;
			}

			return value;
		}
		#endregion
    }
}
