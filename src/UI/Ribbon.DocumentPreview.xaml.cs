/*
 * Code-behind that only loads the ribbon document preview's markup.
 */
using System.Windows;

namespace Ralbevio.LannoRex.Sketch.UI
{
	public partial class RibbonDocumentPreview
    {
		public RibbonDocumentPreview()
		{
			InitializeComponent();
		}
	}
}
