/*
 * Decides whether the application may run, based on either an installed license key or a remaining
 * evaluation period. All state lives in static fields. ensureLicense lazily loads the key file
 * through EncryptedLicenseProvider with the fixed parameters. TrySetLicenseKey validates and
 * installs a new key and rewrites the activation file. IsLicensed also requires
 * ProductActivator.AllowOperation, and CanOperate falls back to the evaluation count when that
 * fails.
 */
using System;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using Infralution.Licensing;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Determines the parameters and activation through the license contributor.
	/// </summary>
	internal class LicenseUtility
	{
		// You should change this ID if you clone this project,
		// to have your own space for counting evaluation days.
		private const string EvaluationId = "{F3BAD81E-9907-42E0-99DD-F5D9943E21F1}";
		/// <summary>
		/// Holds the public RSA key and signatures that EncryptedLicenseProvider uses both to
		/// validate new keys and to read the installed license file. TrySetLicenseKey and
		/// ensureLicense pass this same string.
		/// </summary>
		private const string FullLicenseParameters =
			"<LicenseParameters>" +
				"<RSAKeyValue>" +
					"<Modulus>" +
						"0cQa/dggixazhwIWa/Ns4oes0l3Gz02q99zEcJdFBYl+xWjIleYqWSZbS/kQhX4jy2PKbaGEWYoHrFChyqo3" +
						"GgAeHr/Nm7uuWgpV3I3x6tPM/col94wE7GzRTJFpMyFfjX2gv7vlRIfQn7e8Hv46YS5j/v+4NJ7Ck3dyc" +
						"sNJddc=" +
					"</Modulus>" +
					"<Exponent>AQAB</Exponent>" +
				"</RSAKeyValue>" +
				"<DesignSignature>" +
					"AmvonCB95Nxeyg2WXFN69fulmfBbcCvDvHz1s7ARB+1rmI30saQCxuSY/ipel5izoCin+movz6osAgyg4f" +
					"VJV0/HnkzulmIGKsBc0VyLl2eaHpN+V4MXQhaMMTmv1p9KBjj9SjiP4MiMQbIA/4++pDQ2XoNBfIrebta" +
					"RonIWRmc=" +
				"</DesignSignature>" +
				"<RuntimeSignature>" +
					"Gs3dgVgF+QVbFlN+gldz6Zv0chYVVAmNVrgRbWRxhp8XY2NwJ5zj78qsCaBJjeb6Fq/caW6t5FTIE+OIm" +
					"sGwLzPuugrl1/fZ7MljI5BKE6p3IbFwCTHIf9CsOkcR0zRUxiiUYG7uZNum1UrRm/9vNkjrbpZFZJ+20" +
					"z0IUb8DAiw=" +
				"</RuntimeSignature>" +
				"<KeyStrength>7</KeyStrength>" +
			"</LicenseParameters>";

		// Name of the file where we store the encrypted license key.
		// We let the optional part of the License tool automatically
		// manage saving and reading in and out.
		private const string LicenseFileName = "license.lic";
		private const string ActivationFileName = "activate.txt";
		/// <summary>
		/// Null until ensureLicense finds a license or TrySetLicenseKey installs one; ResetLicense
		/// clears it so the next read loads the file again.
		/// </summary>
		private static EncryptedLicense mLicense;
		private static LicenseType mLicenseType;
		private static EvaluationMonitor mEvaluationMonitor;

		/// <summary>
		/// Returns whether we can operate.
		/// </summary>
		public static bool CanOperate
		{
			get
			{
				// check if this is a valid license
				if (IsLicensed)
					return true;

				// check if we still have evaluation days left
				return RemainingEvaluationDays > 0;
			}
		}

		/// <summary>
		/// Returns the number of evaluation days remaining.
		/// </summary>
		public static int RemainingEvaluationDays
		{
			get
			{
				if (mEvaluationMonitor == null)
					mEvaluationMonitor = new EvaluationMonitor(EvaluationId);

				// Return 0 when passed maximum trial days...
				if (mEvaluationMonitor.Invalid)
					return 0;

				// or return the number of days left.
				return Math.Max(0, 30 - (int)DateTime.UtcNow.Subtract(mEvaluationMonitor.FirstUseDate).Days);
			}
		}
		/// <summary>
		/// Returns the type of the license in use.
		/// </summary>
		public static LicenseType LicenseType
		{
			get
			{
				ensureLicense();
				if (mLicense == null)
					return LicenseType.None;
				return mLicenseType;
			}
		}
		public static void ResetLicense()
		{
			mLicense = null;
		}
		public static string LicenseKey
		{
			get
			{
				ensureLicense();
				if (mLicense != null)
					return mLicense.LicenseKey;
				return string.Empty;
			}
		}

		/// <summary>
		/// Comes from ProductActivator rather than from the license key.
		/// </summary>
		public static DateTimeOffset LicensePurchaseDate
		{
			get
			{
				return ProductActivator.LicenseDate;
			}
		}
		public static string OrderNumber
		{
			get
			{
				string orderNo = "";
				// Uses only the already cached license and returns an empty string when none is
				// cached.
				if (mLicense != null)
				{
					int serialNo = mLicense.SerialNo;
					if (serialNo < 100)
					{
						orderNo = "454";
					}
					else
					{
						// For example, serial 2345 gives 2345 / 100 = 23, plus 1000 gives "1023";
						// serials below 100 get the fixed value instead.
						int No = serialNo / 100;

						// It could be an online order
						No += 1000;

						orderNo = No.ToString(CultureInfo.InvariantCulture);
					}
				}
				return orderNo;
			}
		}

		/// <summary>
		/// Try to set a new license key for activating.
		/// If successful, the new license key is saved via the optional License tool's feature.
		/// </summary>
		/// <param name="newLicenseKey">A new license key to try.</param>
		/// <returns>The resulting license type.</returns>
		public static LicenseType TrySetLicenseKey(string newLicenseKey)
		{

			// The key is validated first, and only a key that passes is written to the license
			// file by InstallLicense.
			EncryptedLicenseProvider.SetParameters(LicenseUtility.FullLicenseParameters);
			EncryptedLicenseProvider provider = new EncryptedLicenseProvider();
			EncryptedLicense license = provider.ValidateLicenseKey(newLicenseKey);
			if (license != null)
			{
				license = new EncryptedLicenseProvider().InstallLicense(LicenseUtility.LicenseFileName, newLicenseKey);
				if (license != null)
				{
					mLicense = license;
					mLicenseType = LicenseType.Full;

					// After a successful install, the activation state is cleared and the
					// activation file is replaced with an encrypted pair of current timestamps,
					// formatted with the invariant culture.
					ProductActivator.Clear();
					SymmetricEncryption n = new SymmetricEncryption("SYMMETRIC_KEY_PLACEHOLDER");
					string str = string.Format(CultureInfo.InvariantCulture, "{0}|{1}", new object[] { DateTimeOffset.Now, DateTimeOffset.Now });
					if (File.Exists(ProductActivator.activationFilePath)) File.Delete(ProductActivator.activationFilePath);
					StreamWriter w = File.CreateText(ProductActivator.activationFilePath);
					using (w)
					{
						w.WriteLine(n.Encrypt(str));
					}
					return mLicenseType;
				}
			}


			// A failure in either validation or install leaves no license cached and reports None.
			mLicense = null;
			mLicenseType = LicenseType.None;
			return LicenseType.None;
		}
		/// <summary>
		/// Returns whether the sample is licensed.
		/// </summary>
		public static bool IsLicensed
		{
			get
			{
				if (LicenseType == LicenseType.None) return false;
				// A loaded license is not enough on its own; the activator must also allow
				// operation.
				return ProductActivator.AllowOperation;
			}
		}
		/// <summary>
		/// Lazy creation of the License.
		/// </summary>
		private static void ensureLicense()
		{
			if (mLicense != null)
				return;

			// Create an invalid instance when no instance is obtained.
			mLicense = new EncryptedLicenseProvider().GetLicense(FullLicenseParameters, LicenseUtility.LicenseFileName);
			if (mLicense == null)
			{
				mLicenseType = LicenseType.None;
				return;
			}

			mLicenseType = LicenseType.Full;
		}
	}

}
