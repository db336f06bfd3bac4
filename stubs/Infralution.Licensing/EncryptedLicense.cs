// Stand-in for the Infralution licensing library's EncryptedLicense, a validated licence key.
// The stand-in provider accepts no key, so none is ever created.
namespace Infralution.Licensing
{
	/// <summary>
	/// A licence key that passed validation.
	/// </summary>
	public class EncryptedLicense
	{
		/// <summary>The licence key text.</summary>
		public string LicenseKey { get; }

		/// <summary>The serial number encoded in the key.</summary>
		public int SerialNo { get; }
	}
}
