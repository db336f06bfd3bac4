/*
 * Chooses the palette display template for an element by mapping its model type to a resource key
 * and looking that key up from the item's container. The mapping is a chain of type tests in which
 * the first test that passes wins. If one listed type derives from another, whichever is checked
 * earlier decides, so the order of the tests matters when adding types.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace Ralbevio.LannoRex.Sketch.UI
{
    internal class PaletteItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Returns null when the container is not a FrameworkElement. Otherwise TryFindResource
        /// searches the container's resource chain upward and then the application resources; a
        /// missing key, or a resource that is not a DataTemplate, also gives null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if (element != null)
            {
                // The key is looked up on every call, so the result depends on the resources in
                // scope for the container at that moment.
                String templateName = findTemplateName(item);
                DataTemplate template = element.TryFindResource(templateName) as DataTemplate;
                return template;
            }
            return null;
        }

        /// <summary>
        /// Each returned key must match the x:Key of a DataTemplate in resources reachable from the
        /// palette, or that element gets no template from this selector.
        /// </summary>
        private String findTemplateName(object item)
        {
            if (item is ObjectModel.MockupElements.DiagramShape)
            {
                return "ShapePaletteTemplate";
            }
            else if (item is ObjectModel.DiagramLine)
            {
                // ObjectModel.DiagramLine, like LoremIpsum further down, is tested from
                // ObjectModel itself rather than ObjectModel.MockupElements.
                return "LinePaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramImage)
            {
                return "ImagePaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramButton)
            {
                return "ButtonPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramGroupBox)
            {
                return "GroupBoxPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramUIWindow)
            {
                return "WindowPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramBrowser)
            {
                return "BrowserPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramTabControl)
            {
                return "TabControlPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramPanel)
            {
                return "PanelPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramTextBox)
            {
                return "TextBoxPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramTextArea)
            {
                return "TextAreaPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramLabel)
            {
                return "LabelPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramHorizontalScrollBar)
            {
                // Orientation variants, such as the horizontal and vertical scroll bars, splitters
                // and separators, are distinct types, each with its own key.
                return "HorizontalScrollBarPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramVerticalScrollBar)
            {
                return "VerticalScrollBarPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramRadioButton)
            {
                return "RadioButtonPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramCheckBox)
            {
                return "CheckBoxPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramListBox)
            {
                return "ListBoxPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramComboBox)
            {
                return "ComboBoxPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramBreadcrumb)
            {
                return "BreadcrumbPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramMenu)
            {
                return "MenuPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramMenuBar)
            {
                return "MenuBarPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramHorizontalSplitter)
            {
                return "HorizontalSplitterPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramVerticalSplitter)
            {
                return "VerticalSplitterPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramHorizontalSeparator)
            {
                return "HorizontalSeparatorPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramVerticalSeparator)
            {
                return "VerticalSeparatorPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramTreeView)
            {
                return "TreeViewPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramProgressBar)
            {
                return "ProgressBarPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramSlider)
            {
                return "SliderPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramTagCloud)
            {
                return "TagCloudPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramDataGrid)
            {
                return "DataGridPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramCalendar)
            {
                return "CalendarPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramFormatBar)
            {
                return "FormatBarPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramAccordion)
            {
                return "AccordionPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramRibbon)
            {
                // The ribbon, ribbon group and both ribbon button sizes each get a separate key,
                // so each can have its own palette appearance.
                return "RibbonPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramRibbonGroup)
            {
                return "RibbonGroupPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramSmallRibbonButton)
            {
                return "SmallRibbonButtonPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.DiagramLargeRibbonButton)
            {
                return "LargeRibbonButtonPaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.AppleIPadFrame)
            {
                return "AppleIPadFramePaletteTemplate";
            }
            else if (item is ObjectModel.MockupElements.StickyNote)
            {
                return "StickyNotePaletteTemplate";
            }
            else if (item is ObjectModel.LoremIpsum)
            {
                return "LoremIpsumPaletteTemplate";
            }
            // Null and any type not listed above fall through to string.Empty.
            return string.Empty;
        }
    }
}
