/*
 * Lists installed font families through GDI+, keeps those WPF can open as a glyph typeface, and
 * exposes them as a read-only list of NamedTypeface. For each kept family it records which of the
 * regular, bold, italic and bold italic styles exist, and the Has...Variant queries answer from
 * that table.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Ralbevio.LannoRex.Sketch.UI
{
    public class SystemTypefaceCollection : ReadOnlyCollection<NamedTypeface>
    {
		/// <summary>
		/// BoldItalic is its own bit rather than Bold | Italic, because a family may offer bold and
		/// italic faces without the combined one.
		/// </summary>
		[Flags]
		private enum Styles
		{
			None = 0,
			Regular = 1,
			Bold = 2,
			Italic = 4,
			BoldItalic = 8,
		}

        Dictionary<NamedTypeface, Styles> mStyleTable;

        public SystemTypefaceCollection()
            : base(new List<NamedTypeface>())
        {
            Refresh();
        }

        private void Refresh()
        {
			FontFamily[] families;
			using (InstalledFontCollection fonts = new InstalledFontCollection())
			{
				// The array is taken before the using block disposes the collection, and the loop
				// works only from it.
				families = fonts.Families;
			}

            mStyleTable = new Dictionary<NamedTypeface, Styles>(families.Length);
            foreach (FontFamily family in families)
            {
                NamedTypeface tf = new NamedTypeface(family.Name);
                // A family whose font cannot be read throws IOException and is left out of both
                // the list and the style table.
                try
                {
                    System.Windows.Media.GlyphTypeface gt;
                    if (tf.TryGetGlyphTypeface(out gt))
                    {
                        Styles styles = Styles.None;
                        if (family.IsStyleAvailable(FontStyle.Regular))
                        {
                            styles |= Styles.Regular;
                        }
                        if (family.IsStyleAvailable(FontStyle.Bold))
                        {
                            styles |= Styles.Bold;
                        }
                        if (family.IsStyleAvailable(FontStyle.Italic))
                        {
                            styles |= Styles.Italic;
                        }
                        if (family.IsStyleAvailable(FontStyle.Bold | FontStyle.Italic))
                        {
                            styles |= Styles.BoldItalic;
                        }

                        // Items is the wrapped list, so the read-only collection can still be
                        // filled from inside.
                        Items.Add(tf);
                        mStyleTable.Add(tf, styles);
                    }
                }
                catch (IOException)
                {
                    ;
                }
                
            }
        }

        public bool HasRegularVariant(NamedTypeface source)
        {
            return hasVariant(source, Styles.Regular);
        }

        public bool HasBoldVariant(NamedTypeface source)
        {
            return hasVariant(source, Styles.Bold);
        }

        public bool HasItalicVariant(NamedTypeface source)
        {
            return hasVariant(source, Styles.Italic);
        }

        public bool HasBoldItalicVariant(NamedTypeface source)
        {
            return hasVariant(source, Styles.BoldItalic);
        }

        /// <summary>
        /// A null source throws; a typeface not in the table yields false. Every requested bit must
        /// be set: stored Regular|Bold asked for Bold gives true.
        /// </summary>
        private bool hasVariant(NamedTypeface source, Styles styles)
        {
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

            Styles actualStyles;
            return mStyleTable.TryGetValue(source, out actualStyles) &&
                   (actualStyles & styles) == styles;
        }
    }
}
