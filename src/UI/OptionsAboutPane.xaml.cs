/*
 * Read-only about pane. Its constructor fills in the license key, order number and updater version
 * once, and its load and save members do nothing because the pane has nothing to edit.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal partial class OptionsAboutPane : UserControl, IApplicationOptionsPane
	{
		public OptionsAboutPane()
		{
			this.InitializeComponent();

			lblLicenseKey.Text = LicenseUtility.LicenseKey;
			lblOrderNumber.Text = LicenseUtility.OrderNumber;
			lblVersionNumber.Text = Updater.GetUpdater().Version.ToString();
		}

		public void LoadSettings()
		{
		}

		public void SaveSettings()
		{
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			return;
		}

	}
}
