/*
 * Shows a window titled with the new version and shows its release notes, which
 * WriteContentToHtmlFile writes to a file that a frame loads by path; closing the window deletes
 * that file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Ralbevio.LannoRex.Update.Controller;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// Displays detailed update information.
    /// </summary>
    public partial class UpdateWindowDetails : Window
    {
        #region construction

        /// <summary>
        /// Creates the window for the given update.
        /// </summary>
        public UpdateWindowDetails(UpdateInformation info)
        {
            // A null update is rejected before any UI is built.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            WindowUtility.HideIcon(this);

            InitializeComponent();
            lblVersion.Content =
                string.Format(CultureInfo.CurrentUICulture, Properties.Resources.Update_UpdateSummaryTitleFormat,
                              info.Version);
            // Missing or empty notes fall back to a stock resource text, so the frame always has a
            // file to load.
            if (string.IsNullOrEmpty(info.HistoricalSummary))
            {
                frmSummaryText.Source =
                    new Uri(WriteContentToHtmlFile.Write(Properties.Resources.Update_NoUpdateSummary));
            }
            else
            {
                frmSummaryText.Source = new Uri(WriteContentToHtmlFile.Write(info.HistoricalSummary));
            }
        }

        #endregion

        #region UI functions

        private void Window_Closed(object sender, EventArgs e)
        {
            // Deletes the notes file by the same path it was loaded from; an I/O failure leaves
            // the file in place and raises no error.
            if (frmSummaryText.Source != null && System.IO.File.Exists(frmSummaryText.Source.OriginalString))
            {
                try
                {
                    System.IO.File.Delete(frmSummaryText.Source.OriginalString);
                }
                catch (System.IO.IOException)
                {
                    // ignore
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

    }
}
