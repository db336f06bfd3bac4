/*
 * Lets the user pick a page size from the default printer's list or type a width and height. The
 * list starts with a zero-size Custom entry, followed by the printer's sizes converted to twips.
 * The page setup passed in is cloned and made the DataContext, and the two MeasureUpDown controls
 * bind to its PageWidth and PageHeight. Choosing an entry writes its size into that object, and
 * weak PropertyChanged listeners on both properties call updateComboBox so the selection follows
 * any typed or chosen size. PageSetup returns the edited object.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Interaction logic for PaperSizeDialog.xaml
	/// </summary>
	public partial class PaperSizeDialog : Window, IWeakEventListener
	{
        #region Construction

        public PaperSizeDialog( ObjectModel.PageSetupInfo pageSetup )
		{
            WindowUtility.HideIcon( this );

			this.InitializeComponent();

            this.initSizes();

            // The argument is replaced by the object Clone returns, so the DataContext, the
            // listeners and PageSetup all use that object and not the caller's.
            pageSetup = pageSetup.Clone();
            this.DataContext = pageSetup;
			this.updateComboBox();
			
            System.ComponentModel.PropertyChangedEventManager.AddListener( pageSetup, this, "PageWidth" );
			System.ComponentModel.PropertyChangedEventManager.AddListener( pageSetup, this, "PageHeight" );
		}
		#endregion
		
		
		public Sketch.ObjectModel.PageSetupInfo PageSetup { get { return (ObjectModel.PageSetupInfo)this.DataContext; } }

        protected override void OnClosed( EventArgs e )
        {
 	        base.OnClosed( e );

            udWidth.Dispose();
            udHeight.Dispose();
        }


        #region Event Handlers

        /// <summary>
        /// The Custom entry has width and height 0, so choosing it leaves the current size alone.
        /// Setting PageWidth or PageHeight raises the weak event, and updateComboBox then reselects
        /// the first entry of that size.
        /// </summary>
        private void cboPageSizes_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			
			PaperSizeItem selectedSize = this.cboPageSizes.SelectedItem as PaperSizeItem;
			if( selectedSize != null && selectedSize.Width != 0 && selectedSize.Height != 0 )
			{
				Sketch.ObjectModel.PageSetupInfo ps = (ObjectModel.PageSetupInfo)this.DataContext;
				if ( selectedSize.Width != 0 )
				{
					ps.PageWidth = selectedSize.Width;
				}
				
				if ( selectedSize.Height != 0 )
				{
					ps.PageHeight = selectedSize.Height;
				}
			}
		}

		#endregion
		
		
		#region Private Methods
		
		private void updateComboBox()
		{
			// The loop starts at 1 to skip the Custom entry, and the first match wins. If the size
			// matches no printer entry, the selection falls back to Custom.
			for ( int i = 1; i < this.cboPageSizes.Items.Count; i++ )
			{
				PaperSizeItem ps = (PaperSizeItem)this.cboPageSizes.Items[ i ];
				if ( ps.Width == this.PageSetup.PageWidth
				     && ps.Height == this.PageSetup.PageHeight )
				{
					this.cboPageSizes.SelectedIndex = i;
					return;
				}
			}
			
			this.cboPageSizes.SelectedIndex = 0;
		}

		private void initSizes()
		{
			this.cboPageSizes.Items.Add( new PaperSizeItem( Properties.Resources.PaperSize_Custom, 0, 0 ) );

			try
			{
				using ( System.Printing.PrintQueue printQueue = System.Printing.LocalPrintServer.GetDefaultPrintQueue() )
				foreach ( System.Printing.PageMediaSize pageMediaSize in printQueue.GetPrintCapabilities().PageMediaSizeCapability )
				{
					// Media sizes come in 1/96-inch units. They are rounded to hundredths of an
					// inch and multiplied by 14.4 to get twips. For example, a width of 816 gives
					// 8.5 inches, then 850, then 12240 twips. A missing dimension becomes 0.
					this.cboPageSizes.Items.Add( new PaperSizeItem(
					                                   PrintingHelper.GetPageMediaSizeDisplayName( pageMediaSize.PageMediaSizeName ),
					                                   pageMediaSize.Width.HasValue ? (int)( (int)Math.Round( ( pageMediaSize.Width.Value / 96.0d ) * 100 ) * 14.4 ) : 0,
					                                   pageMediaSize.Height.HasValue ? (int)( (int)Math.Round( ( pageMediaSize.Height.Value / 96.0d ) * 100 ) * 14.4 ) : 0 ) );
				}
			}
			catch ( System.Printing.PrintQueueException ) { }
			catch ( System.Printing.PrintServerException ) { }
			catch ( System.Printing.PrintSystemException ) { }
		}
		#endregion

        private void btnOK_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Property changes reported by PropertyChangedEventManager are handled by reselecting the
        /// list entry. Events from any other manager return false, meaning they are not handled
        /// here.
        /// </summary>
        public bool ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
        {
            if ( managerType == typeof( System.ComponentModel.PropertyChangedEventManager ) )
            {
                this.updateComboBox();
                return true;
            }
            return false;
        }
	}
	
	class PaperSizeValueCommandParameter : ActiproSoftware.Windows.Controls.Ribbon.Input.ValueCommandParameter<PaperSizeItem>
	{
	}
}
