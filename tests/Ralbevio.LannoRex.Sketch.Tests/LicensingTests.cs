/*
 * Tests the licence checks against a fresh temp folder used as local application data. The
 * constructor points XDG_DATA_HOME at that folder, clears the activator and creates the folder for
 * the activation file. Dispose restores the variable, clears the activator again and deletes the
 * folder. The LicenceServer fixture stays up for the whole class, so network activation has a
 * server to reach. The grace tests write an encrypted "licensed|last startup" stamp with
 * writeStamp and then read the results back through ProductActivator.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Ralbevio.LannoRex.Sketch.Properties;
using Ralbevio.LannoRex.Sketch.UI;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// The licence check stays in force: the licence server stand-in (stubs/LicenseServer, started
	/// by LicenceServer) refuses, no made-up key or signature passes, and a new install gets 30
	/// evaluation days. After a licence is entered, seven grace days are counted from the stamp in
	/// the activation file. Local application data lives in a temp folder of each test.
	/// </summary>
	[Collection( "LocalApplicationData" )]
	public class LicensingTests : IClassFixture<LicenceServer>, IDisposable
	{
		private readonly string mFolder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
		/// <summary>
		/// Holds the earlier value so that Dispose can put it back. If the variable was unset this
		/// is null, and setting null removes the variable again.
		/// </summary>
		private readonly string mDataHome = Environment.GetEnvironmentVariable( "XDG_DATA_HOME" );

		public LicensingTests()
		{
			// Mono takes LocalApplicationData from XDG_DATA_HOME.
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

		[Fact]
		public void NetworkActivationIsRefusedByTheLicenceServer()
		{
			ProductActivator activator = new ProductActivator { Url = Settings.Default.RalbevioWeb_ActivationServer };

			Assert.Equal( ActivationStatus.InvalidLicense, activator.NetworkActivate() );
		}

		[Fact]
		public void MadeUpLicenceKeyAndSignatureAreRefused()
		{
			Assert.Equal( LicenseType.None, LicenseUtility.TrySetLicenseKey( "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY" ) );
			Assert.Equal( "", LicenseUtility.LicenseKey );

			Assert.False( ProductActivator.ManualActivate( "2026-12-01", Convert.ToBase64String( new byte[256] ) ) );
		}

		[Fact]
		public void EvaluationCountsDownThirtyDaysFromFirstUse()
		{
			FieldInfo monitor = typeof( LicenseUtility ).GetField( "mEvaluationMonitor", BindingFlags.NonPublic | BindingFlags.Static );
			// Setting the cached static monitor to null makes the next read of
			// RemainingEvaluationDays build it anew from the record file.
			monitor.SetValue( null, null );
			Assert.Equal( 30, LicenseUtility.RemainingEvaluationDays );
			Assert.True( LicenseUtility.CanOperate );

			// The first use date is recorded once; move it back as if days had passed.
			string record = Directory.GetFiles( mFolder, "*", SearchOption.AllDirectories ).Single();
			// The record is moved back three days, so 30 − 3 leaves 27 days.
			File.WriteAllText( record, DateTime.UtcNow.AddDays( -3 ).ToString( "o" ) );
			monitor.SetValue( null, null );
			Assert.Equal( 27, LicenseUtility.RemainingEvaluationDays );

			// At 31 days back the count would be −1, but it is expected to stop at 0 and operation
			// is refused.
			File.WriteAllText( record, DateTime.UtcNow.AddDays( -31 ).ToString( "o" ) );
			monitor.SetValue( null, null );
			Assert.Equal( 0, LicenseUtility.RemainingEvaluationDays );
			Assert.False( LicenseUtility.CanOperate );
			// The field is left null so that a monitor built on this temp folder does not carry
			// over into later tests.
			monitor.SetValue( null, null );
		}

		private static void writeStamp( DateTimeOffset licensed, DateTimeOffset lastStartup )
		{
			// Invariant culture keeps the stamp text the same whatever culture the machine uses.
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

			// The licence date is two days back, so 7 − 2 leaves 5 grace days.
			Assert.Equal( 5, ProductActivator.GraceDays );
			Assert.True( ProductActivator.AllowOperation );
			// Reading GraceDays rewrites the stamp in the file, and the file still holds a single
			// line.
			Assert.NotEqual( before, File.ReadAllText( ProductActivator.activationFilePath ) );
			Assert.Single( File.ReadAllLines( ProductActivator.activationFilePath ) );
		}

		[Fact]
		public void ExpiredOrClockTurnedBackGivesNoGrace()
		{
			// Eight days back is past the seven grace days.
			writeStamp( DateTimeOffset.Now.AddDays( -8 ), DateTimeOffset.Now.AddHours( -1 ) );
			Assert.Equal( 0, ProductActivator.GraceDays );

			ProductActivator.Clear();
			// A last startup one day ahead reads as a clock turned back, so no grace is given.
			writeStamp( DateTimeOffset.Now.AddDays( -1 ), DateTimeOffset.Now.AddDays( 1 ) );
			Assert.Equal( 0, ProductActivator.GraceDays );
		}
	}
}
