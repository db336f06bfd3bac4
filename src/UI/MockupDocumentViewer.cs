/*
 * Sends the viewer's print command to PrintingHelper with an application context, found by looking
 * outward. It tries the viewer itself first, then the nearest DiagramWindow ancestor, then the
 * hosting window. The document is printed even when none of these yields a context, with null
 * passed as the context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using ActiproSoftware.Windows.Controls.Ribbon;
using System.Printing;
using System.Xaml;
using System.Windows.Media.TextFormatting;
using System.Windows.Baml2006;
using System.IO.Packaging;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class MockupDocumentViewer : DocumentViewer
	{
		protected override void OnPrintCommand()
		{
			ApplicationContext context = DiagramWindow.GetContext(this);
			if (context == null)
			{
				// In case there's a strange chain of document viewers
				DiagramWindow window = TreeUtility.FindAncestor<DiagramWindow>(this);
				if (window != null)
					context = DiagramWindow.GetContext(window);
			}
			if (context == null)
			{
				Window window = Window.GetWindow(this);
				if (window != null)
					context = DiagramWindow.GetContext(window);
			}
			IDocumentPaginatorSource source = this.Document;
			PrintingHelper.PrintDocument(context, source, null);
		}
	}
}
