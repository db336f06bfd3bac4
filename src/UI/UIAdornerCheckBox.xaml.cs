/*
 * Overlay checkbox for a diagram part that toggles the data property its IsChecked binding mirrors
 * and records the change as one named diagram transaction. It applies the same conditions as the
 * overlay button: an explicit OneWay binding whose path is "Data." followed by a single property
 * name, a PartBinding context with a Part, data implementing IChangeDataValue and a
 * DiagramControl.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using static Northwoods.GoXam.PartManager;
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
    class UIAdornerCheckBox : CheckBox 
    {
        public static DependencyProperty PropertyDisplayNameProperty = DependencyProperty.Register("PropertyDisplayName", typeof(string), typeof(UIAdornerCheckBox),
            new FrameworkPropertyMetadata(Properties.Resources.Diagram_Overlay_DefaultToggle));

        public string PropertyDisplayName
        {
            get { return (string)this.GetValue(PropertyDisplayNameProperty); }
            set { this.SetValue(PropertyDisplayNameProperty, value); }
        }

        protected override void OnClick()
        {
            Binding chkBinding = BindingOperations.GetBinding(this, ToggleButton.IsCheckedProperty);
            if (chkBinding != null && chkBinding.Mode == BindingMode.OneWay && chkBinding.Path.Path.StartsWith("Data."))
            {
                PartBinding pb = this.DataContext as PartBinding;
                if (pb != null && pb.Part != null)
                {
                    Northwoods.GoXam.Part part = pb.Part;
                    string bindingExpression = chkBinding.Path.Path.Substring(5);
                    if (!string.IsNullOrEmpty(bindingExpression) && !bindingExpression.Contains('.'))
                    {
                        IChangeDataValue data = part.Data as IChangeDataValue;
                        if (data != null)
                        {
                            DiagramControl diagram = part.Diagram as DiagramControl;
                            if (diagram != null)
                            {
                                using (ModelTransaction trans = diagram.CreateTransaction(string.Format(CultureInfo.CurrentCulture, Properties.Resources.Diagram_Overlay_ToggleFormat, PropertyDisplayName)))
                                {
                                    // A null IsChecked counts as false, so an indeterminate box
                                    // writes an old value of false and a new value of true.
                                    data.ChangeDataValue(new ModelChangedEventArgs(bindingExpression, data, this.IsChecked ?? false, !(this.IsChecked ?? false)), false);
                                    trans.Commit();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
