/*
 * Checks how DiagramTextHelper splits label text: "\r\n", "\r" and "\n" each end one part, a
 * trailing break adds none, a leading break gives an empty first part, empty text is one empty
 * part, and an index past the end gives null.
 */
using System.Linq;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// Tab, list, tree and grid labels are split into lines by DiagramTextHelper.
	/// </summary>
	public class LabelMarkupTests
	{
		[Fact]
		public void EachBreakKindEndsOneLineAndATrailingBreakAddsNone()
		{
			const string tabs = "Home\r\nFiles\rHelp\n";

			Assert.Equal( new[] { "Home", "Files", "Help" }, DiagramTextHelper.SplitMultitext( tabs ).ToArray() );
			Assert.Equal( 3, DiagramTextHelper.CountMultitextParts( tabs ) );
			Assert.Equal( "Files", DiagramTextHelper.GetMultitextPart( tabs, 1 ) );
			Assert.Null( DiagramTextHelper.GetMultitextPart( tabs, 3 ) );

			Assert.Equal( new[] { "", "Item" }, DiagramTextHelper.SplitMultitext( "\r\nItem" ).ToArray() );
			// Two breaks in a row give no empty part between them, unlike the leading break above.
			Assert.Equal( new[] { "a", "b" }, DiagramTextHelper.SplitMultitext( "a\n\nb" ).ToArray() );
			Assert.Equal( new[] { "" }, DiagramTextHelper.SplitMultitext( "" ).ToArray() );
			Assert.Equal( 1, DiagramTextHelper.CountMultitextParts( null ) );
		}
	}
}
