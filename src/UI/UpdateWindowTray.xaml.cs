/*
 * Drives a small topmost popup for an update in progress. UpdateWindowTray reads the status of the
 * Updater passed to its constructor and shows one of three panels: download progress, ready to
 * install, or error. Its buttons send pause, resume, cancel, apply and details requests back to
 * that Updater. A Windows Forms timer closes the popup 15 seconds after it opens, stops while the
 * mouse is over it, and is released by Dispose.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using PresentationCore = System.Windows.PresentationSource;

namespace Ralbevio.LannoRex.Sketch.UI
{
    using Properties = Ralbevio.LannoRex.Sketch.Properties;

   public partial class UpdateWindowTray: Window, IDisposable
    {
        private Updater mUpdater;
        /// <summary>
        /// Fires after 15000 ms and closes the window. Window_MouseEnter stops it and
        /// Window_MouseLeave starts it again, so the countdown restarts from the full 15 seconds
        /// each time the pointer leaves.
        /// </summary>
        private System.Windows.Forms.Timer mAutoCloseTimer;
        private bool mIsDisposed;

        internal UpdateWindowTray(Updater updater)
        {
            InitializeComponent();
            // The button starts in the pause state. btnPauseResume_Click tells the two states
            // apart only by comparing this text with the resource strings.
            btnPauseResume.Content = Properties.Resources.Update_Button_Pause;

            mUpdater = updater;
            mAutoCloseTimer = new System.Windows.Forms.Timer();
            mAutoCloseTimer.Interval = 15000;
            mAutoCloseTimer.Tick += new EventHandler(mAutoCloseTimer_Tick);
            mAutoCloseTimer.Start();
        }

        void mAutoCloseTimer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        public string NewVersion
        {
            get { return lblNewVersion.Text; }
            set { lblNewVersion.Text = value; }
        }

        private void btnPostpone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            mUpdater.ApplyUpdate();
        }

        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            mUpdater.ShowDetailedUI();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            mUpdater.CancelAsync(true);
        }

        private void btnPauseResume_Click(object sender, RoutedEventArgs e)
        {
            // Pausing calls CancelAsync with false, while btnCancel_Click passes true. Resuming
            // calls StartDownload. The label flips after each call, so the next click does the
            // opposite.
            if (btnPauseResume.Content.ToString() == Properties.Resources.Update_Button_Pause)
            {
                mUpdater.CancelAsync(false);
                btnPauseResume.Content = Properties.Resources.Update_Button_Resume;
            }
            else
            {
                mUpdater.StartDownload();
                btnPauseResume.Content = Properties.Resources.Update_Button_Pause;
            }
        }

        internal void UpdateUI()
        {
            switch(mUpdater.Status)
            {
                case UpdateStatus.Idle:
                case UpdateStatus.Checking:
                    Close();
                    break;

                case UpdateStatus.UpdateAvailableForDownload:
                case UpdateStatus.Downloading:
                case UpdateStatus.DownloadPaused:
                    // A download that hasn't started and a paused one both offer Resume; only an
                    // active download offers Pause.
                    if (mUpdater.Status == UpdateStatus.UpdateAvailableForDownload || mUpdater.Status == UpdateStatus.DownloadPaused)
                    {
                        btnPauseResume.Content = Properties.Resources.Update_Button_Resume;
                    }
                    else
                    {
                        btnPauseResume.Content = Properties.Resources.Update_Button_Pause;
                    }


                    pnlReady.Visibility = Visibility.Hidden;
                    pnlError.Visibility = Visibility.Hidden;
                    pnlDownloading.Visibility = Visibility.Visible;

                    lblKBytesDownloaded.Text = mUpdater.KBytesDownloaded.ToString(CultureInfo.CurrentCulture);
                    lblTotalKBytes.Text = mUpdater.KBytesTotal.ToString(CultureInfo.CurrentCulture);

                    progressBar.Value = mUpdater.PercentComplete;

                    // The format receives the total hours, total minutes and total seconds of the
                    // same span, not its components. For 90 seconds these are 0.025, 1.5 and 90.
                    TimeSpan remaining = mUpdater.EstimatedTimeRemaining;
                    lblTimeRemaining.Text = string.Format(
                        CultureInfo.CurrentCulture,
                        Properties.Resources.Update_RemainingDownloadTimeFormat,
                        remaining.TotalHours, remaining.TotalMinutes, remaining.TotalSeconds);
                    break;

                case UpdateStatus.ReadyToApply:
                    pnlDownloading.Visibility = Visibility.Hidden;
                    pnlError.Visibility = Visibility.Hidden;
                    pnlReady.Visibility = Visibility.Visible;
                    break;

                case UpdateStatus.Error:
                    // Shows only the message of the Updater's error. Both other panels are hidden
                    // because all three share one grid cell and would draw over each other.
                    lblError.Text = mUpdater.Error.Message;
                    pnlDownloading.Visibility = Visibility.Hidden;
                    pnlReady.Visibility = Visibility.Hidden;
                    pnlError.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(mAutoCloseTimer != null)
            {
                mAutoCloseTimer.Stop();
            }
        }

        private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(mAutoCloseTimer != null)
            {
                mAutoCloseTimer.Start();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(!mIsDisposed)
            {
                if(disposing)
                {
                    if(mAutoCloseTimer != null)
                    {
                        mAutoCloseTimer.Dispose();
                    }

                    // The flag is set only on the disposing path, so a call with false leaves the
                    // timer to a later Dispose().
                    mIsDisposed = true;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PresentationCore source = PresentationSource.FromVisual(this);
            // The source is null until the window has a presentation source, and then the position
            // is left unchanged. Otherwise the working-area size in device pixels is scaled by the
            // TransformFromDevice factor, and the window size is subtracted to anchor it at the
            // bottom-right corner.
            if(source != null)
            {
                // Position window
                Left = (Screen.PrimaryScreen.WorkingArea.Width * source.CompositionTarget.TransformFromDevice.M11) - Width;
                Top = (Screen.PrimaryScreen.WorkingArea.Height * source.CompositionTarget.TransformFromDevice.M11) - ActualHeight;
            }
        }
    }
}
