using System;
using System.Globalization;
using Ralbevio.LannoRex.Sketch.UI;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// Margin and export-size boxes read typed measurements through MeasureHelper, whose unit
	/// patterns come from the MeasureUpDown_* resource strings.
	/// </summary>
	public class MeasureParsingTests
	{
		[Theory]
		[InlineData( "720 twips", MeasureUnit.Twips, 720 )]
		[InlineData( "12pt", MeasureUnit.Points, 12 )]
		[InlineData( "1.5\"", MeasureUnit.Inches, 1.5 )]
		public void TypedUnitIsRecognized( string text, MeasureUnit expectedUnit, double expectedValue )
		{
			MeasureUnit? unit;
			decimal value;

			Assert.True( MeasureHelper.TryParseMeasurement( text, CultureInfo.InvariantCulture, out unit, out value ) );
			Assert.Equal( expectedUnit, unit );
			Assert.Equal( (decimal)expectedValue, value );
		}

		[Fact]
		public void BareNumberLeavesTheUnitOpenAndTextFails()
		{
			MeasureUnit? unit;
			decimal value;

			Assert.True( MeasureHelper.TryParseMeasurement( " 3.25 ", CultureInfo.InvariantCulture, out unit, out value ) );
			Assert.Null( unit );
			Assert.Equal( 3.25m, value );
			Assert.False( MeasureHelper.TryParseMeasurement( "wide", CultureInfo.InvariantCulture, out unit, out value ) );
		}

		[Fact]
		public void ShownMarginReadsBackRoundedTooLargeOverflowsAndEmptyIsNoValue()
		{
			StringTwipsToInchesConverter converter = new StringTwipsToInchesConverter();

			// 1000 twips show as 0.69", which reads back as 993.6 twips, so a box commits no text left as shown.
			Assert.Equal( 993.6, converter.ConvertFromString( converter.ConvertToString( 1000 ) ) );
			// The edit box takes the overflow, like the empty field's null, as no value.
			Assert.Throws<OverflowException>( () => converter.ConvertFromString( "99999999999999999999999999" ) );
			Assert.Null( converter.ConvertFromString( "" ) );
		}
	}
}
