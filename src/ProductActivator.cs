using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

using Ralbevio.LannoRex.Sketch.RalbevioWeb;
using Ralbevio.LannoRex.Sketch.Properties;
using Ralbevio.LannoRex.Sketch.UI;

 
namespace Ralbevio.LannoRex.Sketch;

public class ProductActivator
{
	private bool mAutoDetectProxy;
	private string mProxyAddress;
	private bool mBypassProxyOnLocal;
	private bool mUseDefaultCredentials;
	private string mProxyUserName;
	private string mProxyPassword;
	private string mProxyDomain;
	private string mUrl;
	private static bool? isActivatedCached;

	public ProductActivator()
	{
		this.mUrl = "http://activation.example/ProductActivation/ProductActivation.asmx";
		licensedDateCached = DateTimeOffset.MinValue;
	}

	#region Properties

	/// <summary>
	/// Gets or sets a value indicating whether to auto detect proxy.
	/// </summary>
	/// <value><c>true</c> if auto detect proxy; otherwise, <c>false</c>.</value>
	public bool AutoDetectProxy
	{
		get { return this.mAutoDetectProxy; }
		set { this.mAutoDetectProxy = value; }
	}

	/// <summary>
	/// Gets or sets the proxy address.
	/// </summary>
	/// <value>The proxy address.</value>
	public string ProxyAddress
	{
		get { return this.mProxyAddress; }
		set { this.mProxyAddress = value; }
	}

	/// <summary>
	/// Gets or sets a value indicating whether the proxy is bypassed on local addresses.
	/// </summary>
	/// <value>
	/// <c>true</c> if [bypass proxy on local]; otherwise, <c>false</c>.
	/// </value>
	public bool BypassProxyOnLocal
	{
		get { return this.mBypassProxyOnLocal; }
		set { this.mBypassProxyOnLocal = value; }
	}

	/// <summary>
	/// Gets or sets a value indicating whether to use default credentials for the proxy.
	/// </summary>
	/// <value>
	/// <c>true</c> if [use default credentials]; otherwise, <c>false</c>.
	/// </value>
	public bool UseDefaultCredentials
	{
		get { return this.mUseDefaultCredentials; }
		set { this.mUseDefaultCredentials = value; }
	}

	/// <summary>
	/// Gets or sets the proxy user name.
	/// </summary>
	/// <value>The proxy user name.</value>
	public string ProxyUserName
	{
		get { return this.mProxyUserName; }
		set { this.mProxyUserName = value; }
	}

	/// <summary>
	/// Gets or sets the proxy password.
	/// </summary>
	/// <value>The proxy password.</value>
	public string ProxyPassword
	{
		get { return this.mProxyPassword; }
		set { this.mProxyPassword = value; }
	}

	/// <summary>
	/// Gets or sets the proxy domain.
	/// </summary>
	/// <value>The proxy domain.</value>
	public string ProxyDomain
	{
		get { return this.mProxyDomain; }
		set { this.mProxyDomain = value; }
	}

	/// <summary>
	/// Gets or sets the URL.
	/// </summary>
	/// <value>The URL.</value>
	public string Url
	{
		get { return this.mUrl; }
		set { this.mUrl = value; }
	}

	#endregion Properties

	/// <summary>
	/// Clears the activation file.
	/// </summary>
	public static void ClearActivation()
	{
		if (File.Exists(activationFilePath))
		{
			File.Delete(activationFilePath);
		}
	}

	/// <summary>
	/// Attempts to activate via a network connection to the activation server.
	/// </summary>
	/// <returns>Status code.</returns>
	public ActivationStatus NetworkActivate()
	{
		Clear();

		System.Net.WebProxy lProxy = null;
		ActivationStatus lStatus = ActivationStatus.Unknown;

		using (RalbevioWeb.ProductActivation lService = new RalbevioWeb.ProductActivation())
		{
			lService.Url = this.mUrl;

			if ( !this.mAutoDetectProxy )
			{
				System.Net.WebRequest.DefaultWebProxy.Credentials = null;

				lProxy = new System.Net.WebProxy( this.mProxyAddress, true );
				lProxy.BypassProxyOnLocal = this.mBypassProxyOnLocal;
				lProxy.UseDefaultCredentials = this.mUseDefaultCredentials;

				if ( !this.mUseDefaultCredentials )
				{
					lProxy.Credentials = new System.Net.NetworkCredential( this.mProxyUserName, this.mProxyPassword, this.mProxyDomain );
				}

				lService.Proxy = lProxy;
			}

			XmlElement lRoot = lService.Activate(LicenseUtility.LicenseKey, System.Environment.MachineName,
				System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString() );

			if (lRoot.Attributes["status"].Value == "success")
			{
				String lDate = lRoot.GetElementsByTagName( "PurchaseDate" )[ 0 ].InnerText;
				String lSignature = lRoot.GetElementsByTagName("Signature")[ 0 ].InnerText;

				//write activation data to file
				if (File.Exists(activationFilePath))
				{
					File.Delete(activationFilePath);
				}
				using (StreamWriter lWriter = File.CreateText(activationFilePath))
				{
					lWriter.WriteLine(lDate);
					lWriter.WriteLine(lSignature);
				}
				if (IsActivated)
				{
					lStatus = ActivationStatus.Success;
				}
				else
				{
					lStatus = ActivationStatus.Error;
				}
			}
			else if (lRoot.Attributes["status"].Value == "invalidLicense")
			{
				lStatus = ActivationStatus.InvalidLicense;
			}
			else if (lRoot.Attributes["status"].Value == "invalidVersion")
			{
				lStatus = ActivationStatus.InvalidVersion;
			}
			else
			{
				lStatus = ActivationStatus.Error;
			}

			return lStatus;
		}
	}

	/// <summary>
	/// Manually activates the specified purchase date.
	/// </summary>
	/// <param name="purchaseDate">The purchase date.</param>
	/// <param name="signature">The signature.</param>
	/// <exception cref="System.ArgumentNullException">
	/// purchaseDate
	/// or
	/// signature
	/// </exception>
	public static bool ManualActivate(string purchaseDate, string signature)
	{
		if (purchaseDate == null) throw new ArgumentNullException("purchaseDate");
		if (signature == null) throw new ArgumentNullException("signature");

		if (File.Exists(activationFilePath))
		{
			File.Delete(activationFilePath);
		}
		using (StreamWriter lWriter = File.CreateText(activationFilePath))
		{
			lWriter.WriteLine(purchaseDate);
			lWriter.WriteLine(signature);
		}

		return IsActivated;
	}

	/// <summary>
	/// Gets a value indicating whether an operation is allowed.
	/// </summary>
	/// <value>
	///   <c>true</c> if [allow operation]; otherwise, <c>false</c>.
	/// </value>
	public static bool AllowOperation
	{
	    get { return IsActivated || GraceDays > 0; }
	}

	private static DateTimeOffset licensedDateCached;

	/// <summary>
	/// Gets the license date.
	/// </summary>
	/// <value>The license date.</value>
	public static DateTimeOffset LicenseDate
	{
		get
		{
			if (licensedDateCached == DateTimeOffset.MinValue)
			{
				string[] lData = null;
				try
				{
					lData = File.ReadAllLines(activationFilePath);
				}
				catch (IOException)
				{
				}
				if (lData != null)
				{
					if (lData.Length == 2)
					{
						string lDate = lData[0];
						string lSignature = lData[1];
						string lMachineName = System.Environment.MachineName;
						string lKey = LicenseUtility.LicenseKey;
						//verify key
						string data = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2}",
							lDate, lMachineName, lKey);

						if (verifyKey(data, lSignature))
						{
							licensedDateCached = DateTimeOffset.Parse(lDate, CultureInfo.InvariantCulture);
						}
					}
				}
			}
			return licensedDateCached;
		}
	}

	/// <summary>
	/// Gets the number of grace days remaining.
	/// </summary>
	/// <value>The grace days.</value>
	public static int GraceDays
	{
		get
		{
			int lDaysLeft = 0;
			if ( licensedDateCached == DateTimeOffset.MinValue )
			{
				string[] lData = null;
				try
				{
					lData = File.ReadAllLines(activationFilePath);
				}
				catch (IOException)
				{
				}
				if( lData != null)
				{
					if ( lData.Length == 1 )
					{
						try
						{
							SymmetricEncryption lEnc = new SymmetricEncryption("GRACE_KEY_PLACEHOLDER");
							string[] lKeyData = lEnc.Decrypt(lData[0]).Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
							DateTimeOffset lLastStartup = DateTimeOffset.Parse(lKeyData[1], CultureInfo.InvariantCulture);
							if (lLastStartup < DateTimeOffset.Now)
							{
								licensedDateCached = DateTimeOffset.Parse(lKeyData[0], CultureInfo.InvariantCulture);
							}

							string lKey = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}|{1}", licensedDateCached, DateTimeOffset.Now);

							if (File.Exists(activationFilePath))
							{
								File.Delete(activationFilePath);
							}
							using (StreamWriter writer = File.CreateText(activationFilePath))
							{
								writer.WriteLine(lEnc.Encrypt(lKey));
							}
						}
						catch (Exception)
						{
							licensedDateCached = DateTimeOffset.MinValue;
						}
					}
				}
			}
			TimeSpan lDelta = DateTimeOffset.Now.Subtract(licensedDateCached);
			if ( lDelta.Days <= 7 )
			{
				lDaysLeft = 7 - lDelta.Days;
			}
			return lDaysLeft;
		}
	}

	/// <summary>
	/// Clears the cached information.
	/// </summary>
	public static void Clear()
	{
		licensedDateCached = DateTimeOffset.MinValue;
		isActivatedCached = null;
	}

	/// <summary>
	/// Gets a value indicating whether the current application is activated.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance is activated; otherwise, <c>false</c>.
	/// </value>
	public static bool IsActivated
	{
		get
		{
			if (!isActivatedCached.HasValue)
			{
				string[] lData = null;
				try
				{
					lData = File.ReadAllLines(activationFilePath);
				}
				catch (IOException)
				{
				}

				if (lData != null)
				{
					if (lData.Length == 2)
					{
						string lDate = lData[0];
						string lSignature = lData[1];
						string lMachineName = System.Environment.MachineName;
						string lKey = LicenseUtility.LicenseKey;
						//verify key
						string data = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2}", 
							lDate, lMachineName, lKey);

						isActivatedCached = verifyKey(data, lSignature);
					}
					else
					{
						isActivatedCached = false;
					}
				}
				else
				{
					isActivatedCached = false;
				}
			}
			return isActivatedCached.Value;
		}
	}

	/// <summary>
	/// Verifies the key.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <param name="signature">The signature.</param>
	/// <returns></returns>
	private static bool verifyKey(string key, string signature)
	{
		if (key == null) throw new ArgumentNullException("key");
		if (signature == null) throw new ArgumentNullException("signature");
		using (RSACryptoServiceProvider lRSACPS = new RSACryptoServiceProvider())
		{
			lRSACPS.FromXmlString(Resources.ActivationPublicKey);

			byte[] lSignature = null;
			try
			{
				lSignature = Convert.FromBase64String(signature);
			}
			catch (FormatException)
			{
				return false;
			}
			byte[] lBytes = System.Text.Encoding.UTF8.GetBytes(key);

			using (SHA1CryptoServiceProvider lSHA1CSP = new SHA1CryptoServiceProvider())
			{
				return lRSACPS.VerifyData(lBytes, lSHA1CSP, lSignature);
			}
		}
	}

	/// <summary>
	/// Gets the full path to the activation file.
	/// </summary>
	/// <value>The activation file path.</value>
	internal static string activationFilePath
	{
		get
		{
			string path = System.IO.Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				Resources.LPath);

			path = System.IO.Path.Combine(path, "activation.txt");

			return path;
		}
	}
}
