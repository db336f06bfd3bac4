// Stand-in for the Infralution licensing library's EncryptedLicenseProvider. It is a licence check
// that stays in force: it accepts no licence key and finds no installed licence.
namespace Infralution.Licensing
{
	/// <summary>
	/// Validates, installs and loads encrypted licence keys. This stand-in accepts none.
	/// </summary>
	public class EncryptedLicenseProvider
	{
		/// <summary>
		/// Sets the licence parameters (public key and signatures) later keys are checked against.
		/// No key passes here, so nothing is kept.
		/// </summary>
		public static void SetParameters(string parameters)
		{
		}

		/// <summary>
		/// Checks a licence key; returns null because no key is accepted.
		/// </summary>
		public EncryptedLicense ValidateLicenseKey(string licenseKey)
		{
			return null;
		}

		/// <summary>
		/// Installs a licence key into the given licence file; returns null because no key is accepted.
		/// </summary>
		public EncryptedLicense InstallLicense(string licenseFile, string licenseKey)
		{
			return null;
		}

		/// <summary>
		/// Loads the licence installed in the given file; returns null because none can be installed.
		/// </summary>
		public EncryptedLicense GetLicense(string parameters, string licenseFile)
		{
			return null;
		}
	}
}
