/*
 * The route points of a line: an unmodifiable list of points that is replaced whole when the route
 * changes. Two lists with the same points are equal, so setting an equal route records no change.
 * The XML form is "x,y x,y ..." in the invariant culture.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Ralbevio.LannoRex.Sketch.ObjectModel.Serialization;

namespace Ralbevio.LannoRex.Sketch.ObjectModel
{
	/// <summary>
	/// An unmodifiable list of points.
	/// </summary>
	public class PointList : ReadOnlyCollection<Point>
	{
		/// <summary>
		/// Creates a list holding a copy of <paramref name="points"/>.
		/// </summary>
		public PointList(IEnumerable<Point> points)
			: base(new List<Point>(points))
		{
		}

		/// <summary>
		/// Gives the invariant-culture text that FromXmlString reads back.
		/// </summary>
		public string ToXmlString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Point p in this)
			{
				if (sb.Length > 0)
					sb.Append(' ');
				sb.Append(DnaXmlSerializer.FormatDouble(p.X)).Append(',').Append(DnaXmlSerializer.FormatDouble(p.Y));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads the text written by ToXmlString; null or empty text gives an empty list.
		/// </summary>
		public static PointList FromXmlString(string text)
		{
			List<Point> points = new List<Point>();
			if (!string.IsNullOrEmpty(text))
			{
				foreach (string pair in text.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
				{
					string[] parts = pair.Split(',');
					points.Add(new Point(double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture),
						double.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture)));
				}
			}
			return new PointList(points);
		}

		/// <summary>
		/// Two point lists are equal when they hold the same points in the same order.
		/// </summary>
		public override bool Equals(object obj)
		{
			PointList other = obj as PointList;
			return other != null && this.SequenceEqual(other);
		}

		/// <summary>
		/// Hash code consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = Count;
			foreach (Point p in this)
				hash = hash * 31 + p.GetHashCode();
			return hash;
		}
	}
}
