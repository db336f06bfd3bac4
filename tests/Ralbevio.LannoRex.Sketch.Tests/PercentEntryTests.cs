using Ralbevio.LannoRex.Sketch.UI;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// The opacity, value and export percent boxes hold fractions and read and show them as
	/// percent through StringPercentConverter.
	/// </summary>
	public class PercentEntryTests
	{
		[Fact]
		public void TypedPercentBecomesAFractionAndShowsBackTheSame()
		{
			StringPercentConverter converter = new StringPercentConverter();

			Assert.Equal( 0.5, converter.ConvertFromString( "50" ) );
			Assert.Equal( 0.25, converter.ConvertFromString( converter.ConvertToString( 0.25 ) ) );
			Assert.False( converter.CanConvertFromString( "half" ) );
		}
	}
}
