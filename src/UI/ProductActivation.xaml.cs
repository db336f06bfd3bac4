using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

using Ralbevio.LannoRex.Sketch.Properties;

using Microsoft.Win32;


namespace Ralbevio.LannoRex.Sketch.UI;

/// <summary>
/// Interaction logic for ProductActivation.xaml
/// </summary>
public partial class ProductActivation : UserControl
{
	#region Members
	string mProxySecret = "PROXY_SECRET_PLACEHOLDER"; // key to access encrypted password
	#endregion

	#region Constructors

	public ProductActivation()
	{
		InitializeComponent();

		FocusHelper.SetInitialElement(this, btnActivate);

		this.lblEvaluationDays.Text = ProductActivator.GraceDays.ToString( CultureInfo.CurrentCulture );
	}
	#endregion

	#region Methods

	/// <summary>
	/// Resets the activation pane, including button and visibility status.
	/// </summary>
	internal void Reset()
	{
		if (!ProductActivator.IsActivated)
		{
			this.lblEvaluationDays.Text = ProductActivator.GraceDays.ToString(CultureInfo.CurrentCulture);

			this.pnlComplete.Visibility = System.Windows.Visibility.Hidden;
			this.pnlInfo.Visibility = System.Windows.Visibility.Visible;
			this.btnActivate.Visibility = System.Windows.Visibility.Visible;
			this.pnlManualActivation.Visibility = System.Windows.Visibility.Hidden;
		}
		else
		{
			this.pnlComplete.Visibility = System.Windows.Visibility.Visible;
			this.pnlInfo.Visibility = System.Windows.Visibility.Hidden;
			this.btnActivate.Visibility = System.Windows.Visibility.Hidden;
			this.pnlManualActivation.Visibility = System.Windows.Visibility.Hidden;
		}
	}

	/// <summary>
	/// Handles the Click event of the btnActivate control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
	private void btnActivate_Click(object sender, RoutedEventArgs e)
	{
		Reset();

		this.btnActivate.IsEnabled = false;

		ProductActivator lActivator = new ProductActivator();
		this.setProxyInfo(lActivator);
		lActivator.Url = Properties.Settings.Default.RalbevioWeb_ActivationServer;

		BackgroundWorker lBgWorker = new BackgroundWorker();
		lBgWorker.DoWork += new DoWorkEventHandler(this.bgWorker_DoWork);
		lBgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
		lBgWorker.RunWorkerAsync(lActivator);

		this.pnlContactingServer.Visibility = System.Windows.Visibility.Visible;
	}

	/// <summary>
	/// Handles the RunWorkerCompleted event of the bgWorker control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.ComponentModel.RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
	private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		pnlContactingServer.Visibility = System.Windows.Visibility.Hidden;

		if (e.Error != null)
		{
			if (e.Error is System.Net.WebException)
			{
				lblMachineName.Text = System.Environment.MachineName;
				lblLicenseKey.Text = LicenseUtility.LicenseKey;
				lblVersion.Text = Updater.GetUpdater().Version.ToString();

				pnlManualActivation.Visibility = System.Windows.Visibility.Visible;
			}
		}
		else
		{
			ActivationStatus lStatus = (ActivationStatus)e.Result;

			switch (lStatus)
			{
				case ActivationStatus.Success:
					this.pnlInfo.Visibility = System.Windows.Visibility.Hidden;
					this.btnActivate.Visibility = System.Windows.Visibility.Hidden;
					this.pnlComplete.Visibility = System.Windows.Visibility.Visible;
					break;

				case ActivationStatus.InvalidLicense:
					MessageBox.Show(Properties.Resources.Activation_InvalidLicenseKey,
						Properties.Resources.Activation_LicenseErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
					break;

				case ActivationStatus.InvalidVersion:
					MessageBox.Show(Properties.Resources.Activation_UnusableLicenseKey,
						Properties.Resources.Activation_LicenseErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
					break;

				case ActivationStatus.Error:
					MessageBox.Show(Properties.Resources.Activation_LicenseError,
						Properties.Resources.Activation_LicenseErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
					break;
			}
		}

		this.btnActivate.IsEnabled = true;

		(sender as BackgroundWorker).Dispose();
	}

	/// <summary>
	/// Handles the DoWork event of the bgWorker control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
	private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		ProductActivator lActivator = (e.Argument as ProductActivator);
		e.Result = lActivator.NetworkActivate();
	}

	/// <summary>
	/// Handles the Click event of the btnManualActivate control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
	private void btnManualActivate_Click(object sender, RoutedEventArgs e)
	{
		OpenFileDialog lDlg = new OpenFileDialog();
		lDlg.Filter = Properties.Resources.Activation_FileFilter;

		string lFilePath = "";
		if ( lDlg.ShowDialog() == true )
		{
			lFilePath = lDlg.FileName;
		}

		if (!String.IsNullOrEmpty(lFilePath))
		{
			string lPurchaseDate = "";
			string lSignature = "";

			try
			{
				using (XmlReader lReader = XmlReader.Create(lFilePath))
				{
					lReader.ReadToFollowing("Activation");
					lReader.ReadToFollowing("PurchaseDate");
					lPurchaseDate = lReader.ReadElementContentAsString();
					lReader.ReadToFollowing("Signature");
					lSignature = lReader.ReadElementContentAsString();
				}
			}
			catch (System.OutOfMemoryException ex)
			{
				throw;
			}
			catch (System.StackOverflowException ex)
			{
				throw;
			}
			catch (System.Threading.ThreadAbortException ex)
			{
				throw;
			}
			catch (Exception e1)
			{
				MessageBox.Show(Properties.Resources.Activation_InvalidFileError, 
					Properties.Resources.Activation_InvalidFileTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			ProductActivator lActivator = new ProductActivator();
			this.setProxyInfo(lActivator);

			try
			{
				if (ProductActivator.ManualActivate(lPurchaseDate, lSignature))
				{
					this.pnlManualActivation.Visibility = System.Windows.Visibility.Hidden;
					this.pnlComplete.Visibility = System.Windows.Visibility.Visible;
				}
				else
				{
					MessageBox.Show(Properties.Resources.Activation_ActivationFailed,
						Properties.Resources.Activation_LicenseErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch (System.OutOfMemoryException ex)
			{
				throw;
			}
			catch (System.StackOverflowException ex)
			{
				throw;
			}
			catch (System.Threading.ThreadAbortException ex)
			{
				throw;
			}
			catch ( Exception e1 )
			{
				MessageBox.Show( Properties.Resources.Activation_UnexpectedError,
						Properties.Resources.Activation_LicenseErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error );
			}
		}
	}

	/// <summary>
	/// Sets the proxy info for the provided activator.
	/// </summary>
	/// <param name="activator">The activator.</param>
	private void setProxyInfo( ProductActivator activator )
	{
		activator.AutoDetectProxy = Properties.Settings.Default.Proxy_AutoDetect;

		if ( !activator.AutoDetectProxy )
		{
			activator.ProxyAddress = Properties.Settings.Default.Proxy_Address;
			activator.BypassProxyOnLocal = Properties.Settings.Default.Proxy_BypassLocal;
			activator.UseDefaultCredentials = Properties.Settings.Default.Proxy_UseDefaultCredentials;

			if (!activator.UseDefaultCredentials)
			{
				activator.ProxyUserName = Properties.Settings.Default.Proxy_UserName;
				activator.ProxyPassword = new SymmetricEncryption(this.mProxySecret).Decrypt(Properties.Settings.Default.Proxy_Password);
				activator.ProxyDomain = Properties.Settings.Default.Proxy_Domain;
			}
		}
	}

	/// <summary>
	/// Handles the MouseDown event of the lnkManualActivation control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
	private void lnkManualActivation_MouseDown(object sender, MouseButtonEventArgs e)
	{
		if (e.LeftButton == MouseButtonState.Pressed)
		{
			try
			{
				Process.Start("rundll32.exe", @"url.dll, FileProtocolHandler ""http://activation.example/ProductActivation/Activate.aspx""");
			}
			catch (System.ComponentModel.Win32Exception ex)
			{
				MessageBox.Show(Properties.Resources.Activation_FailedToLaunchBrowser,
					Properties.Resources.Activation_LicenseErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			catch (System.IO.FileNotFoundException ex)
			{
				MessageBox.Show(Properties.Resources.Activation_FailedToLaunchBrowser,
					Properties.Resources.Activation_LicenseErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}


	/// <summary>
	/// Handles the Click event of the btnCopy control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
	private void btnCopy_Click(object sender, RoutedEventArgs e)
	{
		string value = "";

		switch ((sender as Button).Name)
		{
			case "btnCopyLicenseKey":
				value = lblLicenseKey.Text;
				break;

			case "btnCopyMachineName":
				value = lblMachineName.Text;
				break;

			case "btnCopyVersion":
				value = lblVersion.Text;
				break;
		}

		Clipboard.SetText(value);
	}
	#endregion
}
