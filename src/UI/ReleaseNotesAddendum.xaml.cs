using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralbevio.LannoRex.Sketch.UI;

/// <summary>
/// Interaction logic for ReleaseNotesAddendum.xaml
/// </summary>
public partial class ReleaseNotesAddendum : UserControl
{
	public ReleaseNotesAddendum()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Handles the MouseDown event of the lnkActivation control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
	private void lnkActivation_MouseDown(object sender, MouseButtonEventArgs e)
	{
		if (e.LeftButton == MouseButtonState.Pressed)
		{
			try
			{
				ProductActivationDialog lDlg = new ProductActivationDialog();
				lDlg.ShowDialog();
			}
			catch (System.OutOfMemoryException ex)
			{
				throw;
			}
			catch (System.StackOverflowException ex)
			{
				throw;
			}
			catch (System.Threading.ThreadAbortException ex)
			{
				throw;
			}
		}
	}

}
