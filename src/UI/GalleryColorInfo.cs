/*
 * Holds a color paired with a description for gallery entries. Equality, hashing and both
 * operators compare the color alone, so two entries with the same color but different descriptions
 * count as equal and collide in hash-based collections.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// Provides a structure for color information entries.
	/// </summary>
	internal struct GalleryColorInfo : IEquatable<GalleryColorInfo>
	{
		private Color mColor;
		private string mDescription;

		/// <summary>
		/// Instantiates a new <see cref="GalleryColorInfo"/>.
		/// </summary>
		public GalleryColorInfo(Color color, string description)
		{
			this.mColor = color;
			this.mDescription = description;
		}

		/// <summary>
		/// Gets or sets the color.
		/// </summary>
		public Color Color
		{
			get { return this.mColor; }
			set { this.mColor = value; }
		}

		/// <summary>
		/// Gets of sets the description.
		/// </summary>
		public string Description
		{
			get { return this.mDescription; }
			set { this.mDescription = value; }
		}

		public override bool Equals(object obj)
		{
			return obj is GalleryColorInfo && this.Equals((GalleryColorInfo)obj);
		}

		public bool Equals(GalleryColorInfo other)
		{
			// The description is ignored here, so (Red, "Red") equals (Red, "Crimson").
			return this.mColor == other.mColor;
		}

		public override int GetHashCode()
		{
			return this.mColor.GetHashCode();
		}

		public static bool operator ==(GalleryColorInfo x, GalleryColorInfo y)
		{
			return x.Equals(y);
		}

		public static bool operator !=(GalleryColorInfo x, GalleryColorInfo y)
		{
			return !x.Equals(y);
		}
	}
}
