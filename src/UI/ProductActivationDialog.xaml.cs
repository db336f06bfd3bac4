using System.Windows;
using System.Windows.Controls;


namespace Ralbevio.LannoRex.Sketch.UI;

/// <summary>
/// Interaction logic for ProductActivationDialog.xaml
/// </summary>
public partial class ProductActivationDialog : Window
{
	#region Constructors and Destructors

	/// <summary>
	/// Initializes a new instance of the <see cref="ProductActivationDialog" /> class.
	/// </summary>
	public ProductActivationDialog()
	{
		WindowUtility.HideIcon( this );
		InitializeComponent();
	}

	#endregion Constructors and Destructors
}
