/*
 * Shows the current license key, or the remaining evaluation days when the product is not fully
 * licensed, and lets the user enter a new key. The License button tries the key through
 * LicenseUtility. For a full license that is not yet activated, the pane shows the product
 * activation control. The dialog's save step has nothing to store.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal partial class OptionsLicensePane : UserControl, IApplicationOptionsPane
	{
		public OptionsLicensePane()
		{
			this.InitializeComponent();

			this.LoadSettings();
		}

		public void LoadSettings()
		{
            if (LicenseUtility.LicenseType == LicenseType.Full)
                this.lblCurrentLicenseKey.Text = LicenseUtility.LicenseKey;
            else
                this.lblCurrentLicenseKey.Text = string.Format(System.Globalization.CultureInfo.CurrentUICulture, Ralbevio.LannoRex.Sketch.Properties.Resources.Licensing_UnlicensedFormat, LicenseUtility.RemainingEvaluationDays);

			// Activation is offered only for a full license that is not yet activated; otherwise
			// the control keeps the collapsed state set in the markup.
			if (LicenseUtility.LicenseType == LicenseType.Full && !ProductActivator.IsActivated)
				this.ctlActivation.Visibility = Visibility.Visible;
		}

		public void SaveSettings()
		{
			// nothing to do here
		}

		/// <summary>
		/// The current key is saved as PreviousLicenseKey before the attempt, even when the new key
		/// turns out to be invalid.
		/// </summary>
		private void btnLicense_Click(object sender, RoutedEventArgs e)
		{
			// save off previous license key
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.PreviousLicenseKey = LicenseUtility.LicenseKey;
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Save();

			this.txtNewLicenseKey.Text = this.txtNewLicenseKey.Text.Trim();

			switch (LicenseUtility.TrySetLicenseKey(this.txtNewLicenseKey.Text))
			{
				case LicenseType.None:
					// if they cleared it, we'll just display a blank message
					if (string.IsNullOrEmpty(this.txtNewLicenseKey.Text))
						this.lblCurrentLicenseKey.Text = "";
					else
						this.lblCurrentLicenseKey.Text = Ralbevio.LannoRex.Sketch.Properties.Resources.Licensing_Unsuccessful;
					break;

				// Any result other than Invalid shows the key LicenseUtility now holds. If the
				// product is still not activated, the activation control is reset and shown.
				default:
					this.lblCurrentLicenseKey.Text = LicenseUtility.LicenseKey;

					if (!ProductActivator.IsActivated)
					{
						this.ctlActivation.Reset();
                        this.ctlActivation.Visibility = Visibility.Visible;
					}
					break;
			}
		}
	}
}
