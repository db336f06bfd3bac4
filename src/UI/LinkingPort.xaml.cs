/*
 * A connection port drawn as a path on a diagram shape. Its anchor position, shape kind, content
 * alignment and shape size are dependency properties. Resource converters turn them into GoXam
 * spot panel placement, a port id, and from and to link spots. IsLinking switches the outline to a
 * highlight brush and a thicker stroke, then restores it. The layout transform follows the panel
 * scale of the nearest enclosing diagram control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI
{
	partial class LinkingPort : UserControl
	{
		/// <summary>
		/// The path's stroke as the XAML left it, captured in the constructor and restored when
		/// linking ends.
		/// </summary>
		private Brush mDefaultStroke;
		/// <summary>
		/// Highlight brush looked up once from resources in the constructor.
		/// </summary>
		private Brush mLinkingStroke;

		/// <summary>
		/// Marked as affecting render so that a changed anchor redraws; the port bindings in the
		/// constructor read it too.
		/// </summary>
		public static DependencyProperty AnchorPositionProperty = DependencyProperty.Register("AnchorPosition", typeof(AnchorPosition), typeof(LinkingPort), new FrameworkPropertyMetadata(AnchorPosition.Top, FrameworkPropertyMetadataOptions.AffectsRender));
		public static DependencyProperty ShapeProperty = DependencyProperty.Register("Shape", typeof(ObjectModel.Shape), typeof(LinkingPort), new FrameworkPropertyMetadata(ObjectModel.Shape.Rectangle));
		public static DependencyProperty ShapeContentAlignmentProperty = DependencyProperty.Register("ShapeContentAlignment", typeof(System.Drawing.ContentAlignment), typeof(LinkingPort), new FrameworkPropertyMetadata(System.Drawing.ContentAlignment.MiddleCenter));
		public static DependencyProperty ShapeWidthProperty = DependencyProperty.Register("ShapeWidth", typeof(double), typeof(LinkingPort), new FrameworkPropertyMetadata(0.0));
		public static DependencyProperty ShapeHeightProperty = DependencyProperty.Register("ShapeHeight", typeof(double), typeof(LinkingPort), new FrameworkPropertyMetadata(0.0));
		/// <summary>
		/// A change restyles the path: thickness 3 while linking, 1 otherwise.
		/// </summary>
		public static DependencyProperty IsLinkingProperty = DependencyProperty.Register("IsLinking", typeof(bool), typeof(LinkingPort), new FrameworkPropertyMetadata(false, OnIsLinkingChanged));

		private static void OnIsLinkingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			LinkingPort port = (LinkingPort)d;

			if (port.IsLinking)
			{
				port.path.Stroke = port.mLinkingStroke;
				port.path.StrokeThickness = 3;
			}
			else
			{
				port.path.Stroke = port.mDefaultStroke;
				port.path.StrokeThickness = 1;
			}
		}

		public bool IsLinking
		{
			get { return (bool)GetValue(IsLinkingProperty); }
			set { SetValue(IsLinkingProperty, value); }
		}

		public LinkingPort()
		{
			// This must run first so that path exists before its stroke is captured. FindResource
			// throws if a named resource cannot be found from this element.
			InitializeComponent();

			mDefaultStroke = path.Stroke;
			mLinkingStroke = (Brush)FindResource("LinkingBrush");

			// Binds to the nearest DiagramControl ancestor and converts its Panel.Scale into this
			// port's layout transform.
			SetBinding(FrameworkElement.LayoutTransformProperty, new Binding("Panel.Scale") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DiagramControl), 1), Converter = (IValueConverter)FindResource("ScaleToTransformConverter") });
			// The port's spot on the shape depends on all five values, so a change to any of them
			// recomputes it.
			SetBinding(Northwoods.GoXam.SpotPanel.SpotProperty, new MultiBinding()
			{
				Converter = (IMultiValueConverter)FindResource("AnchorShapeAlignmentToPortSpotConverter"),
				Bindings = {
					new Binding("AnchorPosition") { Source = this },
					new Binding("Shape") { Source = this },
					new Binding("ShapeContentAlignment") { Source = this },
					new Binding("ShapeWidth") { Source = this },
					new Binding("ShapeHeight") { Source = this },
				}
			});
			// Alignment, port id and both link spots depend on the anchor alone. Alignment and
			// both link spots use the same converter and input, so they always agree.
			SetBinding(Northwoods.GoXam.SpotPanel.AlignmentProperty, new Binding("AnchorPosition") { Source = this, Converter = (IValueConverter)FindResource("AnchorPositionToPortSpotConverter") });
			SetBinding(Northwoods.GoXam.Node.PortIdProperty, new Binding("AnchorPosition") { Source = this, Converter = (IValueConverter)FindResource("AnchorPositionToPortIdConverter") });
			SetBinding(Northwoods.GoXam.Node.FromSpotProperty, new Binding("AnchorPosition") { Source = this, Converter = (IValueConverter)FindResource("AnchorPositionToPortSpotConverter") });
			SetBinding(Northwoods.GoXam.Node.ToSpotProperty, new Binding("AnchorPosition") { Source = this, Converter = (IValueConverter)FindResource("AnchorPositionToPortSpotConverter") });
		}

		public AnchorPosition AnchorPosition
		{
			get { return (AnchorPosition)GetValue(AnchorPositionProperty); }
			set { SetValue(AnchorPositionProperty, value); }
		}

		public ObjectModel.Shape Shape
		{
			get { return (ObjectModel.Shape)GetValue(ShapeProperty); }
			set { SetValue(ShapeProperty, value); }
		}

		public System.Drawing.ContentAlignment ShapeContentAlignment
		{
			get { return (System.Drawing.ContentAlignment)GetValue(ShapeContentAlignmentProperty); }
			set { SetValue(ShapeContentAlignmentProperty, value); }
		}

		public double ShapeWidth
		{
			get { return (double)GetValue(ShapeWidthProperty); }
			set { SetValue(ShapeWidthProperty, value); }
		}

		public double ShapeHeight
		{
			get { return (double)GetValue(ShapeHeightProperty); }
			set { SetValue(ShapeHeightProperty, value); }
		}
	}
}
