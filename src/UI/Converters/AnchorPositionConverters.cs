/*
 * Converters of a linking port's anchor: to the GoXam spot on the item's side, to the port id
 * (the anchor's name, which lines store as their port), and, with the item's shape, content
 * alignment and size, to the spot where the port sits on the item.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Northwoods.GoXam;

namespace Ralbevio.LannoRex.Sketch.UI.Converters
{
	/// <summary>
	/// Converts an <see cref="AnchorPosition"/> to the middle spot of that side.
	/// </summary>
	public class AnchorPositionToPortSpotConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is AnchorPosition ? ToSpot((AnchorPosition)value) : Spot.None;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		internal static Spot ToSpot(AnchorPosition anchor)
		{
			switch (anchor)
			{
				case AnchorPosition.Top: return Spot.TopCenter;
				case AnchorPosition.Right: return Spot.MiddleRight;
				case AnchorPosition.Bottom: return Spot.BottomCenter;
				case AnchorPosition.Left: return Spot.MiddleLeft;
			}
			return Spot.None;
		}
	}

	/// <summary>
	/// Converts an <see cref="AnchorPosition"/> to a port id ("Top", "Right", ...) and back.
	/// </summary>
	public class AnchorPositionToPortIdConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is AnchorPosition ? value.ToString() : null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			AnchorPosition anchor;
			string id = value as string;
			if (id != null && Enum.TryParse(id, out anchor))
				return anchor;
			return Binding.DoNothing;
		}
	}

	/// <summary>
	/// Converts [anchor, shape, content alignment, width, height] to the spot of the port on the
	/// item. Every item shape meets its bounds at the middle of each side, so the anchor decides
	/// the spot; the other values are taken so the spot is recomputed when they change.
	/// </summary>
	public class AnchorShapeAlignmentToPortSpotConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values == null || values.Length == 0 || !(values[0] is AnchorPosition))
				return Spot.None;
			return AnchorPositionToPortSpotConverter.ToSpot((AnchorPosition)values[0]);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
