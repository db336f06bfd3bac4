/*
 * A heading label followed by a horizontal rule that fills the rest of the line.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Shows its content as a label, then a horizontal line.
	/// </summary>
	public class LabelSeparator : ContentControl
	{
		static LabelSeparator()
		{
			FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
			FrameworkElementFactory label = new FrameworkElementFactory(typeof(ContentPresenter));
			label.SetValue(DockPanel.DockProperty, Dock.Left);
			label.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			label.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 4, 0));
			FrameworkElementFactory rule = new FrameworkElementFactory(typeof(Separator));
			rule.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			panel.AppendChild(label);
			panel.AppendChild(rule);
			ControlTemplate template = new ControlTemplate(typeof(LabelSeparator));
			template.VisualTree = panel;
			template.Seal();
			TemplateProperty.OverrideMetadata(typeof(LabelSeparator), new FrameworkPropertyMetadata(template));
		}
	}
}
