/*
 * Lets an editor show and accept lengths in inches while the bound value is held in twips, at 1440
 * twips per inch. Text is parsed with the current culture and may name its own unit. The number is
 * converted to twips on the way in, and back to inches rounded to DecimalPlaces on the way out.
 */
using System;
using System.Text;
using ActiproSoftware.Windows.Controls.Editors.Primitives;
using System.Globalization;
using ActiproSoftware.Windows.Controls.Editors;

namespace Ralbevio.LannoRex.Sketch.UI
{
    class StringTwipsToInchesConverter : IStringValueConverter<double?>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StringTwipsToInchesConverter"/> class.
        /// </summary>
        public StringTwipsToInchesConverter()
        {
            this.DecimalPlaces = 2;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The number of decimals used when formatting inches; with the default of 2, a value of
        /// 1000 twips shows as about 0.69.
        /// </summary>
        public int DecimalPlaces { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a value indicating whether the specified text can be converted to the underlying type.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        public bool CanConvertFromString(string text)
        {
            MeasureUnit? unit;
            decimal result;
            // Only checks that the text parses; the parsed value is thrown away.
            return MeasureHelper.TryParseMeasurement(text, CultureInfo.CurrentCulture, out unit, out result);
        }

        /// <summary>
        /// Returns a value indicating whether the specified value can be converted to <see cref="string"/>.
        /// </summary>
        /// <param name="value">The underlying value to convert to <see cref="string"/>.</param>
        public bool CanConvertToString(double? value)
        {
            // Always true, even for null, which ConvertToString turns into null.
            return true;
        }

        /// <summary>
        /// Converts the specified <see cref="string"/> text to the underlying type.
        /// </summary>
        /// <param name="text">The text to convert.</param>
        public double? ConvertFromString(string text)
        {
            MeasureUnit? unit;
            decimal result;
            // Text without a unit is taken as inches, so "2" becomes 2880 twips, while text in
            // another unit is converted from that unit. Text that does not parse gives null.
            if (MeasureHelper.TryParseMeasurement(text, CultureInfo.CurrentCulture, out unit, out result))
                return (double)MeasureHelper.Convert(result, unit ?? MeasureUnit.Inches, MeasureUnit.Twips);
            return null;
        }

        /// <summary>
        /// Converts the underlying value to a <see cref="string"/>.
        /// </summary>
        /// <param name="value">The underlying value to convert.</param>
        public string ConvertToString(double? value)
        {
            if (value.HasValue)
            {
                double a = MeasureHelper.Convert(value.Value, MeasureUnit.Twips, MeasureUnit.Inches);
                return MeasureHelper.ToString(a, MeasureUnit.Inches, this.DecimalPlaces);
            }
            return null;
        }

        #endregion
    }
}
