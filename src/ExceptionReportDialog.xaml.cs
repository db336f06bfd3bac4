/*
 * Collects the user's comments alongside a bug report. Send or Cancel sets DialogResult; only
 * after Send are the comments merged into the report's ExtraInformation at close, while the view
 * link shows the combined text without changing the report.
 */
using System.Windows;
using System.Windows.Controls;

using FogBugz;

namespace Ralbevio.LannoRex.Sketch {
	/// <summary>
	/// Interaction logic for ExceptionReportDialog.xaml
	/// </summary>
	public partial class ExceptionReportDialog : Window {
		private BugReport mReport;

		internal ExceptionReportDialog( BugReport report ) {
			InitializeComponent();
			mReport = report;
		}

		void lnkShowReport_Click( object sender, RoutedEventArgs e ) {
			ExceptionReportViewer viewer = new ExceptionReportViewer( reportPlusUserComments ) {
				ShowInTaskbar = false,
				Owner = this,
				WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner };
			viewer.ShowDialog();
		}

		private void btnCancel_Click( object sender, RoutedEventArgs e ) {
			DialogResult = false;
			Close();
		}

		private void btnSend_Click( object sender, RoutedEventArgs e ) {
			DialogResult = true;
			Close();
		}

		/// <summary>
		/// E.g. ExtraInformation "X" and comments "Y" give "X\n\nUser Data\n\nY"; empty when there
		/// is no report.
		/// </summary>
		private string reportPlusUserComments {
			get {
				if ( mReport != null ) {
					return mReport.ExtraInformation + "\n\n" + "User Data" + "\n\n" + textBox1.Text;
				}
				return "";
			}
		}

		/// <summary>
		/// Written once at close, so opening the viewer repeatedly never appends the comments more
		/// than once.
		/// </summary>
		private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e ) {
			if ( DialogResult == true ) {
				mReport.ExtraInformation = reportPlusUserComments;
			}
		}
	}
}
