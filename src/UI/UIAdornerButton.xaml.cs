/*
 * Overlay toggle button for a diagram part. UIAdornerConverter computes its ShowAlways value from
 * the nearest enclosing Part's selection and hover state and from the enclosing Diagram. A click
 * reads the binding on ShowContent to find which single property of the part's data that binding
 * mirrors. It then writes the inverted value through IChangeDataValue inside a diagram transaction
 * named after PropertyDisplayName, so the toggle is recorded as one step. The remaining dependency
 * properties carry border and corner styling values with their defaults.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using static Northwoods.GoXam.PartManager;
using Northwoods.GoXam.Model;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// Interaction logic for UIAdornerButton.xaml
    /// </summary>
    partial class UIAdornerButton : Button
    {
        public static DependencyProperty ShowAlwaysProperty = DependencyProperty.Register("ShowAlways", typeof(bool), typeof(UIAdornerButton),
            new FrameworkPropertyMetadata(false));
        public static DependencyProperty ButtonCornerRadiusProperty = DependencyProperty.Register("ButtonCornerRadius", typeof(CornerRadius), typeof(UIAdornerButton),
            new FrameworkPropertyMetadata(new CornerRadius(1d)));
        public static DependencyProperty ButtonBorderBrushProperty = DependencyProperty.Register("ButtonBorderBrush", typeof(Brush), typeof(UIAdornerButton),
            new FrameworkPropertyMetadata(Brushes.Black));
        public static DependencyProperty ButtonBorderThicknessProperty = DependencyProperty.Register("ButtonBorderThickness", typeof(Thickness), typeof(UIAdornerButton),
            new FrameworkPropertyMetadata(new Thickness(1)));
        public static DependencyProperty ShowContentProperty = DependencyProperty.Register("ShowContent", typeof(bool), typeof(UIAdornerButton),
            new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Fills the toggle format when the transaction is named; the default text comes from the
        /// resources.
        /// </summary>
        public static DependencyProperty PropertyDisplayNameProperty = DependencyProperty.Register("PropertyDisplayName", typeof(string), typeof(UIAdornerButton),
            new FrameworkPropertyMetadata(Properties.Resources.Diagram_Overlay_DefaultToggle));
        public static DependencyProperty IsNonVisualProperty = DependencyProperty.Register("IsNonVisual", typeof(bool), typeof(UIAdornerButton),
            new FrameworkPropertyMetadata(false));

        public UIAdornerButton()
            : base()
        {
            // The XAML content is loaded before the binding is attached. The binding is a local
            // value, so assigning ShowAlways afterwards in code or markup replaces it.
            // AncestorLevel 1 picks the nearest Part, and the third binding has no path and hands
            // the Diagram object itself to the converter.
            InitializeComponent();
            this.SetBinding(ShowAlwaysProperty, new MultiBinding()
            {
                Converter = new Converters.UIAdornerConverter(),
                Bindings =
                {
                    new Binding("IsSelected") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Northwoods.GoXam.Part), AncestorLevel = 1 } },
                    new Binding("IsMouseOver") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Northwoods.GoXam.Part), AncestorLevel = 1 } },
                    new Binding() { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Northwoods.GoXam.Diagram), AncestorLevel = 1 }, BindsDirectlyToSource = true },
                },
            });
        }

        public bool ShowAlways
        {
            get { return (bool)this.GetValue(ShowAlwaysProperty); }
            set { this.SetValue(ShowAlwaysProperty, value); }
        }
        public CornerRadius ButtonCornerRadius
        {
            get { return (CornerRadius)this.GetValue(ButtonCornerRadiusProperty); }
            set { this.SetValue(ButtonCornerRadiusProperty, value); }
        }
        public Brush ButtonBorderBrush
        {
            get { return (Brush)this.GetValue(ButtonBorderBrushProperty); }
            set { this.SetValue(ButtonBorderBrushProperty, value); }
        }
        public Thickness ButtonBorderThickness
        {
            get { return (Thickness)this.GetValue(ButtonBorderThicknessProperty); }
            set { this.SetValue(ButtonBorderThicknessProperty, value); }
        }
        public bool ShowContent
        {
            get { return (bool)this.GetValue(ShowContentProperty); }
            set { this.SetValue(ShowContentProperty, value); }
        }
        public string PropertyDisplayName
        {
            get { return (string)this.GetValue(PropertyDisplayNameProperty); }
            set { this.SetValue(PropertyDisplayNameProperty, value); }
        }
        public bool IsNonVisual
        {
            get { return (bool)this.GetValue(IsNonVisualProperty); }
            set { this.SetValue(IsNonVisualProperty, value); }
        }

        protected override void OnClick()
        {
            Binding chkBinding = BindingOperations.GetBinding(this, ShowContentProperty);
            // Toggling happens only when ShowContent is bound with Mode set explicitly to OneWay
            // and a path under "Data."; a binding left at the default mode does not qualify.
            // base.OnClick is never called, so Click handlers and any Command are not raised.
            if (chkBinding != null && chkBinding.Mode == BindingMode.OneWay && chkBinding.Path.Path.StartsWith("Data."))
            {
                PartBinding pb = DataContext as PartBinding;
                if (pb != null && pb.Part != null)
                {
                    Northwoods.GoXam.Part part = pb.Part;
                    // Strips the five-character "Data." prefix, so "Data.IsLocked" gives
                    // "IsLocked", while a nested path such as "Data.Style.Bold" or a bare "Data."
                    // is skipped.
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
                                    // The old value is the current ShowContent and the new value
                                    // is its inverse, so false becomes true. ShowContent itself is
                                    // not assigned here; only the data property changes, and the
                                    // change is committed before the transaction is disposed.
                                    data.ChangeDataValue(new ModelChangedEventArgs(bindingExpression, data, ShowContent, !ShowContent), false);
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
