/*
 * A typeface of a font family, known by the family's name. Equality is the typeface's (family,
 * style, weight, stretch), so it serves as a dictionary key.
 */
using System.Windows.Media;

namespace Ralbevio.LannoRex.Sketch.UI
{
	/// <summary>
	/// A normal-style typeface of a named font family.
	/// </summary>
	public class NamedTypeface : Typeface
	{
		private string mDisplayName;

		/// <summary>
		/// Creates the typeface of the family <paramref name="familyName"/>.
		/// </summary>
		public NamedTypeface(string familyName) : base(familyName)
		{
			mDisplayName = familyName;
		}

		/// <summary>
		/// The family name shown in font lists.
		/// </summary>
		public string DisplayName
		{
			get { return mDisplayName; }
		}
	}
}
