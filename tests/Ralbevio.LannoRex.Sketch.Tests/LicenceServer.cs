using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ralbevio.LannoRex.Sketch.Properties;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// Runs the built licence server stand-in (stubs/LicenseServer) on the address the activation
	/// setting points at, for as long as the tests that use it, and stops it after them. When a
	/// server already listens there, the one started here exits and that one answers instead.
	/// </summary>
	public sealed class LicenceServer : IDisposable
	{
		private readonly Process mServer;

		public LicenceServer()
		{
			Uri address = new Uri( Settings.Default.RalbevioWeb_ActivationServer );
			string serverPath = typeof( LicenceServer ).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
				.Single( attribute => attribute.Key == "LicenseServer" ).Value;
			mServer = Process.Start( new ProcessStartInfo( "dotnet",
				"\"" + serverPath + "\" " + address.GetLeftPart( UriPartial.Authority ) ) {
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } );
			mServer.BeginOutputReadLine();
			mServer.BeginErrorReadLine();

			// Waits until the address takes connections, or the server has exited.
			for ( int tries = 0; tries < 100 && !mServer.HasExited; tries++ ) {
				try {
					using ( new TcpClient( address.Host, address.Port ) ) {
						return;
					}
				}
				catch ( SocketException ) {
					Thread.Sleep( 200 );
				}
			}
		}

		public void Dispose()
		{
			if ( !mServer.HasExited ) {
				mServer.Kill();
				mServer.WaitForExit();
			}
			mServer.Dispose();
		}
	}
}
