/*
 * Shows the state of the Updater returned by Updater.GetUpdater and lets the user start a download
 * or apply an update that is ready. The constructor reads the startup-check setting, fetches the
 * updater, starts a background check when nothing is under way, and draws the UI once. While the
 * pane is loaded, updateUI runs again on every StatusChanged event. updateUI chooses which buttons
 * and panels to show from the status, and showDetailsPane fills in the available update and shows
 * its summary through a temporary HTML file. Unloading detaches the handler and deletes that file.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Interaction logic for OptionsUpdatesPane.xaml
	/// </summary>
	public partial class OptionsUpdatesPane : UserControl, IApplicationOptionsPane
	{
        private Updater mUpdater;

        #region Construction

        public OptionsUpdatesPane()
		{
			this.InitializeComponent();

            LoadSettings();

            mUpdater = Updater.GetUpdater();
            // Only states with no check, download or apply in progress trigger a fresh check.
            // Checking, Downloading, DownloadPaused and ReadyToApply are left alone, so opening
            // the pane does not disturb them.
            if (mUpdater.Status == UpdateStatus.Idle ||
                mUpdater.Status == UpdateStatus.UpdateAvailableForDownload ||
                mUpdater.Status == UpdateStatus.Error ||
                mUpdater.Status == UpdateStatus.NoUpdate)
            {	// Force a check on opening this
                mUpdater.InitiateBackgroundCheck(false);
            }

            updateUI();
        }

        /// <summary>
        /// The handler is attached only between Loaded and Unloaded. Status changes that happen
        /// while the pane is not loaded are picked up by the updateUI call in UserControl_Loaded.
        /// </summary>
        private void mUpdater_StatusChanged( object sender, EventArgs e )
        {
            updateUI();
        }

        /// <summary>
        /// Everything is collapsed first and then only what the current status needs is revealed,
        /// so a status change never leaves an earlier button visible. For example,
        /// UpdateAvailableForDownload shows Download plus the details, and ReadyToApply shows Apply
        /// Update plus the details.
        /// </summary>
        private void updateUI()
        {
            lblStatus.Text = mUpdater.StatusText;

            // Reset UI visibility
            detailsPane.Visibility = System.Windows.Visibility.Collapsed;
            btnDownload.Visibility = System.Windows.Visibility.Collapsed;
            btnApplyUpdate.Visibility = System.Windows.Visibility.Collapsed;
            lblError.Visibility = System.Windows.Visibility.Collapsed;

            lblCurrentVersion.Text = mUpdater.Version.ToString();

            switch ( mUpdater.Status )
            {
                default:
                    break;

                case UpdateStatus.Idle:
                case UpdateStatus.Checking:
                case UpdateStatus.NoUpdate:
                    detailsPane.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                case UpdateStatus.Downloading:
                    // While downloading, the pane shows the details but neither button, and
                    // progress goes through the updater's tray UI.
                    mUpdater.ShowTrayUI();
                    showDetailsPane();
                    break;

                case UpdateStatus.UpdateAvailableForDownload:
                case UpdateStatus.DownloadPaused:
                    btnDownload.Visibility = System.Windows.Visibility.Visible;
                    showDetailsPane();
                    break;

                case UpdateStatus.ReadyToApply:
                    btnApplyUpdate.Visibility = System.Windows.Visibility.Visible;
                    showDetailsPane();
                    break;

                case UpdateStatus.Error:
                    lblError.Visibility = System.Windows.Visibility.Visible;
                    lblError.Text = mUpdater.Error.Message;
                    break;
            }
        }

        /// <summary>
        /// The summary HTML, or the no-summary resource text when the summary is empty, is written
        /// out by WriteContentToHtmlFile.Write. The frame then navigates to the returned path as a
        /// Uri, and UserControl_Unloaded deletes the file at that path.
        /// </summary>
        private void showDetailsPane()
        {
            lblCurrentVersion.Text = mUpdater.Version.ToString();

            if ( mUpdater.CurrentUpdate != null )
            {
                detailsPane.Visibility = System.Windows.Visibility.Visible;
                lblAvailableVersion.Text = mUpdater.CurrentUpdate.Version.ToString();
                lblPublishDate.Text = mUpdater.CurrentUpdate.PostedDate.ToShortDateString();
            }

            if ( mUpdater.CurrentUpdate == null || String.IsNullOrEmpty( mUpdater.CurrentUpdate.HistoricalSummaryHtml ) )
            {
                frmSummaryText.Source = new Uri( WriteContentToHtmlFile.Write( Properties.Resources.Update_NoUpdateSummary ) );
            }
            else
            {
                frmSummaryText.Source = new Uri( WriteContentToHtmlFile.Write( mUpdater.CurrentUpdate.HistoricalSummaryHtml ) );
            }
            frmSummaryText.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion

        #region IApplicationOptionsPane Members

        public void LoadSettings()
        {
            chkCheckOnStartup.IsChecked = Properties.Settings.Default.Updater_CheckOnStartup;
        }

        public void SaveSettings()
        {
            // IsChecked.Value needs a non-null IsChecked, which holds while the box stays
            // two-state and LoadSettings sets it from a bool.
            Properties.Settings.Default.Updater_CheckOnStartup = chkCheckOnStartup.IsChecked.Value;
        }
        #endregion

        #region Event Handlers
        private void btnDownload_Click( object sender, RoutedEventArgs e )
        {
            if ( mUpdater != null )
            {
                mUpdater.StartDownload();
            }
        }
        #endregion

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            updateUI();
            if ( mUpdater != null )
            {
                mUpdater.StatusChanged += mUpdater_StatusChanged;
            }
        }

        private void UserControl_Unloaded( object sender, RoutedEventArgs e )
        {
            if ( mUpdater != null )
            {
                mUpdater.StatusChanged -= mUpdater_StatusChanged;
            }

            // Only the file behind the frame's current Source is removed. Its existence is checked
            // first so that an already missing file causes no exception.
            if ( frmSummaryText.Source != null &&
                System.IO.File.Exists( frmSummaryText.Source.LocalPath ) )
            {
                System.IO.File.Delete( frmSummaryText.Source.LocalPath );
            }
        }

        private void btnApplyUpdate_Click( object sender, RoutedEventArgs e )
        {
            if ( mUpdater != null )
            {
                mUpdater.ApplyUpdate();
            }
        }
    }
}
