/*
 * Edits one DiagramInfo in place. The constructor copies its values into the controls, the colour
 * button replaces the swatch brush through a colour picker, and OK writes every control back
 * before setting DialogResult. The two snap check boxes behave as an exclusive pair, because each
 * Checked handler clears the other. The info object changes only on OK.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Interaction logic for DiagramPropertiesDialog.xaml
	/// </summary>
	internal partial class DiagramPropertiesDialog : Window
	{
		#region Private Fields

		private DiagramInfo mInfo;

		#endregion
		#region Public Constructors

		public DiagramPropertiesDialog(DiagramInfo info)
		{
			if(info == null)
			{
				throw new ArgumentNullException("info");
			}

			WindowUtility.HideIcon(this);

			this.InitializeComponent();

			mInfo = info;

			// Configure the dialog
			// * Grid properties
			chkShowGrid.IsChecked = mInfo.ShowGrid;
			// Formatted with the current culture, the same culture that btnOK_Click parses with.
			txtGridSize.Text = mInfo.GridSize.ToString(CultureInfo.CurrentCulture);

			// * Snapping
			if(mInfo.SnapMode == DiagramSnapMode.SnapToGrid)
			{
				rdoSnapToGrid.IsChecked = true;
			}
			else if(mInfo.SnapMode == DiagramSnapMode.Snaplines)
			{
				// Any other snap mode leaves both boxes unchecked, which OK then saves as
				// NoSnapping.
				rdoSnaplines.IsChecked = true;
			}

			// * Background color
			bdBackgroundColor.Background = new SolidColorBrush(mInfo.BackgroundColor);

			// * Auto-styling
			chkEnableAutoStyling.IsChecked = mInfo.EnableAutoStyling;
		}

		#endregion

		private void bdBackgroundColor_Click(object sender, RoutedEventArgs e)
		{
			ColorPickerDialog dialog = new ColorPickerDialog();
			// The swatch background is always a SolidColorBrush set by this class, so the cast
			// holds.
			dialog.Color = dialog.InitialColor = ((SolidColorBrush)bdBackgroundColor.Background).Color;
			dialog.Owner = this;
			if(dialog.ShowDialog() == true)
			{
				bdBackgroundColor.Background = new SolidColorBrush(dialog.Color);
			}
		}
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// Save the diagram info
			mInfo.ShowGrid = chkShowGrid.IsChecked ?? false;

			int gridSize;
			// Unparsable text leaves GridSize unchanged, and parsed values are clamped, e.g. 150
			// becomes 100 and 0 becomes 2.
			if(int.TryParse(txtGridSize.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out gridSize))
			{
				// Clamp the value to a resonable range
				mInfo.GridSize = Math.Min(100, Math.Max(2, gridSize));
			}

			if(rdoSnapToGrid.IsChecked ?? false)
			{
				mInfo.SnapMode = DiagramSnapMode.SnapToGrid;
			}
			else if(rdoSnaplines.IsChecked ?? false)
			{
				mInfo.SnapMode = DiagramSnapMode.Snaplines;
			}
			else
			{
				mInfo.SnapMode = DiagramSnapMode.NoSnapping;
			}

			mInfo.BackgroundColor = ((SolidColorBrush)bdBackgroundColor.Background).Color;

			mInfo.EnableAutoStyling = chkEnableAutoStyling.IsChecked ?? false;

			// Indicate a successful result
			this.DialogResult = true;
		}

		/// <summary>
		/// Unchecking the other box raises Unchecked, not Checked, so the two handlers don't call
		/// each other in a loop.
		/// </summary>
		private void rdoSnaplines_Checked(object sender, RoutedEventArgs e)
		{
			rdoSnapToGrid.IsChecked = false;
		}

		private void rdoSnapToGrid_Checked(object sender, RoutedEventArgs e)
		{
			rdoSnaplines.IsChecked = false;
		}
	}
}
