/*
 * Draws one alignment guide for one snap source as a GoXam adornment, positioning, sizing, fading
 * and hiding it entirely through WPF bindings rather than through code run during a drag. The
 * constructor picks a template from a per-type cache, then binds the visual element's Location,
 * length and Opacity to the entity's coordinate and distance properties and to the diagram panel's
 * position, size and scale, using the nested multi-value converters. Visibility follows two
 * dependency properties: IsSuppressed is bound to the diagram and IsActive to the entity for inner
 * margins. Their change callbacks recompute it together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Northwoods.GoXam;
using Ralbevio.LannoRex.Sketch.UI.Converters;
using System.Xml;
using System.Globalization;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Each instance shows one SnaplineType for one SnapSourceEntity, which it holds as Content;
	/// the type is fixed at construction because all bindings are chosen from it.
	/// </summary>
	class Snapline : Adornment
	{
		/// <summary>
		/// The converters hold no state, so one instance of each is shared by every snapline's
		/// bindings.
		/// </summary>
		private static HorizontalLineLocationConverter mHorizontalLineLocationConverter = new HorizontalLineLocationConverter();
		private static VerticalLineLocationConverter mVerticalLineLocationConverter = new VerticalLineLocationConverter();
		private static MeasuredLineLocationConverter mMeasuredLineLocationConverter = new MeasuredLineLocationConverter();
		private static LineSizeConverter mSizeConverter = new LineSizeConverter();
		private static MeasuredLineSizeConverter mMeasuredSizeConverter = new MeasuredLineSizeConverter();
		private static SnaplineOpacityConverter mOpacityConverter = new SnaplineOpacityConverter();
		private static Converters.BooleanToVisibilityConverter mVisibilityConverter = new Converters.BooleanToVisibilityConverter();
		/// <summary>
		/// Shared by all diagrams: the first diagram that asks for a type decides which template
		/// every later snapline of that type uses.
		/// </summary>
		private static Dictionary<SnaplineType, DataTemplate> mTemplateTable = new Dictionary<SnaplineType, DataTemplate>();

		/// <summary>
		/// Divides the first value by the second; the constructor uses it on panel actual size and
		/// scale to get the view's extent in model units, e.g. ActualHeight 600 at Scale 2 gives a
		/// 300-unit-tall line that still fills the screen.
		/// </summary>
		private class LineSizeConverter : IMultiValueConverter
		{
			public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				if (values != null && values.Length == 2 &&
					values[0] is double && values[1] is double)
				{
					double dividend = (double)values[0];
					double divisor = (double)values[1];
					return dividend/divisor;
				}
				else
					return Binding.DoNothing;
			}

			public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Turns two model coordinates a ≤ b into the length of a line covering both, clamped at
		/// zero so reversed inputs never give a negative Width or Height.
		/// </summary>
		private class MeasuredLineSizeConverter : IMultiValueConverter
		{
			public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				if (values != null && values.Length == 2 &&
					values[0] is double && values[1] is double)
				{
					// Example: Top 10 and Bottom 50 give 50 - 10 + 1 = 41; Top 50 and Bottom 10
					// give max(-39, 0) = 0.
					double a = (double)values[0];
					double b = (double)values[1];
					return Math.Max(b - a + 1, 0);// --- 1 to make it a measure (including end points) rather than difference
				}
				else
					return Binding.DoNothing;
			}

			public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotImplementedException();
			}
		}


		/// <summary>
		/// Builds the top-left point of a full-width horizontal line: y comes from the entity and x
		/// from the panel's scroll position, so the line starts at the visible left edge.
		/// </summary>
		private class HorizontalLineLocationConverter : IMultiValueConverter
		{
			public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// Binding.DoNothing leaves the current Location unchanged while either source
				// value is missing or of another type.
				if (values != null && values.Length == 2 &&
					values[0] is double && values[1] is Point)
				{
					double y = (double)values[0];
					return new Point(((Point)values[1]).X, y);
				}
				else
					return Binding.DoNothing;
			}

			public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Mirror of the horizontal case: x from the entity, y from the panel position, so a
		/// vertical line starts at the visible top edge.
		/// </summary>
		private class VerticalLineLocationConverter : IMultiValueConverter
		{
			public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				if (values != null && values.Length == 2 &&
					values[0] is double && values[1] is Point)
				{
					double x = (double)values[0];
					Point p = (Point)values[1];
					return new Point(x, p.Y);
				}
				else
					return Binding.DoNothing;
			}

			public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotImplementedException();
			}
		}


		/// <summary>
		/// Pairs two entity coordinates into a point. The measured, inner, outer, extra and source
		/// lines use it, so those lines are anchored to the shape rather than to the view.
		/// </summary>
		private class MeasuredLineLocationConverter : IMultiValueConverter
		{
			public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				if (values != null && values.Length == 2 &&
					values[0] is double && values[1] is double)
				{
					double a = (double)values[0];
					double b = (double)values[1];
					return new Point(a, b);
				}
				else
					return Binding.DoNothing;
			}

			public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotImplementedException();
			}
		}


		/// <summary>
		/// Only the new suppression value is in the event args, so the current IsActive is read
		/// from the object to decide visibility from both flags.
		/// </summary>
		static void OnIsSuppressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			resetVisibility(d, (bool)e.NewValue, (bool)d.GetValue(IsActiveProperty));
		}

		/// <summary>
		/// Bound in the constructor to the diagram's IsSuppressingSnaplines, so all snaplines of a
		/// diagram hide and show together.
		/// </summary>
		public static DependencyProperty IsSuppressedProperty =
			DependencyProperty.Register("IsSuppressed", typeof(bool), typeof(Snapline), new FrameworkPropertyMetadata(false, OnIsSuppressedChanged));

		public bool IsSuppressed
		{
			get
			{
				return (bool)GetValue(IsSuppressedProperty);
			}
			set
			{
				SetValue(IsSuppressedProperty, value);
			}
		}


		/// <summary>
		/// Counterpart of OnIsSuppressedChanged: takes the new IsActive and reads the current
		/// IsSuppressed.
		/// </summary>
		static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			resetVisibility(d, (bool)d.GetValue(IsSuppressedProperty), (bool)e.NewValue);
		}

		/// <summary>
		/// Defaults to true, so only the inner-margin types, which bind it to the entity, can be
		/// switched off by the entity.
		/// </summary>
		public static DependencyProperty IsActiveProperty =
			DependencyProperty.Register("IsActive", typeof(bool), typeof(Snapline), new FrameworkPropertyMetadata(true, OnIsActiveChanged));

		public bool IsActive
		{
			get
			{
				return (bool)GetValue(IsActiveProperty);
			}
			set
			{
				SetValue(IsActiveProperty, value);
			}
		}

		/// <summary>
		/// Visible only when active and not suppressed. Hidden rather than Collapsed keeps the
		/// element's layout. If the visual element does not exist yet, nothing is set, and the next
		/// change of either flag applies the state.
		/// </summary>
		static void resetVisibility(DependencyObject d, bool isSuppressed, bool isActive)
		{
			Snapline snapline = (Snapline)d;
			FrameworkElement fe = snapline.VisualElement;
			if (fe != null)
				fe.Visibility = (isActive && !isSuppressed) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
		}

		/// <summary>
		/// Convenience form for non-extra types; -1 is passed as the extra index and only reaches
		/// binding paths in the Extra cases.
		/// </summary>
		public Snapline(DiagramControl diagram, SnapSourceEntity entity, SnaplineType type)
			: this(diagram, entity, type, -1)
		{
		}

		/// <summary>
		/// Sets the part's layer, content and template first, so VisualElement exists before the
		/// bindings below are attached to it.
		/// </summary>
		public Snapline(DiagramControl diagram, SnapSourceEntity entity, SnaplineType type, int extraIndex)
		{
			mType = type;
			this.LayerName = "Snapline";
			this.Content = entity;
			this.ContentTemplate = getTemplate(diagram, type);
			this.Category = "Snapline";
            // With a top-left location spot, the points produced by the location converters are
            // the top-left corner of the line element.
            this.LocationSpot = Spot.TopLeft;
			this.Remeasure();
			// XmlConvert formats the index with invariant culture, so the indexer in paths such as
			// "ExtraPositions[3]" reads the same under any UI culture.
			string extraIndexStr = XmlConvert.ToString(extraIndex);

			SetBinding(IsSuppressedProperty, new Binding("IsSuppressingSnaplines") { Source = diagram });

			string distancePath = null;
			DependencyProperty linePrimaryDimension = null;
			// Each case sets Location, and for shape-bound lines also Width or Height. Cases that
			// set linePrimaryDimension get a view-spanning length after the switch, and cases that
			// set distancePath get distance-based fading.
			switch (type)
			{
				case SnaplineType.Left:
				case SnaplineType.Right:
				case SnaplineType.CenterVertical:
					// This Left binding is the default for the group. Right and CenterVertical
					// call SetBinding again on the same property, which replaces it, while the
					// height and fading settings stay shared.
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mVerticalLineLocationConverter,
						Bindings = {
							new Binding("Left") { Source = entity },
							new Binding("Panel.Position") { Source = diagram } } });
					// Vertical edge and centre lines span the whole view height, bound after the
					// switch from Panel.ActualHeight and Panel.Scale.
					linePrimaryDimension = FrameworkElement.HeightProperty;
					distancePath = "LeftDistance";
					if (type == SnaplineType.Right)
					{
						this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
							Converter = mVerticalLineLocationConverter,
							Bindings = {
								new Binding("Right") { Source = entity },
								new Binding("Panel.Position") { Source = diagram } } });
						distancePath = "RightDistance";
					}
					else if (type == SnaplineType.CenterVertical)
					{
						this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
							Converter = mVerticalLineLocationConverter,
							Bindings = {
								new Binding("CenterX") { Source = entity },
								new Binding("Panel.Position") { Source = diagram } } });
						distancePath = "CenterXDistance";
					}
					break;
				case SnaplineType.Top:
				case SnaplineType.CenterHorizontal:
				case SnaplineType.Bottom:
					// Same pattern as the vertical group: Top is the default, and Bottom and
					// CenterHorizontal replace the Location binding.
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mHorizontalLineLocationConverter,
						Bindings = {
							new Binding("Top") { Source = entity },
							new Binding("Panel.Position") { Source = diagram } } });
					linePrimaryDimension = FrameworkElement.WidthProperty;
					distancePath = "TopDistance";
					if (type == SnaplineType.Bottom)
					{
						this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
							Converter = mHorizontalLineLocationConverter,
							Bindings = {
								new Binding("Bottom") { Source = entity },
								new Binding("Panel.Position") { Source = diagram } } });
						distancePath = "BottomDistance";
					}
					else if (type == SnaplineType.CenterHorizontal)
					{
						this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
							Converter = mHorizontalLineLocationConverter,
							Bindings = {
								new Binding("CenterY") { Source = entity },
								new Binding("Panel.Position") { Source = diagram } } });
						distancePath = "CenterYDistance";
					}
					break;
				// Outer margin lines are shape-bound: x is the entity's outer position, y starts
				// at its Top, and the height covers Top to Bottom inclusive, e.g. Top 20 and
				// Bottom 79 give 60.
				case SnaplineType.OuterLeft:
				case SnaplineType.OuterRight:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("OuterLeft") { Source = entity },
							new Binding("Top") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.HeightProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						Bindings = {
							new Binding("Top") { Source = entity },
							new Binding("Bottom") { Source = entity } } });
					distancePath = "OuterLeftDistance";
					if (type == SnaplineType.OuterRight)
					{
						this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
							Converter = mMeasuredLineLocationConverter,
							Bindings = {
								new Binding("OuterRight") { Source = entity },
								new Binding("Top") { Source = entity } } });
						distancePath = "OuterRightDistance";
					}
					break;
				// Horizontal outer lines start at the entity's Left and run to Right; OuterBottom
				// only moves the y coordinate.
				case SnaplineType.OuterTop:
				case SnaplineType.OuterBottom:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("Left") { Source = entity },
							new Binding("OuterTop") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.WidthProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						ConverterParameter = "A",
						Bindings = {
							new Binding("Left") { Source = entity },
							new Binding("Right") { Source = entity } } });
					distancePath = "OuterTopDistance";
					if (type == SnaplineType.OuterBottom)
					{
						this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
							Converter = mMeasuredLineLocationConverter,
							Bindings = {
								new Binding("Left") { Source = entity },
								new Binding("OuterBottom") { Source = entity } } });
						this.VisualElement.SetBinding(FrameworkElement.WidthProperty, new MultiBinding() {
							Converter = mMeasuredSizeConverter,
							Bindings = {
								new Binding("Left") { Source = entity },
								new Binding("Right") { Source = entity } } });
						distancePath = "OuterBottomDistance";
					}
					break;
				// Inner margin lines span the inner box from InnerTop to InnerBottom. They are the
				// only types whose IsActive follows the entity, so the entity can hide them while
				// suppression is off.
				case SnaplineType.InnerLeft:
				case SnaplineType.InnerRight:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("InnerLeft") { Source = entity },
							new Binding("InnerTop") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.HeightProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						Bindings = {
							new Binding("InnerTop") { Source = entity },
							new Binding("InnerBottom") { Source = entity } } });
					// IsActive changes then reach resetVisibility through OnIsActiveChanged.
					this.SetBinding(Snapline.IsActiveProperty, new Binding("ShowInnerVerticalMargins") { Source = entity });
					distancePath = "InnerLeftDistance";
					if (type == SnaplineType.InnerRight)
					{
						this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
							Converter = mMeasuredLineLocationConverter,
							Bindings = {
								new Binding("InnerRight") { Source = entity },
								new Binding("InnerTop") { Source = entity } } });
						this.VisualElement.SetBinding(FrameworkElement.HeightProperty, new MultiBinding() {
							Converter = mMeasuredSizeConverter,
							Bindings = {
								new Binding("InnerTop") { Source = entity },
								new Binding("InnerBottom") { Source = entity } } });
						this.SetBinding(Snapline.IsActiveProperty, new Binding("ShowInnerVerticalMargins") { Source = entity });
						distancePath = "InnerRightDistance";
					}
					break;
				// Horizontal inner lines run from InnerLeft to InnerRight and are switched by
				// ShowInnerHorizontalMargins rather than the vertical flag.
				case SnaplineType.InnerTop:
				case SnaplineType.InnerBottom:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("InnerLeft") { Source = entity },
							new Binding("InnerTop") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.WidthProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						ConverterParameter = "A",
						Bindings = {
							new Binding("InnerLeft") { Source = entity },
							new Binding("InnerRight") { Source = entity } } });
					this.SetBinding(Snapline.IsActiveProperty, new Binding("ShowInnerHorizontalMargins") { Source = entity });
					distancePath = "InnerTopDistance";
					if (type == SnaplineType.InnerBottom)
					{
						this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
							Converter = mMeasuredLineLocationConverter,
							Bindings = {
								new Binding("InnerLeft") { Source = entity },
								new Binding("InnerBottom") { Source = entity } } });
						this.VisualElement.SetBinding(FrameworkElement.WidthProperty, new MultiBinding() {
							Converter = mMeasuredSizeConverter,
							Bindings = {
								new Binding("InnerLeft") { Source = entity },
								new Binding("InnerRight") { Source = entity } } });
						this.SetBinding(Snapline.IsActiveProperty, new Binding("ShowInnerHorizontalMargins") { Source = entity });
						distancePath = "InnerBottomDistance";
					}
					break;
				// Extra lines read the entity's indexed lists at the same index: the position list
				// gives the line's coordinate, and the two margin lists give its start and end.
				// Extra and ExtraBottom share one binding set.
				case SnaplineType.Extra:
				case SnaplineType.ExtraBottom:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("ExtraMargin1Positions[" + extraIndexStr + "]") { Source = entity },
							new Binding("ExtraPositions[" + extraIndexStr + "]") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.WidthProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						Bindings = {
							new Binding("ExtraMargin1Positions[" + extraIndexStr + "]") { Source = entity },
							new Binding("ExtraMargin2Positions[" + extraIndexStr + "]") { Source = entity } } });
					// The indexed distance feeds the same fade as the edge lines, so each extra
					// line fades on its own.
					distancePath = "ExtraDistances["+extraIndexStr+"]";
					break;
				// Vertical extra lines swap the axes: x from ExtraPositions, y and height from the
				// two margin lists at the same index.
				case SnaplineType.ExtraLeft:
				case SnaplineType.ExtraRight:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("ExtraPositions[" + extraIndexStr + "]") { Source = entity },
							new Binding("ExtraMargin1Positions[" + extraIndexStr + "]") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.HeightProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						Bindings = {
							new Binding("ExtraMargin1Positions[" + extraIndexStr + "]") { Source = entity },
							new Binding("ExtraMargin2Positions[" + extraIndexStr + "]") { Source = entity } } });
					distancePath = "ExtraDistances[" + extraIndexStr + "]";
					break;

				// the "Source*" snaplines get the actual field values
				case SnaplineType.SourceLeft:
					// Source lines set no distancePath and no primary dimension, so their opacity
					// is never bound, and they always cover exactly the entity's own extent.
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("Left") { Source = entity },
							new Binding("Top") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.HeightProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						Bindings = {
							new Binding("Top") { Source = entity },
							new Binding("Bottom") { Source = entity } } });
					break;
				case SnaplineType.SourceRight:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("Right") { Source = entity },
							new Binding("Top") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.HeightProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						Bindings = {
							new Binding("Top") { Source = entity },
							new Binding("Bottom") { Source = entity } } });
					break;
				case SnaplineType.SourceTop:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("Left") { Source = entity },
							new Binding("Top") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.WidthProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						ConverterParameter = "A",
						Bindings = {
							new Binding("Left") { Source = entity },
							new Binding("Right") { Source = entity } } });
					break;
				case SnaplineType.SourceBottom:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("Left") { Source = entity },
							new Binding("Bottom") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.WidthProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						Bindings = {
							new Binding("Left") { Source = entity },
							new Binding("Right") { Source = entity } } });
					break;
				case SnaplineType.SourceCenterVertical:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("CenterX") { Source = entity },
							new Binding("Top") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.HeightProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						Bindings = {
							new Binding("Top") { Source = entity },
							new Binding("Bottom") { Source = entity } } });
					break;
				case SnaplineType.SourceCenterHorizontal:
					this.VisualElement.SetBinding(Node.LocationProperty, new MultiBinding() {
						Converter = mMeasuredLineLocationConverter,
						Bindings = {
							new Binding("Left") { Source = entity },
							new Binding("CenterY") { Source = entity } } });
					this.VisualElement.SetBinding(FrameworkElement.WidthProperty, new MultiBinding() {
						Converter = mMeasuredSizeConverter,
						Bindings = {
							new Binding("Left") { Source = entity },
							new Binding("Right") { Source = entity } } });
					break;
			}

			// Only the edge and centre cases set this. The name gives "Panel.ActualHeight" or
			// "Panel.ActualWidth", and dividing by Panel.Scale keeps the line as long as the view
			// at any zoom.
			if (linePrimaryDimension != null)
			{
				VisualElement.SetBinding(linePrimaryDimension, new MultiBinding()
				{
					Converter = mSizeConverter,
					Bindings = 
					{
						new Binding("Panel.Actual" + linePrimaryDimension.Name) { Source = diagram },
						new Binding("Panel.Scale") { Source = diagram },
					}
				});
			}

			// Opacity is bound to the entity's signed distance for this line and to the zoom, so a
			// line fades out as the dragged shape moves away from it.
			if (distancePath != null)
			{
				VisualElement.SetBinding(FrameworkElement.OpacityProperty, new MultiBinding()
				{
					Converter = mOpacityConverter,
					Bindings =
					{
						new Binding(distancePath) { Source = entity },
						new Binding("Panel.Scale") { Source = diagram }
					}
				});
			}
		}

		private SnaplineType mType;
		public SnaplineType SnaplineType { get { return mType; } }

		/// <summary>
		/// Maps each type to a resource key; a type must have a case here and a matching resource
		/// findable from the diagram, or template lookup in getTemplate cannot succeed.
		/// </summary>
		private static string getTemplateKey(SnaplineType type)
		{
			switch (type)
			{
				case SnaplineType.Top:
				case SnaplineType.Bottom:
					return "HorizontalEdgeSnaplineTemplate";
				case SnaplineType.Left:
				case SnaplineType.Right:
					return "VerticalEdgeSnaplineTemplate";
				case SnaplineType.InnerTop:
				case SnaplineType.InnerBottom:
					return "HorizontalInnerMarginSnaplineTemplate";
				case SnaplineType.InnerLeft:
				case SnaplineType.InnerRight:
					return "VerticalInnerMarginSnaplineTemplate";
				case SnaplineType.OuterTop:
				case SnaplineType.OuterBottom:
					return "HorizontalOuterMarginSnaplineTemplate";
				case SnaplineType.OuterLeft:
				case SnaplineType.OuterRight:
					return "VerticalOuterMarginSnaplineTemplate";
				case SnaplineType.CenterHorizontal:
					return "HorizontalCenterSnaplineTemplate";
				case SnaplineType.CenterVertical:
					return "VerticalCenterSnaplineTemplate";
				case SnaplineType.SourceTop:
				case SnaplineType.SourceBottom:
					return "HorizontalEdgeSourceSnaplineTemplate";
				case SnaplineType.SourceLeft:
				case SnaplineType.SourceRight:
					return "VerticalEdgeSourceSnaplineTemplate";
				case SnaplineType.SourceCenterHorizontal:
					return "HorizontalCenterSourceSnaplineTemplate";
				case SnaplineType.SourceCenterVertical:
					return "VerticalCenterSourceSnaplineTemplate";
				case SnaplineType.Extra:
				case SnaplineType.ExtraBottom:
					return "HorizontalExtraSnaplineTemplate";
				case SnaplineType.ExtraLeft:
				case SnaplineType.ExtraRight:
					return "VerticalExtraSnaplineTemplate";
				default:
					return null;
			}
		}

		/// <summary>
		/// Resolves each type's template once through the diagram's resource lookup and caches it.
		/// A failed FindResource throws before anything is added, so the type is looked up again
		/// next time.
		/// </summary>
		private static DataTemplate getTemplate(DiagramControl diagram, SnaplineType type)
		{
			DataTemplate ret;
			if (!mTemplateTable.TryGetValue(type, out ret))
			{
				string templateKey = getTemplateKey(type);
				ret = (DataTemplate)diagram.FindResource(templateKey);
				mTemplateTable.Add(type, ret);
			}
			return ret;
		}


		/// <summary>
		/// Maps distance and zoom to opacity. Full opacity applies within 5 screen units, none
		/// beyond 7.5, with a linear fade between; dividing by zoom turns these screen thresholds
		/// into model units.
		/// </summary>
		private class SnaplineOpacityConverter : IMultiValueConverter
		{
			public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
			{
				if (values[0] is double && values[1] is double)
				{
					double valDoub = Math.Abs((double)values[0]);
					double zoom = (double)values[1];
					// Example at zoom 2: the thresholds are 2.5 and 3.75 model units, which is
					// still 5 and 7.5 on screen.
					double zoomMin = 5.0f / zoom;
					double zoomMax = 7.5f / zoom;
					// The test uses the absolute value, so a shape on either side of the line
					// fades the same way.
					if (valDoub > zoomMax)
						return 0.0;
					else if (valDoub <= zoomMin)
						return 1.0;
					else
					{
						// Linear fade: (zoomMax - d) / (zoomMax - zoomMin). At zoom 1 with d = 6
						// this is (7.5 - 6) / 2.5 = 0.6, and it reaches 1.0 at the inner
						// threshold.
						double zoomAmount = zoomMax - zoomMin;
						valDoub = zoomAmount - (valDoub - zoomMin);
						return valDoub / zoomAmount;
					}
				}
				else
					return Binding.DoNothing;
			}

			public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
			{
				throw new NotImplementedException();
			}
		}

	}
}
