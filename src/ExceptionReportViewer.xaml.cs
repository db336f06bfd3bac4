/*
 * Read-only window that shows the given report text in a wrapping, scrollable block; Close, Enter
 * or Escape closes it.
 */
using System.Windows;
using System.Windows.Controls;
namespace Ralbevio.LannoRex.Sketch {
	/// <summary>
	/// Interaction logic for ExceptionReportViewer.xaml
	/// </summary>
	public partial class ExceptionReportViewer : Window {
		internal ExceptionReportViewer( string message ) {
			InitializeComponent();
			lblReprot.Text = message;
		}

		private void btnClose_Click( object sender, RoutedEventArgs e ) {
			Close();
		}
	}
}
