using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.UI;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// Page sizes and margins are kept in twips and shown in inches or points; the paper size
	/// gallery finds the current page among the known sizes by its dimensions alone.
	/// </summary>
	public class PageMeasureTests
	{
		[Fact]
		public void TwipsConvertToInchesAndPointsAndShowWithTheirUnit()
		{
			Assert.Equal( 8.5m, MeasureHelper.Convert( 12240m, MeasureUnit.Twips, MeasureUnit.Inches ) );
			Assert.Equal( 612m, MeasureHelper.Convert( 12240m, MeasureUnit.Twips, MeasureUnit.Points ) );
			Assert.Equal( 12240m, MeasureHelper.Convert( 8.5m, MeasureUnit.Inches, MeasureUnit.Twips ) );
			// Whole units round half to even: 50 twips are 2.5 points, 70 twips 3.5 points.
			Assert.Equal( 2, MeasureHelper.Convert( 50, MeasureUnit.Twips, MeasureUnit.Points ) );
			Assert.Equal( 4, MeasureHelper.Convert( 70, MeasureUnit.Twips, MeasureUnit.Points ) );

			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try {
				Assert.Equal( "1.26\"", MeasureHelper.ToString( 1.256m, MeasureUnit.Inches, 2 ) );
				Assert.Equal( "720 twips", MeasureHelper.ToString( 720, MeasureUnit.Twips, 0 ) );
			}
			finally {
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void PaperSizeIsFoundByItsDimensionsWhateverItsName()
		{
			List<PaperSizeItem> known = new List<PaperSizeItem> { new PaperSizeItem( "Letter", 12240, 15840 ) };

			Assert.Contains( new PaperSizeItem( null, 12240, 15840 ), known );
			Assert.DoesNotContain( new PaperSizeItem( "Letter", 15840, 12240 ), known );
		}

		[Fact]
		public void MarginOutsideThePageRangeIsRefusedAndKept()
		{
			PageSetupInfo setup = PageSetupInfo.CreateDefaultPageSetup();

			Assert.Throws<ArgumentOutOfRangeException>( () => setup.LeftMargin = -1 );
			Assert.Throws<ArgumentOutOfRangeException>( () => setup.TopMargin = 32761 );
			setup.RightMargin = 32760;
			Assert.Equal( new[] { 720, 720, 32760 }, new[] { setup.LeftMargin, setup.TopMargin, setup.RightMargin } );
		}
	}
}
