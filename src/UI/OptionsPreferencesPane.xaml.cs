/*
 * Loads behavior preferences into the checkboxes and the interval spinner, and writes them back to
 * Settings.Default in SaveSettings. Clearing recent files is deferred: the button only sets
 * mClearRecent, and the list is set to null at save time, so nothing is cleared unless
 * SaveSettings runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	public partial class OptionsPreferencesPane : UserControl, IApplicationOptionsPane
	{
		public OptionsPreferencesPane()
		{
			this.InitializeComponent();

			this.LoadSettings();
		}

		private void btnClearRecentFiles_Click(object sender, RoutedEventArgs e)
		{
			mClearRecent = true;
		}

		public void LoadSettings()
		{
			this.chkOpenLastSavedProjectOnStartup.IsChecked
				= Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Behavior_OpenLastMockupOnStartup;
			this.chkEnableAutoSave.IsChecked
				= Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Behavior_EnableAutoSave;
			// The stored interval is clamped to 1..60 minutes; for example, 0 shows as 1 and 90
			// shows as 60.
			this.udAutoSaveInterval.CurrentValue
                = Math.Min(Math.Max(1, Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Behavior_AutoSaveInterval), 60);
		}

		public void SaveSettings()
		{
			if (mClearRecent)
			{
				Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_RecentDocuments = null;
			}

			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Behavior_OpenLastMockupOnStartup
				= (bool)this.chkOpenLastSavedProjectOnStartup.IsChecked;
			// Clamped again on save, since the spinner's range is not set in this pane.
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Behavior_AutoSaveInterval
				= (int)Math.Min(Math.Max(1, this.udAutoSaveInterval.CurrentValue), 60);
			Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Behavior_EnableAutoSave
				= (bool)this.chkEnableAutoSave.IsChecked;
		}

		private bool mClearRecent;
	}
}
