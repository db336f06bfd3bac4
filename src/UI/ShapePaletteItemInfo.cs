/*
 * Describes one shape palette entry as a DependencyObject, so its name, shape and width and height
 * multipliers can be bound in WPF. The category is not a property of its own: it is stored through
 * Actipro's PopupGallery attached property. Unset values fall back to the registered defaults,
 * which are null, Shape.Rectangle and 1.0.
 */
using System.Windows;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using Ralbevio.LannoRex.Sketch.ObjectModel;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal class ShapePaletteItemInfo : DependencyObject
	{
		#region constructors
		public ShapePaletteItemInfo(string category, string name, Shape shape)
		{
			// Stored on this instance as the PopupGallery attached Category value, which is where
			// the gallery reads grouping from.
			PopupGallery.SetCategory(this, category);
			Name = name;
			Shape = shape;
		}
		#endregion
		#region properties
		public string Name
		{
			get { return (string)GetValue(NameProperty); }
			set { SetValue(NameProperty, value); }
		}
		public static DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(ShapePaletteItemInfo),
			new FrameworkPropertyMetadata((string)null));
		public Shape Shape
		{
			get { return (Shape)GetValue(ShapeProperty); }
			set { SetValue(ShapeProperty, value); }
		}
		public static DependencyProperty ShapeProperty = DependencyProperty.Register("Shape", typeof(Shape), typeof(ShapePaletteItemInfo),
			new FrameworkPropertyMetadata(Shape.Rectangle));
		public double WidthMultiplier
		{
			get { return (double)GetValue(WidthMultiplierProperty); }
			set { SetValue(WidthMultiplierProperty, value); }
		}
		public static DependencyProperty WidthMultiplierProperty = DependencyProperty.Register("WidthMultiplier", typeof(double), typeof(ShapePaletteItemInfo),
			new FrameworkPropertyMetadata(1.0));
		public double HeightMultiplier
		{
			get { return (double)GetValue(HeightMultiplierProperty); }
			set { SetValue(HeightMultiplierProperty, value); }
		}
		public static DependencyProperty HeightMultiplierProperty = DependencyProperty.Register("HeightMultiplier", typeof(double), typeof(ShapePaletteItemInfo),
			new FrameworkPropertyMetadata(1.0));
		#endregion
	}
}
