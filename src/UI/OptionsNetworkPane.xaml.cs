/*
 * Edits proxy settings on a TempNetworkSettings copy bound as the DataContext, so the stored
 * settings change only when Apply is clicked or SaveSettings runs. LoadSettings builds the copy
 * from Settings.Default and decrypts the stored password. applySettings writes the copy back and
 * encrypts the password. The copy subscribes to the updater's StatusChanged event while it is in
 * use and unsubscribes in SaveSettings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	public partial class OptionsNetworkPane : UserControl, IApplicationOptionsPane
	{
		private TempNetworkSettings mTempNetworkSettings;
		/// <summary>
		/// Key for both encryptPassword and decryptPassword, so Proxy_Password is read back with
		/// the same value it was written with.
		/// </summary>
		private const string mProxySecret = "PROXY_SECRET_PLACEHOLDER";

		public OptionsNetworkPane()
		{
			InitializeComponent();

			// LoadSettings must run first, because it creates the object that the next two lines
			// use.
			LoadSettings();

			// PasswordBox.Password is not a dependency property and cannot be bound, so it is
			// filled here and copied back in txtPassword_PasswordChanged.
			this.txtPassword.Password = mTempNetworkSettings.ProxyPassword;
			this.DataContext = mTempNetworkSettings;
		}

		public void LoadSettings()
		{
			mTempNetworkSettings = new TempNetworkSettings();
			mTempNetworkSettings.ProxyAddress = Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_Address;
			mTempNetworkSettings.ProxyAutoDetect = Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_AutoDetect;
			mTempNetworkSettings.ProxyBypassLocal = Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_BypassLocal;
			mTempNetworkSettings.ProxyDomain = Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_Domain;
			mTempNetworkSettings.ProxyPassword = decryptPassword(Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_Password);
			mTempNetworkSettings.ProxyUseDefaultCredentials = Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_UseDefaultCredentials;
			mTempNetworkSettings.ProxyUserName = Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_UserName;
		}

		public void SaveSettings()
		{
			// While the updater is busy, nothing is written, but the temporary copy is still
			// unsubscribed from the updater.
			if (Updater.GetUpdater().IsBusy == true)
			{
				mTempNetworkSettings.Unload();
				return;
			}

			applySettings();

			// Unsubscribes from the updater's StatusChanged event so the shared updater no longer
			// holds a reference to this copy.
			mTempNetworkSettings.Unload();

			// delete temp settings
			mTempNetworkSettings = null;
		}

		private void applySettings()
		{
			// Assigns each Settings.Default property from the copy; this method makes no Save
			// call.
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_Address = mTempNetworkSettings.ProxyAddress; ;
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_AutoDetect = mTempNetworkSettings.ProxyAutoDetect; ;
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_BypassLocal = mTempNetworkSettings.ProxyBypassLocal; ;
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_Domain = mTempNetworkSettings.ProxyDomain; ;
			// The plain-text password from the copy is stored encrypted.
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_Password = encryptPassword(mTempNetworkSettings.ProxyPassword); ;
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_UseDefaultCredentials = mTempNetworkSettings.ProxyUseDefaultCredentials; ;
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Proxy_UserName = mTempNetworkSettings.ProxyUserName; ;
		}

		private string decryptPassword(string value)
		{
			SymmetricEncryption SE = new SymmetricEncryption(OptionsNetworkPane.mProxySecret);
			return SE.Decrypt(value);
		}

		private string encryptPassword(string value)
		{
			SymmetricEncryption SE = new SymmetricEncryption(OptionsNetworkPane.mProxySecret);
			return SE.Encrypt(value);
		}

		private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			mTempNetworkSettings.ProxyPassword = this.txtPassword.Password;
		}

		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			applySettings();
		}

		// this is a temporary settings object that only gets applied
		// when the user clicks this OK button in the options dialog
		// class is a stripdown of a settings class
		private class TempNetworkSettings : INotifyPropertyChanged
		{
			private string mProxyAddress;
			private bool mProxyAutoDetect;
			private bool mProxyBypassLocal;
			private bool mProxyUseDefaultCredentials;
			private string mProxyUserName;
			private string mProxyPassword;
			private string mProxyDomain;
			/// <summary>
			/// Kept so that Unload removes the subscription from the same updater the constructor
			/// subscribed to.
			/// </summary>
			Updater mUpdater;

			public TempNetworkSettings()
			{
				mUpdater = Updater.GetUpdater();
				mUpdater.StatusChanged += new EventHandler(mUpdater_StatusChanged);
				mControllerIsBusy = mUpdater.IsBusy;
			}

		  	/// <summary>
		  	/// Raises a ControllerIsBusy change only when the busy state actually flips, using
		  	/// mControllerIsBusy as the last value seen.
		  	/// </summary>
		  	void mUpdater_StatusChanged(object sender, EventArgs e)
		  	{
				bool newStatus = (sender as Updater).IsBusy;

				if (mControllerIsBusy != newStatus)
				{
					mControllerIsBusy = newStatus;
					Notify("ControllerIsBusy");
				}
			}  

		 	public bool ControllerIsBusy
			{
				get { return Updater.GetUpdater().IsBusy; }
			}

			public string ProxyAddress
			{
				get { return mProxyAddress; }
				set  {
					Uri testUri;
					// A value that does not form a relative or absolute URI is dropped without an
					// error, and the previous address stays.
					if (Uri.TryCreate(value,  UriKind.RelativeOrAbsolute, out testUri ) == true)
					{
						mProxyAddress = value;
						Notify("ProxyAddress");
					}
				}
			}
	
			public bool ProxyAutoDetect
			{
				get { return mProxyAutoDetect; }
				set
				{
					mProxyAutoDetect = value;
					Notify("ProxyAutoDetect");
				}
			}

			public bool ProxyBypassLocal
			{
				get	{ return mProxyBypassLocal;	}
				set
				{
					mProxyBypassLocal = value;
					Notify("ProxyBypassLocal");
				}
			}

			public bool ProxyUseDefaultCredentials
			{
				get	{ return mProxyUseDefaultCredentials; }
				set
				{
					mProxyUseDefaultCredentials = value;
					Notify("ProxyUseDefaultCredentials");
				}
			}

			public string ProxyUserName
			{
				get { return mProxyUserName; }
				set
				{
					mProxyUserName = value;
					Notify("ProxyUserName");
				}
			}

			public string ProxyPassword
			{
				get  { return mProxyPassword; }
				set
				{
					mProxyPassword = value;
					Notify("ProxyPassword");
				}
			}

			public string ProxyDomain
			{
				get { return mProxyDomain; }
				set
				{
					mProxyDomain = value;
					Notify("ProxyDomain");
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;
		
			private void Notify(string propName)
			{
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
				}
			}

			public void Unload()
			{
				if (mUpdater != null)
				{
					// A new delegate for the same instance and method compares equal to the one
					// added in the constructor, so this removes that handler.
					mUpdater.StatusChanged -= new EventHandler(mUpdater_StatusChanged);
				}
			}

			private bool mControllerIsBusy;
		}

	}
}
