using Ralbevio.LannoRex.Sketch.UI;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// The palette and image library search keeps an entry when every word of the filter occurs,
	/// ignoring case, in one of its texts (name, category, tags).
	/// </summary>
	public class PaletteSearchTests
	{
		[Fact]
		public void EveryFilterWordMustOccurInSomeTextOfTheEntry()
		{
			TextSearcher searcher = new TextSearcher( "push BUT", true );

			IMultiTextMatcher matcher = searcher.CreateMultiMatcher();
			matcher.AddMatchText( "Button" );
			Assert.True( matcher.CanMatch );
			Assert.False( matcher.Matches );
			matcher.AddMatchText( "Push controls" );
			Assert.False( matcher.CanMatch );
			Assert.True( matcher.Matches );

			IMultiTextMatcher other = searcher.CreateMultiMatcher();
			other.AddMatchText( "Button" );
			other.AddMatchText( null );
			Assert.False( other.Matches );
		}
	}
}
