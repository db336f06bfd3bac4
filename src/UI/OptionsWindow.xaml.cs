/*
 * Hosts the option panes, showing one at a time beside a list of section names, and saves their
 * settings when OK is pressed. Each ListBoxItem's Name is the key: selecting an item asks
 * getOptionsPane for that key, which builds, styles and caches the pane on first use. Switching
 * back to a section therefore reuses the same instance with its edits intact. OK calls
 * SaveSettings on every cached pane, so only panes the user opened are saved, and Cancel closes
 * without saving. The window size is read from settings on construction and written back on every
 * close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Interaction logic for OptionsWindow.xaml
	/// </summary>
	internal partial class OptionsWindow : Window
	{
        /// <summary>
        /// Caches panes by ListBoxItem Name and fills up lazily as sections are visited. It doubles
        /// as the list of panes to save on OK.
        /// </summary>
        private Dictionary<string, IApplicationOptionsPane> viewedPanes = new Dictionary<string, IApplicationOptionsPane>();


        #region Construction
        public OptionsWindow( ApplicationContext context)
            : this( context, null )
        {
        }

        public OptionsWindow( ApplicationContext context, string initialSettingKey )
		{
            WindowUtility.HideIcon( this );

			this.InitializeComponent();

            this.Height = Properties.Settings.Default.Options_WindowHeight;
            this.Width = Properties.Settings.Default.Options_WindowWidth;

            // Default the initial selected section
            int initialIndex = 0;
            // Finds the item whose Name equals initialSettingKey; for example, "Updates" gives
            // index 1. A null or unmatched key keeps index 0, the Preferences item.
            for ( int i = 0; i < this.lstOptionsGroupSelector.Items.Count; i++ )
            {
                if (lstOptionsGroupSelector.Items[ i ]  is ListBoxItem &&
                     initialSettingKey == (lstOptionsGroupSelector.Items[i] as ListBoxItem).Name )
                {
                    initialIndex = i;
                    break;
                }
            }

            // Setting the index raises SelectionChanged, which builds and shows the first pane.
            lstOptionsGroupSelector.SelectedIndex = initialIndex;
        }

        #endregion

        #region Event Handlers
        private void lstOptionsGroupSelector_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
        {
            if ( topicPanel != null )
            {
                topicPanel.Children.Clear();
                // The cast needs every pane to be a Control, which holds for the UserControl panes
                // that getOptionsPane creates.
                topicPanel.Children.Add( (Control)getOptionsPane( ( ( sender as ListBox ).SelectedItem as ListBoxItem ).Name ) );
            }
        }

        private IApplicationOptionsPane getOptionsPane( string optionsPaneKey )
        {
            IApplicationOptionsPane viewedPane = null;
            if ( viewedPanes.Keys.Contains( optionsPaneKey ) )
            {
                viewedPane = viewedPanes[ optionsPaneKey ];
            }

            if ( viewedPane == null )
            {
                switch ( optionsPaneKey )
                {
                    case "Updates":
                        viewedPane = new OptionsUpdatesPane();
                        break;

                    case "Network":
                        viewedPane = new OptionsNetworkPane();
                        break;

                    case "Preferences":
                        viewedPane = new OptionsPreferencesPane();
                        break;

                    case "License":
                        viewedPane = new OptionsLicensePane();
                        break;

                    case "About":
                        viewedPane = new OptionsAboutPane();
                        break;
                }
                ( (UserControl)viewedPane ).Style = (Style)this.Resources[ "OptionsPaneStyle" ];
                viewedPanes.Add( optionsPaneKey, viewedPane );
            }
            return viewedPane;
        }

        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            foreach ( IApplicationOptionsPane pane in viewedPanes.Values )
            {
                pane.SaveSettings();
            }

            Close();
        }

        private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            // Closing runs for OK, Cancel and the title-bar close alike, so the size is stored
            // however the window ends.
            Properties.Settings.Default.Options_WindowWidth = this.Width;
            Properties.Settings.Default.Options_WindowHeight = this.Height;
        }
        #endregion
    }
}
