using System;
using System.Globalization;
using System.IO;
using Ralbevio.LannoRex.Sketch.UI;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// After a licence is entered the program may run for seven days before it must be activated;
	/// ProductActivator counts them from the one-line grace stamp in the activation file and
	/// rewrites the stamp with the time of this start. Local application data lives in a temp
	/// folder of each test.
	/// </summary>
	[Collection( "LocalApplicationData" )]
	public class GraceDaysTests : IDisposable
	{
		private readonly string mFolder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
		private readonly string mDataHome = Environment.GetEnvironmentVariable( "XDG_DATA_HOME" );

		public GraceDaysTests()
		{
			Directory.CreateDirectory( mFolder );
			Environment.SetEnvironmentVariable( "XDG_DATA_HOME", mFolder );
			ProductActivator.Clear();
			Directory.CreateDirectory( Path.GetDirectoryName( ProductActivator.activationFilePath ) );
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable( "XDG_DATA_HOME", mDataHome );
			ProductActivator.Clear();
			Directory.Delete( mFolder, true );
		}

		private static void writeStamp( DateTimeOffset licensed, DateTimeOffset lastStartup )
		{
			string stamp = string.Format( CultureInfo.InvariantCulture, "{0}|{1}", licensed, lastStartup );
			File.WriteAllText( ProductActivator.activationFilePath,
				new SymmetricEncryption( "GRACE_KEY_PLACEHOLDER" ).Encrypt( stamp ) + Environment.NewLine );
		}

		[Fact]
		public void WithoutActivationFileNothingIsAllowed()
		{
			Assert.Equal( 0, ProductActivator.GraceDays );
			Assert.False( ProductActivator.IsActivated );
			Assert.False( ProductActivator.AllowOperation );
			Assert.False( LicenseUtility.IsLicensed );
		}

		[Fact]
		public void GraceDaysCountDownFromTheLicenceDateAndTheStampIsRenewed()
		{
			writeStamp( DateTimeOffset.Now.AddDays( -2 ), DateTimeOffset.Now.AddHours( -1 ) );
			string before = File.ReadAllText( ProductActivator.activationFilePath );

			Assert.Equal( 5, ProductActivator.GraceDays );
			Assert.True( ProductActivator.AllowOperation );
			Assert.NotEqual( before, File.ReadAllText( ProductActivator.activationFilePath ) );
			Assert.Single( File.ReadAllLines( ProductActivator.activationFilePath ) );
		}

		[Fact]
		public void ExpiredOrClockTurnedBackGivesNoGrace()
		{
			writeStamp( DateTimeOffset.Now.AddDays( -8 ), DateTimeOffset.Now.AddHours( -1 ) );
			Assert.Equal( 0, ProductActivator.GraceDays );

			ProductActivator.Clear();
			writeStamp( DateTimeOffset.Now.AddDays( -1 ), DateTimeOffset.Now.AddDays( 1 ) );
			Assert.Equal( 0, ProductActivator.GraceDays );
		}
	}
}
