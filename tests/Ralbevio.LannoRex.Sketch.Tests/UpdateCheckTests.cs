using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Ralbevio.LannoRex.Update.Controller;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// The update check and download. src/UI/Updater.cs cannot be loaded under Mono (its field
	/// mTrayUI is a WPF window), so these drive its controller the way Updater does
	/// (UseHostAssemblyVersion, a file: update location) with the shipped placeholder installer.
	/// </summary>
	public class UpdateCheckTests : IDisposable
	{
		private readonly string mFolder = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
		private readonly UpdateController mController = new UpdateController { UseHostAssemblyVersion = true };
		private CheckForUpdateCompletedEventArgs mChecked;

		public UpdateCheckTests()
		{
			Directory.CreateDirectory( mFolder );
			mController.CheckForUpdateCompleted += ( sender, e ) => mChecked = e;
		}

		public void Dispose()
		{
			mController.Dispose();
			Directory.Delete( mFolder, true );
		}

		[Fact]
		public void CheckFindsTheNewerEntryAndDownloadsItsFile()
		{
			Version running = mController.Version;
			Version newer = new Version( running.Major, running.Minor, running.Build + 1, 0 );
			string installer = writeList( new Version( 0, 1 ), newer );

			check();
			Assert.True( mChecked.Result );
			Assert.Equal( newer, mController.CurrentUpdate.Version );

			AsyncCompletedEventArgs downloaded = null;
			mController.DownloadUpdateCompleted += ( sender, e ) => downloaded = e;
			mController.DownloadUpdateAsync();
			Assert.True( SpinWait.SpinUntil( () => downloaded != null, 10000 ) );
			Assert.Null( downloaded.Error );
			Assert.Equal( File.ReadAllBytes( installer ), File.ReadAllBytes( mController.DownloadedFile ) );
		}

		[Fact]
		public void CheckFindsNoneWhenOnlyOlderVersionsAreListed()
		{
			Version running = mController.Version;
			writeList( new Version( 0, 1 ), running );

			check();
			Assert.Null( mChecked.Error );
			Assert.False( mChecked.Result );
			Assert.Null( mController.CurrentUpdate );
		}

		private void check()
		{
			mController.CheckForUpdateAsync();
			Assert.True( SpinWait.SpinUntil( () => mChecked != null, 10000 ) );
		}

		/// <summary>
		/// Writes an update list offering the shipped placeholder installer under each version and
		/// makes it the update location; returns the installer's path.
		/// </summary>
		private string writeList( params Version[] versions )
		{
			string folder = Path.GetDirectoryName( typeof( UpdateCheckTests ).Assembly.Location );
			while ( !Directory.Exists( Path.Combine( folder, "stubs" ) ) )
				folder = Path.GetDirectoryName( folder );
			string installer = Directory.GetFiles( Path.Combine( folder, "stubs", "UpdateServer" ), "*.cmd" ).Single();

			string list = Path.Combine( mFolder, "updates.xml" );
			File.WriteAllText( list, "<updates>" + string.Concat( versions.Select( v =>
				"<update version='" + v + "' posted='2026-12-01T00:00:00Z' size='" + new FileInfo( installer ).Length +
				"' file='" + new Uri( installer ).AbsoluteUri + "' />" ) ) + "</updates>" );
			mController.UpdateLocation = new Uri( list ).AbsoluteUri;
			return installer;
		}
	}
}
