/*
 * Overlay push button for a diagram part that runs an action instead of toggling a property. It
 * shares the overlay button's styling properties and its ShowAlways binding, which
 * UIAdornerConverter evaluates from the nearest Part's selection and hover state and the enclosing
 * Diagram. On a click, a DataContext that implements IClickableUIElement gets PerformClick, and
 * then the normal button click follows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using static Northwoods.GoXam.PartManager;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// Interaction logic for UIAdornerPushButton.xaml
    /// </summary>
    partial class UIAdornerPushButton : Button
    {
        public static DependencyProperty ShowAlwaysProperty = DependencyProperty.Register("ShowAlways", typeof(bool), typeof(UIAdornerPushButton),
            new FrameworkPropertyMetadata(false));
        public static DependencyProperty ButtonCornerRadiusProperty = DependencyProperty.Register("ButtonCornerRadius", typeof(CornerRadius), typeof(UIAdornerPushButton),
            new FrameworkPropertyMetadata(new CornerRadius(1d)));
        public static DependencyProperty ButtonBorderBrushProperty = DependencyProperty.Register("ButtonBorderBrush", typeof(Brush), typeof(UIAdornerPushButton),
            new FrameworkPropertyMetadata(Brushes.Black));
        public static DependencyProperty ButtonBorderThicknessProperty = DependencyProperty.Register("ButtonBorderThickness", typeof(Thickness), typeof(UIAdornerPushButton),
            new FrameworkPropertyMetadata(new Thickness(1)));
        public static DependencyProperty IsNonVisualProperty = DependencyProperty.Register("IsNonVisual", typeof(bool), typeof(UIAdornerPushButton),
            new FrameworkPropertyMetadata(false));

        public UIAdornerPushButton()
            : base()
        {
            // Content is loaded first. The ShowAlways binding is set locally, so any value
            // assigned to ShowAlways later replaces it. The third binding has no path and passes
            // the Diagram object itself.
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
        public bool IsNonVisual
        {
            get { return (bool)this.GetValue(IsNonVisualProperty); }
            set { this.SetValue(IsNonVisualProperty, value); }
        }

        protected override void OnClick()
        {
            // A DataContext that does not implement IClickableUIElement, including null, skips the
            // action but still gets the base click.
            IClickableUIElement uiElement = this.DataContext as IClickableUIElement;
            if (uiElement != null)
                uiElement.PerformClick();
            // Raises Click and any Command after PerformClick has returned, whether or not the
            // action ran.
            base.OnClick();
        }
    }
}
