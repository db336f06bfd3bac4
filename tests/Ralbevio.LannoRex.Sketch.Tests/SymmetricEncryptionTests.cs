using System.Security.Cryptography;
using Xunit;

namespace Ralbevio.LannoRex.Sketch.Tests
{
	/// <summary>
	/// The grace file of the activation is written and read through SymmetricEncryption.
	/// </summary>
	public class SymmetricEncryptionTests
	{
		[Fact]
		public void RoundTripsWithTheSameKeyAndFailsWithAnother()
		{
			string plain = "2026-12-01T00:00:00+00:00|2026-12-18T10:00:00+00:00";
			string cipher = new SymmetricEncryption( "first key" ).Encrypt( plain );

			Assert.NotEqual( plain, cipher );
			Assert.Equal( plain, new SymmetricEncryption( "first key" ).Decrypt( cipher ) );

			string wrong = null;
			try {
				wrong = new SymmetricEncryption( "second key" ).Decrypt( cipher );
			}
			catch (CryptographicException) {
			}
			Assert.NotEqual( plain, wrong );
		}

		/// <summary>
		/// The network options store the proxy password through the same class.
		/// </summary>
		[Fact]
		public void ProxyPasswordBeyondAsciiReadsBackUnchanged()
		{
			string password = "Kennwört-€";

			Assert.Equal( password, new SymmetricEncryption( "proxy key" ).Decrypt( new SymmetricEncryption( "proxy key" ).Encrypt( password ) ) );
		}
	}
}
