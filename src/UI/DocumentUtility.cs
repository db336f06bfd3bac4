/*
 * Shared typography helpers: a frozen underline-plus-strikethrough decoration set built once, and
 * a test for symbol fonts.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Xps.Packaging;

namespace Ralbevio.LannoRex.Sketch.UI
{
	internal static class DocumentUtility
	{
		public const int TwipsPerInch = 1440;

		private static readonly TextDecorationCollection mUnderlineStrikethroughCollection;

		static DocumentUtility()
		{
			mUnderlineStrikethroughCollection = new TextDecorationCollection();
			mUnderlineStrikethroughCollection.Add(TextDecorations.Underline);
			mUnderlineStrikethroughCollection.Add(TextDecorations.Strikethrough);
			// Freezing makes the shared collection read-only and usable from any thread, so every
			// caller can reuse the one instance.
			mUnderlineStrikethroughCollection.Freeze();
		}

		public static TextDecorationCollection UnderlineStrikethroughDecorations
		{
			get { return mUnderlineStrikethroughCollection; }
		}

		#region Internal Helpers
		public static bool IsSymbolFont(Typeface typeface)
		{
			// Returns false when no glyph typeface can be obtained or when reading the font file
			// throws an IOException.
			try
			{
				GlyphTypeface gtf;
				if (typeface.TryGetGlyphTypeface(out gtf))
				{
					if (gtf.Symbol) return true;
				}
			}
			catch (IOException) { } // An actual IO exception occurred when reading the file
			return false;
		}
		#endregion
	}
}
